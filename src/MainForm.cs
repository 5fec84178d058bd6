using System;
using System.Drawing;
using System.Windows.Forms;

namespace CallaFen
{
    /// <summary>
    /// The main window: Play/Stop, Record and the background sound's position, beside the LED
    /// window it owns.
    /// </summary>
    public class MainForm : Form
    {
        public static LspConfig lspcfg = new LspConfig();
        public static bool bRecing;
        /// <summary>
        /// How far a paused video is moved on for each recorded frame, in 100 ns units: one
        /// frame of the 40 ms play loop.
        /// </summary>
        public static long pauseTime = 400000;

        public enum MyMainState
        {
            msNormal,
            msLEDSet
        }

        public MyMainState iMyMainStatu = MyMainState.msNormal;
        public Net net;
        public bool appFocus;
        public string myPattern;
        public int CAP_WIDTH;
        public int CAP_HEIGHT;
        public LEDWindow led_window;

        private Button btnPlay = new Button();
        private CheckBox chkRecord = new CheckBox();
        private Label lblSound = new Label();

        public MainForm()
        {
            Text = "CallaFen";
            ClientSize = new Size(300, 70);
            StartPosition = FormStartPosition.Manual;
            Location = new Point(lspcfg.LedLeft, 40);
            btnPlay.Text = "播放";
            btnPlay.SetBounds(10, 10, 80, 26);
            btnPlay.Click += new EventHandler(btnPlay_Click);
            chkRecord.Text = "录像";
            chkRecord.SetBounds(100, 10, 80, 26);
            chkRecord.CheckedChanged += new EventHandler(chkRecord_CheckedChanged);
            lblSound.SetBounds(10, 42, 280, 20);
            Controls.AddRange(new Control[] { btnPlay, chkRecord, lblSound });
            SetSoundPosition(0, 0);

            myPattern = lspcfg.Pattern;
            CAP_WIDTH = lspcfg.HubWidth;
            CAP_HEIGHT = lspcfg.HubHeight;
            if (lspcfg.EnableNetSend)
            {
                net = new Net(lspcfg);
            }
            led_window = new LEDWindow(this, lspcfg);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            led_window.form.Show();
            AdjustMyPosition(led_window.form);
        }

        /// <summary>
        /// The first frame is drawn once the windows are on the screen, so a screen copy sees them.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Application.DoEvents();
            led_window.Refresh();
        }

        private void btnPlay_Click(object sender, EventArgs e)
        {
            if (led_window.Playing)
            {
                led_window.Stop();
                btnPlay.Text = "播放";
            }
            else
            {
                led_window.Play();
                btnPlay.Text = "停止";
            }
        }

        private void chkRecord_CheckedChanged(object sender, EventArgs e)
        {
            bRecing = chkRecord.Checked;
        }

        /// <summary>
        /// Shows the background sound's length and position, in seconds.
        /// </summary>
        public void SetSoundPosition(double duration, double position)
        {
            lblSound.Text = string.Format("{0:0.0} / {1:0.0}", position, duration);
        }

        /// <summary>
        /// Moves the main window off the LED window when the two overlap.
        /// </summary>
        public void AdjustMyPosition(PlayForm form)
        {
            if (Bounds.IntersectsWith(form.Bounds))
            {
                Top = Math.Max(0, form.Top - Height);
                if (Bounds.IntersectsWith(form.Bounds))
                {
                    Top = form.Bottom;
                }
            }
        }
    }
}
