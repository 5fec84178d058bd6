namespace CallaFen
{
    public class ImageFileItem : FileItemBase
    {
        public bool sameOpt;

        public static string Ext()
        {
            return "*.bmp;*.jpg;*.jpeg;*.png;*.gif";
        }
    }
}
