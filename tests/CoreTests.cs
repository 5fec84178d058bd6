/*
 * Drives the main LED window end to end. Each test starts the program through TestLed.Start with a
 * config and item arguments, keeps it in main_form, and operates the PlayForm directly through
 * MyDown, MyMove, MyUp, menu clicks, and Play and Stop. Results are read back by rendering a frame
 * with Draw, saving gdi_dc to a PNG in a temp folder, and then checking single pixels or counting
 * pixels with a bright green channel. The expected rectangles show a default LED of 256x128. xUnit
 * creates a new instance for each test, so the constructor makes the folder and Dispose stops
 * playback and closes the form after every test.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CallaFen.Tests
{
    public class CoreTests : IDisposable
    {
        /// <summary>
        /// Each test assigns this with TestLed.Start, and Dispose reads it.
        /// </summary>
        MainForm main_form;
        /// <summary>
        /// One shared folder for the text files and saved frames; files in it are overwritten on
        /// each use and never deleted.
        /// </summary>
        string dir = Path.Combine(Path.GetTempPath(), "callafen-core");

        PlayForm Form { get { return main_form.led_window.form; } }
        PlayItem Item(int i) { return Form.page.Items[i]; }

        public CoreTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Stop is called only while playing, before the form is closed and disposed.
            if (main_form.led_window.Playing)
                main_form.led_window.Stop();
            Form.Close(); // FormClosing removes its message filter; Dispose alone leaves it for the next test
            main_form.Dispose();
        }

        /// <summary>
        /// Returns the full path, which the tests pass to TestLed.Start as an item argument.
        /// </summary>
        string TextFile(string name, string text)
        {
            string fn = Path.Combine(dir, name);
            File.WriteAllText(fn, text);
            return fn;
        }

        /// <summary>
        /// Draw renders the page into gdi_dc, which is then saved. The loaded bitmap is copied so
        /// the using releases the file, and the next call can overwrite frame.png.
        /// </summary>
        Bitmap Frame()
        {
            string fn = Path.Combine(dir, "frame.png");
            Form.Draw();
            Form.gdi_dc.SaveToFile(fn);
            using (Bitmap bmp = new Bitmap(fn))
                return new Bitmap(bmp);
        }

        /// <summary>
        /// Counts pixels in r whose green byte is above 128. Pure red, with a green of 0, never
        /// counts, so an item's red outline does not add to the total.
        /// </summary>
        static int Lit(Bitmap bmp, Rectangle r)
        {
            int n = 0;
            for (int y = r.Top; y < r.Bottom; ++y)
                for (int x = r.Left; x < r.Right; ++x)
                    if (bmp.GetPixel(x, y).G > 128) ++n;
            return n;
        }

        /// <summary>
        /// Looks up a private ToolStripMenuItem field of PlayForm by its name through reflection
        /// and clicks it, running the same handler as a user's click. A name that matches no field
        /// gives null and a NullReferenceException.
        /// </summary>
        void Menu(string name)
        {
            FieldInfo f = typeof(PlayForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
            ((ToolStripMenuItem)f.GetValue(Form)).PerformClick();
        }

        /// <summary>
        /// Runs the message loop for ms milliseconds by Stopwatch, sleeping 5 ms between passes.
        /// </summary>
        static void Pump(int ms)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
        }

        [Fact]
        public void StartTilesTheItemsAndDrawsEachIntoTheFrame()
        {
            // Copies lsppro6.bmp from the test output into the application's startup folder,
            // overwriting any older copy, before the program starts.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lsppro6.bmp"), Path.Combine(Application.StartupPath, "lsppro6.bmp"), true);
            // Three arguments give three items: a text file becomes a TextFileItem and a plain
            // string becomes a TextItemItem.
            main_form = TestLed.Start(new LspConfig(), TextFile("a.txt", "AAAA"), TextFile("b.txt", "BBBB"), "Hello");

            Assert.Equal(3, Form.page.Items.Count);
            Assert.IsType<TextFileItem>(Item(0).Item);
            Assert.IsType<TextItemItem>(Item(2).Item);
            Bitmap frame = Frame();
            for (int i = 0; i < 3; ++i)
            {
                // The items are stacked full width, each 42 high at top 42*i, since 128/3 rounds
                // down to 42. The checked area is 2 pixels inside each item, and more than 10 lit
                // pixels there counts as text drawn.
                Assert.Equal(new Rectangle(0, 42 * i, 256, 42), new Rectangle(Item(i).Left, Item(i).Top, Item(i).Width, Item(i).Height));
                Assert.True(Lit(frame, new Rectangle(2, 42 * i + 2, 250, 38)) > 10, "item " + i + " has no text in the frame");
            }
            // One paint leaves the frame out after ClearScreen; the next shows it (the first item's outline) again.
            Form.ClearScreen();
            Form.Refresh();
            Pump(100);
            // Copies the single screen pixel at the form's top-left corner. Item 0 starts at 0,0,
            // so red there is its outline, back after the second paint.
            using (Bitmap b = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(b))
                    g.CopyFromScreen(Form.Left, Form.Top, 0, 0, new Size(1, 1));
                Assert.Equal(Color.Red.ToArgb(), b.GetPixel(0, 0).ToArgb());
            }

            // Where no item covers the LED, the texture shows with the LED's name at the corners and the centre.
            Form.page.Items.Clear();
            frame = Frame();
            // The 40x20 boxes sit at the four corners of 256x128 (216 = 256-40, 108 = 128-20) and
            // at the centre (108 = 128-20, 54 = 64-10).
            foreach (Point p in new[] { new Point(0, 0), new Point(216, 0), new Point(0, 108), new Point(216, 108), new Point(108, 54) })
                Assert.True(Lit(frame, new Rectangle(p, new Size(40, 20))) > 10, "no name at " + p);
            // Both tile commands run with no items on the page; any exception would fail the test.
            Menu("水平平铺Menu");
            Menu("垂直平铺Menu");
        }

        [Fact]
        public void ClickSelectsDragMovesAndHandlesResizeInsideTheLed()
        {
            // The single argument gives one item starting at 0,0, which the drag below relies on.
            // Shrinking it to 100x40 leaves room to move it.
            main_form = TestLed.Start(new LspConfig(), "x");
            PlayItem item = Item(0);
            item.Width = 100;
            item.Height = 40;

            // A click inside the item selects it, and its handles are drawn white at the middle of
            // the right edge (100,20) and of the bottom edge (50,40).
            Form.MyDown(new Point(50, 20));
            Form.MyUp(new Point(50, 20));
            Bitmap frame = Frame();
            Assert.Equal(Color.White.ToArgb(), frame.GetPixel(100, 20).ToArgb());   // right-middle handle
            Assert.Equal(Color.White.ToArgb(), frame.GetPixel(50, 40).ToArgb());    // bottom-middle handle

            // Dragging by 20,10 moves the item from 0,0 to 20,10.
            Form.MyDown(new Point(50, 20));
            Form.MyMove(new Point(70, 30));
            Form.MyUp(new Point(70, 30));
            Assert.Equal(new Point(20, 10), new Point(item.Left, item.Top));

            // A drag of 400,300 would put the item at 420,310; it is held inside the LED instead,
            // at 256-100 = 156 and 128-40 = 88.
            Form.MyDown(new Point(70, 30));
            Form.MyMove(new Point(470, 330));
            Form.MyUp(new Point(470, 330));
            Assert.Equal(new Rectangle(156, 88, 100, 40), new Rectangle(item.Left, item.Top, item.Width, item.Height));

            // Pulling the top-left handle by -10,-10 moves that corner while the bottom-right
            // stays at 256,128, so the item becomes 110x50.
            Form.MyDown(new Point(156, 88));                                          // top-left handle
            Form.MyMove(new Point(146, 78));
            Form.MyUp(new Point(146, 78));
            Assert.Equal(new Rectangle(146, 78, 110, 50), new Rectangle(item.Left, item.Top, item.Width, item.Height));
        }

        [Fact]
        public void UnlockedLedEdgeResizesAndInsideMovesTheWindow()
        {
            // The item shrinks to 50x20, so the points pressed below hit the LED itself, not the
            // item.
            main_form = TestLed.Start(new LspConfig(), "x");
            Item(0).Width = 50;
            Item(0).Height = 20;
            LEDWindow led = main_form.led_window;
            int left = Form.Left;

            // Pressing at x 255, the right edge of the 256-wide LED, and dragging 20 right widens
            // both the LEDWindow and its form to 276.
            Form.MyDown(new Point(255, 60));
            Form.MyMove(new Point(275, 60));
            Form.MyUp(new Point(275, 60));
            Assert.Equal(276, led.Width);
            Assert.Equal(276, Form.Width);

            // Pressing away from the edge and the item drags the whole window; only the 30-pixel
            // horizontal shift is checked.
            Form.MyDown(new Point(100, 100));
            Form.MyMove(new Point(130, 110));
            Form.MyUp(new Point(130, 110));
            Assert.Equal(left + 30, led.Left);

            // Once Locked is set, the same drag on the new right edge at 275 leaves the width at
            // 276.
            led.Locked = true;
            Form.MyDown(new Point(275, 60));
            Form.MyMove(new Point(295, 60));
            Form.MyUp(new Point(295, 60));
            Assert.Equal(276, led.Width);
        }

        [Fact]
        public void MenuPlacesSizesTilesAndReordersItems()
        {
            // An 8x8 red picture is used as the LED's Pattern, so any red in a frame comes from
            // the texture.
            string red = Path.Combine(dir, "red.png");
            using (Bitmap bmp = new Bitmap(8, 8))
            {
                Graphics.FromImage(bmp).Clear(Color.Red);
                bmp.Save(red);
            }
            LspConfig cfg = new LspConfig();
            cfg.Pattern = red;
            // Item 0 is selected and sized 100x20, giving centred 78,54 ((256-100)/2 and
            // (128-20)/2), right and bottom 156,108, and left and top 0,0.
            main_form = TestLed.Start(cfg, "x", "Hello, LED", "z");
            PlayItem item = Item(0);
            Form.SelectItem(item);
            item.Width = 100;
            item.Height = 20;
            Menu("居中放置Menu");
            Assert.Equal(new Point(78, 54), new Point(item.Left, item.Top));
            Menu("靠右放置Menu");
            Menu("靠下放置Menu");
            Assert.Equal(new Point(156, 108), new Point(item.Left, item.Top));
            Menu("靠左放置Menu");
            Menu("靠上放置Menu");
            Assert.Equal(new Point(0, 0), new Point(item.Left, item.Top));
            Menu("水平居中Menu");
            Menu("垂直居中Menu");
            Assert.Equal(new Point(78, 54), new Point(item.Left, item.Top));

            // Full screen gives 256x128. The 3 and 2 commands then divide it with integer
            // division, 256/3 = 85 and 128/2 = 64.
            Menu("全屏Menu");
            Assert.Equal(new Rectangle(0, 0, 256, 128), new Rectangle(item.Left, item.Top, item.Width, item.Height));
            Menu("水平3Menu");
            Menu("垂直2Menu");
            Assert.Equal(new Size(85, 64), new Size(item.Width, item.Height));

            // Tiling draws each item at its new size: its background, not the red texture, fills it.
            Menu("水平平铺Menu");
            // Horizontal tiling places the three 85-wide items at 0, 85 and 170; vertical tiling
            // stacks 42-high items at 0, 42 and 84. The black pixel checks fall inside a tiled
            // item.
            Assert.Equal(new[] { 0, 85, 170 }, Form.page.Items.ConvertAll(i => i.Left).ToArray());
            Assert.Equal(Color.Black.ToArgb(), Frame().GetPixel(40, 100).ToArgb());
            Menu("垂直平铺Menu");
            Assert.Equal(new[] { 0, 42, 84 }, Form.page.Items.ConvertAll(i => i.Top).ToArray());
            Assert.Equal(Color.Black.ToArgb(), Frame().GetPixel(200, 20).ToArgb());
            // Item 0 is selected again, and the two full commands stretch it to the whole 256x128.
            Form.SelectItem(item);
            Menu("水平全屏Menu");
            Menu("垂直全屏Menu");
            Assert.Equal(new Size(256, 128), new Size(item.Width, item.Height));

            // The z-order commands change the drawing order: the last item is drawn on top.
            foreach (PlayItem i in Form.page.Items)
            {
                // Every item covers the whole LED, so whichever item is drawn last sets every
                // pixel of the frame.
                i.Left = i.Top = 0;
                i.Width = 256;
                i.Height = 128;
            }
            PlayItem a = Item(0), b = Item(1), c = Item(2);
            a.BgColor = Color.Lime;
            a.Refresh();
            Form.SelectItem(a);
            // Moving a to the end of the list makes it drawn last, so lime shows at 200,10. One
            // step down swaps it with c, which then covers it.
            Menu("置于顶层ToolStripMenuItem");
            Assert.Equal(new[] { b, c, a }, Form.page.Items.ToArray());
            Assert.Equal(Color.Lime.ToArgb(), Frame().GetPixel(200, 10).ToArgb());
            Menu("下沉一层ToolStripMenuItem");
            Assert.Equal(new[] { b, a, c }, Form.page.Items.ToArray());
            Assert.NotEqual(Color.Lime.ToArgb(), Frame().GetPixel(200, 10).ToArgb());
            // The first command puts a at the start of the list (a,b,c); one step up then swaps it
            // with b, giving b,a,c.
            Menu("置于底层ToolStripMenuItem");
            Assert.Equal(new[] { a, b, c }, Form.page.Items.ToArray());
            Menu("上浮一层ToolStripMenuItem");
            Assert.Equal(new[] { b, a, c }, Form.page.Items.ToArray());
        }

        [Fact]
        public void PlayTurnsPagesEveryStayTimeAndStartsAFinishedItemAgain()
        {
            // Copies TxNone.cur next to the executable, overwriting any copy. With HideMouse, a
            // mouse move while playing gives a cursor other than Default, and Stop restores
            // Default.
            string cur = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "TxNone.cur");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TxNone.cur"), cur, true);
            LspConfig cfg = new LspConfig();
            cfg.HideMouse = true;
            string text = "";
            // Eight lines make the text long enough that its pages differ in lit-pixel count.
            for (int i = 0; i < 8; ++i)
                text += "line " + i + "\n";
            main_form = TestLed.Start(cfg, TextFile("long.txt", text));
            ((EffectItem)Item(0).Item).StayTime = "1";
            ((EffectItem)Item(0).Item).EffectName = ZjStr.str_Null;

            // With a stay time of 1 and no effect, the first page shows at once. After 1.3 s the
            // count differs, and after 2.3 s it matches the first page again, showing the item has
            // started over.
            main_form.led_window.Play();
            Form.MyMove(new Point(10, 10));
            Assert.NotEqual(Cursors.Default, Form.Cursor);
            Bitmap first = Frame();
            Pump(1300);
            Bitmap second = Frame();
            Assert.NotEqual(Lit(first, new Rectangle(0, 0, 256, 128)), Lit(second, new Rectangle(0, 0, 256, 128)));
            Pump(1000);
            Assert.Equal(Lit(first, new Rectangle(0, 0, 256, 128)), Lit(Frame(), new Rectangle(0, 0, 256, 128)));

            main_form.led_window.Stop();
            Assert.False(Form.Playing);
            Assert.Equal(Cursors.Default, Form.Cursor);
        }
    }
}
