using System.Windows.Forms;

namespace CallaFen
{
    public class FlashFileItem : FileItemBase
    {
        protected MyWebBox web_box;

        /// <summary>
        /// A Flash movie (or, for WordFileItem, a document) shown in a MyWebBox.
        /// </summary>
        public override Control Open()
        {
            web_box = new MyWebBox();
            web_box.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(web_box_DocumentCompleted);
            return web_box;
        }

        /// <summary>
        /// Opens the file from its start; bDocOk is set when it has loaded.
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
            return "*.swf";
        }
    }
}
