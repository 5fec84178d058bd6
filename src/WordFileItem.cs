using System.Windows.Forms;

namespace CallaFen
{
    public class WordFileItem : FileItemBase
    {
        protected MyWebBox web_box;

        /// <summary>
        /// A Word document shown in a MyWebBox; Inverse trims each page at its last full line.
        /// </summary>
        public override Control Open()
        {
            web_box = new MyWebBox();
            web_box.Inverse = true;
            web_box.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(web_box_DocumentCompleted);
            return web_box;
        }

        /// <summary>
        /// Opens the document from its first page; bDocOk is set when it has loaded.
        /// </summary>
        public override bool Load()
        {
            if (web_box == null)
            {
                return false;
            }
            web_box.bDocOk = false;
            web_box.Navigate(FileName);
            return true;
        }

        void web_box_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            web_box.bDocOk = true;
        }

        public static string Ext()
        {
            return "*.doc;*.docx";
        }
    }
}
