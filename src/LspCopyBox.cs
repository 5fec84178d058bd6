using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CallaFen
{
    /// <summary>
    /// An item that shows a copy of something else, stretched to the item: a region of the
    /// desktop, a window found by its name, or another LED control. Its MyDrawPanel takes the
    /// copy again for every frame.
    /// </summary>
    public class LspCopyBox : PlayItem
    {
        public enum cbDestType
        {
            cbtDesktop,
            cbtWindowName,
            cbtLed
        }

        public static Dictionary<string, cbDestType> dictCBDestType = new Dictionary<string, cbDestType>() {
            { ZjStr.str_CopyDest_Zhuomian, cbDestType.cbtDesktop },
            { ZjStr.str_CopyDest_Chuangkou, cbDestType.cbtWindowName },
            { ZjStr.str_CopyDest_LED, cbDestType.cbtLed }
        };
        public string DestType;
        public Control destLed;
        public int DestX, DestY, DestW, DestH;

        private string dest_name;
        private IntPtr dest_handle;

        /// <summary>
        /// dest is screen:X,Y,W,H (a desktop region) or window:TITLE (a window by its name).
        /// </summary>
        public LspCopyBox(LEDWindow led, string dest)
            : base(led, null, null)
        {
            if (dest.StartsWith("screen:"))
            {
                DestType = ZjStr.str_CopyDest_Zhuomian;
                string[] region = dest.Substring(7).Split(',');
                DestX = int.Parse(region[0]);
                DestY = int.Parse(region[1]);
                DestW = int.Parse(region[2]);
                DestH = int.Parse(region[3]);
            }
            else
            {
                DestType = ZjStr.str_CopyDest_Chuangkou;
                dest_name = dest.Substring(7);
            }
            Ctrl = new MyDrawPanel(this);
            Ctrl.Visible = false;
            Ctrl.SetBounds(Left, Top, Width, Height);
            led.form.Controls.Add(Ctrl);
        }

        public Rectangle DestRect
        {
            get { return new Rectangle(DestX, DestY, DestW, DestH); }
        }

        /// <summary>
        /// The open window, of any program, whose title is the name, looked up until it is found
        /// (the main window is open only once it is shown, after the items are made); DestW and
        /// DestH take its client size.
        /// </summary>
        public IntPtr destHandle
        {
            get
            {
                if (dest_handle == IntPtr.Zero)
                {
                    dest_handle = WinApi.FindWindow(null, dest_name);
                    WinApi.RECT rc;
                    if (dest_handle != IntPtr.Zero && WinApi.GetClientRect(dest_handle, out rc))
                    {
                        DestW = rc.Right - rc.Left;
                        DestH = rc.Bottom - rc.Top;
                    }
                }
                return dest_handle;
            }
        }
    }
}
