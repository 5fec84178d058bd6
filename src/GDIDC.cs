/*
 * Wraps a GDI memory DC holding a 32-bit top-down DIB section, whose pixels are reachable through
 * bmp_data, and offers drawing, copying, stretching, masking and saving on it, plus rotation by
 * bilinear sampling. CreateBitmap must run first, because many drawing methods do nothing while
 * hDC is zero and the senders need bmp_data. The Send overloads read the pixel memory row by row
 * or in 16-pixel tiles, pack it into net.buf frames with header fields, and queue the frames with
 * rising timestamps in a PcapSendQueue. Each filled queue is handed to the static Send through an
 * asynchronous delegate call, where net.sending keeps a second queue from going out while one is
 * being sent.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Diagnostics;
using SharpPcap;

namespace CallaFen
{
    public class GDIDC
    {
        /// <summary>
        /// Signature of the static Send that ships a filled queue; it is called through
        /// sender.BeginInvoke so the packet send runs asynchronously to the caller.
        /// </summary>
        delegate void SendQueue(Net net, PcapSendQueue queue);

        /// <summary>
        /// Timestamp step given to AddStamp after each ordinary frame, in the same units as nMs, so
        /// consecutive frames are stamped 8 apart.
        /// </summary>
        private const int WEIMIAO = 8;
        private const int QueueLength = 6068904;
        /// <summary>
        /// Memory DC created by CreateBitmap; zero means no bitmap exists yet, and many methods
        /// test it before drawing.
        /// </summary>
        public IntPtr hDC = IntPtr.Zero;
        /// <summary>
        /// DIB section selected into hDC; it owns the memory that bmp_data points at.
        /// </summary>
        private IntPtr hBmp = IntPtr.Zero;
        /// <summary>
        /// Start of the pixel memory: Width * Height 32-bit pixels, top row first, each stored as
        /// blue, green, red and a fourth byte. It is valid only while hBmp exists.
        /// </summary>
        unsafe public void* bmp_data = null;
        SendQueue sender = new SendQueue(Send);
        public int Width;
        public int Height;
        private GdiApi.BITMAPINFOHEADER bmih;

        /// <summary>
        /// True while Draw2 is producing a rotated image.
        /// </summary>
        public bool bIsBusy = false;
        private Stopwatch swPro = new Stopwatch();
        private Stopwatch swSend = new Stopwatch();

        /// <summary>
        /// Counter written into each start frame and incremented afterwards; it is static, so all
        /// instances share one sequence, and it wraps after 65535.
        /// </summary>
        private static ushort wFlag;
        /// <summary>
        /// When true, the next Send(net, msWait) leaves out its start frame, and that call sets it
        /// back to false.
        /// </summary>
        public static bool bRecStart;

        /// <summary>
        /// Creates the memory DC once and rebuilds the DIB section only when the size changes, so
        /// calling again with the same w and h keeps the current pixels. A negative biHeight makes
        /// the DIB top-down, so bmp_data starts at the top row, and each row is Width * 4 bytes
        /// with no padding because 32-bit rows are always 4-byte aligned.
        /// </summary>
        unsafe public void CreateBitmap(int w, int h)
        {
            if (hDC == IntPtr.Zero)
                hDC = GdiApi.CreateCompatibleDC(IntPtr.Zero);
            if (w != Width || h != Height)
            {
                Width = w; Height = h;
                bmih.biWidth = Width;
                bmih.biHeight = -Height;
                bmih.biSizeImage = (uint)(Width * Height * 4);
                bmih.biCompression = GdiApi.BI_RGB;
                bmih.biBitCount = 32;
                bmih.biPlanes = 1;
                bmih.biClrUsed = bmih.biClrImportant = 0;
                bmih.biXPelsPerMeter = bmih.biYPelsPerMeter = 0;
                bmih.biSize = GdiApi.BITMAPINFOHEADER.HEADER_SIZE_CB;

                bmp_data = null;
                // CreateDIBSection writes the address of the new pixel memory into bmp_data
                // through this pinned pointer.
                fixed (void** bits = &bmp_data)
                {
                    hBmp = GdiApi.CreateDIBSection(hDC, ref bmih, GdiApi.DIB_RGB_COLORS, (IntPtr)bits, IntPtr.Zero, 0);
                }
                // Selecting the new section returns the bitmap that was selected before, which is
                // then deleted.
                IntPtr hOld = GdiApi.SelectObject(hDC, hBmp);
                if (hOld != IntPtr.Zero)
                    GdiApi.DeleteObject(hOld);
                // Tells Draw2 to recompute its cached geometry for the new size.
                bIsNewDC = true;
            }
        }
        /// <summary>
        /// Sizes the bitmap to w by h and copies the screen area that starts at x, y into it.
        /// </summary>
        public void CreateDesktopBitmap(int x, int y, int w, int h)
        {
            CreateBitmap(w, h);
            IntPtr hDesktopWnd = GdiApi.GetDesktopWindow();
            IntPtr hDcDesktop = GdiApi.GetDC(hDesktopWnd);
            GdiApi.BitBlt(hDC, 0, 0, w, h, hDcDesktop, x, y, GdiApi.SRCCOPY);
            // The screen DC obtained from GetDC is handed back with ReleaseDC right after the
            // copy.
            GdiApi.ReleaseDC(hDesktopWnd, hDcDesktop);
            GdiApi.DeleteObject(hDesktopWnd);
        }
        public void Clear(Color color)
        {
            FillRect(color, 0, 0, Width, Height);
        }
        /// <summary>
        /// Fills a Width by Height area of another DC, using a pen of the same color so the outline
        /// matches the fill. The previous pen and brush are reselected before the new ones are
        /// deleted, because GDI objects must not be deleted while they are selected.
        /// </summary>
        public void Clear(IntPtr dc,Color color)
        {
            UInt32 rgb = (UInt32)ColorTranslator.ToWin32(color);
            IntPtr hpen = GdiApi.CreatePen(GdiApi.PS_SOLID, 0, rgb);
            IntPtr hbr = GdiApi.CreateSolidBrush(rgb);
            IntPtr hOldPen = GdiApi.SelectObject(dc, hpen);
            IntPtr hOldBr = GdiApi.SelectObject(dc, hbr);
            GdiApi.DrawRectangle(dc, 0, 0, Width, Height);
            GdiApi.SelectObject(dc, hOldBr);
            GdiApi.SelectObject(dc, hOldPen);
            GdiApi.DeleteObject(hbr);
            GdiApi.DeleteObject(hpen);
        }
        /// <summary>
        /// Outlines the rectangle with four lines of width pen_size that run from (x, y) back to
        /// (x, y); it does nothing without a DC.
        /// </summary>
        public void DrawRect(Color color, int pen_size, int x, int y, int w, int h)
        {
            UInt32 rgb = (UInt32)ColorTranslator.ToWin32(color);
            if (hDC == IntPtr.Zero) return;
            IntPtr hpen = GdiApi.CreatePen(GdiApi.PS_SOLID, pen_size, rgb);
            IntPtr hOldPen = GdiApi.SelectObject(hDC, hpen);

            GdiApi.MoveToEx(hDC, x, y, IntPtr.Zero);
            GdiApi.LineTo(hDC, x + w, y);
            GdiApi.LineTo(hDC, x + w, y + h);
            GdiApi.LineTo(hDC, x, y + h);
            GdiApi.LineTo(hDC, x, y);

            GdiApi.SelectObject(hDC, hOldPen);
            GdiApi.DeleteObject(hpen);
        }
        public void FillRect(Color color, int x, int y, int w, int h)
        {
            UInt32 rgb = (UInt32)ColorTranslator.ToWin32(color);
            if (hDC == IntPtr.Zero) return;
            IntPtr hpen = GdiApi.CreatePen(GdiApi.PS_SOLID, 0, rgb);
            IntPtr hbr = GdiApi.CreateSolidBrush(rgb);
            IntPtr hOldPen = GdiApi.SelectObject(hDC, hpen);
            IntPtr hOldBr = GdiApi.SelectObject(hDC, hbr);

            // The last two arguments are the right and bottom edges, hence x + w and y + h; Clear
            // uses the same form with 0, 0, Width, Height.
            GdiApi.DrawRectangle(hDC, x, y, x + w, y + h);
            GdiApi.SelectObject(hDC, hOldBr);
            GdiApi.SelectObject(hDC, hOldPen);
            GdiApi.DeleteObject(hbr);
            GdiApi.DeleteObject(hpen);
        }
        /// <summary>
        /// Combines hSrc into the bitmap in three raster steps against a plane filled with keycolor
        /// K: D = D xor K, then D = D and S, then D = D or K. hSrc must cover at least Width by
        /// Height, and the local hBmp here hides the field of the same name.
        /// </summary>
        public void MaskCopy(IntPtr hSrc,Color keycolor)
        {
            UInt32 nKeyColor = (UInt32)ColorTranslator.ToWin32(keycolor);
            IntPtr hMemDC = GdiApi.CreateCompatibleDC(hDC);
            IntPtr hBmp = GdiApi.CreateCompatibleBitmap(hDC, Width, Height);
            IntPtr hOBmp = GdiApi.SelectObject(hMemDC, hBmp);
            Clear(hMemDC, keycolor);
            GdiApi.BitBlt(hDC, 0, 0, Width, Height, hMemDC, 0, 0, GdiApi.SRCINVERT);
            GdiApi.BitBlt(hDC, 0, 0, Width, Height, hSrc, 0, 0, GdiApi.SRCAND);
            GdiApi.BitBlt(hDC, 0, 0, Width, Height, hMemDC, 0, 0, GdiApi.SRCPAINT);
            GdiApi.SelectObject(hMemDC, hOBmp);
            GdiApi.DeleteObject(hBmp);
            GdiApi.DeleteDC(hMemDC);
        }
        /// <summary>
        /// Copies a w by h block from the top-left of hSrc to dest_x, dest_y in this bitmap.
        /// </summary>
        public void Copy(IntPtr hSrc,int dest_x,int dest_y,int w,int h)
        {
            if (hDC == IntPtr.Zero) return;
            GdiApi.BitBlt(hDC, dest_x, dest_y, w, h,hSrc, 0, 0, GdiApi.SRCCOPY);
        }
        /// <summary>
        /// Copies a Width by Height area of any DC into a new GDI+ bitmap and saves it to fn; the
        /// HDC from GetHdc is released before the Graphics is disposed and the file is written.
        /// </summary>
        public void SaveToFile(IntPtr dc, string fn)
        {
            Bitmap bmp = new Bitmap(Width, Height);
            Graphics g = Graphics.FromImage(bmp);
            GdiApi.BitBlt(g.GetHdc(), 0, 0, Width, Height, dc, 0, 0, GdiApi.SRCCOPY);
            g.ReleaseHdc();
            g.Dispose();
            bmp.Save(fn);
            bmp.Dispose();
        }
        /// <summary>
        /// Same as the overload above, but the source is this bitmap, drawn through Draw.
        /// </summary>
        public void SaveToFile(string fn)
        {
            Bitmap bmp = new Bitmap(Width, Height);
            Graphics g = Graphics.FromImage(bmp);
            Draw(g.GetHdc(), 0, 0, 0, 0);
            g.ReleaseHdc();
            g.Dispose();
            bmp.Save(fn);
            bmp.Dispose();
        }
        /// <summary>
        /// Bilinear sample of the bitmap at a fractional position, using 8-bit fixed-point weights.
        /// A point whose base pixel, or that pixel's right or lower neighbour, lies outside the
        /// bitmap returns rplColor, so only interior positions are interpolated. The result is
        /// 0x00RRGGBB with blue in the low byte, which matches the in-memory pixel layout.
        /// </summary>
        unsafe private UInt32 GetPixelColorInterpolated(float x, float y, UInt32 rplColor)
        {
            int nBaseX, nBaseY;
            // The (int) cast truncates toward zero, so a negative coordinate is moved down by one:
            // for x = -0.3 the cast gives 0, the base becomes -1, and the sample then yields
            // rplColor.
            nBaseX = (int)x;
            if (x < 0) nBaseX--;
            nBaseY = (int)y;
            if (y < 0) nBaseY--;

            UInt32 rc_wrap;
            ushort wxy, wnx, wny, wpx, wpy, wnn;
            ushort wprc, wprg, wprb;
            if (nBaseX < -1 || nBaseX >= Width || nBaseY < -1 || nBaseY >= Height)
                rc_wrap = rplColor;
            else if((nBaseX+1<Width)&&(nBaseX>=0)&&(nBaseY+1<Height)&&(nBaseY>=0))
            {
                // Weights are out of 256. For x = 10.25 and y = 3.5, wpx is 64 and wpy is 128,
                // giving wxy 32 (lower right), wnx 32 (right), wny 96 (below) and wnn 96 (base
                // pixel), which sum to 256.
                wpx = (ushort)((x - nBaseX) * 256.0f);
                wpy = (ushort)((y - nBaseY) * 256.0f);
                wxy = (ushort)((wpx * wpy) >> 8);
                wnx = (ushort)(wpx - wxy);
                wny = (ushort)(wpy - wxy);

                wnn = (ushort)(256 - wpx - wny);
                byte* wp;
                wp = (byte*)(((int*)bmp_data) + (nBaseY * Width + nBaseX));
                // Each channel sum is at most 256 * 255 = 65280, so it fits in a ushort.
                wprb = (ushort)(wnn * *(wp++));
                wprg = (ushort)(wnn * *(wp++));
                wprc = (ushort)(wnn * *(wp++));

                // Skips the fourth byte of the base pixel to reach the right neighbour.
                wp++;
                wprb += (ushort)(wnx * *(wp++));
                wprg += (ushort)(wnx * *(wp++));
                wprc += (ushort)(wnx * *(wp++));

                // After seven bytes have been read, this moves to the start of the pixel directly
                // below the base, one row of Width * 4 bytes further on.
                wp += (Width * 4 - 7);

                wprb += (ushort)(wny * *(wp++));
                wprg += (ushort)(wny * *(wp++));
                wprc += (ushort)(wny * *(wp++));
                wp++;

                wprb += (ushort)(wxy * *(wp++));
                wprg += (ushort)(wxy * *(wp++));
                wprc += (ushort)(wxy * *wp);
                 
                //12-9-2012,高位先乘到低位，可一定程度上抗锯齿
                rc_wrap = (UInt32)(((wprc >> 8) << 16) + ((wprg >> 8) << 8) + (wprb >> 8));
            }
            else
                rc_wrap = rplColor;
            return rc_wrap;
        }
        /// <summary>
        /// A point is inside when 0 &lt;= x &lt; Width and 0 &lt;= y &lt; Height.
        /// </summary>
        bool IsInside(long x, long y)
        {
            if (0 <= y && y < Height && 0 <= x && x < Width)
                return true;
            return false;
        }

        /// <summary>
        /// Rotates the bitmap in place. Draw2 renders it rotated, on a black background, onto a
        /// temporary GDI+ bitmap of the same size, and DrawTo copies the result back, so corners
        /// turned out of the frame are lost. Zero degrees returns at once.
        /// </summary>
        public void rotate(int degree)
        {
            if (degree == 0)
                return;
            Bitmap bmp = new Bitmap (Width, Height);
            Graphics g = Graphics.FromImage(bmp);
            IntPtr hdcSource = g.GetHdc ();
            Draw2(hdcSource, degree,Color.Black);
            DrawTo(hdcSource, 0, 0, 0, 0);
            g.ReleaseHdc(hdcSource);
            g.Dispose();
            bmp.Dispose();
        }
        /// <summary>
        /// Geometry cached by Draw2 and rebuilt only when the degree changes or CreateBitmap has
        /// made a new bitmap.
        /// </summary>
        double ang;
        float cos_angle;
        float sin_angle;
        UInt32 rc;
        int olddegree = 0;
        PointF[] p;
        PointF[] newp;
        float minx;
        float miny;
        float maxx;
        float maxy;
        bool bIsNewDC = false;
        int newWidth;
        int newHeight;
        float ssx;
        float ssy;
        float newxcenteroffset;
        float newycenteroffset;
        /// <summary>
        /// Writes a copy of the bitmap, rotated about its centre, into hDest by sampling each
        /// output pixel from the source through GetPixelColorInterpolated; uncovered pixels get
        /// BackColor. BackColor is read only when the cache is rebuilt, so changing it alone keeps
        /// the earlier background.
        /// </summary>
        unsafe public void Draw2(IntPtr hDest, int degree, Color BackColor)
        {
            if (hDC == IntPtr.Zero) return;
            bIsBusy = true;
            int i;
            if (this.bIsNewDC == true || olddegree != degree)//最小化会重新生成新内存DC
            {
                olddegree = degree;
                ang = -degree;
                // Math.Acos(0) is pi/2, so this turns -degree into radians: 90 gives -pi/2, with
                // cos 0 and sin -1.
                ang = ang * Math.Acos(0) / 90;
                cos_angle = (float)Math.Cos(ang);
                sin_angle = (float)Math.Sin(ang);

                // Keeps only the RGB part, in the same 0x00RRGGBB form that
                // GetPixelColorInterpolated returns.
                rc = (UInt32)(BackColor.ToArgb() & 0xFFFFFF);
                p = new PointF[4];
                p[0] = new PointF(-0.5f, -0.5f);
                p[1] = new PointF(Width - 0.5f, -0.5f);
                p[2] = new PointF(-0.5f, Height - 0.5f);
                p[3] = new PointF(Width - 0.5f, Height - 0.5f);

                newp = new PointF[4];

                // The corners are copied unrotated, so the bounding box is the source frame
                // itself, and newWidth and newHeight equal Width and Height.
                for (i = 0; i < 4; i++)
                {
                    newp[i].X = p[i].X;
                    newp[i].Y = p[i].Y;
                }

                minx = Math.Min(Math.Min(newp[0].X, newp[1].X), Math.Min(newp[2].X, newp[3].X));
                miny = Math.Min(Math.Min(newp[0].Y, newp[1].Y), Math.Min(newp[2].Y, newp[3].Y));
                maxx = Math.Max(Math.Max(newp[0].X, newp[1].X), Math.Max(newp[2].X, newp[3].X));
                maxy = Math.Max(Math.Max(newp[0].Y, newp[1].Y), Math.Max(newp[2].Y, newp[3].Y));
                newWidth = (int)(Math.Floor(maxx - minx + 0.5));
                newHeight = (int)(Math.Floor(maxy - miny + 0.5));
                ssx = (maxx + minx - (newWidth - 1)) / 2.0f;
                ssy = (maxy + miny - (newHeight - 1)) / 2.0f;
                newxcenteroffset = 0.5f * newWidth;
                newycenteroffset = 0.5f * newHeight;

                // With minx -0.5 and maxx Width - 0.5, ssx is 0 before this shift and -Width/2
                // after it, so the scan starts at the top-left relative to the centre. For Width
                // 100 it runs from -50 to 49, and newxcenteroffset 50 moves each turned point back
                // into source coordinates.
                ssx = ssx - 0.5f * Width;
                ssy = ssy - 0.5f * Height;

                bIsNewDC = false;
            }

            IntPtr hMemDC = IntPtr.Zero;
            IntPtr hBmp = IntPtr.Zero;
            IntPtr hOldBmp = IntPtr.Zero;
            GdiApi.BITMAPINFOHEADER bif;
            bif.biWidth = newWidth;
            bif.biHeight = -newHeight;
            bif.biSizeImage = (uint)(newWidth * newHeight * 4);
            bif.biCompression = GdiApi.BI_RGB;
            bif.biBitCount = 32;
            bif.biPlanes = 1;
            bif.biClrUsed = bif.biClrImportant = 0;
            bif.biXPelsPerMeter = bif.biYPelsPerMeter = 0;
            bif.biSize = GdiApi.BITMAPINFOHEADER.HEADER_SIZE_CB;

            void* DstImagePtr = null;
            float oldx, oldy;

            // The rotated image is built in a separate DIB section, so the source pixels stay
            // unchanged while they are sampled.
            hMemDC = GdiApi.CreateCompatibleDC(hDC);
			try
            {
                DstImagePtr = null;
                void** bits = &DstImagePtr;
                hBmp = GdiApi.CreateDIBSection(hMemDC, ref bif, GdiApi.DIB_RGB_COLORS, (IntPtr)bits, IntPtr.Zero, 0);

                hOldBmp = GdiApi.SelectObject(hMemDC, hBmp);
                 
                long nWidthBytes;
                UInt32* wdp;
                nWidthBytes = newWidth * 4;

                oldy = ssy;
                for (int y = 0; y < newHeight; y++)
                {
                    oldx = ssx;
                    // Output row y starts nWidthBytes * y bytes into the new pixel memory.
                    wdp = (UInt32*)((byte*)DstImagePtr + nWidthBytes * y);

                    for (int x = 0; x < newWidth; x++)
                    {
                        float realx, realy;
                        // The output offset from the centre is turned through ang and shifted back
                        // by the centre offset, which gives the source position to sample.
                        realx = cos_angle * oldx + sin_angle * oldy;
                        realy = cos_angle * oldy - sin_angle * oldx;
                        realx += newxcenteroffset;
                        realy += newycenteroffset;
                        *(wdp++) = GetPixelColorInterpolated(realx, realy, rc);
                        oldx = oldx + 1;
                    }
                    oldy = oldy + 1;
                }
                // Copies Width by Height, which equals the new size because the bounds were never
                // enlarged.
                GdiApi.BitBlt(hDest, 0, 0, Width, Height, hMemDC, 0, 0, GdiApi.SRCCOPY);
            }
            finally
            {
                // The old bitmap is reselected before the section is deleted, and this finally
                // block frees the DC and the section even if sampling throws.
                GdiApi.SelectObject(hMemDC, hOldBmp);
                GdiApi.DeleteObject(hBmp);
                GdiApi.DeleteDC(hMemDC);
                DstImagePtr = null;
            }

            bIsBusy = false;
		}

		/// <summary>
		/// Copies from source offset x, y to the bitmap's right and bottom edges, placing the
		/// result on hDest at dest_x, dest_y.
		/// </summary>
		public void Draw(IntPtr hDest, int dest_x, int dest_y, int x, int y)
        {
            if (hDC == IntPtr.Zero) return;
            GdiApi.BitBlt(hDest, dest_x, dest_y, Width - x, Height - y, hDC, x, y, GdiApi.SRCCOPY);
        }
        /// <summary>
        /// Copies a dest_w by dest_h block, starting at x, y, without scaling.
        /// </summary>
        public void Draw(IntPtr hDest, int dest_x, int dest_y, int dest_w, int dest_h, int x, int y)
        {
            if (hDC == IntPtr.Zero) return;
            GdiApi.BitBlt(hDest, dest_x, dest_y, dest_w, dest_h, hDC, x, y, GdiApi.SRCCOPY);
        }
        /// <summary>
        /// Scales the src rectangle into the dest rectangle; the stretch mode used is the one set
        /// on hDest, not the one SetStretchMode sets on hDC.
        /// </summary>
        public void Draw(IntPtr hDest, int dest_x, int dest_y, int dest_w, int dest_h, int src_x, int src_y, int src_w, int src_h)
        {
            if (hDC == IntPtr.Zero) return;
            GdiApi.StretchBlt(hDest, dest_x, dest_y, dest_w, dest_h, hDC, src_x, src_y, src_w, src_h, GdiApi.SRCCOPY);
        }


        /// <summary>
        /// In the DrawTo overloads the data flows the other way: hDest is the source and this
        /// bitmap is the target.
        /// </summary>
        public void DrawTo(IntPtr hDest, int dest_x, int dest_y, int dest_w, int dest_h, int x, int y)
        {
            if (hDC == IntPtr.Zero) return;
            GdiApi.BitBlt(hDC, dest_x, dest_y, dest_w, dest_h, hDest, x, y, GdiApi.SRCCOPY);
        }
        public void DrawTo(IntPtr hDest, int dest_x, int dest_y, int x, int y)
        {
            if (hDC == IntPtr.Zero) return;
            GdiApi.BitBlt(hDC, dest_x, dest_y, Width - x, Height - y, hDest, x, y, GdiApi.SRCCOPY);
        }
        public void DrawTo(IntPtr hDest, int dest_x, int dest_y, int dest_w, int dest_h, int src_x, int src_y, int src_w, int src_h)
        {
            if (hDC == IntPtr.Zero) return;
            // Sets a fixed stretch mode on hDC before scaling, replacing any mode chosen through
            // SetStretchMode.
            GdiApi.SetStretchBltMode(hDC, 3);
            GdiApi.StretchBlt(hDC, dest_x, dest_y, dest_w, dest_h, hDest, src_x, src_y, src_w, src_h, GdiApi.SRCCOPY);
        }
        /*************8-9-2013,设置拉伸模式**********************************/
        public void SetStretchMode(int iStretchMode)
        {
            // The mode set here applies to stretching in which hDC is the target.
            if (hDC == IntPtr.Zero) return;
            GdiApi.SetStretchBltMode(hDC, iStretchMode);
        }

        public void DrawTransparent(IntPtr hDest, int dest_x, int dest_y, int x, int y,Color keycolor)
        {
            if (hDC == IntPtr.Zero) return;
            // Copies from source offset x, y to the bitmap's edge, like Draw. Pixels matching
            // keycolor are not drawn.
            GdiApi.TransparentBlt(hDest, dest_x, dest_y, Width - x, Height - y, hDC, x, y, Width - x, Height - y, (uint)ColorTranslator.ToWin32(keycolor));
        }
        /// <summary>
        /// Removes the given area from hDC's clip region so later drawing into hDC skips it; the
        /// four values go straight to ExcludeClipRect.
        /// </summary>
        public void GdiExcludeClipRect(int x, int y, int w, int h)
        {
            if (hDC == IntPtr.Zero) return;
            GdiApi.ExcludeClipRect(hDC, x, y, w, h);
        }
        /// <summary>
        /// Replaces hDC's clip region with hrgn.
        /// </summary>
        public void GdiSelectClipRgn(IntPtr hrgn)
        {
            if (hDC == IntPtr.Zero) return;
            GdiApi.SelectClipRgn(hDC, hrgn);
        }

        /// <summary>
        /// Frees the DC and the section, then clears hDC so that a second call does nothing; the
        /// finalizer calls this too.
        /// </summary>
        unsafe public void Dispose()
        {
            if (hDC != IntPtr.Zero)
            {
                // Deleting the DC takes the section out of it, so the section can be deleted after.
                GdiApi.DeleteDC(hDC);

                if (hBmp != IntPtr.Zero)
                    GdiApi.DeleteObject(hBmp);
                if (bmp_data != null)
                    bmp_data = null;
                hDC = IntPtr.Zero;
            }

        }

        ~GDIDC()
        {
            Dispose();

        }
        /// <summary>
        /// Runs inside the asynchronous delegate call. A queue that arrives while net.sending is
        /// already true is disposed without being sent, so only one queue goes out at a time, and
        /// the flag is cleared in finally even if net.send throws.
        /// </summary>
        static void Send(Net net,PcapSendQueue queue)
        {
            if (net.Active == false) return;
            if (net.sending == false)
            {
                net.sending = true;
                try
                {
                    net.send(queue);
                }
                finally
                {
                    net.sending = false;
                }
            }
            queue.Dispose();
        }
        /// <summary>
        /// Advances the timestamp pair by nWeiMiao, carrying whole millions of nMs into nSec:
        /// 999996 + 8 gives 1000004, so nSec grows by one and nMs becomes 4.
        /// </summary>
        void AddStamp(ref int nSec, ref int nMs, int nWeiMiao)
        {
            nMs = nMs + nWeiMiao;
            if (nMs > 1000000)
            {
                int n = nMs / 1000000;
                nSec = nSec + n;
                nMs = nMs - n * 1000000;
            }
        }
        /// <summary>
        /// Queues one start frame and then, unless net.LockDisplay is set, the bitmap as data
        /// frames, and starts the send. It returns false without queuing when net is inactive, no
        /// bitmap exists or a send is still running.
        /// </summary>
        unsafe public bool Send(Net net)
        {
            int nSec = 0, nMs = 0;
            if (net.Active == false) return false;
            if (bmp_data != null && net.sending == false)
            {
                PcapSendQueue queue = new PcapSendQueue(QueueLength);

                //先发起始帧
                net.buf[14] = 0x05;       //开始帧
                // In the start frame, bytes 18-19 carry wFlag high byte first and byte 23 carries
                // net.txBright; the rest of the buffer is zeroed and 72 bytes are queued.
                net.buf[16] = 0;
                net.buf[17] = 0;
                net.buf[18] = (byte)(wFlag >> 8);
                net.buf[19] = (byte)(wFlag & 0xFF);
                net.buf[20] = 0;
                net.buf[21] = 0;
                net.buf[22] = 0;
                net.buf[23] = net.txBright;
                Array.Clear(net.buf,24,net.buf.Length-24);
                net.nDataLen = 72;
                wFlag++;
                queue.Add(net.buf, net.nDataLen,nSec,nMs);
                AddStamp(ref nSec,ref nMs, WEIMIAO);
                //起停帧发送了
                //发送点阵数据，按行优先发送
				if (net.LockDisplay == false)
                {
                    net.buf[14] = 0x04;       //数据帧
                    net.buf[16] = 0;                //传输状态字0
                    net.buf[17] = 0;                //状态字1
                    // Each row is cut into pieces of at most 480 pixels, so a row of 1000 gives
                    // pieces at x 0, 480 and 960 with widths 480, 480 and 40. The header holds y,
                    // x and w as 16-bit values, high byte first.
                    int w, bytes;
                    int y, x;

                    byte* old_ptr;
                    // old_ptr walks the pixel memory in order, so rows and pieces must be visited
                    // top to bottom and left to right.
                    old_ptr = (byte*)bmp_data;
                    for (y = 0; y < Height; y++)
                    {
                        x = 0;
                        while (x < Width)
                        {
                            if (Width - x >= 480)
                                w = 480;
                            else
                                w = Width - x;
                            bytes = w * 3;
                            /*缓冲区首地址为buf+14*/
                            net.buf[18] = (byte)((ushort)y >> 8);
                            net.buf[19] = (byte)((ushort)y & 0xFF);
                            net.buf[20] = (byte)((ushort)x >> 8);
                            net.buf[21] = (byte)((ushort)x & 0xFF);
                            net.buf[22] = (byte)((ushort)w >> 8);
                            net.buf[23] = (byte)((ushort)w & 0xFF);
                            net.nDataLen = 24 + bytes;

                            if (net.ClrDisplay == false)
                            {
                                //其他数据，latch使能为1
                                //色彩转换是按字节的
                                for (int yy = 0; yy < w; yy++)
                                {
                                    // Takes the first three bytes of each 4-byte pixel (blue,
                                    // green, red in memory order) and skips the fourth.
                                    Marshal.Copy((IntPtr)old_ptr, net.buf, 24 + yy * 3, 3);
                                    old_ptr += 4;
                                }
                                //右移时用6540u需要填0长度符合168个字节,1000u长度符合582字节，其余长度为54个字节
                                if (net.LedRot == true)
                                {
 									//21-8-2013，以下稍改写了，减小数组越界概率
 									int nLenLimit;
 									// Short frames are padded with zeros. With net.LedRot the
 									// length becomes 24 + 582 - 6 = 600 whenever bytes + 6 is
 									// under 582, so for w 40 and bytes 120, a length of 144
 									// becomes 600.
 									nLenLimit = bytes + 6;
									if ( nLenLimit< 582)//21-8-2013,<582 8540u需要168字节填充 
									{
										Array.Clear(net.buf, net.nDataLen, net.buf.Length-net.nDataLen);
										net.nDataLen = net.nDataLen + 582 - nLenLimit; //有网顶系列的都按最宽需要填充
									}
                                }
                                //以下正面右移系列的长度仍为54个字节
                                else
                                {
									//21-8-2013，以下稍改写了，减小数组越界概率
									int nLenLimit;
									// Otherwise only pieces under 16 pixels are padded, up to 72
									// bytes: w 10 gives 54 bytes, which are raised by 18.
									nLenLimit = bytes + 6;
									if (nLenLimit < 54)
									{
										Array.Clear(net.buf, net.nDataLen, net.buf.Length - net.nDataLen);
										net.nDataLen = net.nDataLen + 54 - nLenLimit; //有网多功能系列的都按最宽需要填充
									}
                                }

                            }
                            else
                            {
                                // With net.ClrDisplay set, the same headers go out with an
                                // all-zero payload of at least 72 bytes, and old_ptr is not
                                // advanced.
                                if (net.nDataLen < 72)
                                    net.nDataLen = 72;
                                Array.Clear(net.buf, 24, net.nDataLen - 24);
                            }
                            queue.Add(net.buf, net.nDataLen,nSec,nMs);
                            AddStamp(ref nSec,ref nMs, WEIMIAO);

                            x = x + w;
                        }
                    }
                }


                // BeginInvoke returns at once; the static Send then sends the queue and disposes
                // it.
                sender.BeginInvoke(net, queue,null,null);

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Works like Send(net), except that the start frame is skipped when bRecStart is set and
        /// two blank rows follow the picture. After a delay, an end frame and 1000 more frames are
        /// queued, spaced according to msWait.
        /// </summary>
        unsafe public void Send(Net net,float msWait )
        {
            if (net.Active == false) return;
            int nSec = 0, nMs = 0;
            if (bmp_data != null && net.sending == false)
            {
                PcapSendQueue queue = new PcapSendQueue(QueueLength);
                if (bRecStart == false)
                {
                    net.buf[14] = 0x05;       //开始帧
                    net.buf[16] = 0;
                    net.buf[17] = 0;
                    net.buf[18] = (byte)(wFlag >> 8);
                    net.buf[19] = (byte)(wFlag & 0xFF);
                    net.buf[20] = 0;
                    net.buf[21] = 0;
                    net.buf[22] = 0;
                    net.buf[23] = net.txBright;
                    Array.Clear(net.buf, 24, net.buf.Length-24);
                    net.nDataLen = 72;
                    wFlag++;
                    queue.Add(net.buf, net.nDataLen, nSec, nMs);
                    AddStamp(ref nSec, ref nMs, WEIMIAO);//22-10-2013,加上开始帧后，图片与停留有延时问题，加上此条未解决
               
                }
                // Cleared so that the following call sends its start frame again.
                bRecStart = false;

                //起停帧发送了

                //发送点阵数据，按行优先发送
                net.buf[14] = 0x04;       //数据帧
                net.buf[16] = 0;                //传输状态字0
                net.buf[17] = 0;                //状态字1
                int w, bytes;
                int y, x;

                byte* old_ptr;
                old_ptr = (byte*)bmp_data;
                for (y = 0; y < Height; y++)
                {
                    x = 0;
                    while (x < Width)
                    {
                        if (Width - x >= 480)
                            w = 480;
                        else
                            w = Width - x;
                        bytes = w * 3;
                        /*缓冲区首地址为buf+14*/
                        net.buf[18] = (byte)((ushort)y >> 8);
                        net.buf[19] = (byte)((ushort)y & 0xFF);
                        net.buf[20] = (byte)((ushort)x >> 8);
                        net.buf[21] = (byte)((ushort)x & 0xFF);
                        net.buf[22] = (byte)((ushort)w >> 8);
                        net.buf[23] = (byte)((ushort)w & 0xFF);
                        //其他数据，latch使能为1
                        //色彩转换是按字节的
                        for (int yy = 0; yy < w; yy++)
                        {
                            // The pixel copy and the padding below follow the same rules as in
                            // Send(net).
                            Marshal.Copy((IntPtr)old_ptr, net.buf, 24 + yy * 3, 3);
                            old_ptr += 4;
                        }
                        net.nDataLen = 24 + bytes;
                        if (net.LedRot == true)
                        {
							//21-8-2013，以下稍改写了，减小数组越界概率
							int nLenLimit;
							nLenLimit = bytes + 6;
							if (nLenLimit < 582)
							{
								Array.Clear(net.buf, net.nDataLen, net.buf.Length - net.nDataLen);
								net.nDataLen = net.nDataLen + 582 - nLenLimit; //有网顶系列的都按最宽需要填充
							}
                        }
                        //以下正面右移系列的长度仍为54个字节
                        else
                        {
							//21-8-2013，以下稍改写了，减小数组越界概率
							int nLenLimit;
							nLenLimit = bytes + 6;
							if ( nLenLimit < 54)
							{
								Array.Clear(net.buf, net.nDataLen, net.buf.Length - net.nDataLen);
								net.nDataLen = net.nDataLen + 54 - nLenLimit; //有网多功能系列的都按最宽需要填充
							}
                        }
                        queue.Add(net.buf, net.nDataLen, nSec, nMs);
                        AddStamp(ref nSec, ref nMs, WEIMIAO);
                        x = x + w;
                    }
                }
                //补两行
                for (int z = Height; z < Height + 2; z++)
                {
                    // Rows Height and Height + 1 are sent with the same row pieces as the picture,
                    // but with an all-zero payload padded by the same rules.
                    x = 0;
                    while (x < Width)
                    {
                        if (Width - x >= 480)
                            w = 480;
                        else
                            w = Width - x;
                        bytes = w * 3;
                        /*缓冲区首地址为buf+14*/
                        net.buf[18] = (byte)((ushort)z >> 8);
                        net.buf[19] = (byte)((ushort)z & 0xFF);
                        net.buf[20] = (byte)((ushort)x >> 8);
                        net.buf[21] = (byte)((ushort)x & 0xFF);
                        net.buf[22] = (byte)((ushort)w >> 8);
                        net.buf[23] = (byte)((ushort)w & 0xFF);
                        net.nDataLen = 24 + bytes;
                        Array.Clear(net.buf, 24, net.buf.Length - 24);

                        if (net.LedRot)
                        {
							//21-8-2013，以下稍改写了，减小数组越界概率
							int nLenLimit;
							nLenLimit = bytes + 6;
							if (nLenLimit < 582)
							{
								Array.Clear(net.buf, net.nDataLen, net.buf.Length - net.nDataLen);
								net.nDataLen = net.nDataLen + 582 - nLenLimit; //有网顶系列的都按最宽需要填充
							}
                        }
                        //以下正面右移系列的长度仍为54个字节
                        else
                        {
							//21-8-2013，以下稍改写了，减小数组越界概率
							int nLenLimit;
							nLenLimit = bytes + 6;
							if (nLenLimit < 54)
							{
								Array.Clear(net.buf, net.nDataLen, net.buf.Length - net.nDataLen);
								net.nDataLen = net.nDataLen + 54 - nLenLimit; //有网多功能系列的都按最宽需要填充
							}
                        }
                        queue.Add(net.buf, net.nDataLen, nSec, nMs);
                        AddStamp(ref nSec, ref nMs, WEIMIAO);

                        x = x + w;
                    }
                }
                //12-9-2012,只用总延时msWait计算
                int nAdd;
                // This is the gap after the picture, taken from msWait. A value of 0.5 gives nAdd
                // 600, which adds 600 steps of 10; a value of 1.2 gives nAdd -100, which adds a
                // single step of 500.
                nAdd = (int)((1.1 - msWait) * 1000);
                if (nAdd >= 50)
                {
                    for (int i = 0; i < nAdd; i++)
                        AddStamp(ref nSec, ref nMs, 10);
                }
                else
                    AddStamp(ref nSec, ref nMs, 500);
                
                
                // From here on, msWait is the step between the 1000 closing frames: under 1 it
                // becomes 25, otherwise it becomes msWait * 25, truncated to int when used, so 2
                // gives 50.
                if (msWait < 1.0f)
                    msWait = 25.0f;
                else
                    msWait = msWait * 25.0f;

                //加结束帧，结束帧要保持现有的时间节拍，否则下来的数据也出现了时间上的问题
                net.buf[14] = 0x05;       //开始帧
                net.buf[16] = 0;                //传输状态字0
                net.buf[17] = 0;                //状态字1
                // The end frame has type 0x05, bytes 18-19 zero, and a length of 72; bytes 20-23
                // and the payload keep whatever the last blank row left in the buffer.
                net.buf[18] = 0;
                net.buf[19] = 0;
                queue.Add(net.buf, 72, nSec, nMs);
                AddStamp(ref nSec, ref nMs, WEIMIAO);

                /*加几个停留帧*/
                net.buf[14] = 0x10;       
                // Each of the 1000 frames is stamped one msWait step after the previous one, so a
                // step of 50 makes them span 50000 units.
                for (int i = 0; i < 1000; i++)
                {
                    AddStamp(ref nSec, ref nMs, (int)msWait);
                    queue.Add(net.buf, 72, nSec, nMs);
                }

				sender.BeginInvoke(net, queue, null, null);
                return;
            }
            else
                return;
        }

        /*******************************************************
         * 转换数据法 
         *  nPicStayFrame 图片停留帧数
         *  msWait 图片停留间隔时间
         ******************************************************/
        unsafe public void Send(Net net, UInt16 nPicStayFrame, int msWait)
        {
            // Waits up to about a second for a running send to end, then queues a start frame
            // carrying the stay time and, when msWait is under 25, the bitmap as 16 by 16 tiles.
            // It then keeps pumping messages until msWait milliseconds have passed since the call
            // began.
            if (net.Active == false) return;
            int nSec = 0, nMs = 0;
            swSend.Reset();
            swSend.Start();
            DateTime swBusy = DateTime.Now;


            if (nPicStayFrame > 1800) nPicStayFrame = 1800;
            // Clamping to 1800 keeps the product within UInt16, since 1800 * 25 = 45000.
            UInt16 nPicStayToLyRec= (UInt16)(nPicStayFrame * 25); //图片停留时间是按1800作为1分钟的单位，这里转成按从LY设备接收滴答数计算

            while (net.sending == true)
            {
                Application.DoEvents();
                DateTime ldp = DateTime.Now;
                TimeSpan dp = ldp - swBusy;
                 
                // dp.Seconds is the seconds part of the elapsed time, which reaches 1 after one
                // second; Application.DoEvents keeps messages flowing while the loop waits.
                if (dp.Seconds >= 1)
                  	break;
            }


            if (bmp_data != null && net.sending == false)
            {
                PcapSendQueue queue = new PcapSendQueue(QueueLength);
                // This start frame uses a different layout: the type is at byte 16, and the stay
                // value and wFlag are at bytes 18-21, low byte first.
                net.buf[16] = 0x05;       //开始帧
                net.buf[18] = (byte)(nPicStayToLyRec & 0xFF);
                net.buf[19] = (byte)(nPicStayToLyRec >> 8);
                net.buf[20] = (byte)(wFlag & 0xFF);
                net.buf[21] = (byte)(wFlag >> 8);
                wFlag++;

                queue.Add(net.buf, nSec, nMs);
                AddStamp(ref nSec, ref nMs, WEIMIAO);
                //起停帧发送了

                //发送点阵数据，按行优先发送
                if (msWait < 25)
                {
                    int h;
                    // Only whole 16-row bands are sent, so Height 40 gives h 32 and the last 8
                    // rows are left out; likewise, a right-hand column narrower than 16 pixels is
                    // skipped.
                    h = (Height >> 4) << 4;
                    for (int y = 0; y < h; y = y + 16)
                     for (int x = 0; x < Width; x = x + 16)
                        if (Width - x >= 16)
                        {
                            // Pins net.buf and copies the 16 by 16 tile as 256 whole 4-byte pixels
                            // into bytes 21 to 1044, so net.buf must be at least 1045 bytes long.
                            fixed (byte* pBuf = net.buf)
                            {
                                int* sendbuf_ptr = (int*)(pBuf + 21);
                                int* old_ptr = (int*)bmp_data + y * Width + x;
                                for (int yy = 0; yy < 16; yy++)
                                {
                                    int* wO2 = old_ptr + yy * Width;
                                    for (int xx = 0; xx < 16; xx++)
                                    {
                                        *(sendbuf_ptr++) = *(wO2++);
                                    }
                                }
                            }
                            net.buf[16] = 0x04;   //数据帧
                            // The tile position is stored as x/16 and y/16 in one byte each, so
                            // positions past 255 tiles wrap.
                            net.buf[19] = (byte)(x / 16);    //x的起始位置/16
                            net.buf[20] = (byte)(y / 16);
                            queue.Add(net.buf, nSec, nMs);
                            AddStamp(ref nSec, ref nMs, WEIMIAO);
                        }
 


                }
                sender.BeginInvoke(net, queue, null, null);
            }

            // swBusy restarts the wait clock once queuing is done.
            swBusy = DateTime.Now;

            swSend.Stop();
            {
                long lSend = swSend.ElapsedMilliseconds;
                // Pads the call out to msWait: with msWait 100 and 30 ms already spent, the loop
                // spins for another 70 ms.
                if (lSend < msWait)
                {
                    lSend = msWait - lSend;

                    while (DateTime.Now.Subtract(swBusy).TotalMilliseconds < lSend)
                        Application.DoEvents();
                }
			}
        }
    }
}
