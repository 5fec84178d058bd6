/*
 * Tests picture and document items. Each test writes PNG or stub files into its own temporary
 * folder, starts the main window with them through TestLed, then reads pixels straight from the
 * item's drawing surface or a full LED frame. Dispose stops playback, closes the play form and
 * deletes the folder, so each test gets a fresh window and directory. Colours are compared as
 * 24-bit RGB values with the top byte masked off.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CallaFen.Tests
{
    public class ImageTests : IDisposable
    {
        const uint Red = 0xFF0000, Blue = 0x0000FF, Green = 0x00FF00;
        string dir = Path.Combine(Path.GetTempPath(), "imgtest" + Guid.NewGuid().ToString("N"));
        MainForm main;

        public ImageTests() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            if (main != null) { main.led_window.Stop(); main.led_window.form.Close(); main.Dispose(); }
            Directory.Delete(dir, true);
        }

        // A 10x10 picture: left half red, right half blue (or all one colour).
        string Picture(string name, Color left, Color right)
        {
            string fn = Path.Combine(dir, name);
            using (Bitmap b = new Bitmap(10, 10))
            using (Graphics g = Graphics.FromImage(b))
            {
                g.Clear(right);
                using (Brush br = new SolidBrush(left)) g.FillRectangle(br, 0, 0, 5, 10);
                b.Save(fn, ImageFormat.Png);
            }
            return fn;
        }

        PlayItem Start(params string[] items)
        {
            main = TestLed.Start(new LspConfig(), items);
            return main.led_window.GetLED().page.Items[0];
        }

        static unsafe uint Px(GDIDC dc, int x, int y)
        {
            // Treats the surface's bitmap memory as rows of Width 32-bit pixels and drops the top
            // byte; on a 256-wide surface, for example, (12, 60) is element 60 * 256 + 12 = 15372.
            return ((uint*)dc.bmp_data)[y * dc.Width + x] & 0xFFFFFF;
        }

        [Fact]
        public void TiledPictureFollowsResizeAndMove()
        {
            PlayItem item = Start(Picture("logo.png", Color.Red, Color.Blue), "notes");
            Assert.Equal(ZjStr.str_Imgmode_Pingpu, ((MyImageBox)item.Ctrl).DisplayMode);
            // The default mode tiles the 10x10 picture every 10 pixels: columns 2 and 12 fall in
            // red halves, and 7 and 247 (247 mod 10 = 7) in blue ones.
            Assert.Equal(new uint[] { Red, Blue, Red, Blue }, new[] { Px(item.dc, 2, 2), Px(item.dc, 7, 2), Px(item.dc, 12, 60), Px(item.dc, 247, 60) });

            item.Width = 100; item.Height = 100; item.Left = 40;
            item.Refresh();
            // After the resize the tiling is redrawn: (92, 92) lies inside 100x100, and 92 mod 10
            // = 2 puts it in a red half.
            Assert.Equal(Red, Px(item.dc, 92, 92));
            GDIDC frame = new GDIDC();
            frame.CreateBitmap(256, 128);
            main.led_window.GetLED().Draw(frame);
            // The LED draw places the item at its new left of 40, so frame columns 52 and 57 map
            // to item columns 12 and 17, red and blue.
            Assert.Equal(new uint[] { Red, Blue }, new[] { Px(frame, 52, 5), Px(frame, 57, 5) });
            frame.Dispose();
        }

        [Fact]
        public void FileStaysUnlockedAndIsReadAgainOnLoad()
        {
            string fn = Picture("logo.png", Color.Red, Color.Blue);
            PlayItem item = Start(fn);
            // Opening with no sharing would throw if the item still held the file open after
            // loading.
            new FileStream(fn, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            File.Copy(Picture("green.png", Color.Lime, Color.Lime), fn, true);
            item.Load();
            Assert.Equal(Green, Px(item.dc, 2, 2));
        }

        [Fact]
        public void MissingFileKeepsLastPicture()
        {
            string fn = Picture("logo.png", Color.Red, Color.Blue);
            PlayItem item = Start(fn);
            File.Delete(fn);
            // With the file gone, Load reports false, yet after a refresh the item still shows the
            // red half it had.
            Assert.False(((FileItemBase)item.Item).Load());
            item.Refresh();
            Assert.Equal(Red, Px(item.dc, 2, 2));
        }

        [Fact]
        public void ChangedOptionClearsSameOpt()
        {
            ImageFileItem file = (ImageFileItem)Start(Picture("logo.png", Color.Red, Color.Blue)).Item;
            Assert.True(file.sameOpt);
            file.StayTime = "5";
            Assert.False(file.sameOpt);
        }

        [Fact]
        public void WordAndFlashItemsPlayInWebBoxes()
        {
            File.WriteAllText(Path.Combine(dir, "doc.docx"), "doc");
            File.WriteAllText(Path.Combine(dir, "anim.swf"), "swf");
            PlayItem word = Start(Path.Combine(dir, "doc.docx"), Path.Combine(dir, "anim.swf"));
            PlayItem flash = main.led_window.GetLED().page.Items[1];
            Assert.True(((MyWebBox)word.Ctrl).Inverse);
            Assert.False(((MyWebBox)flash.Ctrl).Inverse);
            ((EffectItem)word.Item).StayTime = ((EffectItem)flash.Item).StayTime = "0";
            // With both stays at 0, pumping messages for 400 ms plays through both boxes; nothing
            // after this is asserted.
            main.led_window.Play();
            DateTime end = DateTime.Now.AddMilliseconds(400);
            while (DateTime.Now < end) Application.DoEvents();
            main.led_window.Stop();
        }

        [Fact]
        public void DocumentCompletedMarksDocOkUntilNextLoad()
        {
            File.WriteAllText(Path.Combine(dir, "doc.docx"), "doc");
            PlayItem word = Start(Path.Combine(dir, "doc.docx"));
            MyWebBox box = (MyWebBox)word.Ctrl;
            Assert.False(box.bDocOk);
            // The completion handler is protected, so reflection raises it directly instead of
            // waiting for a real load.
            typeof(WebBrowser).GetMethod("OnDocumentCompleted", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(box, new object[] { new WebBrowserDocumentCompletedEventArgs(new Uri("file:///doc")) });
            Assert.True(box.bDocOk);
            word.SaveImage();
            word.Load();
            Assert.False(box.bDocOk);
        }
    }
}
