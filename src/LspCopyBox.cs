using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CallaFen
{
    public class LspCopyBox : PlayItem
    {
        public enum cbDestType
        {
            cbtDesktop,
            cbtWindowName,
            cbtLed
        }

        public static Dictionary<string, cbDestType> dictCBDestType = new Dictionary<string, cbDestType>();
        public string DestType;
        public Control destLed;
        public IntPtr destHandle;
        public Rectangle DestRect;
        public int DestX, DestY, DestW, DestH;

        public LspCopyBox(LEDWindow led, string dest)
            : base(led, null, null)
        {
        }
    }
}
