// Placeholder (compile only): replaced by the managed stand-in for user32/kernel32.
using System;
using System.Runtime.InteropServices;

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
            public const int WS_HSCROLL = 0x00100000;
            public const int WS_VSCROLL = 0x00200000;
            public const int ES_DISABLENOSCROLL = 0x2000;
            public const int WS_EX_CLIENTEDGE = 0x200;
        }

        public enum ControlDrawFlags
        {
            PRF_CLIENT = 4,
            PRF_CHILDREN = 0x10
        }

        public struct RECT { public int Left, Top, Right, Bottom; }
        public struct CHARRANGE { public int cpMin, cpMax; }
        public struct FORMATRANGE { public IntPtr hdc, hdcTarget; public RECT rc, rcPage; public CHARRANGE chrg; }

        public struct PARAFORMAT2
        {
            public const int PFM_ALIGNMENT = 8;
            public enum TextAlign { PFA_LEFT = 1, PFA_RIGHT = 2, PFA_CENTER = 3, PFA_JUSTIFY = 4 }
            public int cbSize;
            public uint dwMask;
            public ushort wAlignment;
            public int dxStartIndent, dxRightIndent, dxOffset, dyLineSpacing;
            public byte bLineSpacingRule;
        }

        public static IntPtr LoadLibrary(string name) { return new IntPtr(1); }
        public static IntPtr SendMessageA(IntPtr hwnd, int msg, IntPtr w, IntPtr l) { return IntPtr.Zero; }
        public static IntPtr SendMessage(HandleRef hwnd, int msg, int w, ref PARAFORMAT2 l) { return IntPtr.Zero; }
        public static bool SetWindowPos(IntPtr hwnd, IntPtr after, int x, int y, int w, int h, uint flags) { return true; }
        public static bool SetWindowPos(IntPtr hwnd, int after, int x, int y, int w, int h, uint flags) { return true; }
    }
}
