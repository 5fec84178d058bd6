/*
 * A hidden web browser whose page is printed into a device context one screen at a time. Once
 * bDocOk is set, DrawToDC sends WM_PRINT and records in _page_height how far NextPage should
 * scroll. NextPage scrolls the body by that amount, flags the last partial screen, and returns
 * true when nothing is left. With Inverse, DrawToDC finds the lowest row holding any
 * non-background pixel, blanks what lies below it, and scrolls only that far.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace CallaFen
{
	public class MyWebBox : WebBrowser , MyDrawControl
	{
		public Color BgColor;
		public bool Inverse { get; set; }
		public bool bDocOk;

		public MyWebBox()
		{
			ScrollBarsEnabled = false;
			this.Visible = false; // must be invisible
			Inverse = false;
			bFinallypage = false;
			bDocOk = false;
		}

		public  void DrawToDC(GDIDC dc)
		{
			if (Document != null)
			{
				Document.BackColor = BgColor;
			}
			
			dc.Clear(BgColor);

			if (bDocOk)
            {
                // WM_PRINT
                WinApi.SendMessageA(Handle, WinApi.WM_PRINT, dc.hDC, new IntPtr((int)WinApi.ControlDrawFlags.PRF_CHILDREN
                    | (int)WinApi.ControlDrawFlags.PRF_CLIENT));
			}
			
			// Without Inverse, NextPage scrolls by a whole screen height.
			if (!Inverse)
			{
				_page_height = dc.Height;
				return;
			}

			// Pixels are compared as raw 32-bit ARGB values, so only an exact match counts as
			// background.
			uint bg_color = (uint)BgColor.ToArgb();

			// The final page, flagged by NextPage with _FinallyLine rows left, is composed through
			// a temporary bitmap. The area below _FinallyLine is filled with BgColor, and the body
			// is scrolled to its end.
			if (bFinallypage)
			{
				// 最后一页，图像可能残留

				// 从下往上平移图像，露出顶部残留图像
				Bitmap remain = new Bitmap(dc.Width, dc.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				Graphics g = Graphics.FromImage(remain);
				IntPtr dcptr = g.GetHdc();

				// 从下往上平移图像，露出顶部残留
				dc.Draw(dcptr, 0, 0, remain.Width, _FinallyLine, 
					0, remain.Height - _FinallyLine);// 底部移到顶部

				// 用原色块覆盖底部残留
				dc.DrawTo(dcptr, 0, 0, 0, 0);
				dc.FillRect(BgColor, 0, _FinallyLine, dc.Width, dc.Height - _FinallyLine);

				g.ReleaseHdc(dcptr);
				g.Dispose();
				remain.Dispose();

				// 将最下面暴露出来
				Document.Body.ScrollTop = Document.Body.ScrollRectangle.Height - 1;

				// 重设翻页标识
				_page_height = dc.Height;
				bFinallypage = false;
				return;
			}

			Bitmap bmp = new Bitmap(dc.Width, dc.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			Graphics gbmp = Graphics.FromImage(bmp);
			IntPtr bmpdc = gbmp.GetHdc();
			dc.Draw(bmpdc, 0, 0, 0, 0);
			gbmp.ReleaseHdc();
			gbmp.Dispose();

			System.Drawing.Imaging.BitmapData data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
				System.Drawing.Imaging.ImageLockMode.ReadWrite, bmp.PixelFormat);					
			
			unsafe
			{
				uint* addr;
				bool bLineBLack;
				int i;
				// 从最下一行扫描
				for (i = data.Height - 1; i >= 0; i--)
				{
					addr = (uint*)((int*)data.Scan0 + i * data.Width);
					bLineBLack = true;

					// 如果一行像素的颜色都等于背景色
					for (int j = 0; j < data.Width; j++)
					{
						if (*addr != bg_color)
						{
							bLineBLack = false;
							break;
						}
						addr++;
					}

					// 如果这一行有非背景色的像素
					if (!bLineBLack)
					{
						break;
					}
				}

				// For example, on a 600-row dc whose lowest drawn row is 449, the rows from 450
				// down are filled and _page_height becomes 450. If no row, or only the top row,
				// holds content, the full height is used.
				if (i > 0)
				{
					dc.FillRect(BgColor, 0, i + 1, Width, Height - i);
				}

				if (i <= 0)
				{
                   _page_height = bmp.Height;
				}
				else
				{
					_page_height = i + 1;
				}
			}

			bmp.UnlockBits(data);
			bmp.Dispose();

		}

		public bool NextPage()
		{
			// No document or body yet counts as not finished.
			if (Document == null || Document.Body == null)
			{
				return false;
			}
			// 如果可滚动能力用完
			if (Document.Body.ScrollTop + _page_height >= Document.Body.ScrollRectangle.Height)
			{
				return true;
			}

			Rectangle page = Document.Body.ScrollRectangle;

			// Example: with scroll height 2000, ScrollTop 1200, _page_height 500 and Height 400,
			// 2000-1700 = 300 is at most 400. So the next page is the last one, with _FinallyLine
			// 300, and ScrollTop becomes 1700.
			if (page.Height - (Document.Body.ScrollTop + _page_height) <= Height)
			{
				bFinallypage = true;
				_FinallyLine = Document.Body.ScrollRectangle.Height - (Document.Body.ScrollTop + _page_height);
			}
			else
			{
				bFinallypage = false;
			}

			Document.Body.ScrollTop += _page_height;
		
			return false;
		}

		private int _page_height;
		private bool bFinallypage;
		private int _FinallyLine;
	}
}
