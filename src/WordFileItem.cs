namespace CallaFen
{
    public class WordFileItem : FileItemBase
    {
        public static string Ext()
        {
            return "*.doc;*.docx";
        }
    }
}
