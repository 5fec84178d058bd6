/*
 * Two MyDrawControl implementations that move pixels between a control and a GDIDC. MyImageBox
 * prints its own client area and children into the given DC. MyDrawPanel copies the DC's picture
 * to a destination chosen by its LspCopyBox: an LED control, a window handle, or a rectangle of
 * the desktop. Both report NextPage as true.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace CallaFen
{
    public class MyImageBox : PictureBox, MyDrawControl
    {
        public string DisplayMode = ZjStr.str_Imgmode_Pingpu;
        public MyImageBox()
        {
            this.Cursor = Cursors.Arrow;
            this.Visible = false;
        }

        /// <summary>
        /// WM_PRINT with the client and children flags makes the box draw itself into dc.hDC
        /// synchronously.
        /// </summary>
        public void DrawToDC(GDIDC dc)
        {
            WinApi.SendMessageA(this.Handle, WinApi.WM_PRINT, dc.hDC, new IntPtr((int)WinApi.ControlDrawFlags.PRF_CHILDREN
                | (int)WinApi.ControlDrawFlags.PRF_CLIENT)
                ); 
        }

        #region MyDrawControl 成员

        public bool NextPage()
        {
            return true;
        }

        #endregion
    }

    public class MyDrawPanel : Panel, MyDrawControl
    {
        public MyDrawPanel()
        {
            this.BorderStyle = BorderStyle.None;
            this.BackColor = Color.Black;
            
        }
        /// <summary>
        /// Supplies the destination settings; it stays null with the parameterless constructor, and
        /// DrawToDC then does nothing.
        /// </summary>
        LspCopyBox item;
        public MyDrawPanel(LspCopyBox aItem)
            : this()
        {
            item = aItem;            
        }

        #region MyDrawControl 成员
        /// <summary>
        /// 采取了新的方式，绘制桌面屏幕画面
        /// </summary>
        /// <param name="dc"></param>
        public void DrawToDC(GDIDC dc)
        {
            if (item == null)
                return;
            if (LspCopyBox.dictCBDestType[item.DestType] == LspCopyBox.cbDestType.cbtLed)
            {
                if (item.destLed == null) return;
                Graphics g = item.destLed.CreateGraphics();
                IntPtr destDC = g.GetHdc();

                dc.DrawTo(destDC, 0, 0, item.Width, item.Height, 0, 0,
                    item.destLed.Width, item.destLed.Height);
                g.ReleaseHdc(destDC);
                g.Dispose();
                return;
            }
            if (LspCopyBox.dictCBDestType[item.DestType] == LspCopyBox.cbDestType.cbtWindowName)
            {
                if (item.destHandle == IntPtr.Zero) return;
                try
                {
                    Graphics g = Graphics.FromHwnd(item.destHandle);
                    IntPtr destDC = g.GetHdc();

                    dc.DrawTo(destDC, 0, 0, item.Width, item.Height, 0, 0,
                        item.DestW, item.DestH);
                    g.ReleaseHdc(destDC);
                    g.Dispose();
                }
                catch
                {
                }
                return;
            }

            IntPtr Desk, deskdc;
            Rectangle rect = item.DestRect;
            // Desktop rectangles under 8 pixels wide or high are skipped.
            if (rect.Width < 8 || item.DestRect.Height < 8) return;
            Desk = GdiApi.GetDesktopWindow();
            deskdc = GdiApi.GetDC(Desk);  //得到桌面的DC
            dc.DrawTo(deskdc, 0, 0, item.Width, item.Height, item.DestX, item.DestY, item.DestW, item.DestH);

            GdiApi.ReleaseDC(Desk, deskdc);
            GdiApi.DeleteObject(Desk);        
        }


        public bool NextPage()
        {
            return true;
        }

        #endregion
    }
}
