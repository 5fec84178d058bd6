/*
 * Tests GDIDC, the off-screen frame the program draws into: filling, rotating, key-colour and mask
 * copies, stretching to and from device contexts, capturing the desktop and windows, and controls
 * painting into it. Each test makes frames with Frame and works either on them or on an HDC
 * borrowed from a Bitmap's Graphics through GetHdc and ReleaseHdc. Pixels are read back by saving
 * the frame to a temp PNG or straight from bmp_data. The Graphics cannot be used between GetHdc
 * and ReleaseHdc, so each test releases the handle before reading the bitmap. One test counts
 * GdiApi's private object table to check that drawing and Dispose leave it as it was.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CallaFen.Tests
{
    public class GdiDcTests
    {
        /// <summary>
        /// Masks off alpha so results compare as 0xRRGGBB.
        /// </summary>
        static int Rgb(Bitmap b, int x, int y)
        {
            return b.GetPixel(x, y).ToArgb() & 0xFFFFFF;
        }

        /// <summary>
        /// CreateBitmap must come before Clear, since Clear paints the bitmap it made.
        /// </summary>
        static GDIDC Frame(int w, int h, Color c)
        {
            GDIDC dc = new GDIDC();
            dc.CreateBitmap(w, h);
            dc.Clear(c);
            return dc;
        }

        /// <summary>
        /// Every call saves to the same temp file, and the loaded image is copied so the file is
        /// released for the next save.
        /// </summary>
        static Bitmap Saved(GDIDC dc)
        {
            string fn = Path.Combine(Path.GetTempPath(), "gdidc-test.png");
            dc.SaveToFile(fn);
            using (Bitmap b = new Bitmap(fn))
                return new Bitmap(b);
        }

        /// <summary>
        /// Pumps messages five times, with a 50 ms sleep after each pass (about 250 ms), so the
        /// form is on screen and painted before it is read.
        /// </summary>
        static Form Shown(Rectangle bounds, Color back)
        {
            Form f = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual };
            f.Bounds = bounds;
            f.BackColor = back;
            f.Show();
            for (int i = 0; i < 5; i++, Thread.Sleep(50))
                Application.DoEvents();
            return f;
        }

        [Fact]
        public void FillRectPaintsItsAreaOnly()
        {
            GDIDC dc = Frame(40, 30, Color.Red);
            // The last four numbers are x, y, width and height: 10,5 with 5x4 fills x 10..14 and y
            // 5..8. The checks at 15,8 and 14,9 fall just outside and stay red.
            dc.FillRect(Color.Blue, 10, 5, 5, 4);
            using (Bitmap b = Saved(dc))
            {
                Assert.Equal(0x0000FF, Rgb(b, 10, 5));
                Assert.Equal(0x0000FF, Rgb(b, 14, 8));
                Assert.Equal(0xFF0000, Rgb(b, 15, 8));
                Assert.Equal(0xFF0000, Rgb(b, 14, 9));
            }
        }

        [Fact]
        public void DrawingAndDisposeFreeEveryGdiObjectMade()
        {
            // Reads GdiApi's private static objects collection by reflection and uses its Count as
            // the number of live objects. Collecting and waiting for finalisers first keeps frames
            // from earlier tests from changing the count during this one.
            Func<int> live = () => ((ICollection)typeof(GdiApi).GetField("objects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Count;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            int before = live();
            GDIDC dc = Frame(20, 20, Color.Black);
            // Drawing a rectangle, rotating and doing a masked copy each go through GDI objects;
            // after Dispose the count must be back to its starting value.
            dc.DrawRect(Color.Red, 1, 2, 2, 5, 5);
            dc.rotate(90);
            using (Bitmap src = new Bitmap(20, 20))
            using (Graphics g = Graphics.FromImage(src))
            {
                IntPtr h = g.GetHdc();
                dc.MaskCopy(h, Color.Red);
                g.ReleaseHdc(h);
            }
            dc.Dispose();
            Assert.Equal(before, live());
        }

        [Fact]
        public unsafe void GraphicsFromHdcDrawsIntoTheFramesPixels()
        {
            GDIDC dc = Frame(30, 30, Color.Black);
            // Graphics.FromHdc draws straight into the frame's pixels. Pixel 21,21 lies in the 3x3
            // lime square at 20,20, at byte offset (21*30+21)*4 = 2604 in rows of 30 four-byte
            // pixels.
            using (Graphics g = Graphics.FromHdc(dc.hDC))
                g.FillRectangle(Brushes.Lime, 20, 20, 3, 3);
            // bmp_data is what Send reads: B, G, R, unused.
            byte* p = (byte*)dc.bmp_data + (21 * 30 + 21) * 4;
            Assert.Equal(new byte[] { 0, 255, 0 }, new byte[] { p[0], p[1], p[2] });
        }

        [Fact]
        public void RotateTurnsThePicture()
        {
            GDIDC dc = Frame(20, 20, Color.Black);
            // The white bar covers x 0..9 and y 0..1. After rotate(90) it is expected at 1,15 and
            // no longer at 5,0, while 5,15 stays black.
            dc.FillRect(Color.White, 0, 0, 10, 2);
            dc.rotate(90);
            using (Bitmap b = Saved(dc))
            {
                Assert.Equal(0, Rgb(b, 5, 0));
                Assert.Equal(0xFFFFFF, Rgb(b, 1, 15));
                Assert.Equal(0, Rgb(b, 5, 15));
            }
            // Turned 45 degrees, the corners lie outside the picture and get the background colour.
            using (Bitmap b = new Bitmap(20, 20))
            using (Graphics g = Graphics.FromImage(b))
            {
                IntPtr h = g.GetHdc();
                dc.Draw2(h, 45, Color.Red);
                g.ReleaseHdc(h);
                Assert.Equal(0xFF0000, Rgb(b, 0, 0));
            }
        }

        [Fact]
        public void KeyColourIsLeftOutOrMasked()
        {
            // The frame is lime with a red 3x3 square at 2,2. With lime as the key, lime pixels
            // are skipped: 0,0 keeps the target's blue and 3,3 takes the red.
            GDIDC dc = Frame(10, 10, Color.Lime);
            dc.FillRect(Color.Red, 2, 2, 3, 3);
            using (Bitmap dst = new Bitmap(10, 10))
            using (Graphics g = Graphics.FromImage(dst))
            {
                g.Clear(Color.Blue);
                IntPtr h = g.GetHdc();
                dc.DrawTransparent(h, 0, 0, 0, 0, Color.Lime);
                g.ReleaseHdc(h);
                Assert.Equal(0x0000FF, Rgb(dst, 0, 0));
                Assert.Equal(0xFF0000, Rgb(dst, 3, 3));
                // From offset 2, 2 the picture is copied unscaled: source 8, 8 lands on 6, 6.
                dc.FillRect(Color.Red, 6, 6, 3, 3);
                g.Clear(Color.Blue);
                h = g.GetHdc();
                dc.DrawTransparent(h, 0, 0, 2, 2, Color.Lime);
                g.ReleaseHdc(h);
                // At offset 2,2, target 3,3 reads source 5,5, which is lime and skipped, so it
                // stays blue.
                Assert.Equal(0xFF0000, Rgb(dst, 6, 6));
                Assert.Equal(0x0000FF, Rgb(dst, 3, 3));
            }

            // The expected colour traces as 0x123456 ^ 0x010203 = 0x133655, then & 0xF00FAA =
            // 0x100600, then | 0x010203 = 0x110603.
            GDIDC m = Frame(10, 10, Color.FromArgb(0x12, 0x34, 0x56));
            using (Bitmap src = new Bitmap(10, 10))
            using (Graphics g = Graphics.FromImage(src))
            {
                g.Clear(Color.FromArgb(0xF0, 0x0F, 0xAA));
                IntPtr h = g.GetHdc();
                m.MaskCopy(h, Color.FromArgb(1, 2, 3));
                g.ReleaseHdc(h);
            }
            using (Bitmap b = Saved(m))
                Assert.Equal(((0x123456 ^ 0x010203) & 0xF00FAA) | 0x010203, Rgb(b, 5, 5));
        }

        [Fact]
        public void DrawAndDrawToStretchThroughABitmapsHdc()
        {
            // Draw stretches the 4x4 frame over 8x8, so its 2x2 white corner covers 0..3 in the
            // bitmap. The 7,7 check compares full ARGB, so the copied black must also be opaque.
            GDIDC dc = Frame(4, 4, Color.Black);
            dc.FillRect(Color.White, 0, 0, 2, 2);
            using (Bitmap bmp = new Bitmap(8, 8))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                IntPtr h = g.GetHdc();
                dc.Draw(h, 0, 0, 8, 8, 0, 0, 4, 4);
                GDIDC back = Frame(2, 2, Color.Red);
                // DrawTo copies the other way, from the HDC into the frame: 8x8 shrinks to 2x2, so
                // frame 0,0 stands for the white block and 1,0 for the black block at x 4..7.
                back.DrawTo(h, 0, 0, 2, 2, 0, 0, 8, 8);
                GDIDC part = Frame(4, 4, Color.Blue);
                // Copies a 2x2 block unscaled from 3,3 of the bitmap into part at 1,1: 1,1 takes
                // white bitmap 3,3, 2,2 takes black bitmap 4,4, and 3,3 keeps its blue.
                part.DrawTo(h, 1, 1, 2, 2, 3, 3);
                g.ReleaseHdc(h);

                Assert.Equal(0xFFFFFF, Rgb(bmp, 3, 3));
                Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(7, 7).ToArgb());
                using (Bitmap b = Saved(back))
                {
                    Assert.Equal(0xFFFFFF, Rgb(b, 0, 0));
                    Assert.Equal(0, Rgb(b, 1, 0));
                }
                using (Bitmap b = Saved(part))
                {
                    Assert.Equal(0xFFFFFF, Rgb(b, 1, 1));
                    Assert.Equal(0, Rgb(b, 2, 2));
                    Assert.Equal(0x0000FF, Rgb(b, 3, 3));
                }
            }
        }

        [Fact]
        public void WindowsAndTheScreenAreDrawnOnAndRead()
        {
            using (Form f = Shown(new Rectangle(100, 120, 60, 50), Color.Magenta))
            {
                GDIDC desk = new GDIDC();
                // Captures the screen from 90,110, 30x30. Frame 15,15 is screen 105,125, inside
                // the magenta form at 100..160 by 120..170; frame 5,5 is screen 95,115, outside
                // it.
                desk.CreateDesktopBitmap(90, 110, 30, 30);
                using (Bitmap b = Saved(desk))
                {
                    Assert.Equal(0xFF00FF, Rgb(b, 15, 15));
                    Assert.NotEqual(0xFF00FF, Rgb(b, 5, 5));
                }

                GDIDC dc = Frame(60, 50, Color.Yellow);
                using (Graphics g = f.CreateGraphics())
                {
                    IntPtr h = g.GetHdc();
                    // Paints the yellow frame onto the form through CreateGraphics' HDC, giving
                    // only a position.
                    dc.Draw(h, 0, 0, 0, 0);
                    g.ReleaseHdc(h);
                }
                GDIDC copy = Frame(30, 25, Color.Black);
                using (Graphics g = Graphics.FromHwnd(f.Handle))
                {
                    IntPtr h = g.GetHdc();
                    // Reads the form back through its window handle, shrinking 60x50 to 30x25, so
                    // copy 10,10 stands for form 20,20, which is yellow.
                    copy.DrawTo(h, 0, 0, 30, 25, 0, 0, 60, 50);
                    g.ReleaseHdc(h);
                }
                using (Bitmap b = Saved(copy))
                    Assert.Equal(0xFFFF00, Rgb(b, 10, 10));
            }
        }

        [Fact]
        public void ControlsPaintIntoTheFrame()
        {
            using (Form f = Shown(new Rectangle(0, 0, 200, 100), Color.Black))
            {
                MyImageBox pb = new MyImageBox { Bounds = new Rectangle(5, 5, 20, 20), Image = new Bitmap(20, 20) };
                using (Graphics g = Graphics.FromImage(pb.Image))
                    g.Clear(Color.Cyan);
                f.Controls.Add(pb);
                GDIDC dc = Frame(20, 20, Color.Black);
                // DrawToDC paints the image box's cyan picture into the 20x20 frame.
                pb.DrawToDC(dc);
                using (Bitmap b = Saved(dc))
                    Assert.Equal(0x00FFFF, Rgb(b, 10, 10));

                MyTextBox tb = new MyTextBox { bMultiline = true, Bounds = new Rectangle(0, 0, 100, 40) };
                f.Controls.Add(tb);
                tb.Text = "Hello world this is a long text that wraps over several lines and pages";
                tb.ForeColor = Color.White;
                tb.BgColor = Color.Navy;
                // Only the first five characters are coloured red; ResetPos is called after the
                // text and colours are set and before the first DrawToDC.
                tb.Select(0, 5);
                tb.SelectionColor = Color.Red;
                tb.ResetPos();
                GDIDC page = Frame(100, 40, Color.Black);
                // The thresholds accept near-red and near-white, not only exact colour values.
                Predicate<Color> red = c => c.R > 200 && c.G < 64 && c.B < 64;
                Predicate<Color> white = c => c.R > 240 && c.G > 240 && c.B > 240;
                for (int n = 0; n < 2; n++)
                {
                    tb.DrawToDC(page);
                    var seen = new System.Collections.Generic.List<Color>();
                    using (Bitmap b = Saved(page))
                    {
                        // Pixel 0,0 has the navy BgColor. The loop reads all 100x40 pixels, with
                        // i%100 as the column and i/100 as the row.
                        Assert.Equal(0x000080, Rgb(b, 0, 0));
                        for (int i = 0; i < 4000; i++)
                            seen.Add(b.GetPixel(i % 100, i / 100));
                    }
                    // "Hello" (red) is on the first page only; the rest (white) runs on to the second.
                    Assert.Equal(n == 0, seen.Exists(red));
                    Assert.True(seen.Exists(white));
                    // NextPage is expected to return false after the first page and true after the
                    // second.
                    Assert.Equal(n == 1, tb.NextPage());
                }
            }
        }
    }
}
