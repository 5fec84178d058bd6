/*
 * Tests the screen copy item by starting the program with one copy item, refreshing or playing the
 * LED, and reading the pixel at the middle of the item's frame buffer. The item's argument names
 * its source, either "screen:x,y,w,h" for a desktop region or "window:title" for a window. The
 * source pictures are borderless one-colour forms placed at 600,500, sized 120x80, and given time
 * to paint by pumping the message loop. One test starts this same assembly as a separate process,
 * whose Main shows such a window in magenta. Every test body runs inside WithCopy, which closes
 * the LED window and disposes the main form even when an assertion fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CallaFen.Tests
{
    /// <summary>
    /// The screen copy item (LspCopyBox): a desktop region, a window by its title, another LED.
    /// </summary>
    public class CopyTests
    {
        /// <summary>
        /// Builds a new LspConfig on each call, so a change one test makes, such as the second
        /// LED's name and position, stays in that test's copy.
        /// </summary>
        static LspConfig Cfg()
        {
            LspConfig cfg = new LspConfig();
            cfg.ShowBackImg = false;
            cfg.ShowCtrlDot = false;
            return cfg;
        }

        /// <summary>A plain window of one colour at a place on the screen.</summary>
        static Form Window(string title, Color color)
        {
            // The form is not shown here: Patch shows it, and Main hands it to Application.Run.
            // With no border, the 120x80 bounds are all one colour.
            Form form = new Form();
            form.FormBorderStyle = FormBorderStyle.None;
            form.StartPosition = FormStartPosition.Manual;
            // The screen regions in the tests (620,510,80,40 and 620,510,4,4) fall inside 600..720
            // by 500..580, so the middle of either region is the form's colour.
            form.Bounds = new Rectangle(600, 500, 120, 80);
            form.BackColor = color;
            form.Text = title;
            return form;
        }

        /// <summary>
        /// Pumps for 300 ms after Show so the window is mapped and painted before anything copies
        /// the screen; the caller owns and disposes the form.
        /// </summary>
        static Form Patch(string title, Color color)
        {
            Form form = Window(title, color);
            form.Show();
            Pump(300);
            return form;
        }

        /// <summary>
        /// Run as a program of its own (mono CallaFen.Tests.exe TITLE), this assembly shows a magenta
        /// window with that title: another program's window to copy.
        /// </summary>
        public static void Main(string[] args)
        {
            // args[0] is the window title. Application.Run blocks until the window closes, so the
            // child process lives until the test kills it.
            Application.Run(Window(args[0], Color.Magenta));
        }

        /// <summary>
        /// Runs the message loop against the wall clock for ms milliseconds, checking every 10 ms,
        /// so windows can paint and a playing LED can update while the test thread waits.
        /// </summary>
        static void Pump(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Starts the program with one copy item, runs the test and closes its windows.</summary>
        static void WithCopy(LspConfig cfg, string arg, Action<MainForm, LspCopyBox> test)
        {
            // The argument becomes the page's first item, and the cast assumes it is an
            // LspCopyBox; anything else throws InvalidCastException before the test body runs.
            MainForm main = TestLed.Start(cfg, arg);
            try
            {
                test(main, (LspCopyBox)main.led_window.GetLED().page.Items[0]);
            }
            finally
            {
                main.led_window.form.Close(); // removes its message filter
                main.Dispose();
            }
        }

        /// <summary>The middle of the item's frame as 0xRRGGBB.</summary>
        static unsafe int Middle(PlayItem item)
        {
            // Reads bmp_data as 32-bit pixels in rows of dc.Width, at row Height/2 and column
            // Width/2. For example, an 80x40 item with an 80-wide dc reads index 20*80+40 = 1640.
            // The mask drops the top byte so the result compares with Rgb.
            return (int)(((uint*)item.dc.bmp_data)[item.Height / 2 * item.dc.Width + item.Width / 2] & 0xFFFFFF);
        }

        static int Rgb(Color c)
        {
            // ToArgb gives 0xAARRGGBB, and masking keeps 0xRRGGBB so it matches Middle.
            return c.ToArgb() & 0xFFFFFF;
        }

        [Fact]
        public void ScreenRegionIsShownAndFollowedWhilePlaying()
        {
            using (Form patch = Patch("patch", Color.Blue))
            {
                // A single Refresh without playing already captures the region, so the middle
                // shows the patch's blue.
                WithCopy(Cfg(), "screen:620,510,80,40", (main, item) =>
                {
                    main.led_window.Refresh();
                    Assert.Equal(Rgb(Color.Blue), Middle(item));

                    // The red is only expected after playing for 500 ms, which shows the item
                    // captures the region again while playing. Stop runs inside the lambda, before
                    // WithCopy closes the window.
                    main.led_window.Play();
                    patch.BackColor = Color.Red;
                    Pump(500);
                    Assert.Equal(Rgb(Color.Red), Middle(item));
                    main.led_window.Stop();
                });
            }
        }

        [Fact]
        public void WindowOfAnotherProgramIsFoundByItsTitle()
        {
            // Starts this test assembly under mono with the title Other. The path is quoted so a
            // base directory containing spaces stays one argument.
            using (Process other = Process.Start("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CallaFen.Tests.exe") + "\" Other"))
            {
                try
                {
                    // Waits up to 100 rounds of 100 ms for a window with that title, then 500 ms
                    // more for it to paint. If the window never appears, the loop just ends and
                    // the assertions below fail.
                    for (int i = 0; i < 100 && WinApi.FindWindow(null, "Other") == IntPtr.Zero; i++)
                        Pump(100);
                    Pump(500);
                    WithCopy(Cfg(), "window:Other", (main, item) =>
                    {
                        main.led_window.Refresh();
                        // A DestRect of 0,0,120,80 is the other window's full size, so the whole
                        // window is the source.
                        Assert.Equal(new Rectangle(0, 0, 120, 80), item.DestRect);
                        Assert.Equal(Rgb(Color.Magenta), Middle(item));
                    });
                }
                finally
                {
                    // Kill runs in finally so the child process does not outlive a failing test.
                    other.Kill();
                }
            }
        }

        [Fact]
        public void AnotherLedIsShown()
        {
            // A second LED with its own name and position, started as a separate MainForm. Its
            // form is made yellow, refreshed and pumped so it has painted before the copy reads
            // it.
            LspConfig cfg2 = Cfg();
            cfg2.LedName = "LED2";
            cfg2.LedLeft = 500;
            cfg2.LedTop = 400;
            MainForm other = TestLed.Start(cfg2);
            try
            {
                other.led_window.form.BackColor = Color.Yellow;
                other.led_window.Refresh();
                Pump(200);
                WithCopy(Cfg(), "screen:0,0,8,8", (main, item) =>
                {
                    // Setting the destination type and destLed after start replaces the screen
                    // region from the argument, and the middle then shows the other LED's yellow.
                    item.DestType = ZjStr.str_CopyDest_LED;
                    item.destLed = other.led_window.form;
                    main.led_window.Refresh();
                    Assert.Equal(Rgb(Color.Yellow), Middle(item));
                });
            }
            finally
            {
                other.led_window.form.Close();
                other.Dispose();
            }
        }

        [Fact]
        public void TinyRegionLeavesTheItemUnchanged()
        {
            using (Form patch = Patch("patch", Color.Blue))
            {
                // The item is cleared to green first. After Refresh the middle is still green, so
                // a 4x4 region leaves the item's picture as it was.
                WithCopy(Cfg(), "screen:620,510,4,4", (main, item) =>
                {
                    item.dc.Clear(Color.Green);
                    main.led_window.Refresh();
                    Assert.Equal(Rgb(Color.Green), Middle(item));
                });
            }
        }

        [Fact]
        public void WindowOpenedLaterIsFoundByItsTitle()
        {
            // No window titled Later exists yet, so destHandle stays zero and the green clear
            // survives Refresh. Once Patch shows a window with that title, the next Refresh finds
            // it and takes its size and colour.
            WithCopy(Cfg(), "window:Later", (main, item) =>
            {
                item.dc.Clear(Color.Green);
                main.led_window.Refresh();
                Assert.Equal(IntPtr.Zero, item.destHandle);
                Assert.Equal(Rgb(Color.Green), Middle(item));

                using (Form patch = Patch("Later", Color.Red))
                {
                    main.led_window.Refresh();
                    Assert.Equal(new Rectangle(0, 0, 120, 80), item.DestRect);
                    Assert.Equal(Rgb(Color.Red), Middle(item));
                }
            });
        }
    }
}
