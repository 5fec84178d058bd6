using System;
using System.Windows.Forms;

namespace CallaFen
{
    /// <summary>
    /// One LED screen: its bounds and name, its PlayForm, and the play loop that turns the items'
    /// pages and draws the frames.
    /// </summary>
    public class LEDWindow
    {
        public PlayForm form;
        public string Name;
        public int Left;
        public int Top;
        public int Width;
        public int Height;
        public bool Locked;

        private LED led;
        private Timer timer = new Timer();
        private bool paused;
        private bool sound_start;

        public LEDWindow(MainForm main_form, LspConfig cfg)
        {
            Name = cfg.LedName;
            Left = cfg.LedLeft;
            Top = cfg.LedTop;
            Width = cfg.LedWidth;
            Height = cfg.LedHeight;
            Locked = cfg.Locked;
            led = new LED(this);
            form = new PlayForm(main_form);
            form.led_window = this;
            form.iDegree = cfg.Rotation;
            // Mono gives a form without an icon a dialog frame even when it has no border.
            form.ShowIcon = true;
            form.StartPosition = FormStartPosition.Manual;
            form.Text = Name;
            form.Bounds = new System.Drawing.Rectangle(Left, Top, Width, Height);
            led.page.SetForm(null, form);
            timer.Interval = 40;
            timer.Tick += new EventHandler(timer_Tick);
        }

        public LED GetLED()
        {
            return led;
        }

        public bool Playing
        {
            get { return led.playing; }
        }

        /// <summary>
        /// Adds the items tiled one above the other and loads them.
        /// </summary>
        public void AddItems(PlayItem[] items)
        {
            for (int i = 0; i < items.Length; ++i)
            {
                items[i].Left = 0;
                items[i].Top = Height / items.Length * i;
                items[i].Width = Width;
                items[i].Height = Height / items.Length;
                led.page.Items.Add(items[i]);
                items[i].Load();
            }
        }

        public void Refresh()
        {
            form.Draw();
        }

        public void Select()
        {
            form.Activate();
        }

        public void Play()
        {
            led.page.SetForm(null, form);
            led.playing = form.Playing = true;
            foreach (PlayItem item in led.page.Items)
            {
                item.Play();
            }
            sound_start = true;
            paused = false;
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
            led.playing = form.Playing = false;
            foreach (PlayItem item in led.page.Items)
            {
                item.Stop();
            }
            form.SoundTick(null, false);
            form.Cursor = Cursors.Default;
            Refresh();
        }

        /// <summary>
        /// Pauses the play loop and the videos, or goes on again: PlayForm calls it twice around
        /// a recorded frame.
        /// </summary>
        public void Pause()
        {
            paused = !paused;
            foreach (PlayItem item in led.page.Items)
            {
                MyMediaBox box = item.Ctrl as MyMediaBox;
                if (box != null)
                {
                    if (paused)
                        box.Pause();
                    else
                        box.Play();
                }
            }
            timer.Enabled = Playing && !paused;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            foreach (PlayItem item in led.page.Items.ToArray())
            {
                item.Tick();
            }
            form.Draw();
            string sound = MainForm.lspcfg.BgSound;
            form.SoundTick(string.IsNullOrEmpty(sound) ? null : sound, sound_start);
            sound_start = false;
        }
    }
}
