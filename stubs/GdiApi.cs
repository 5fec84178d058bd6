// Placeholder (compile only): replaced by the managed stand-in for gdi32/user32/msimg32.
using System;
using System.Runtime.InteropServices;

namespace CallaFen
{
    public static class GdiApi
    {
        public const int BI_RGB = 0;
        public const int DIB_RGB_COLORS = 0;
        public const int PS_SOLID = 0;
        public const int SRCCOPY = 0x00CC0020;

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

        public static IntPtr CreateCompatibleDC(IntPtr hdc) { return IntPtr.Zero; }
        public static IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFOHEADER bmi, int usage, IntPtr bits, IntPtr section, uint offset) { return IntPtr.Zero; }
        public static IntPtr CreateCompatibleBitmap(IntPtr hdc, int w, int h) { return IntPtr.Zero; }
        public static IntPtr SelectObject(IntPtr hdc, IntPtr obj) { return IntPtr.Zero; }
        public static bool DeleteObject(IntPtr obj) { return true; }
        public static bool DeleteDC(IntPtr hdc) { return true; }
        public static IntPtr GetDesktopWindow() { return IntPtr.Zero; }
        public static IntPtr GetDC(IntPtr hwnd) { return IntPtr.Zero; }
        public static int ReleaseDC(IntPtr hwnd, IntPtr hdc) { return 1; }
        public static bool BitBlt(IntPtr dst, int x, int y, int w, int h, IntPtr src, int sx, int sy, int rop) { return true; }
        public static bool StretchBlt(IntPtr dst, int x, int y, int w, int h, IntPtr src, int sx, int sy, int sw, int sh, int rop) { return true; }
        public static bool TransparentBlt(IntPtr dst, int x, int y, int w, int h, IntPtr src, int sx, int sy, int sw, int sh, uint key) { return true; }
        public static int SetStretchBltMode(IntPtr hdc, int mode) { return 0; }
        public static IntPtr CreatePen(int style, int width, uint color) { return IntPtr.Zero; }
        public static IntPtr CreateSolidBrush(uint color) { return IntPtr.Zero; }
        public static bool DrawRectangle(IntPtr hdc, int l, int t, int r, int b) { return true; }
        public static bool MoveToEx(IntPtr hdc, int x, int y, IntPtr pt) { return true; }
        public static bool LineTo(IntPtr hdc, int x, int y) { return true; }
        public static int ExcludeClipRect(IntPtr hdc, int l, int t, int r, int b) { return 0; }
        public static int SelectClipRgn(IntPtr hdc, IntPtr rgn) { return 0; }
    }
}
