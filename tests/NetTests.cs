/*
 * Tests the raw Ethernet output. A class fixture makes a veth pair with the ip tool; the program
 * sends on one end, and a pcap capture on the other keeps frames of EtherType 0x88B5. Each test
 * sets size and options, starts the window painted one colour, waits until sending is idle, then
 * plays or draws and checks the captured frames byte by byte. The frame type sits at offset 14, or
 * 16 in the tile form: 0x05 starts or ends, 0x04 carries pixels stored blue, green, red.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using SharpPcap;
using SharpPcap.LibPcap;
using Xunit;

namespace CallaFen.Tests
{
    /// <summary>A veth pair made for these tests: Net sends on one end, the test captures on the other.</summary>
    public sealed class VethPair : IDisposable
    {
        /// <summary>
        /// The process id, cut to at most five digits, keeps names from separate runs apart while
        /// Dev and Peer stay short.
        /// </summary>
        public readonly string Dev = "cfn" + Process.GetCurrentProcess().Id % 100000;
        public string Peer { get { return Dev + "p"; } }
        public VethPair()
        {
            Ip("link add " + Dev + " type veth peer name " + Peer);
            Ip("link set " + Dev + " up");
            Ip("link set " + Peer + " up");
            // Refreshes pcap's list so the new interfaces can be found by name.
            LibPcapLiveDeviceList.Instance.Refresh();
        }
        static void Ip(string args)
        {
            Process.Start(new ProcessStartInfo("ip", args) { UseShellExecute = false }).WaitForExit();
        }
        /// <summary>
        /// Deleting one end of a veth pair removes both ends.
        /// </summary>
        public void Dispose() { Ip("link del " + Dev); }
    }

    public class NetTests : IClassFixture<VethPair>, IDisposable
    {
        /// <summary>
        /// Each channel has a distinct value, so a swapped channel order changes the colour read
        /// back.
        /// </summary>
        static readonly Color Colour = Color.FromArgb(0x30, 0x20, 0x10);
        readonly VethPair veth;
        readonly List<RawCapture> got = new List<RawCapture>();
        LibPcapLiveDevice cap;
        MainForm main;
        PlayForm form;

        public NetTests(VethPair v) { veth = v; }

        /// <summary>Starts the program with net send on the veth pair, then captures its frames.</summary>
        void Start(int w, int h, Action<LspConfig> set)
        {
            LspConfig cfg = new LspConfig { EnableNetSend = true, NetDevice = veth.Dev, ShowBackImg = false,
                LedWidth = w, LedHeight = h, TxBright = 77 };
            set(cfg);
            main = TestLed.Start(cfg);
            form = main.led_window.form;
            form.BackColor = Colour;
            // Waits out any sending caused by start-up, so those frames are not captured.
            Idle();
            cap = LibPcapLiveDeviceList.Instance[veth.Peer];
            // Packets arrive on the capture thread, so the list is locked both here and where
            // tests copy it.
            cap.OnPacketArrival += (s, e) => { lock (got) got.Add(e.GetPacket()); };
            cap.Open(DeviceModes.Promiscuous, 10);
            cap.Filter = "ether proto 0x88b5";
            cap.StartCapture();
        }

        void Idle()
        {
            // Sleeps at least once so that sending about to begin can set the flag, then waits
            // until it clears.
            do Thread.Sleep(300); while (main.net.sending);
        }

        List<RawCapture> Frames()
        {
            Idle();
            lock (got) return new List<RawCapture>(got);
        }

        public void Dispose()
        {
            if (cap != null) { cap.StopCapture(); cap.Close(); }
            MainForm.bRecing = false;
            if (main.led_window.Playing)
                main.led_window.Stop();
            form.Close();
            main.Close();
            main.Dispose();
        }

        static void AssertStart(byte[] f)
        {
            // A start frame is 72 bytes, with type 0x05 at offset 14 and the configured TxBright
            // of 77 at offset 23.
            Assert.Equal(72, f.Length);
            Assert.Equal(0x05, f[14]);
            Assert.Equal(77, f[23]);
        }

        /// <summary>A data frame: row y, from column x, n pixels, each B G R; returns the pixels.</summary>
        static Color[] Row(byte[] f, int y, int x, int n)
        {
            // Type 0x04 at offset 14, then big-endian row at 18-19, start column at 20-21 and
            // pixel count at 22-23; pixels begin at 24.
            Assert.Equal(new byte[] { 0x04, (byte)(y >> 8), (byte)y, (byte)(x >> 8), (byte)x, (byte)(n >> 8), (byte)n },
                new byte[] { f[14], f[18], f[19], f[20], f[21], f[22], f[23] });
            Color[] px = new Color[n];
            for (int i = 0; i < n; i++)
                px[i] = Color.FromArgb(f[26 + i * 3], f[25 + i * 3], f[24 + i * 3]);
            return px;
        }

        static void AllAre(Color want, Color[] px)
        {
            Assert.All(px, p => Assert.Equal(want.ToArgb(), p.ToArgb()));
        }

        static Color OnScreen(PlayForm form)
        {
            using (Bitmap b = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(b))
                    g.CopyFromScreen(form.Left + form.Width / 2, form.Top + form.Height / 2, 0, 0, new Size(1, 1));
                return b.GetPixel(0, 0);
            }
        }

        void Play()     // the play loop's first tick
        {
            main.led_window.Play();
            form.Draw();
        }

        [Fact]
        public void PlaySendsAStartFrameThenEachRowInPartsOfAtMost480Pixels()
        {
            Start(500, 4, c => { });
            Play();
            List<RawCapture> f = Frames();
            // A 500-pixel row needs two frames of 480 and 20 pixels, so 4 rows give 8 data frames
            // after the start frame.
            Assert.Equal(1 + 4 * 2, f.Count);
            AssertStart(f[0].Data);
            byte[] mac = LibPcapLiveDeviceList.Instance[veth.Dev].MacAddress.GetAddressBytes();
            // The start frame is broadcast from the sending end's MAC with EtherType 0x88B5.
            Assert.Equal(new byte[] { 255, 255, 255, 255, 255, 255, mac[0], mac[1], mac[2], mac[3], mac[4], mac[5], 0x88, 0xB5 },
                f[0].Data.Take(14));
            for (int y = 0; y < 4; y++)
            {
                AllAre(Colour, Row(f[1 + 2 * y].Data, y, 0, 480));
                AllAre(Colour, Row(f[2 + 2 * y].Data, y, 480, 20));
            }
        }

        [Fact]
        public void LockDisplaySendsTheStartFrameAlone()
        {
            Start(64, 8, c => c.LockDisplay = true);
            Play();
            List<RawCapture> f = Frames();
            // With LockDisplay on, the start frame goes out and no pixel rows follow.
            Assert.Single(f);
            AssertStart(f[0].Data);
        }

        [Fact]
        public void Rotation90SendsThePictureTurned()
        {
            Start(64, 32, c => c.Rotation = 90);
            Play();
            List<RawCapture> f = Frames();
            Assert.Equal(33, f.Count);
            // Turned a quarter, the 64x32 picture stands 32 wide in the middle, black on both sides.
            for (int y = 0; y < 32; y++)
            {
                Color[] px = Row(f[1 + y].Data, y, 0, 64);
                // The turned picture fills columns 16 to 47, so 10 and 54 lie outside it and 20,
                // 32 and 44 inside.
                AllAre(Color.Black, new[] { px[10], px[54] });
                AllAre(Colour, new[] { px[20], px[32], px[44] });
            }
        }

        [Fact]
        public void RecordSendsTwoBlankRowsAnEndFrameAndStayFramesAfterTheFrame()
        {
            Start(40, 4, c => { });
            MainForm.bRecing = true;
            Play();
            List<RawCapture> f = Frames();
            // The start frame, 4 rows, 2 blank rows (4 and 5), an end frame and 1000 stay frames.
            Assert.Equal(1 + 4 + 2 + 1 + 1000, f.Count);
            AssertStart(f[0].Data);
            AllAre(Colour, Row(f[4].Data, 3, 0, 40));
            AllAre(Color.Black, Row(f[5].Data, 4, 0, 40));
            AllAre(Color.Black, Row(f[6].Data, 5, 0, 40));
            // The end frame reuses type 0x05, with zeros at offsets 18 and 19.
            Assert.Equal(new byte[] { 0x05, 0, 0 }, new[] { f[7].Data[14], f[7].Data[18], f[7].Data[19] });
            for (int i = 8; i < f.Count; i++)
                Assert.Equal(0x10, f[i].Data[14]);
            // A 256x128 hub spaces the stay frames 25 microseconds apart, and Net keeps the spacing.
            Assert.True((f[f.Count - 1].Timeval.Date - f[7].Timeval.Date).TotalMilliseconds >= 25);
        }

        [Fact]
        public void EditingSendsTheDesktopAtTheLedInTheHubSize()
        {
            // Hub size 24x3 sets what the edit view sends: 3 rows of 24 pixels.
            Start(64, 32, c => { c.HubWidth = 24; c.HubHeight = 3; });
            form.Draw();        // shows the colour on the screen
            Idle();
            // Drops the first draw's frames; the second draw sends the colour already on screen.
            lock (got) got.Clear();
            form.Draw();
            List<RawCapture> f = Frames();
            Assert.Equal(4, f.Count);
            AssertStart(f[0].Data);
            for (int y = 0; y < 3; y++)
                AllAre(Colour, Row(f[1 + y].Data, y, 0, 24));
        }

        [Fact]
        public void NoDisplayOnNetSendLeavesTheWindowUndrawnWhilePlaying()
        {
            Start(64, 32, c => c.NoDisplayOnNetSend = true);
            using (Graphics g = form.CreateGraphics())
                g.Clear(Color.Magenta);
            Play();
            Assert.Equal(33, Frames().Count);
            // 33 frames went out, but the magenta painted straight onto the window is still on
            // screen, so playing drew nothing there.
            Assert.Equal(Color.Magenta.ToArgb(), OnScreen(form).ToArgb());
        }

        [Fact]
        public void TheTileFormSendsEach16x16TileAfterAStartFrameWithTheStay()
        {
            Start(32, 16, c => { });
            Play();
            Idle();
            lock (got) got.Clear();
            // Sends the 32x16 surface in the tile form: a start frame, then one frame for each
            // 16x16 tile.
            form.gdi_dc.Send(main.net, (ushort)10, 0);
            List<RawCapture> f = Frames();
            Assert.Equal(3, f.Count);
            Assert.Equal(new byte[] { 0x05, 250, 0 }, new[] { f[0].Data[16], f[0].Data[18], f[0].Data[19] });
            for (int t = 0; t < 2; t++)
            {
                byte[] d = f[1 + t].Data;
                Assert.Equal(new byte[] { 0x04, (byte)t, 0 }, new[] { d[16], d[19], d[20] });
                for (int i = 0; i < 256; i++)
                    Assert.Equal(Colour.ToArgb(), Color.FromArgb(d[23 + i * 4], d[22 + i * 4], d[21 + i * 4]).ToArgb());
            }
            // A stay of a second or more is waited out, and the call returns.
            Stopwatch sw = Stopwatch.StartNew();
            // A background thread cannot keep the process alive if the send hangs, and Join caps
            // the wait at five seconds.
            Thread send = new Thread(() => form.gdi_dc.Send(main.net, (ushort)10, 1200)) { IsBackground = true };
            send.Start();
            Assert.True(send.Join(5000));
            Assert.InRange(sw.ElapsedMilliseconds, 1200, 3000);
        }

        [Fact]
        public void AnUnknownDeviceSendsNothingAndTheLedIsStillShown()
        {
            Start(64, 32, c => { c.NetDevice = "nosuchdev0"; c.NoDisplayOnNetSend = true; });
            // A device that does not exist leaves the sender inactive.
            Assert.False(main.net.Active);
            Play();
            Assert.Empty(Frames());
            // The window still shows the colour even with NoDisplayOnNetSend set.
            Assert.Equal(Colour.ToArgb(), OnScreen(form).ToArgb());
        }
    }
}
