namespace CallaFen
{
    public class FlashFileItem : FileItemBase
    {
        public static string Ext()
        {
            return "*.swf";
        }
    }
}
