// A plain stand-in for the PowerPoint interop (Microsoft.Office.Interop.PowerPoint, and the one Office
// core enum it takes) on machines without PowerPoint. Its slide show is a window (a WinForms Form):
// a .pptx (a zip) has as many slides as it has ppt/slides/slideN.xml entries, a file it cannot read
// as a zip has one. The show advances the slides by their transition's time (or by a click or key
// when AdvanceOnTime is off) and raises SlideShowBegin and SlideShowEnd on the thread that ran it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpEntryEffect
    {
        ppEffectMixed = -2,
        ppEffectNone = 0,
        ppEffectRandom = 513,
    }

    public delegate void EApplication_SlideShowBeginEventHandler(SlideShowWindow Wn);
    public delegate void EApplication_SlideShowEndEventHandler(Presentation Pres);

    public class Application
    {
        public Application()
        {
            Presentations = new Presentations(this);
            Assistant = new Assistant();
        }

        public string Version
        {
            // A fixed "16.0" in this stub, unlike PowerPoint, which gives the version of the copy
            // that is installed.
            get { return "16.0"; }
        }

        public Presentations Presentations { get; private set; }
        public Assistant Assistant { get; private set; }

        public event EApplication_SlideShowBeginEventHandler SlideShowBegin;
        public event EApplication_SlideShowEndEventHandler SlideShowEnd;

        internal void OnSlideShowBegin(SlideShowWindow wn)
        {
            if (SlideShowBegin != null)
                SlideShowBegin(wn);
        }

        internal void OnSlideShowEnd(Presentation pres)
        {
            if (SlideShowEnd != null)
                SlideShowEnd(pres);
        }

        public void Quit()
        {
            for (int i = Presentations.Count; i >= 1; --i)
                Presentations[i].Close();
        }
    }

    public class Assistant
    {
        public bool On { get; set; }
        public bool Visible { get; set; }
    }

    public class Presentations
    {
        private readonly Application app;
        internal readonly List<Presentation> list = new List<Presentation>();

        internal Presentations(Application app)
        {
            this.app = app;
        }

        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>1-based, as in PowerPoint.</summary>
        public Presentation this[int index]
        {
            get { return list[index - 1]; }
        }

        public Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse,
            MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            // A missing file throws FileNotFoundException here, where the PowerPoint interop
            // reports a failed open as a COMException.
            if (!File.Exists(FileName))
                throw new FileNotFoundException("PowerPoint could not open the file.", FileName);
            Presentation pres = new Presentation(app, FileName, CountSlides(FileName));
            list.Add(pres);
            return pres;
        }

        private static int CountSlides(string path)
        {
            try
            {
                using (ZipArchive zip = new ZipArchive(File.OpenRead(path)))
                {
                    int n = 0;
                    foreach (ZipArchiveEntry e in zip.Entries)
                    {
                        if (Regex.IsMatch(e.FullName, @"^ppt/slides/slide\d+\.xml$"))
                            ++n;
                    }
                    return n;
                }
            }
            catch (InvalidDataException)
            {
                return 1;
            }
        }
    }

    public class Presentation
    {
        internal readonly Application app;
        internal SlideShowWindow show;

        internal Presentation(Application app, string path, int slideCount)
        {
            this.app = app;
            FullName = Path.GetFullPath(path);
            Slides = new Slides(slideCount);
            SlideShowSettings = new SlideShowSettings(this);
        }

        internal string FullName { get; private set; }
        public Slides Slides { get; private set; }
        public SlideShowSettings SlideShowSettings { get; private set; }

        /// <summary>Closing a presentation also ends its show.</summary>
        public void Close()
        {
            if (show != null)
                show.View.Exit();
            app.Presentations.list.Remove(this);
        }
    }

    public class Slides
    {
        internal readonly List<Slide> list = new List<Slide>();

        internal Slides(int count)
        {
            for (int i = 0; i < count; ++i)
                list.Add(new Slide());
        }

        /// <summary>All the slides.</summary>
        public SlideRange Range()
        {
            return new SlideRange(list);
        }
    }

    public class Slide
    {
        internal Slide()
        {
            SlideShowTransition = new SlideShowTransition(null);
        }

        public SlideShowTransition SlideShowTransition { get; private set; }
    }

    public class SlideRange
    {
        private readonly List<Slide> slides;

        internal SlideRange(List<Slide> slides)
        {
            this.slides = slides;
        }

        /// <summary>What is set on it is set on each slide of the range.</summary>
        public SlideShowTransition SlideShowTransition
        {
            // Reading from this object gives the defaults (msoFalse, 0, ppEffectNone) and not the
            // values the slides hold, unlike PowerPoint, which gives their common value; only
            // setting reaches the slides.
            get { return new SlideShowTransition(slides); }
        }
    }

    public class SlideShowTransition
    {
        private readonly List<Slide> range;
        private MsoTriState advanceOnTime = MsoTriState.msoFalse;
        private float advanceTime;
        private PpEntryEffect entryEffect = PpEntryEffect.ppEffectNone;

        internal SlideShowTransition(List<Slide> range)
        {
            this.range = range;
        }

        public MsoTriState AdvanceOnTime
        {
            get { return advanceOnTime; }
            set
            {
                advanceOnTime = value;
                if (range != null)
                    foreach (Slide s in range)
                        s.SlideShowTransition.AdvanceOnTime = value;
            }
        }

        /// <summary>Seconds.</summary>
        public float AdvanceTime
        {
            get { return advanceTime; }
            set
            {
                advanceTime = value;
                if (range != null)
                    foreach (Slide s in range)
                        s.SlideShowTransition.AdvanceTime = value;
            }
        }

        public PpEntryEffect EntryEffect
        {
            get { return entryEffect; }
            set
            {
                entryEffect = value;
                if (range != null)
                    foreach (Slide s in range)
                        s.SlideShowTransition.EntryEffect = value;
            }
        }
    }

    public class SlideShowSettings
    {
        private readonly Presentation pres;

        internal SlideShowSettings(Presentation pres)
        {
            this.pres = pres;
        }

        /// <summary>
        /// Shows the first slide in a window of its own and raises SlideShowBegin.
        /// </summary>
        public SlideShowWindow Run()
        {
            SlideShowWindow wn = new SlideShowWindow(pres);
            pres.show = wn;
            wn.form.Show();
            pres.app.OnSlideShowBegin(wn);
            wn.View.GotoSlide(1);
            return wn;
        }
    }

    public class SlideShowWindow
    {
        internal readonly ShowForm form;

        internal SlideShowWindow(Presentation pres)
        {
            Presentation = pres;
            form = new ShowForm();
            View = new SlideShowView(this);
            form.FormClosed += delegate { View.Exit(); };
        }

        public Presentation Presentation { get; private set; }
        public SlideShowView View { get; private set; }

        public int HWND
        {
            get { return form.Handle.ToInt32(); }
        }

        public float Width
        {
            get { return form.Width; }
            // Pixels of the form in this stub, where PowerPoint measures the slide show window in
            // points.
            set { form.Width = (int)value; }
        }

        public float Height
        {
            get { return form.Height; }
            set { form.Height = (int)value; }
        }

        internal class ShowForm : Form
        {
            public string text = "";

            public ShowForm()
            {
                FormBorderStyle = FormBorderStyle.None;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                Bounds = Screen.PrimaryScreen.Bounds;
                BackColor = Color.White;
                ForeColor = Color.Black;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                TextRenderer.DrawText(e.Graphics, text, Font, ClientRectangle, ForeColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
            }
        }
    }

    public class SlideShowView
    {
        private readonly SlideShowWindow wn;
        private readonly Timer timer = new Timer();
        private bool running = true;

        internal SlideShowView(SlideShowWindow wn)
        {
            this.wn = wn;
            timer.Tick += delegate { Next(); };
            wn.form.MouseClick += delegate { Next(); };
            wn.form.KeyDown += delegate { Next(); };
        }

        /// <summary>1-based number of the slide shown.</summary>
        private int CurrentShowPosition;

        /// <summary>
        /// Shows that slide and, when its transition advances on time, waits its time for the next one.
        /// Past the last slide the show ends.
        /// </summary>
        internal void GotoSlide(int index)
        {
            timer.Stop();
            if (!running)
                return;
            List<Slide> slides = wn.Presentation.Slides.list;
            if (index > slides.Count)
            {
                Exit();
                return;
            }
            CurrentShowPosition = index;
            // The window shows only the file name and the slide's number out of the count, not the
            // content of the slide as PowerPoint does.
            wn.form.text = string.Format("{0}\n{1} / {2}", Path.GetFileName(wn.Presentation.FullName), index, slides.Count);
            wn.form.Invalidate();
            SlideShowTransition t = slides[index - 1].SlideShowTransition;
            if (t.AdvanceOnTime == MsoTriState.msoTrue)
            {
                timer.Interval = Math.Max(1, (int)(t.AdvanceTime * 1000));
                timer.Start();
            }
        }

        internal void Next()
        {
            GotoSlide(CurrentShowPosition + 1);
        }

        /// <summary>Ends the show: closes its window and raises SlideShowEnd.</summary>
        public void Exit()
        {
            if (!running)
                return;
            running = false;
            timer.Stop();
            timer.Dispose();
            wn.Presentation.show = null;
            wn.form.Close();
            wn.Presentation.app.OnSlideShowEnd(wn.Presentation);
        }
    }
}
