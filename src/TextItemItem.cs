using System.Windows.Forms;

namespace CallaFen
{
    /// <summary>
    /// A single line of text that scrolls across its item, kept as RTF.
    /// </summary>
    public class TextItemItem : BindItem
    {
        public string Rtf;
        public bool Kongge;
        public bool Outline;
        /// <summary>
        /// Scrolls round without a gap of background: handed to the box's bNoSpace.
        /// </summary>
        public bool NoSpace { get; set; }

        public TextItemItem()
        {
        }

        /// <summary>
        /// The text in the default font and colour.
        /// </summary>
        public TextItemItem(string text)
        {
            RichTextBox box = new RichTextBox();
            box.Text = text;
            box.SelectAll();
            box.SelectionFont = GetFont(ZjStr.str_Songti12);
            box.SelectionColor = GetFontColor(ZjStr.str_Songti12);
            Rtf = box.Rtf;
            box.Dispose();
        }
    }
}
