/*
 * Tests slide-show items. Each test zips a small .pptx into its own folder, starts the main window
 * with it and sets the item's timing. The running show is found as the open form that is neither
 * the main window nor the play window. Until pumps window messages while it waits, and the last
 * test checks that stopping removes some slide-show values from the current user's PowerPoint
 * options in the registry.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace CallaFen.Tests
{
    public class PptTests : IDisposable
    {
        string dir = Path.Combine(Path.GetTempPath(), "ppttest" + Guid.NewGuid().ToString("N"));
        MainForm main;
        PlayItem item;

        public PptTests() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            if (main != null) { main.led_window.Stop(); main.led_window.form.Close(); main.Close(); }
            Directory.Delete(dir, true);
        }

        // A .pptx is a zip; three slide entries (and a part that is not a slide).
        PptFileItem Start(bool advanceOnTime, int advanceTime)
        {
            string fn = Path.Combine(dir, "slides.pptx");
            using (ZipArchive zip = new ZipArchive(File.Create(fn), ZipArchiveMode.Create))
            {
                // The _rels entry sits under the slides folder but is not a slide, so three slides
                // should be counted.
                foreach (string e in new[] { "ppt/slides/slide1.xml", "ppt/slides/slide2.xml", "ppt/slides/slide3.xml", "ppt/slides/_rels/slide1.xml.rels" })
                    using (StreamWriter w = new StreamWriter(zip.CreateEntry(e).Open())) w.Write("<x/>");
            }
            main = TestLed.Start(new LspConfig(), fn);
            item = main.led_window.GetLED().page.Items[0];
            PptFileItem ppt = (PptFileItem)item.Item;
            ppt.AdvanceTime = advanceTime;
            ppt.bAdvanceOnTime = advanceOnTime;
            ppt.StayTime = "1";
            return ppt;
        }

        Form Show()
        {
            // Returns null when no show is open.
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is MainForm) && !(f is PlayForm));
        }

        // Pumps the UI until the condition holds; returns the seconds it took.
        double Until(Func<bool> done, double max)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.Elapsed.TotalSeconds < max) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
            // Returns the elapsed time even when max is reached, so callers check the condition
            // themselves.
            return sw.Elapsed.TotalSeconds;
        }

        [Fact]
        public void PlayShowsTheSlidesOverTheItemEndsAfterThreeAndStartsAgain()
        {
            PptFileItem ppt = Start(true, 1);
            main.led_window.Play();
            Form show = Show();
            Assert.NotNull(show);
            // The show window covers the item exactly, in screen coordinates taken from the play
            // form.
            Assert.Equal(new Rectangle(main.led_window.form.PointToScreen(new Point(item.Left, item.Top)), new Size(item.Width, item.Height)), show.Bounds);
            Assert.Equal(BindItem.State.Looping, ppt.state);

            // The play loop may run the next show in the same pump as this one ends.
            double took = Until(() => show.IsDisposed, 6);
            // Three slides at one second each should end in about three seconds.
            Assert.InRange(took, 2.5, 4.5);

            // The play loop finds the item finished and runs the show again.
            Until(() => Show() != null, 2);
            Assert.NotNull(Show());
            // The new run opens a new show form instead of reusing the old one.
            Assert.NotSame(show, Show());
            Assert.Equal(BindItem.State.Looping, ppt.state);

            main.led_window.Stop();
            Assert.Null(Show());
            // Stop closes the show and puts the item back to Idle.
            Assert.Equal(BindItem.State.Idle, ppt.state);
        }

        [Fact]
        public void WithoutAdvanceOnTimeTheShowStaysOnItsSlideUntilStop()
        {
            // On time, a time of 0 would end the show at once.
            PptFileItem ppt = Start(false, 0);
            main.led_window.Play();
            // Pumps for a full second; the condition never holds.
            Until(() => false, 1);
            Assert.NotNull(Show());
            Assert.Equal(BindItem.State.Looping, ppt.state);
            main.led_window.Stop();
            Assert.Null(Show());
        }

        [Fact]
        public void StopDeletesTheSlideShowOptionsOfThatVersion()
        {
            // Created for the test, and the whole 16.0 key is deleted afterwards.
            string key = @"Software\Microsoft\Office\16.0\PowerPoint\Options";
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(key))
            {
                rk.SetValue("SSEndOnBlankSlide", 0);
                rk.SetValue("SSMenuButton", 0);
                rk.SetValue("Other", 1);
            }
            try
            {
                Start(true, 1);
                main.led_window.Play();
                main.led_window.Stop();
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(key))
                    Assert.Equal(new[] { "Other" }, rk.GetValueNames());
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office\16.0");
            }
        }
    }
}
