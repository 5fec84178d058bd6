// A plain stand-in for the Windows Media Player control library (WMPLib) on machines without it.
// It plays a file by the clock only (no audio output): a RIFF WAVE file's length comes from its
// header; a file it cannot read leaves the player stopped with duration 0. When the time is up the
// player is stopped again.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsUndefined = 0,
        wmppsStopped = 1,
        wmppsPlaying = 3,
        wmppsWaiting = 7,
    }

    public interface IWMPMedia
    {
        double duration { get; }
    }

    public class WindowsMediaPlayerClass
    {
        private class Media : IWMPMedia
        {
            public double duration { get; set; }
        }

        private string url = "";
        private Media media;
        private readonly Stopwatch clock = new Stopwatch();

        /// <summary>
        /// Setting it opens the file and starts playing it from the beginning.
        /// </summary>
        public string URL
        {
            get { return url; }
            set
            {
                url = value ?? "";
                clock.Reset();
                media = new Media { duration = WaveLength(url) };
                if (media.duration > 0)
                    clock.Start();
            }
        }

        public IWMPMedia currentMedia
        {
            get { return media; }
        }

        public WMPPlayState playState
        {
            get
            {
                if (media == null)
                    return WMPPlayState.wmppsUndefined;
                if (clock.IsRunning && clock.Elapsed.TotalSeconds >= media.duration)
                {
                    // The end of the file: stopped, back at the start.
                    clock.Reset();
                }
                return clock.IsRunning ? WMPPlayState.wmppsPlaying : WMPPlayState.wmppsStopped;
            }
        }

        public double currentPosition
        {
            get
            {
                if (playState != WMPPlayState.wmppsPlaying)
                    return 0;
                return clock.Elapsed.TotalSeconds;
            }
        }

        public void stop()
        {
            clock.Reset();
        }

        /// <summary>
        /// Seconds of sound in a RIFF WAVE file (data bytes / bytes per second), 0 when it cannot be read.
        /// </summary>
        private static double WaveLength(string path)
        {
            try
            {
                using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
                {
                    if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "RIFF")
                        return 0;
                    r.ReadUInt32();
                    if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "WAVE")
                        return 0;
                    uint byteRate = 0;
                    while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
                    {
                        string id = Encoding.ASCII.GetString(r.ReadBytes(4));
                        uint size = r.ReadUInt32();
                        long next = r.BaseStream.Position + size + (size & 1);
                        if (id == "fmt ")
                        {
                            r.ReadUInt16(); // format
                            r.ReadUInt16(); // channels
                            r.ReadUInt32(); // sample rate
                            byteRate = r.ReadUInt32();
                        }
                        else if (id == "data")
                        {
                            return byteRate == 0 ? 0 : (double)size / byteRate;
                        }
                        r.BaseStream.Position = next;
                    }
                }
            }
            catch
            {
            }
            return 0;
        }
    }
}
