// A plain stand-in for the video filters the media box puts in its DirectShow graph on machines without
// them: the ffdshow decoder (FFDShowFilter) and the program maker's renderer (MyRenderer) with its
// IDrawVideo, which paints the video into a container's DC. These machines decode no video: the renderer
// paints a plain picture whose colour follows the stream position.
using System;
using System.Drawing;
using DirectShowLib;

namespace CallaFen
{
    public interface IDrawVideo
    {
        void Draw(IntPtr hDC, int x, int y, int w, int h);
    }

    /// <summary>The decoder: takes any video in and gives uncompressed video out.</summary>
    public class FFDShowFilter : DsFilter
    {
        public FFDShowFilter()
        {
            AddPin("In", PinDirection.Input, Guid.Empty, MediaType.Video, Guid.Empty);
            AddPin("Out", PinDirection.Output, Guid.Empty, MediaType.Video, Guid.Empty);
        }
    }

    public class MyRenderer : DsFilter, IDrawVideo
    {
        public MyRenderer()
        {
            AddPin("VMR Input0", PinDirection.Input, Guid.Empty, MediaType.Video, Guid.Empty);
        }

        /// <summary>Fills the rectangle: black while no video reaches the renderer, else a colour
        /// whose hue goes once round the circle over a clip (every 10 s for a live source).</summary>
        public void Draw(IntPtr hDC, int x, int y, int w, int h)
        {
            Color c = Color.Black;
            if (Graph != null && Pins[0].ConnectedTo != null)
            {
                long pos = Graph.Position;
                long len = Graph.Duration > 0 ? Graph.Duration : 100000000;
                c = Hue(360.0 * (pos % (len + 1)) / len);
            }
            using (Graphics g = Graphics.FromHdc(hDC))
            using (SolidBrush b = new SolidBrush(c))
                g.FillRectangle(b, x, y, w, h);
        }

        static Color Hue(double deg)
        {
            double f = (deg % 60) / 60;
            int up = (int)(255 * f), down = 255 - up;
            switch ((int)(deg / 60) % 6)
            {
                case 0: return Color.FromArgb(255, up, 0);
                case 1: return Color.FromArgb(down, 255, 0);
                case 2: return Color.FromArgb(0, 255, up);
                case 3: return Color.FromArgb(0, down, 255);
                case 4: return Color.FromArgb(up, 0, 255);
                default: return Color.FromArgb(255, 0, down);
            }
        }
    }
}
