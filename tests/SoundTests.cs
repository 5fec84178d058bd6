/*
 * Tests the main window's background-sound display. Each test writes its input into its own
 * temporary directory, starts the program with that file as BgSound, and pumps the Windows Forms
 * message loop so the sound and the label can update. Start keeps the form so Dispose can stop and
 * close the windows before it deletes the directory. Shown reads the label's "position / duration"
 * text as numbers, and the tests compare them with the time they have pumped.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CallaFen.Tests
{
    public class SoundTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own directory; the "N"
        /// format is 32 hex digits with no hyphens.
        /// </summary>
        string dir = Path.Combine(Path.GetTempPath(), "sndtest" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Stays null until Start runs, which is why Dispose checks it.
        /// </summary>
        MainForm main;

        public SoundTests() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            if (main != null) { main.led_window.Stop(); main.led_window.form.Close(); main.Close(); }
            Directory.Delete(dir, true);
        }

        // A silent 8 kHz 16-bit mono RIFF WAVE file of that many seconds.
        string Wave(double seconds)
        {
            string fn = Path.Combine(dir, "bg.wav");
            // Sample data is 8000 samples a second at two bytes each, so 1.0 s gives 16000 bytes.
            int n = (int)(8000 * seconds) * 2;
            using (BinaryWriter w = new BinaryWriter(File.Create(fn)))
            {
                // The RIFF size counts the 36 header bytes after it plus the data, e.g. 16036 for
                // one second. BinaryWriter writes integers little-endian, as the format needs.
                w.Write("RIFF".ToCharArray()); w.Write(36 + n); w.Write("WAVEfmt ".ToCharArray());
                // The fmt chunk gives PCM, one channel, 8000 Hz, 16000 bytes a second, then 2-byte
                // blocks and 16 bits.
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000);
                w.Write((short)2); w.Write((short)16); w.Write("data".ToCharArray()); w.Write(n);
                w.Write(new byte[n]);
            }
            return fn;
        }

        MainForm Start(string sound)
        {
            main = TestLed.Start(new LspConfig { BgSound = sound });
            return main;
        }

        // The main window's sound label as (position, duration).
        double[] Shown()
        {
            // Single throws unless the form has exactly one Label. The invariant culture makes the
            // decimal point parse the same under any locale.
            string[] parts = main.Controls.OfType<Label>().Single().Text.Split('/');
            return parts.Select(p => double.Parse(p.Trim(), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        void Pump(double seconds)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // DoEvents lets timer and player events run on this thread while the test waits. The
            // short sleep keeps the loop from spinning.
            while (sw.Elapsed.TotalSeconds < seconds) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
        }

        [Fact]
        public void PlayShowsThePositionRestartsAtTheEndAndStopShowsZero()
        {
            Start(Wave(1.0)).led_window.Play();
            Pump(0.6);
            double[] first = Shown();
            Assert.Equal(1.0, first[1]);
            Assert.InRange(first[0], 0.3, 0.95);

            // Past the end the play loop starts the sound again from the beginning.
            Pump(0.8);
            double[] again = Shown();
            // At about 1.4 s a restarted position must lie at least 0.1 s before the first
            // reading, e.g. at most 0.5 if that was 0.6.
            Assert.InRange(again[0], 0.0, first[0] - 0.1);
            Assert.Equal(1.0, again[1]);

            main.led_window.Stop();
            Assert.Equal(new double[] { 0, 0 }, Shown());
        }

        [Fact]
        public void AFileThatIsNoWaveIsNotPlayedAndBreaksNothing()
        {
            string fn = Path.Combine(dir, "bg.mp3");
            File.WriteAllText(fn, "no RIFF here");
            Start(fn).led_window.Play();
            Pump(0.5);
            // A text file with no RIFF header leaves the label at 0/0 and the player stopped with
            // zero duration, yet the LED window still reports Playing.
            Assert.Equal(new double[] { 0, 0 }, Shown());
            Assert.Equal(WMPLib.WMPPlayState.wmppsStopped, main.led_window.form.BgSoundPlayer.playState);
            Assert.Equal(0, main.led_window.form.BgSoundPlayer.currentMedia.duration);
            Assert.True(main.led_window.Playing);
        }
    }
}
