using System.Drawing;

namespace CallaFen
{
    /// <summary>
    /// The picture of one LED screen: its page of items and, over them, a notice when one is set.
    /// </summary>
    public class LED
    {
        public Page page = new Page();
        public bool playing;
        public PlayItem notify;
        private LEDWindow led_window;

        public LED(LEDWindow window)
        {
            led_window = window;
        }

        /// <summary>
        /// Draws the whole frame: the background (while editing, the texture and the LED's name
        /// when ShowBackImg is on), each item, then each item's border and handles.
        /// </summary>
        public void Draw(GDIDC dc)
        {
            PlayForm form = led_window.form;
            Graphics g = Graphics.FromHdc(dc.hDC);
            if (!playing && MainForm.lspcfg.ShowBackImg && form.bmpTexture != null)
            {
                TextureBrush tb = new TextureBrush(form.bmpTexture);
                g.FillRectangle(tb, 0, 0, dc.Width, dc.Height);
                tb.Dispose();
                form.ShowLedName(g);
            }
            else
            {
                g.Clear(form.BackColor);
            }
            g.Dispose();
            foreach (PlayItem item in page.Items)
            {
                item.Draw(dc);
                form.DrawItemFrame(dc, item);
            }
        }
    }
}
