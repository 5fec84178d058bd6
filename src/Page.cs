using System.Collections.Generic;
using System.Drawing;

namespace CallaFen
{
    /// <summary>
    /// The items of the LED, drawn first to last: the last one is on top.
    /// </summary>
    public class Page
    {
        public List<PlayItem> Items = new List<PlayItem>();
        private PlayForm form;

        /// <summary>
        /// The topmost item under the point, or null.
        /// </summary>
        public PlayItem Select(Point pos, bool bHitTest)
        {
            for (int i = Items.Count - 1; i >= 0; --i)
            {
                PlayItem item = Items[i];
                if (new Rectangle(item.Left, item.Top, item.Width, item.Height).Contains(pos))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Hands this page to the form and selects the item there; null selects the whole LED.
        /// </summary>
        public void SetForm(PlayItem item, PlayForm playForm)
        {
            form = playForm;
            form.page = this;
            form.SelectItem(item);
        }

        public void BringToFront(PlayItem item)
        {
            Items.Remove(item);
            Items.Add(item);
            Changed();
        }

        public void SendToBack(PlayItem item)
        {
            Items.Remove(item);
            Items.Insert(0, item);
            Changed();
        }

        public void MoveUp(PlayItem item)
        {
            int i = Items.IndexOf(item);
            if (i < Items.Count - 1)
            {
                Items[i] = Items[i + 1];
                Items[i + 1] = item;
                Changed();
            }
        }

        public void MoveDown(PlayItem item)
        {
            int i = Items.IndexOf(item);
            if (i > 0)
            {
                Items[i] = Items[i - 1];
                Items[i - 1] = item;
                Changed();
            }
        }

        private void Changed()
        {
            if (form != null)
            {
                form.led_window.Refresh();
            }
        }
    }
}
