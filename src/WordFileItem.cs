using System.Windows.Forms;

namespace CallaFen
{
    /// <summary>
    /// A Word document, opened in a MyWebBox as a Flash movie is.
    /// </summary>
    public class WordFileItem : FlashFileItem
    {
        /// <summary>
        /// Inverse trims each page at its last full line.
        /// </summary>
        public override Control Open()
        {
            base.Open();
            web_box.Inverse = true;
            return web_box;
        }

        public static new string Ext()
        {
            return "*.doc;*.docx";
        }
    }
}
