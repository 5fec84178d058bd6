// WinApi: a managed stand-in for the Windows API calls (user32's SendMessage/SetWindowPos/FindWindow/
// GetClientRect, kernel32's LoadLibrary, the RichEdit messages) on machines without it. Messages are carried
// out on the WinForms control that owns the window handle; windows are found and measured over libX11;
// pixels go through GdiApi.
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CallaFen
{
    public static class WinApi
    {
        public const int WM_PRINT = 0x0317;
        public const int EM_FORMATRANGE = 0x0439;
        public const int EM_SETPARAFORMAT = 0x0447;

        public static class WindowStyles
        {
            public const int WS_BORDER = 0x00800000;
            public const int WS_VSCROLL = 0x00200000;
            public const int WS_HSCROLL = 0x00100000;
            public const int ES_DISABLENOSCROLL = 0x00002000;
            public const int WS_EX_CLIENTEDGE = 0x00000200;
        }

        public enum ControlDrawFlags
        {
            PRF_CLIENT = 0x04,
            PRF_CHILDREN = 0x10,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CHARRANGE
        {
            public int cpMin;
            public int cpMax;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct FORMATRANGE
        {
            public IntPtr hdc;
            public IntPtr hdcTarget;
            public RECT rc;
            public RECT rcPage;
            public CHARRANGE chrg;
        }

        /// <summary>The members of RichEdit's PARAFORMAT2 that the code sets.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PARAFORMAT2
        {
            public const uint PFM_ALIGNMENT = 0x00000008;

            public enum TextAlign : ushort
            {
                PFA_LEFT = 1,
                PFA_RIGHT = 2,
                PFA_CENTER = 3,
                PFA_JUSTIFY = 4,
            }

            public int cbSize;
            public uint dwMask;
            public int dxStartIndent;
            public int dxRightIndent;
            public int dxOffset;
            public ushort wAlignment;
            public int dyLineSpacing;
            public byte bLineSpacingRule;
        }

        /// <summary>Nothing is loaded: the handle only says the library is there.</summary>
        public static IntPtr LoadLibrary(string lpFileName)
        {
            return new IntPtr(1);
        }

        /// <summary>
        /// WM_PRINT paints the control into the HDC (wParam). EM_FORMATRANGE lays out and draws a page of a
        /// RichTextBox (lParam points to a FORMATRANGE) and returns the first character left for the next page.
        /// </summary>
        public static IntPtr SendMessageA(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam)
        {
            Control c = Control.FromHandle(hWnd);
            if (c == null)
                return IntPtr.Zero;
            if (Msg == WM_PRINT)
                return Print(c, wParam);
            if (Msg == EM_FORMATRANGE && c is RichTextBox && lParam != IntPtr.Zero)
            {
                FORMATRANGE fr = (FORMATRANGE)Marshal.PtrToStructure(lParam, typeof(FORMATRANGE));
                return (IntPtr)FormatRange((RichTextBox)c, fr, wParam != IntPtr.Zero);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// EM_SETPARAFORMAT: the alignment goes to the whole text (Mono has no justify, so it is left). Mono's
        /// RichTextBox has no line spacing or indents; they are not applied.
        /// </summary>
        public static IntPtr SendMessage(HandleRef hWnd, int msg, int wParam, ref PARAFORMAT2 lParam)
        {
            RichTextBox box = Control.FromHandle(hWnd.Handle) as RichTextBox;
            if (box == null || msg != EM_SETPARAFORMAT)
                return IntPtr.Zero;
            if ((lParam.dwMask & PARAFORMAT2.PFM_ALIGNMENT) != 0)
            {
                HorizontalAlignment align = HorizontalAlignment.Left;
                if (lParam.wAlignment == (ushort)PARAFORMAT2.TextAlign.PFA_RIGHT)
                    align = HorizontalAlignment.Right;
                else if (lParam.wAlignment == (ushort)PARAFORMAT2.TextAlign.PFA_CENTER)
                    align = HorizontalAlignment.Center;
                int start = box.SelectionStart, length = box.SelectionLength;
                box.SelectAll();
                box.SelectionAlignment = align;
                box.Select(start, length);
            }
            return new IntPtr(1);
        }

        static IntPtr Print(Control c, IntPtr hdc)
        {
            if (c.Width <= 0 || c.Height <= 0)
                return IntPtr.Zero;
            using (Bitmap b = new Bitmap(c.Width, c.Height))
            {
                try
                {
                    c.DrawToBitmap(b, new Rectangle(0, 0, c.Width, c.Height));
                }
                catch (Exception)
                {
                    // A control Mono cannot paint (a WebBrowser without engine) prints nothing.
                    return IntPtr.Zero;
                }
                using (Graphics g = Graphics.FromImage(b))
                {
                    IntPtr src = g.GetHdc();
                    GdiApi.BitBlt(hdc, 0, 0, c.Width, c.Height, src, 0, 0, GdiApi.SRCCOPY);
                    g.ReleaseHdc(src);
                }
            }
            return new IntPtr(1);
        }

        /// <summary>
        /// Lays the text out from chrg.cpMin in rc (twips, 15 a pixel at 96 dpi) on the box's BackColor: lines
        /// wrap at a space when they can, each run keeps its font and colour, each line its alignment. At least
        /// one line goes on a page. Returns the index of the first character that did not fit.
        /// </summary>
        static int FormatRange(RichTextBox box, FORMATRANGE fr, bool render)
        {
            Rectangle page = Rectangle.FromLTRB(fr.rc.Left / 15, fr.rc.Top / 15, fr.rc.Right / 15, fr.rc.Bottom / 15);
            string text = box.Text;
            int end = fr.chrg.cpMax < 0 || fr.chrg.cpMax > text.Length ? text.Length : fr.chrg.cpMax;
            int start = Math.Max(0, Math.Min(fr.chrg.cpMin, end));
            int selStart = box.SelectionStart, selLength = box.SelectionLength;
            Font[] fonts = new Font[text.Length + 1];
            Color[] colors = new Color[text.Length + 1];
            float[] widths = new float[text.Length + 1];
            StringFormat sf = (StringFormat)StringFormat.GenericTypographic.Clone();
            sf.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
            Bitmap scratch = new Bitmap(1, 1);
            Graphics measure = Graphics.FromImage(scratch);
            Graphics g = null;
            if (render)
            {
                g = Graphics.FromHdc(fr.hdc);
                g.SetClip(page);
                g.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
                using (SolidBrush back = new SolidBrush(box.BackColor))
                    g.FillRectangle(back, page);
            }

            // Takes the font, colour and width of character k the first time it is needed.
            Func<int, Font> style = k =>
            {
                if (fonts[k] == null)
                {
                    box.Select(k, 1);
                    fonts[k] = box.SelectionFont ?? box.Font;
                    colors[k] = box.SelectionColor;
                    if (k < text.Length && text[k] != '\n')
                        widths[k] = measure.MeasureString(text.Substring(k, 1), fonts[k], PointF.Empty, sf).Width;
                }
                return fonts[k];
            };

            int i = start;
            float top = 0;
            while (i < end)
            {
                // The line runs from i to lineEnd; the next one starts at next.
                int j = i, lastSpace = -1;
                float x = 0;
                while (j < end && text[j] != '\n')
                {
                    style(j);
                    if (x + widths[j] > page.Width && j > i)
                        break;
                    if (text[j] == ' ')
                        lastSpace = j;
                    x += widths[j];
                    j++;
                }
                int lineEnd = j, next = j;
                if (j < end && text[j] == '\n')
                    next = j + 1;
                else if (j < end && lastSpace >= i)
                    lineEnd = next = lastSpace + 1;

                float height = 0, ascent = 0;
                for (int k = i; k < Math.Max(lineEnd, i + 1); k++)
                {
                    Font f = style(k);
                    height = Math.Max(height, f.GetHeight(96f));
                    ascent = Math.Max(ascent, Ascent(f));
                }
                if (top + height > page.Height && top > 0)
                    break;
                if (render)
                    DrawLine(g, box, text, i, lineEnd, fonts, colors, widths, sf, page.X, page.Y + top + ascent, page.Width);
                top += height;
                i = next;
            }

            box.Select(selStart, selLength);
            measure.Dispose();
            scratch.Dispose();
            if (g != null)
                g.Dispose();
            return i;
        }

        static float Ascent(Font f)
        {
            FontFamily ff = f.FontFamily;
            return f.SizeInPoints * 96f / 72f * ff.GetCellAscent(f.Style) / ff.GetEmHeight(f.Style);
        }

        static void DrawLine(Graphics g, RichTextBox box, string text, int from, int to, Font[] fonts, Color[] colors,
            float[] widths, StringFormat sf, float left, float baseline, int pageWidth)
        {
            int last = to;
            while (last > from && text[last - 1] == ' ')
                last--;
            float width = 0;
            for (int k = from; k < last; k++)
                width += widths[k];
            // The paragraph's first character: Mono's SelectionAlignment fails inside a wrapped paragraph.
            box.Select(from == 0 ? 0 : text.LastIndexOf('\n', from - 1) + 1, 0);
            float x = left;
            if (box.SelectionAlignment == HorizontalAlignment.Right)
                x += pageWidth - width;
            else if (box.SelectionAlignment == HorizontalAlignment.Center)
                x += (pageWidth - width) / 2;

            int k0 = from;
            while (k0 < last)
            {
                int k1 = k0;
                float runWidth = 0;
                while (k1 < last && fonts[k1].Equals(fonts[k0]) && colors[k1] == colors[k0])
                    runWidth += widths[k1++];
                using (SolidBrush brush = new SolidBrush(colors[k0]))
                    g.DrawString(text.Substring(k0, k1 - k0), fonts[k0], brush, x, baseline - Ascent(fonts[k0]), sf);
                x += runWidth;
                k0 = k1;
            }
        }

        [DllImport("libX11")]
        static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11")]
        static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11")]
        static extern int XQueryTree(IntPtr display, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
        [DllImport("libX11")]
        static extern int XFetchName(IntPtr display, IntPtr w, out IntPtr name);
        [DllImport("libX11")]
        static extern int XFree(IntPtr data);
        [DllImport("libX11")]
        static extern int XGetGeometry(IntPtr display, IntPtr d, out IntPtr root, out int x, out int y,
            out int width, out int height, out int border, out int depth);

        static IntPtr display;

        /// <summary>
        /// The X window, of any program, whose name is the title: a top-level window, or the one a window
        /// manager has put in its frame. The class is not looked at. Zero when there is none.
        /// </summary>
        public static IntPtr FindWindow(string lpClassName, string lpWindowName)
        {
            if (display == IntPtr.Zero)
                display = XOpenDisplay(IntPtr.Zero);
            return display == IntPtr.Zero ? IntPtr.Zero : FindNamed(XDefaultRootWindow(display), lpWindowName, 2);
        }

        static IntPtr FindNamed(IntPtr window, string name, int depth)
        {
            IntPtr root, parent, children, found = IntPtr.Zero;
            int count;
            if (depth == 0 || XQueryTree(display, window, out root, out parent, out children, out count) == 0)
                return IntPtr.Zero;
            for (int i = 0; i < count && found == IntPtr.Zero; i++)
            {
                IntPtr child = Marshal.ReadIntPtr(children, i * IntPtr.Size), text;
                if (XFetchName(display, child, out text) != 0)
                {
                    if (Marshal.PtrToStringAnsi(text) == name)
                        found = child;
                    XFree(text);
                }
            }
            for (int i = 0; i < count && found == IntPtr.Zero; i++)
                found = FindNamed(Marshal.ReadIntPtr(children, i * IntPtr.Size), name, depth - 1);
            if (children != IntPtr.Zero)
                XFree(children);
            return found;
        }

        /// <summary>The window's size as X has it; an X window has no frame of its own, so it is all client.</summary>
        public static bool GetClientRect(IntPtr hWnd, out RECT lpRect)
        {
            IntPtr root;
            int x, y, width, height, border, depth;
            lpRect = new RECT();
            if (display == IntPtr.Zero || XGetGeometry(display, hWnd, out root, out x, out y, out width, out height, out border, out depth) == 0)
                return false;
            lpRect.Right = width;
            lpRect.Bottom = height;
            return true;
        }

        public const uint SWP_NOSIZE = 0x0001;
        public const uint SWP_NOMOVE = 0x0002;
        public const uint SWP_SHOWWINDOW = 0x0040;
        public const uint SWP_NOOWNERZORDER = 0x0200;

        /// <summary>
        /// Moves and sizes the window's control as the flags allow. As to the order, -1 (HWND_TOPMOST) makes
        /// a form topmost and -2 (HWND_NOTOPMOST) ends it; other values leave the order as it is.
        /// </summary>
        public static bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags)
        {
            Control c = Control.FromHandle(hWnd);
            if (c == null)
                return false;
            if ((uFlags & SWP_NOMOVE) == 0)
                c.Location = new Point(X, Y);
            if ((uFlags & SWP_NOSIZE) == 0)
                c.Size = new Size(cx, cy);
            Form f = c as Form;
            if (f != null && (hWndInsertAfter == -1 || hWndInsertAfter == -2))
                f.TopMost = hWndInsertAfter == -1;
            if ((uFlags & SWP_SHOWWINDOW) != 0)
                c.Visible = true;
            return true;
        }
    }
}
