using System;
using System.Drawing;
using System.Windows.Forms;

namespace CallaFen
{
    /// <summary>
    /// One item on the LED: the file or text it plays, the control that draws its pages, and the
    /// frame (dc) that holds the page shown now.
    /// </summary>
    public class PlayItem
    {
        public BindItem Item;
        public Control Ctrl;
        public GDIDC dc = new GDIDC();
        public bool Playing;
        public string Border = ZjStr.str_Null;
        public Color BorderColor = Color.Red;
        public Color BgColor = Color.Black;

        protected LEDWindow led_window;
        protected string effect_name = ZjStr.str_Null;
        protected float effect_time = 1;
        /// <summary>
        /// The transitions that exist; the random one picks among them.
        /// </summary>
        static readonly string[] Effects = new string[] {
            ZjStr.str_Eff_Zuocachu, ZjStr.str_Eff_Shangcachu, ZjStr.str_Eff_Zuofeiru, ZjStr.str_Eff_Shangfeiru
        };
        static Random random = new Random();
        // The page shown before the new one, and the transition between them.
        private GDIDC prev_dc = new GDIDC();
        private string effect;
        private DateTime effect_start;
        private bool hidden;
        private DateTime next_page;
        private Rectangle bounds = new Rectangle(0, 0, 64, 32);

        public PlayItem(LEDWindow led, BindItem item)
            : this(led, item, null)
        {
        }

        /// <summary>
        /// The control comes from the file item's Open(), a single-line MyTextBox for a text, or
        /// the caller; it is a hidden child of the PlayForm sized like the item.
        /// </summary>
        protected PlayItem(LEDWindow led, BindItem item, Control ctrl)
        {
            led_window = led;
            Item = item;
            Ctrl = ctrl;
            if (item is FileItemBase)
            {
                Ctrl = ((FileItemBase)item).Open();
            }
            else if (item is TextItemItem)
            {
                MyTextBox text_box = new MyTextBox();
                text_box.bMultiline = false;
                // One line never wraps; Mono's rich text box throws in DrawBuf once its line wraps.
                text_box.WordWrap = false;
                Ctrl = text_box;
            }
            if (item is EffectItem)
            {
                ((EffectItem)item).SetParent(this);
            }
            if (Ctrl != null)
            {
                Ctrl.Visible = false;
                Ctrl.Bounds = bounds;
                led.form.Controls.Add(Ctrl);
                if (Ctrl is MyTextBox)
                {
                    // Mono's rich text box loses the text's fonts and colours when its handle
                    // is made after the text is set: it is made now.
                    IntPtr handle = Ctrl.Handle;
                }
            }
        }

        public int Left
        {
            get { return bounds.X; }
            set { bounds.X = value; SetBounds(); }
        }

        public int Top
        {
            get { return bounds.Y; }
            set { bounds.Y = value; SetBounds(); }
        }

        public int Width
        {
            get { return bounds.Width; }
            set { bounds.Width = value; Refresh(); }
        }

        public int Height
        {
            get { return bounds.Height; }
            set { bounds.Height = value; Refresh(); }
        }

        private void SetBounds()
        {
            if (Ctrl != null)
            {
                Ctrl.Bounds = bounds;
            }
        }

        public LEDWindow GetParent()
        {
            return led_window;
        }

        public void SetEffect(string name, float time)
        {
            effect_name = name;
            effect_time = time;
        }

        /// <summary>
        /// Hidden while it is dragged: only its frame is drawn.
        /// </summary>
        public void Hide()
        {
            hidden = true;
        }

        public void Show()
        {
            hidden = false;
            Refresh();
            led_window.Refresh();
        }

        /// <summary>
        /// Draws the page again at the item's size; a new Width or Height does so at once.
        /// </summary>
        public void Refresh()
        {
            SetBounds();
            if (hidden)
            {
                return;
            }
            if (Ctrl is MyTextBox)
            {
                ((MyTextBox)Ctrl).BgColor = BgColor;
                ((MyTextBox)Ctrl).DrawBuf();
            }
            else if (Ctrl is MyWebBox)
            {
                ((MyWebBox)Ctrl).BgColor = BgColor;
            }
            SaveImage();
        }

        /// <summary>
        /// Renders the control's current page into the item's frame.
        /// </summary>
        public void SaveImage()
        {
            dc.CreateBitmap(Width, Height);
            MyDrawControl draw = Ctrl as MyDrawControl;
            if (draw == null)
            {
                dc.Clear(BgColor);
                return;
            }
            draw.DrawToDC(dc);
        }

        /// <summary>
        /// Loads the item from its first page. A PowerPoint show runs only while playing.
        /// </summary>
        public void Load()
        {
            PptFileItem ppt = Item as PptFileItem;
            if (ppt != null)
            {
                if (!Playing)
                {
                    return;
                }
                PlayForm form = led_window.form;
                Point pt = form.PointToScreen(new Point(Left, Top));
                ppt.SetPlayFrm(form);
                ppt.left = pt.X;
                ppt.top = pt.Y;
                ppt.width = Width;
                ppt.height = Height;
            }
            if (Ctrl is MyTextBox)
            {
                ((MyTextBox)Ctrl).BgColor = BgColor;
            }
            if (Item is FileItemBase)
            {
                ((FileItemBase)Item).Load();
            }
            else if (Item is TextItemItem)
            {
                ((MyTextBox)Ctrl).bNoSpace = ((TextItemItem)Item).NoSpace;
                ((MyTextBox)Ctrl).SetItem((TextItemItem)Item);
            }
            Refresh();
        }

        public void Play()
        {
            Playing = true;
            next_page = DateTime.Now.AddSeconds(StayTime());
            Load();
        }

        public void Stop()
        {
            Playing = false;
            if (Item is PptFileItem)
            {
                ((PptFileItem)Item).Close();
            }
            if (Ctrl is MyMediaBox)
            {
                ((MyMediaBox)Ctrl).Stop();
            }
            Load();
        }

        private float StayTime()
        {
            float stay = 3;
            EffectItem effect = Item as EffectItem;
            if (effect != null)
            {
                float.TryParse(effect.StayTime, out stay);
            }
            return stay;
        }

        /// <summary>
        /// Called by the play loop: turns the page every StayTime seconds and starts a finished
        /// item again.
        /// </summary>
        public void Tick()
        {
            if (DateTime.Now < next_page)
            {
                return;
            }
            next_page = DateTime.Now.AddSeconds(StayTime());
            StartEffect();
            if (Finished())
            {
                Load();
            }
            else
            {
                SaveImage();
            }
        }

        /// <summary>
        /// Keeps the page shown now and starts the transition to the next one.
        /// </summary>
        private void StartEffect()
        {
            prev_dc.CreateBitmap(Width, Height);
            dc.Draw(prev_dc.hDC, 0, 0, 0, 0);
            effect = effect_name == ZjStr.str_Eff_Suiji ? Effects[random.Next(Effects.Length)] : effect_name;
            effect_start = DateTime.Now;
        }

        private bool Finished()
        {
            MyMediaBox box = Ctrl as MyMediaBox;
            if (box != null)
            {
                return box.isLoop;
            }
            if (Item is PptFileItem)
            {
                return Item.state == BindItem.State.Idle;
            }
            MyDrawControl draw = Ctrl as MyDrawControl;
            return draw == null || draw.NextPage();
        }

        /// <summary>
        /// Copies the item's page into the LED frame; a video is drawn by its box, a screen copy
        /// is taken again for every frame. While playing, a new page comes over the previous one
        /// by its transition in effect_time seconds.
        /// </summary>
        public void Draw(GDIDC frame)
        {
            if (hidden)
            {
                return;
            }
            if (Ctrl is MyMediaBox)
            {
                ((MyMediaBox)Ctrl).Draw(frame.hDC);
                return;
            }
            if (Ctrl is MyDrawPanel)
            {
                SaveImage();
            }
            float t = (float)(DateTime.Now - effect_start).TotalSeconds / effect_time;
            if (Playing && t < 1 && Array.IndexOf(Effects, effect) >= 0)
            {
                prev_dc.Draw(frame.hDC, Left, Top, 0, 0);
                int w = (int)(Width * t), h = (int)(Height * t);
                if (effect == ZjStr.str_Eff_Zuocachu)
                    dc.Draw(frame.hDC, Left, Top, w, Height, 0, 0);
                else if (effect == ZjStr.str_Eff_Shangcachu)
                    dc.Draw(frame.hDC, Left, Top, Width, h, 0, 0);
                else if (effect == ZjStr.str_Eff_Zuofeiru)
                    dc.Draw(frame.hDC, Left, Top, w, Height, Width - w, 0);
                else
                    dc.Draw(frame.hDC, Left, Top, Width, h, 0, Height - h);
                return;
            }
            dc.Draw(frame.hDC, Left, Top, 0, 0);
        }
    }
}
