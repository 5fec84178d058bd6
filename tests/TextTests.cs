/*
 * Checks how text items render and turn pages, by driving them directly instead of through timers.
 * Run starts the program with a file path or a literal text and gives the body the first page
 * item. The tests change the item's properties and call Tick, Load, SaveImage or Draw. They then
 * read the bitmap through Pixels and compare whole frames, or column ranges through Same and Lit.
 * Transition samples a page-turn effect over time, and Bind wires custom WinForms controls to item
 * members so the tests can check that the controls write them.
 */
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
        const string Words = "some long words that scroll across the screen one width at a time";

        // Starts the program with the item, hands its PlayItem to the body, then closes the windows.
        static void Run(string arg, Action<PlayItem> body)
        {
            MainForm main = TestLed.Start(new LspConfig(), arg);
            // The finally block closes the windows even when an assertion in the body throws.
            try { body(main.led_window.GetLED().page.Items[0]); }
            finally { main.led_window.Stop(); main.led_window.form.Close(); main.Dispose(); }
        }

        static string File(string ext, string text)
        {
            // Every call with the same extension overwrites the same temp file.
            string fn = Path.Combine(Path.GetTempPath(), "texttests" + ext);
            System.IO.File.WriteAllText(fn, text);
            return fn;
        }

        // 30 lines of words that differ from line to line.
        static string Txt() => File(".txt", string.Join("\n", Enumerable.Range(1, 30).Select(i =>
            string.Join(" ", Enumerable.Range(i, 12).Select(k => new string((char)('a' + k * 7 % 26), 1 + k % 6))))));

        /// <summary>
        /// Casts the item's model to EffectItem, which carries StayTime, EffectTime and EffectName.
        /// </summary>
        static EffectItem E(PlayItem item) => (EffectItem)item.Item;

        /// <summary>
        /// Reads bmp_data as Width*Height 32-bit pixels in row order and drops the top byte, so
        /// only 0xRRGGBB is compared.
        /// </summary>
        static unsafe int[] Pixels(GDIDC dc) => Enumerable.Range(0, dc.Width * dc.Height).Select(i => ((int*)dc.bmp_data)[i] & 0xFFFFFF).ToArray();

        // True when columns x0..x1 of a and b (w wide) are the same.
        static bool Same(int[] a, int[] b, int w, int x0, int x1) => Enumerable.Range(0, a.Length).All(i => i % w < x0 || i % w >= x1 || a[i] == b[i]);

        /// <summary>
        /// Compares with an all-black frame, so it is true when any pixel in columns x0 to x1-1 is
        /// not 0.
        /// </summary>
        static bool Lit(int[] p, int w, int x0, int x1) => !Same(p, new int[p.Length], w, x0, x1);

        [Fact]
        public void LongTxtPlaysAsPagesAndTheLastReturnsToTheFirst()
        {
            Run(Txt(), item => {
                E(item).StayTime = "0";
                int[] first = Pixels(item.dc);
                int pages = 1;
                // Each Tick that does not reproduce the first frame counts another page. The loop
                // ends when the first page shows again.
                for (item.Tick(); !Pixels(item.dc).SequenceEqual(first); item.Tick()) ++pages;
                Assert.InRange(pages, 3, 30);
            });
        }

        [Fact]
        public void TextFontAndTextColorChangeATxtAtOnce()
        {
            Run(Txt(), item => {
                TextFileItem f = (TextFileItem)item.Item;
                f.TextFont = "DejaVu Sans,20,Bold,#00FF00";
                // Setting TextFont redraws at once without Load: its last field's colour appears,
                // and its size reaches the control's font.
                Assert.Contains(0x00FF00, Pixels(item.dc));
                Assert.Equal(20, item.Ctrl.Font.Size);
                f.TextColor = Color.Red;
                Assert.Contains(0xFF0000, Pixels(item.dc));
                // TextColor then replaces the font's colour entirely.
                Assert.DoesNotContain(0x00FF00, Pixels(item.dc));
            });
        }

        [Fact]
        public void RtfKeepsItsOwnColoursAndFonts()
        {
            // The colour table gives \cf1 red and \cf2 green, at two sizes.
            Run(File(".rtf", @"{\rtf1{\colortbl;\red255\green0\blue0;\red0\green255\blue0;}\fs16\cf1 red \fs40\cf2 green\par}"), item => {
                TextFileItem f = (TextFileItem)item.Item;
                f.TextColor = Color.Blue;
                int[] p = Pixels(item.dc);
                // The RTF's own red and green stay, and the blue TextColor never appears.
                Assert.True(p.Contains(0xFF0000) && p.Contains(0x00FF00) && !p.Contains(0x0000FF));
                f.TextFont = "DejaVu Sans,20,Bold,#0000FF";
                // A new TextFont leaves the RTF frame pixel for pixel unchanged.
                Assert.Equal(p, Pixels(item.dc));
            });
        }

        [Fact]
        public void TextColorRoundTripsThroughXml()
        {
            Run(Txt(), item => {
                Color c = Color.FromArgb(255, 128, 0);
                ((TextFileItem)item.Item).TextColor = c;
                XmlSerializer xs = new XmlSerializer(typeof(FileItemBase));
                StringWriter sw = new StringWriter();
                xs.Serialize(sw, item.Item);
                // The check compares ToArgb because Color equality also compares names and kinds,
                // not only the colour value.
                Assert.Equal(c.ToArgb(), ((TextFileItem)xs.Deserialize(new StringReader(sw.ToString()))).TextColor.ToArgb());
            });
        }

        [Fact]
        public void TextScrollsAScreenWidthAPage()
        {
            Run(Words, item => {
                int w = item.Width, h = item.Height;
                item.Tick();
                int[] second = Pixels(item.dc);
                // The second page must have ink anywhere across its width.
                Assert.True(Lit(second, w, 0, w));
                item.Width = 2 * w;
                item.Load();
                int[] both = Pixels(item.dc);
                // Row y, column x of the old w-wide page must equal column w+x of the 2w-wide
                // first frame, e.g. w=100, i=250 gives y=2, x=50 and index 550. One page is one
                // screen width of text.
                Assert.True(Enumerable.Range(0, w * h).All(i => second[i] == both[i / w * 2 * w + w + i % w]));
            });
        }

        [Fact]
        public void NoBlankPageBeforeTheTextStartsAgain()
        {
            Run(Words, item => {
                // NextPage returns true when the text starts again. Every page rendered before
                // that must have ink.
                for (MyTextBox box = (MyTextBox)item.Ctrl; !box.NextPage(); )
                {
                    item.SaveImage();
                    Assert.True(Lit(Pixels(item.dc), item.Width, 0, item.Width));
                }
            });
        }

        [Fact]
        public void SeamlessTextJoinsTheHeadToTheTail()
        {
            Run("seamless:" + Words.Substring(0, 40), item => {
                item.Width = 200;
                item.Load();
                item.Tick();
                Assert.Equal(BindItem.State.Looping, item.Item.state);
                // After one Tick at width 200 the item is Looping and the last 50 columns are lit,
                // so the text's head follows its tail there.
                Assert.True(Lit(Pixels(item.dc), 200, 150, 200));
            });
        }

        [Fact]
        public void KonggeCountsTrailingSpaces()
        {
            Run("seamless:X" + new string(' ', 30), item => {
                ((TextItemItem)item.Item).Kongge = true;
                item.Load();
                // With Kongge on, the 30 trailing spaces after X keep columns 20 to 99 black.
                Assert.False(Lit(Pixels(item.dc), item.Width, 20, 100));
            });
        }

        [Fact]
        public void OutlineDrawsTheTextAtItsFontSize()
        {
            Run("Hello", item => {
                int w = item.Width;
                // Counts the rows that hold any non-black pixel, a measure of the drawn text's
                // height.
                Func<int> rows = () => { int[] p = Pixels(item.dc); return Enumerable.Range(0, item.Height).Count(y => Enumerable.Range(0, w).Any(x => p[y * w + x] != 0)); };
                int plain = rows();
                ((TextItemItem)item.Item).Outline = true;
                item.Load();
                // The outline may change the height by only two rows either way.
                Assert.InRange(rows(), plain - 2, plain + 2);
            });
        }

        [Fact]
        public void AlignmentAndLineSpaceReachTheText()
        {
            Run(File(".txt", "right"), item => {
                MyTextBox box = (MyTextBox)item.Ctrl;
                box.AdjustAlignment((ushort)WinApi.PARAFORMAT2.TextAlign.PFA_RIGHT);
                item.SaveImage();
                // Right alignment leaves the first 20 columns of the short word black.
                Assert.False(Lit(Pixels(item.dc), item.Width, 0, 20));
                box.SetLineSpace(4); // justified, which Mono shows left
                item.SaveImage();
                Assert.True(Lit(Pixels(item.dc), item.Width, 0, 20));
            });
        }

        // Plays the item with the effect and turns a page: the old page, the new one, and the frame after each delay (ms).
        static int[][] Transition(PlayItem item, string name, string time, params int[] delays)
        {
            // StayTime 0 lets the next Tick turn the page at once.
            E(item).StayTime = "0";
            E(item).EffectTime = time;
            E(item).EffectName = name;
            item.GetParent().Play();
            int[] old = Pixels(item.dc);
            item.Tick();
            GDIDC frame = new GDIDC();
            frame.CreateBitmap(item.Width, item.Height);
            // The result is old page, new page, then one frame per delay. The sleeps run in
            // sequence, so delays 1000 and 1200 sample about 1.0 s and 2.2 s after the Tick.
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
            Run(Txt(), item => {
                int w = item.Width;
                int[][] p = Transition(item, ZjStr.str_Eff_Zuocachu, "2", 1000, 1200);
                // EffectTime is in seconds. Halfway through 2 s, the left third already shows the
                // new page and the right third the old one, but the frame is not the whole new
                // page.
                Assert.True(Same(p[2], p[1], w, 0, w / 3) && Same(p[2], p[0], w, w * 2 / 3, w) && !Same(p[2], p[1], w, 0, w));
                // After 2.2 s the effect has finished and the frame is the new page.
                Assert.Equal(p[1], p[3]);
            });
        }

        [Fact]
        public void RandomEffectPicksATransition()
        {
            Run(Txt(), item => {
                int[][] p = Transition(item, ZjStr.str_Eff_Suiji, "2", 1000);
                // Midway, the frame is neither the old nor the new page, so some transition is
                // running.
                Assert.False(p[2].SequenceEqual(p[0]) || p[2].SequenceEqual(p[1]));
            });
        }

        [Fact]
        public void NonNumberEffectTimeCountsAsOneSecond()
        {
            Run(Txt(), item => {
                int[][] p = Transition(item, ZjStr.str_Eff_Shangfeiru, "abc", 500, 700);
                Assert.NotEqual(p[1], p[2]);
                // With "abc", the frame still differs at 0.5 s and matches the new page by 1.2 s,
                // which fits one second.
                Assert.Equal(p[1], p[3]);
            });
        }

        // Adds the control to the item's form and binds its property to the item's member.
        static T Bind<T>(PlayItem item, T c, string prop, string member) where T : Control
        {
            // Adding the control to a form gives it the form's BindingContext, which the binding
            // needs to move values.
            item.GetParent().form.Controls.Add(c);
            c.DataBindings.Add(prop, item.Item, member);
            return c;
        }

        [Fact]
        public void LyTextBoxWritesEffectTimeButNotEmptyText()
        {
            Run(Txt(), item => {
                LyTextBox box = Bind(item, new LyTextBox(), "Text", "EffectTime");
                box.Text = "2";
                box.Text = "";
                // Clearing the box does not overwrite the "2" it wrote before.
                Assert.Equal("2", E(item).EffectTime);
            });
        }

        [Fact]
        public void NumericTextBoxStayTimeTurnsThePages()
        {
            Run(Txt(), item => {
                Bind(item, new NumericTextBox(), "Text", "StayTime").Text = "0";
                int[] first = Pixels(item.dc);
                item.Tick();
                // The bound StayTime of 0 lets one Tick change the page.
                Assert.NotEqual(first, Pixels(item.dc));
            });
        }

        [Fact]
        public void MyEditBoxWritesEffectName()
        {
            Run(Txt(), item => {
                Bind(item, new MyEditBox(), "Text", "EffectName").Text = ZjStr.str_Eff_Shangcachu;
                Assert.Equal(ZjStr.str_Eff_Shangcachu, E(item).EffectName);
            });
        }

        [Fact]
        public void MyComboBoxWritesEffectName()
        {
            Run(Txt(), item => {
                MyComboBox box = new MyComboBox();
                box.Items.AddRange(new object[] { ZjStr.str_Null, ZjStr.str_Eff_Zuofeiru });
                // SelectedIndex 1 selects str_Eff_Zuofeiru, and the binding writes it into
                // EffectName.
                Bind(item, box, "SelectedItem", "EffectName").SelectedIndex = 1;
                Assert.Equal(ZjStr.str_Eff_Zuofeiru, E(item).EffectName);
            });
        }

        [Fact]
        public void MyCheckBoxTurnsSeamlessOn()
        {
            Run(Words, item => {
                Bind(item, new MyCheckBox(), "Checked", "NoSpace").Checked = true;
                item.Load();
                // NoSpace written through the check box reaches the text box's bNoSpace after
                // Load.
                Assert.True(((MyTextBox)item.Ctrl).bNoSpace);
            });
        }
    }
}
