using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;

namespace CallaFen.Tests
{
    public class TextTests
    {
        static readonly string Long = string.Join("\n", Enumerable.Range(1, 30).Select(i =>
            i + string.Concat(Enumerable.Range(0, 12).Select(k => " " + new string((char)('a' + (i * 7 + k) % 26), 1 + (i + k) % 6)))));
        const string Words = "some long words that scroll across the screen one width at a time";

        // Starts the program with the items, hands the first PlayItem to the body, then closes the windows.
        static void Run(Action<PlayItem> body, params string[] items)
        {
            MainForm main = TestLed.Start(new LspConfig(), items);
            try { body(main.led_window.GetLED().page.Items[0]); }
            finally { main.led_window.Stop(); main.led_window.form.Dispose(); main.Dispose(); }
        }

        static string File(string ext, string text)
        {
            string fn = Path.Combine(Path.GetTempPath(), "texttests" + ext);
            System.IO.File.WriteAllText(fn, text);
            return fn;
        }

        // The frame's pixels (RGB), row by row.
        static unsafe int[] Pixels(GDIDC dc)
        {
            int[] p = new int[dc.Width * dc.Height];
            for (int i = 0; i < p.Length; ++i) p[i] = ((int*)dc.bmp_data)[i] & 0xFFFFFF;
            return p;
        }

        static bool Has(GDIDC dc, int rgb) { return Pixels(dc).Contains(rgb); }

        // True when columns x0..x1 of a and b are the same.
        static bool Same(int[] a, int[] b, int w, int x0, int x1)
        {
            for (int i = 0; i < a.Length; ++i) if (i % w >= x0 && i % w < x1 && a[i] != b[i]) return false;
            return true;
        }

        static bool Lit(int[] p, int w, int x0, int x1) { return !Same(p, new int[p.Length], w, x0, x1); }

        [Fact]
        public void LongTxtPlaysAsPagesAndTheLastReturnsToTheFirst()
        {
            Run(item => {
                ((EffectItem)item.Item).StayTime = "0";
                int[] first = Pixels(item.dc);
                Assert.True(Has(item.dc, 0xFFFFFF));
                int pages = 1;
                for (item.Tick(); !Pixels(item.dc).SequenceEqual(first); item.Tick()) ++pages;
                Assert.InRange(pages, 3, 30);
            }, File(".txt", Long));
        }

        [Fact]
        public void TextFontAndTextColorChangeATxtAtOnce()
        {
            Run(item => {
                TextFileItem f = (TextFileItem)item.Item;
                f.TextFont = "DejaVu Sans,20,Bold,#00FF00";
                Assert.True(Has(item.dc, 0x00FF00));
                Assert.Equal(20, ((MyTextBox)item.Ctrl).Font.Size);
                f.TextColor = Color.Red;
                Assert.True(Has(item.dc, 0xFF0000) && !Has(item.dc, 0x00FF00));
            }, File(".txt", Long));
        }

        [Fact]
        public void RtfKeepsItsOwnColours()
        {
            Run(item => {
                ((TextFileItem)item.Item).TextColor = Color.Blue;
                Assert.True(Has(item.dc, 0xFF0000) && Has(item.dc, 0x00FF00) && !Has(item.dc, 0x0000FF));
            }, File(".rtf", @"{\rtf1{\colortbl;\red255\green0\blue0;\red0\green255\blue0;}\cf1 red words \cf2 green words\par}"));
        }

        [Fact]
        public void TextColorRoundTripsThroughXml()
        {
            Run(item => {
                ((TextFileItem)item.Item).TextColor = Color.FromArgb(255, 128, 0);
                XmlSerializer xs = new XmlSerializer(typeof(FileItemBase));
                StringWriter sw = new StringWriter();
                xs.Serialize(sw, item.Item);
                TextFileItem back = (TextFileItem)xs.Deserialize(new StringReader(sw.ToString()));
                Assert.Equal(Color.FromArgb(255, 128, 0).ToArgb(), back.TextColor.ToArgb());
            }, File(".txt", Long));
        }

        [Fact]
        public void TextScrollsAScreenWidthAPage()
        {
            Run(item => {
                int w = item.Width;
                item.Tick();
                int[] second = Pixels(item.dc);
                item.Width = 2 * w;
                item.Load();
                int[] both = Pixels(item.dc);
                Assert.True(Lit(second, w, 0, w));
                for (int y = 0; y < item.Height; ++y)
                    for (int x = 0; x < w; ++x) Assert.Equal(second[y * w + x], both[y * 2 * w + w + x]);
            }, Words);
        }

        [Fact]
        public void SeamlessTextJoinsTheHeadToTheTail()
        {
            Run(item => {
                item.Width = 200;
                item.Load();
                item.Tick();
                Assert.Equal(BindItem.State.Looping, item.Item.state);
                Assert.True(Lit(Pixels(item.dc), 200, 150, 200));
            }, "seamless:" + Words.Substring(0, 40));
        }

        [Fact]
        public void KonggeCountsTrailingSpaces()
        {
            Run(item => {
                ((TextItemItem)item.Item).Kongge = true;
                item.Load();
                Assert.False(Lit(Pixels(item.dc), item.Width, 20, 100));
            }, "seamless:X" + new string(' ', 30));
        }

        [Fact]
        public void OutlineDrawsTheTextAsTallAsTheItem()
        {
            Run(item => {
                ((TextItemItem)item.Item).Outline = true;
                item.Load();
                int[] p = Pixels(item.dc);
                int rows = Enumerable.Range(0, item.Height).Count(y => p.Skip(y * item.Width).Take(item.Width).Any(c => c != 0));
                Assert.True(rows > item.Height / 3, rows + " rows");
            }, "Hello");
        }

        [Fact]
        public void AlignmentAndLineSpaceReachTheText()
        {
            Run(item => {
                MyTextBox box = (MyTextBox)item.Ctrl;
                box.AdjustAlignment((ushort)WinApi.PARAFORMAT2.TextAlign.PFA_RIGHT);
                item.SaveImage();
                Assert.False(Lit(Pixels(item.dc), item.Width, 0, 20));
                box.SetLineSpace(4);
                item.SaveImage();
                Assert.True(Lit(Pixels(item.dc), item.Width, 0, 20));
            }, File(".txt", "right"));
        }

        // Plays the item with the effect; gives the old page, the new page and the frame after each delay (ms).
        static int[][] Transition(PlayItem item, string name, string time, params int[] delays)
        {
            EffectItem e = (EffectItem)item.Item;
            e.StayTime = "0";
            e.EffectTime = time;
            e.EffectName = name;
            item.GetParent().Play();
            int[] old = Pixels(item.dc);
            item.Tick();
            GDIDC frame = new GDIDC();
            frame.CreateBitmap(item.Width, item.Height);
            int[][] p = new[] { old, Pixels(item.dc) }.Concat(delays.Select(d => {
                Thread.Sleep(d);
                item.Draw(frame);
                return Pixels(frame);
            })).ToArray();
            frame.Dispose();
            return p;
        }

        [Fact]
        public void EffectShowsTheNewPageOverEffectTime()
        {
            Run(item => {
                int w = item.Width;
                int[][] p = Transition(item, ZjStr.str_Eff_Zuocachu, "2", 1000, 1200);
                Assert.True(Same(p[2], p[1], w, 0, w / 3) && Same(p[2], p[0], w, w * 2 / 3, w));
                Assert.False(Same(p[2], p[1], w, 0, w));
                Assert.True(Same(p[3], p[1], w, 0, w));
            }, File(".txt", Long));
        }

        [Fact]
        public void RandomEffectPicksATransition()
        {
            Run(item => {
                int[][] p = Transition(item, ZjStr.str_Eff_Suiji, "2", 1000);
                Assert.False(p[2].SequenceEqual(p[0]) || p[2].SequenceEqual(p[1]));
            }, File(".txt", Long));
        }

        [Fact]
        public void NonNumberEffectTimeCountsAsOneSecond()
        {
            Run(item => {
                int[][] p = Transition(item, ZjStr.str_Eff_Shangfeiru, "abc", 500, 700);
                Assert.False(p[2].SequenceEqual(p[1]));
                Assert.True(p[3].SequenceEqual(p[1]));
            }, File(".txt", Long));
        }

        // Adds the control to the item's form and binds its property to the item's.
        static T Bind<T>(PlayItem item, T c, string prop, object to, string member) where T : Control
        {
            item.GetParent().form.Controls.Add(c);
            c.DataBindings.Add(prop, to, member);
            return c;
        }

        [Fact]
        public void LyTextBoxWritesEffectTimeButNotEmptyText()
        {
            Run(item => {
                LyTextBox box = Bind(item, new LyTextBox(), "Text", item.Item, "EffectTime");
                box.Text = "2";
                box.Text = "";
                Assert.Equal("2", ((EffectItem)item.Item).EffectTime);
            }, File(".txt", Long));
        }

        [Fact]
        public void NumericTextBoxStayTimeTurnsThePages()
        {
            Run(item => {
                Bind(item, new NumericTextBox(), "Text", item.Item, "StayTime").Text = "0";
                int[] first = Pixels(item.dc);
                item.Tick();
                Assert.False(Pixels(item.dc).SequenceEqual(first));
            }, File(".txt", Long));
        }

        [Fact]
        public void MyEditBoxWritesEffectName()
        {
            Run(item => {
                Bind(item, new MyEditBox(), "Text", item.Item, "EffectName").Text = ZjStr.str_Eff_Shangcachu;
                Assert.Equal(ZjStr.str_Eff_Shangcachu, ((EffectItem)item.Item).EffectName);
            }, File(".txt", Long));
        }

        [Fact]
        public void MyComboBoxWritesEffectName()
        {
            Run(item => {
                MyComboBox box = new MyComboBox();
                box.Items.AddRange(new object[] { ZjStr.str_Null, ZjStr.str_Eff_Zuofeiru });
                Bind(item, box, "SelectedItem", item.Item, "EffectName").SelectedIndex = 1;
                Assert.Equal(ZjStr.str_Eff_Zuofeiru, ((EffectItem)item.Item).EffectName);
            }, File(".txt", Long));
        }

        [Fact]
        public void MyCheckBoxTurnsSeamlessOn()
        {
            Run(item => {
                Bind(item, new MyCheckBox(), "Checked", item.Item, "NoSpace").Checked = true;
                item.Load();
                Assert.True(((MyTextBox)item.Ctrl).bNoSpace);
            }, Words);
        }
    }
}
