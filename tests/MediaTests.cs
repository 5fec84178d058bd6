/*
 * Tests the media box against small hand-built RIFF files, and against capture, tuner and DVD
 * sources. Riff writes a RIFF header with a zero size field, then one chunk for each id and body
 * pair; Avi and Wav add just enough header for a length to be read. Times are in 100-nanosecond
 * units, ten million to a second. PumpUntil pumps window messages while polling a condition, and
 * returns whether that condition held by the deadline.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DirectShowLib;
using Xunit;

namespace CallaFen.Tests
{
    public class MediaTests
    {
        /// <summary>
        /// One second in DirectShow's 100-nanosecond position units.
        /// </summary>
        const long Second = 10000000;

        static string Riff(string name, string form, params object[] chunks)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(0); w.Write(Encoding.ASCII.GetBytes(form));
            // Arguments alternate a four-letter id and a byte[] body, so the loop steps by two;
            // each chunk is written as id, 32-bit length, body.
            for (int i = 0; i < chunks.Length; i += 2)
            {
                byte[] body = (byte[])chunks[i + 1];
                w.Write(Encoding.ASCII.GetBytes((string)chunks[i])); w.Write(body.Length); w.Write(body);
            }
            string path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllBytes(path, ms.ToArray());
            return path;
        }

        static byte[] Ints(params int[] v)
        {
            byte[] b = new byte[v.Length * 4];
            // Copies the ints' raw bytes in memory order.
            Buffer.BlockCopy(v, 0, b, 0, b.Length);
            return b;
        }

        /// <summary>An AVI of `frames` frames at 100 ms: avih, then a LIST strl with a video strh.</summary>
        static string Avi(string name, int frames)
        {
            // A 20-byte LIST body: list type strl, then a strh chunk of length 8 whose only
            // content is the vids stream type.
            byte[] strl = new byte[4 + 8 + 8];
            Encoding.ASCII.GetBytes("strlstrh").CopyTo(strl, 0);
            BitConverter.GetBytes(8).CopyTo(strl, 8);
            Encoding.ASCII.GetBytes("vids").CopyTo(strl, 12);
            // In avih the first int is microseconds per frame (100000 = 100 ms) and the fifth is
            // the frame count, so 3 frames make a 300 ms clip.
            return Riff(name, "AVI ", "avih", Ints(100000, 0, 0, 0, frames, 0, 0, 0, 0, 0), "LIST", strl);
        }

        /// <summary>A WAVE whose header gives `seconds` of 8 kHz 8-bit mono (no samples follow).</summary>
        static string Wav(string name, int seconds)
        {
            // The packed ints give format 1 with 1 channel, 8000 samples and 8000 bytes a second,
            // then block align 1 at 8 bits a sample.
            string path = Riff(name, "WAVE", "fmt ", Ints(0x10001, 8000, 8000, 0x80001));
            using (BinaryWriter w = new BinaryWriter(File.Open(path, FileMode.Append)))
            {
                w.Write(Encoding.ASCII.GetBytes("data"));
                // The data size claims 8000 bytes for each second, but no samples are written, so
                // only the header carries the length.
                w.Write(8000 * seconds);
            }
            return path;
        }

        static bool PumpUntil(Func<bool> done, int ms)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // Checks once more, so the result reflects the condition at return and not merely the
            // reason the loop ended.
            return done();
        }

        [Fact]
        public void AviPlaysLoopTimesThenFinishesAndStartsAgain()
        {
            MainForm main = TestLed.Start(new LspConfig(), Avi("clip.avi", 3));
            PlayItem item = main.led_window.GetLED().page.Items[0];
            MyMediaBox box = (MyMediaBox)item.Ctrl;
            ((EffectItem)item.Item).StayTime = "1";
            box.loop = 2;
            Stopwatch sw = Stopwatch.StartNew();
            main.led_window.Play();
            Assert.Equal(MyMediaBox.VideoState.vsPlay, box.state);
            GDIDC frame = new GDIDC();
            frame.CreateBitmap(256, 128);
            item.Draw(frame);               // the renderer paints the hidden box's picture
            string fn = Path.Combine(Path.GetTempPath(), "media-frame.bmp");
            frame.SaveToFile(fn);
            using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(fn))
                Assert.NotEqual(0, b.GetPixel(5, 5).ToArgb() & 0xFFFFFF);
            // With loop 2 and a 300 ms clip, isLoop should arrive 600 to 1500 ms after play,
            // leaving the box stopped until it plays again.
            Assert.True(PumpUntil(() => box.isLoop, 3000));
            Assert.InRange(sw.ElapsedMilliseconds, 600, 1500);
            Assert.Equal(MyMediaBox.VideoState.vsStop, box.state);
            Assert.True(PumpUntil(() => !box.isLoop, 1500));
            Assert.Equal(MyMediaBox.VideoState.vsPlay, box.state);
            main.led_window.Stop();
            main.Close();
        }

        [Fact]
        public void FileThatIsNotMediaLeavesTheBoxStopped()
        {
            string path = Path.Combine(Path.GetTempPath(), "notes.avi");
            File.WriteAllText(path, "not a clip");
            MainForm main = TestLed.Start(new LspConfig(), path);
            MyMediaBox box = (MyMediaBox)main.led_window.GetLED().page.Items[0].Ctrl;
            // A file that will not open as media leaves bStop set and the state stopped, and the
            // window still starts.
            Assert.True(box.bStop);
            Assert.Equal(MyMediaBox.VideoState.vsStop, box.state);
            main.Close();
        }

        [Fact]
        public void ClipRangeSeekPauseAndMute()
        {
            MyMediaBox box = new MyMediaBox();
            box.startpos = 2 * Second;
            box.endpos = 3 * Second;
            box.isMute = true;
            box.Load(Wav("tone.wav", 4));
            Assert.Equal(4 * Second, box.videolen);
            int volume;
            ((IBasicAudio)box.media_control).get_Volume(out volume);
            // Mute puts the volume at -10000, the silent end of the hundredths-of-a-decibel scale.
            Assert.Equal(-10000, volume);
            box.SetCurrentPos(2 * Second + 5000000);
            // Seeking inside the 2 to 3 s range leaves the box paused at exactly 2.5 s.
            Assert.Equal(MyMediaBox.VideoState.vsPause, box.state);
            Assert.Equal(2 * Second + 5000000, box.GetCurrentPos());
            MainForm.pauseTime = 400000;
            box.Pause();
            box.Pause();
            // Together the two Pause calls move the position on by pauseTime once: 2.5 s plus 40
            // ms.
            Assert.Equal(2 * Second + 5000000 + 400000, box.GetCurrentPos());
            box.Play();
            Assert.True(PumpUntil(() => box.isLoop, 1500));
        }

        [Fact]
        public void NextFileOfAnotherLengthPlaysWhole()
        {
            MyMediaBox box = new MyMediaBox();
            box.Load(Wav("short.wav", 1));
            box.Stop();
            box.Load(Wav("long.wav", 2));
            // A file of another length resets endpos to that file's whole 2 s instead of the first
            // file's 1 s.
            Assert.Equal(2 * Second, box.endpos);
            box.Play();
            // A whole 2 s clip cannot finish within 1.5 s, so isLoop stays false.
            Assert.False(PumpUntil(() => box.isLoop, 1500));
            box.Stop();
        }

        [Fact]
        public void CaptureDeviceListsCrossbarInputsAndTunerVideoTakesTunerAudio()
        {
            Assert.Single(MyMediaBox.GetCaptureDevice());
            MyMediaBox box = new MyMediaBox();
            Assert.Equal(0, box.Load(0));
            Assert.True(box.VideoInputIsTv);
            // The single device's crossbar lists tuner, composite and S-Video video inputs, and
            // tuner and line audio inputs.
            Assert.Equal(new[] { "Video Tuner", "Video Composite", "Video S-Video" }, MyMediaBox.GetVideoInSrcList(true));
            Assert.Equal(new[] { "Audio Tuner", "Audio Line" }, MyMediaBox.GetVideoInSrcList(false));
            IAMCrossbar xbar = (IAMCrossbar)typeof(MyMediaBox).GetField("xbar",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box);
            int routed;
            Assert.Equal(0, box.RouteAPin(1));   // line audio
            Assert.Equal(0, box.RouteVPin(1));
            // Crossbar output 1 carries the audio; input 4 is the line audio and input 3 the tuner
            // audio.
            xbar.get_IsRoutedTo(1, out routed);
            Assert.Equal(4, routed);            // composite video leaves the line audio
            Assert.Equal(0, box.RouteVPin(0));
            xbar.get_IsRoutedTo(1, out routed);
            Assert.Equal(3, routed);            // tuner video brings the tuner audio
            int min, max;
            Assert.Equal(0, box.GetMaxMinChannel(out min, out max));
            Assert.Equal(0, box.SetChannel(max));
            // A channel one past the reported maximum is refused with a nonzero result.
            Assert.NotEqual(0, box.SetChannel(max + 1));
            Assert.True(box.ShowTunerPinDialog(IntPtr.Zero));
            box.Stop();
            Assert.Equal(MyMediaBox.VideoState.vsStop, box.state);
        }

        [Fact]
        public void DvdNavigatorPlaysThroughTheDecoderAndPausesAfterAStop()
        {
            MyMediaBox box = new MyMediaBox();
            box.Stop();
            // LoadDVD runs after a Stop and still starts playback.
            box.LoadDVD();
            Assert.Equal(MyMediaBox.VideoState.vsPlay, box.state);
            box.Pause();
            Assert.Equal(MyMediaBox.VideoState.vsPause, box.state);
            box.Stop();
        }
    }
}
