// GdiApi: a managed stand-in for the Windows GDI calls (gdi32, user32's GetDC/ReleaseDC/GetDesktopWindow,
// msimg32's TransparentBlt) on machines without the Windows API. It works on real pixels through Mono's
// System.Drawing over libgdiplus, plus a few calls into libgdiplus and libX11.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CallaFen
{
    /// <summary>
    /// A memory DC is a small unmanaged block shaped like the two fields of libgdiplus's GpGraphics that
    /// Mono's Graphics.FromHdc reads for a memory bitmap: the image pointer and, 8 bytes later, the type.
    /// So Graphics.FromHdc(dc) draws into the bitmap selected into it. A bitmap is a Format32bppRgb Bitmap
    /// over AllocHGlobal memory (stride width*4, top-down). Any other HDC is a libgdiplus GpGraphics from
    /// Graphics.GetHdc(): one on an image is read with GdipBitmapLockBits and written through
    /// Graphics.FromHdc; one on an X window is written the same way and read by a copy of its screen area.
    /// </summary>
    public static class GdiApi
    {
        public const uint SRCCOPY = 0x00CC0020;
        public const uint SRCINVERT = 0x00660046;
        public const uint SRCAND = 0x008800C6;
        public const uint SRCPAINT = 0x00EE0086;
        public const uint BI_RGB = 0;
        public const uint DIB_RGB_COLORS = 0;
        public const int PS_SOLID = 0;

        [StructLayout(LayoutKind.Sequential)]
        public struct BITMAPINFOHEADER
        {
            public const uint HEADER_SIZE_CB = 40;
            public uint biSize;
            public int biWidth;
            public int biHeight;
            public ushort biPlanes;
            public ushort biBitCount;
            public uint biCompression;
            public uint biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
        }

        class GdiObject
        {
            public IntPtr Handle;
        }

        // What a new memory DC holds, as in Windows: a black pen, a white brush and the default bitmap (here
        // no pixels: drawing into it goes nowhere). Stock objects: DeleteObject leaves them.
        static readonly GdiPen stockPen = new GdiPen { Color = Color.Black, Width = 1 };
        static readonly GdiBrush stockBrush = new GdiBrush { Color = Color.White };
        static readonly GdiObject stockBitmap = new GdiObject();

        class DibBitmap : GdiObject
        {
            public Bitmap Image;
            public IntPtr Native;
            public IntPtr Bits;
            public MemoryDc SelectedIn;
        }

        class GdiPen : GdiObject
        {
            public Color Color;
            public int Width;
        }

        class GdiBrush : GdiObject
        {
            public Color Color;
        }

        class MemoryDc : GdiObject
        {
            public DibBitmap Bitmap;
            public GdiPen Pen;
            public GdiBrush Brush;
            public Point Position;
            public int StretchMode = 1;
            public Region Clip;
        }

        /// <summary>A window DC from GetDC: the Graphics that owns it is kept until ReleaseDC.</summary>
        class WindowDc : GdiObject
        {
            public IntPtr Hwnd;
            public Graphics Graphics;
        }

        // libgdiplus GraphicsType values.
        const int GtX11Drawable = 1;
        const int GtMemoryBitmap = 2;

        static readonly object sync = new object();
        static readonly Dictionary<IntPtr, GdiObject> objects = new Dictionary<IntPtr, GdiObject>();
        // Pens, brushes and bitmaps are numbered from here up, above any X window id (29 bits), and never reused.
        static long nextHandle = 0x40000000;
        static readonly FieldInfo nativeObject = typeof(Image).GetField("nativeObject", BindingFlags.NonPublic | BindingFlags.Instance);
        static int imageOffset = -1;

        static GdiApi()
        {
            Add(stockPen, IntPtr.Zero);
            Add(stockBrush, IntPtr.Zero);
            Add(stockBitmap, IntPtr.Zero);
        }

        /// <summary>
        /// Where GpGraphics keeps its image pointer (the type follows 8 bytes later, the X display and
        /// drawable sit 16 and 8 bytes before it), found once on a probe Graphics.
        /// </summary>
        static int ImageOffset
        {
            get
            {
                if (imageOffset < 0)
                {
                    using (Bitmap probe = new Bitmap(1, 1))
                    using (Graphics g = Graphics.FromImage(probe))
                    {
                        IntPtr hdc = g.GetHdc();
                        IntPtr native = (IntPtr)nativeObject.GetValue(probe);
                        for (int off = 16; off < 512 && imageOffset < 0; off += IntPtr.Size)
                        {
                            if (Marshal.ReadIntPtr(hdc, off) == native && Marshal.ReadInt32(hdc, off + 8) == GtMemoryBitmap)
                                imageOffset = off;
                        }
                        g.ReleaseHdc(hdc);
                    }
                    if (imageOffset < 0)
                        throw new NotSupportedException("libgdiplus keeps no image pointer where GdiApi looks for it");
                }
                return imageOffset;
            }
        }

        static IntPtr Add(GdiObject o, IntPtr handle)
        {
            lock (sync)
            {
                if (handle == IntPtr.Zero)
                    handle = (IntPtr)(nextHandle++);
                o.Handle = handle;
                objects[handle] = o;
            }
            return handle;
        }

        static GdiObject Find(IntPtr handle)
        {
            GdiObject o;
            lock (sync)
                objects.TryGetValue(handle, out o);
            return o;
        }

        static GdiObject Remove(IntPtr handle)
        {
            GdiObject o;
            lock (sync)
            {
                if (objects.TryGetValue(handle, out o))
                    objects.Remove(handle);
            }
            return o;
        }

        public static IntPtr CreateCompatibleDC(IntPtr hdc)
        {
            int size = ImageOffset + 16;
            IntPtr block = Marshal.AllocHGlobal(size);
            Marshal.Copy(new byte[size], 0, block, size);
            Marshal.WriteInt32(block, ImageOffset + 8, GtMemoryBitmap);
            return Add(new MemoryDc { Pen = stockPen, Brush = stockBrush }, block);
        }

        public static bool DeleteDC(IntPtr hdc)
        {
            return Find(hdc) is MemoryDc && Free(hdc);
        }

        /// <summary>Only 32-bit BI_RGB sections are made; the rows are always top-down.</summary>
        public static unsafe IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFOHEADER pbmi, uint usage, IntPtr ppvBits, IntPtr hSection, uint offset)
        {
            if (pbmi.biBitCount != 32 || pbmi.biCompression != BI_RGB)
                return IntPtr.Zero;
            IntPtr handle = CreateCompatibleBitmap(hdc, pbmi.biWidth, Math.Abs(pbmi.biHeight));
            if (handle != IntPtr.Zero && ppvBits != IntPtr.Zero)
                *(IntPtr*)ppvBits = ((DibBitmap)Find(handle)).Bits;
            return handle;
        }

        public static IntPtr CreateCompatibleBitmap(IntPtr hdc, int cx, int cy)
        {
            if (cx <= 0 || cy <= 0)
                return IntPtr.Zero;
            DibBitmap b = new DibBitmap();
            int size = cx * cy * 4;
            b.Bits = Marshal.AllocHGlobal(size);
            Marshal.Copy(new byte[size], 0, b.Bits, size);
            b.Image = new Bitmap(cx, cy, cx * 4, PixelFormat.Format32bppRgb, b.Bits);
            b.Native = (IntPtr)nativeObject.GetValue(b.Image);
            return Add(b, IntPtr.Zero);
        }

        public static IntPtr CreatePen(int fnPenStyle, int nWidth, uint crColor)
        {
            GdiPen p = new GdiPen();
            p.Color = ColorTranslator.FromWin32((int)crColor);
            p.Width = Math.Max(1, nWidth);
            return Add(p, IntPtr.Zero);
        }

        public static IntPtr CreateSolidBrush(uint crColor)
        {
            GdiBrush b = new GdiBrush();
            b.Color = ColorTranslator.FromWin32((int)crColor);
            return Add(b, IntPtr.Zero);
        }

        /// <summary>
        /// Returns the object of the same kind that was selected before; IntPtr.Zero, or a bitmap selected in
        /// another DC, is not selected and gives IntPtr.Zero.
        /// </summary>
        public static IntPtr SelectObject(IntPtr hdc, IntPtr h)
        {
            MemoryDc dc = Find(hdc) as MemoryDc;
            if (dc == null)
                return IntPtr.Zero;
            GdiObject o = Find(h);
            GdiObject old;
            lock (sync)
            {
                if (o is GdiPen)
                {
                    old = dc.Pen;
                    dc.Pen = (GdiPen)o;
                }
                else if (o is GdiBrush)
                {
                    old = dc.Brush;
                    dc.Brush = (GdiBrush)o;
                }
                else if (o == stockBitmap || o is DibBitmap)
                {
                    DibBitmap b = o as DibBitmap;
                    if (b != null && b.SelectedIn != null && b.SelectedIn != dc)
                        return IntPtr.Zero;
                    old = dc.Bitmap ?? stockBitmap;
                    if (dc.Bitmap != null)
                        dc.Bitmap.SelectedIn = null;
                    SetBitmap(dc, b);
                }
                else
                    return IntPtr.Zero;
            }
            return old == null ? IntPtr.Zero : old.Handle;
        }

        static void SetBitmap(MemoryDc dc, DibBitmap b)
        {
            dc.Bitmap = b;
            if (b != null)
                b.SelectedIn = dc;
            Marshal.WriteIntPtr(dc.Handle, ImageOffset, b == null ? IntPtr.Zero : b.Native);
        }

        /// <summary>
        /// As in Windows, a pen, brush or bitmap still selected into a DC, a stock object, a DC and a handle not
        /// made here (a window, one already deleted) are left alone and give false.
        /// </summary>
        public static bool DeleteObject(IntPtr hObject)
        {
            lock (sync)
            {
                GdiObject o = Find(hObject);
                if (o == null || o == stockPen || o == stockBrush || o == stockBitmap || o is MemoryDc || o is WindowDc
                    || o is DibBitmap && ((DibBitmap)o).SelectedIn != null)
                    return false;
                foreach (GdiObject d in objects.Values)
                    if (d is MemoryDc && (((MemoryDc)d).Pen == o || ((MemoryDc)d).Brush == o))
                        return false;
            }
            return Free(hObject);
        }

        /// <summary>Frees any object made here, DCs included; a DC's bitmap is taken out of it.</summary>
        static bool Free(IntPtr hObject)
        {
            GdiObject o = Remove(hObject);
            if (o == null)
                return false;
            DibBitmap b = o as DibBitmap;
            if (b != null)
            {
                b.Image.Dispose();
                Marshal.FreeHGlobal(b.Bits);
            }
            MemoryDc dc = o as MemoryDc;
            if (dc != null)
            {
                lock (sync)
                {
                    if (dc.Bitmap != null)
                        dc.Bitmap.SelectedIn = null;
                }
                if (dc.Clip != null)
                    dc.Clip.Dispose();
                Marshal.FreeHGlobal(dc.Handle);
            }
            WindowDc wdc = o as WindowDc;
            if (wdc != null)
            {
                wdc.Graphics.ReleaseHdc(wdc.Handle);
                wdc.Graphics.Dispose();
            }
            return true;
        }

        /// <summary>The X root window.</summary>
        public static IntPtr GetDesktopWindow()
        {
            // Mono's Graphics.FromHwnd takes IntPtr.Zero for the root window.
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                IntPtr hdc = g.GetHdc();
                IntPtr root = Marshal.ReadIntPtr(hdc, ImageOffset - 8);
                g.ReleaseHdc(hdc);
                return root;
            }
        }

        /// <summary>
        /// The DC of an X window (the desktop's too), drawn on through Graphics.FromHdc. A window keeps one DC
        /// at a time: asking again releases the one it had, since MyMediaBox never calls ReleaseDC.
        /// </summary>
        public static IntPtr GetDC(IntPtr hWnd)
        {
            WindowDc old = null;
            lock (sync)
            {
                foreach (GdiObject o in objects.Values)
                    if (o is WindowDc && ((WindowDc)o).Hwnd == hWnd)
                        old = (WindowDc)o;
            }
            if (old != null)
                Free(old.Handle);
            WindowDc dc = new WindowDc();
            dc.Hwnd = hWnd;
            dc.Graphics = Graphics.FromHwnd(hWnd);
            // A Graphics finalized with its HDC out throws at exit; this one is released here or never.
            GC.SuppressFinalize(dc.Graphics);
            return Add(dc, dc.Graphics.GetHdc());
        }

        public static int ReleaseDC(IntPtr hWnd, IntPtr hDC)
        {
            return Find(hDC) is WindowDc && Free(hDC) ? 1 : 0;
        }

        public static int SetStretchBltMode(IntPtr hdc, int mode)
        {
            MemoryDc dc = Find(hdc) as MemoryDc;
            if (dc == null)
                return 0;
            int old = dc.StretchMode;
            dc.StretchMode = mode;
            return old;
        }

        public static bool BitBlt(IntPtr hdc, int x, int y, int cx, int cy, IntPtr hdcSrc, int x1, int y1, uint rop)
        {
            return Blt(hdc, x, y, cx, cy, hdcSrc, x1, y1, cx, cy, rop, -1);
        }

        /// <summary>Every stretch mode samples the nearest source pixel.</summary>
        public static bool StretchBlt(IntPtr hdcDest, int xDest, int yDest, int wDest, int hDest,
            IntPtr hdcSrc, int xSrc, int ySrc, int wSrc, int hSrc, uint rop)
        {
            return Blt(hdcDest, xDest, yDest, wDest, hDest, hdcSrc, xSrc, ySrc, wSrc, hSrc, rop, -1);
        }

        public static bool TransparentBlt(IntPtr hdcDest, int xDest, int yDest, int wDest, int hDest,
            IntPtr hdcSrc, int xSrc, int ySrc, int wSrc, int hSrc, uint crTransparent)
        {
            int rgb = (int)(((crTransparent & 0xFF) << 16) | (crTransparent & 0xFF00) | ((crTransparent >> 16) & 0xFF));
            return Blt(hdcDest, xDest, yDest, wDest, hDest, hdcSrc, xSrc, ySrc, wSrc, hSrc, SRCCOPY, rgb);
        }

        /// <summary>
        /// Pixels are 0xAARRGGBB ints; alpha 255 marks a pixel that exists, 0 one that is skipped (outside
        /// the source, or the key colour).
        /// </summary>
        static bool Blt(IntPtr hdcDest, int x, int y, int w, int h, IntPtr hdcSrc, int sx, int sy, int sw, int sh, uint rop, int key)
        {
            if (w <= 0 || h <= 0 || sw <= 0 || sh <= 0)
                return false;
            if (rop != SRCCOPY && rop != SRCINVERT && rop != SRCAND && rop != SRCPAINT)
                return false;
            int[] src = Read(hdcSrc, sx, sy, sw, sh);
            int[] px = src;
            if (sw != w || sh != h)
            {
                px = new int[w * h];
                for (int j = 0; j < h; j++)
                    for (int i = 0; i < w; i++)
                        px[j * w + i] = src[(int)((long)j * sh / h) * sw + (int)((long)i * sw / w)];
            }
            int[] dst = rop == SRCCOPY ? null : Read(hdcDest, x, y, w, h);
            for (int i = 0; i < px.Length; i++)
            {
                if (px[i] == 0)
                    continue;
                if ((px[i] & 0xFFFFFF) == key)
                    px[i] = 0;
                else if (rop == SRCINVERT)
                    px[i] = dst[i] ^ px[i] | unchecked((int)0xFF000000);
                else if (rop == SRCAND)
                    px[i] = dst[i] & px[i];
                else if (rop == SRCPAINT)
                    px[i] = dst[i] | px[i];
            }
            Write(hdcDest, x, y, w, h, px);
            return true;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct GpRect
        {
            public int X, Y, Width, Height;
        }

        [DllImport("gdiplus")]
        static extern int GdipGetImageWidth(IntPtr image, out uint width);
        [DllImport("gdiplus")]
        static extern int GdipGetImageHeight(IntPtr image, out uint height);
        // data points to libgdiplus's BitmapData: width, height, stride, format, scan0 first, then its own fields.
        [DllImport("gdiplus")]
        static extern int GdipBitmapLockBits(IntPtr bitmap, ref GpRect rect, int flags, int format, IntPtr data);
        [DllImport("gdiplus")]
        static extern int GdipBitmapUnlockBits(IntPtr bitmap, IntPtr data);
        [DllImport("libX11")]
        static extern int XGetGeometry(IntPtr display, IntPtr d, out IntPtr root, out int x, out int y,
            out int width, out int height, out int border, out int depth);
        [DllImport("libX11")]
        static extern bool XTranslateCoordinates(IntPtr display, IntPtr src, IntPtr dest, int x, int y,
            out int destX, out int destY, out IntPtr child);

        /// <summary>The w x h pixels at (x, y) of any HDC; pixels it does not have come back as 0.</summary>
        static int[] Read(IntPtr hdc, int x, int y, int w, int h)
        {
            int[] px = new int[w * h];
            MemoryDc dc = Find(hdc) as MemoryDc;
            if (dc != null)
            {
                DibBitmap b = dc.Bitmap;
                if (b != null)
                    Copy(b.Bits, b.Image.Width * 4, b.Image.Width, b.Image.Height, x, y, px, w, h);
                return px;
            }
            if (hdc == IntPtr.Zero)
                return px;
            int type = Marshal.ReadInt32(hdc, ImageOffset + 8);
            if (type == GtMemoryBitmap)
            {
                IntPtr image = Marshal.ReadIntPtr(hdc, ImageOffset);
                uint iw, ih;
                if (image == IntPtr.Zero || GdipGetImageWidth(image, out iw) != 0 || GdipGetImageHeight(image, out ih) != 0)
                    return px;
                GpRect all = new GpRect();
                all.Width = (int)iw;
                all.Height = (int)ih;
                IntPtr data = Marshal.AllocHGlobal(256);
                if (GdipBitmapLockBits(image, ref all, (int)ImageLockMode.ReadOnly, (int)PixelFormat.Format32bppArgb, data) == 0)
                {
                    Copy(Marshal.ReadIntPtr(data, 16), Marshal.ReadInt32(data, 8), all.Width, all.Height, x, y, px, w, h);
                    GdipBitmapUnlockBits(image, data);
                }
                Marshal.FreeHGlobal(data);
            }
            else if (type == GtX11Drawable)
                ReadWindow(hdc, x, y, w, h, px);
            return px;
        }

        /// <summary>A window's pixels are those on the screen where it is, so the screen is copied.</summary>
        static void ReadWindow(IntPtr hdc, int x, int y, int w, int h, int[] px)
        {
            IntPtr display = Marshal.ReadIntPtr(hdc, ImageOffset - 16);
            IntPtr window = Marshal.ReadIntPtr(hdc, ImageOffset - 8);
            IntPtr root, child;
            int wx, wy, ww, wh, sw, sh, border, depth;
            if (XGetGeometry(display, window, out root, out wx, out wy, out ww, out wh, out border, out depth) == 0
                || XGetGeometry(display, root, out root, out wx, out wy, out sw, out sh, out border, out depth) == 0
                || !XTranslateCoordinates(display, window, root, 0, 0, out wx, out wy, out child))
                return;
            Rectangle r = Rectangle.Intersect(new Rectangle(x, y, w, h), new Rectangle(0, 0, ww, wh));
            r.Offset(wx, wy);
            r.Intersect(new Rectangle(0, 0, sw, sh));
            if (r.Width <= 0 || r.Height <= 0)
                return;
            using (Bitmap shot = new Bitmap(r.Width, r.Height, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(shot))
                    g.CopyFromScreen(r.X, r.Y, 0, 0, r.Size);
                BitmapData data = shot.LockBits(new Rectangle(0, 0, r.Width, r.Height), ImageLockMode.ReadOnly, shot.PixelFormat);
                Copy(data.Scan0, data.Stride, r.Width, r.Height, x + wx - r.X, y + wy - r.Y, px, w, h);
                shot.UnlockBits(data);
            }
        }

        /// <summary>Copies the w x h pixels at (x, y) of a 32-bit buffer into px, made opaque.</summary>
        static unsafe void Copy(IntPtr scan0, int stride, int width, int height, int x, int y, int[] px, int w, int h)
        {
            for (int j = Math.Max(0, -y); j < h && y + j < height; j++)
            {
                int* row = (int*)((byte*)scan0 + (long)(y + j) * stride);
                for (int i = Math.Max(0, -x); i < w && x + i < width; i++)
                    px[j * w + i] = row[x + i] | unchecked((int)0xFF000000);
            }
        }

        /// <summary>Draws px at (x, y) of any HDC; pixels that are 0 leave the HDC as it is.</summary>
        static void Write(IntPtr hdc, int x, int y, int w, int h, int[] px)
        {
            MemoryDc dc = Find(hdc) as MemoryDc;
            if (hdc == IntPtr.Zero || dc != null && dc.Bitmap == null)
                return;
            using (Bitmap b = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            {
                BitmapData data = b.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, b.PixelFormat);
                for (int j = 0; j < h; j++)
                    Marshal.Copy(px, j * w, data.Scan0 + j * data.Stride, w);
                b.UnlockBits(data);
                using (Graphics g = dc != null ? DcGraphics(dc) : Graphics.FromHdc(hdc))
                    g.DrawImage(b, new Rectangle(x, y, w, h), 0, 0, w, h, GraphicsUnit.Pixel);
            }
        }

        static Graphics DcGraphics(MemoryDc dc)
        {
            Graphics g = Graphics.FromImage(dc.Bitmap.Image);
            if (dc.Clip != null)
                g.Clip = dc.Clip;
            return g;
        }

        /// <summary>
        /// GDI's Rectangle: fills with the selected brush and outlines with the selected pen; the right and
        /// bottom edges are left out.
        /// </summary>
        public static bool DrawRectangle(IntPtr hdc, int left, int top, int right, int bottom)
        {
            MemoryDc dc = Find(hdc) as MemoryDc;
            if (dc == null || dc.Bitmap == null || right <= left || bottom <= top)
                return false;
            using (Graphics g = DcGraphics(dc))
            {
                if (dc.Brush != null)
                {
                    using (SolidBrush brush = new SolidBrush(dc.Brush.Color))
                        g.FillRectangle(brush, left, top, right - left, bottom - top);
                }
                if (dc.Pen != null)
                {
                    using (Pen pen = new Pen(dc.Pen.Color, dc.Pen.Width))
                        g.DrawRectangle(pen, left, top, right - left - 1, bottom - top - 1);
                }
            }
            return true;
        }

        public static bool MoveToEx(IntPtr hdc, int x, int y, IntPtr lpPoint)
        {
            MemoryDc dc = Find(hdc) as MemoryDc;
            if (dc == null)
                return false;
            if (lpPoint != IntPtr.Zero)
            {
                Marshal.WriteInt32(lpPoint, dc.Position.X);
                Marshal.WriteInt32(lpPoint, 4, dc.Position.Y);
            }
            dc.Position = new Point(x, y);
            return true;
        }

        public static bool LineTo(IntPtr hdc, int x, int y)
        {
            MemoryDc dc = Find(hdc) as MemoryDc;
            if (dc == null || dc.Bitmap == null)
                return false;
            if (dc.Pen != null)
            {
                using (Graphics g = DcGraphics(dc))
                using (Pen pen = new Pen(dc.Pen.Color, dc.Pen.Width))
                    g.DrawLine(pen, dc.Position, new Point(x, y));
            }
            dc.Position = new Point(x, y);
            return true;
        }

        // Region kinds returned by the clip calls.
        const int COMPLEXREGION = 3;

        /// <summary>The clip limits what this stand-in draws into the DC; Graphics.FromHdc does not see it.</summary>
        public static int ExcludeClipRect(IntPtr hdc, int left, int top, int right, int bottom)
        {
            MemoryDc dc = Find(hdc) as MemoryDc;
            if (dc == null)
                return 0;
            if (dc.Clip == null)
                dc.Clip = new Region();
            dc.Clip.Exclude(Rectangle.FromLTRB(left, top, right, bottom));
            return COMPLEXREGION;
        }

        /// <summary>hrgn is a region handle from Region.GetHrgn; the DC keeps a copy. IntPtr.Zero removes the clip.</summary>
        public static int SelectClipRgn(IntPtr hdc, IntPtr hrgn)
        {
            MemoryDc dc = Find(hdc) as MemoryDc;
            if (dc == null)
                return 0;
            if (dc.Clip != null)
                dc.Clip.Dispose();
            dc.Clip = hrgn == IntPtr.Zero ? null : Region.FromHrgn(hrgn);
            return COMPLEXREGION;
        }
    }
}
