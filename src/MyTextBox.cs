/*
 * A rich edit box that renders its content into a device context page by page instead of painting
 * itself. In multiline mode, DrawToDC formats the text from _page_start with EM_FORMATRANGE and
 * records where that page ended in _page_end, and NextPage moves the start there. In single-line
 * mode, DrawBuf measures runs of equal font and color and draws them once into _text_bmp. DrawToDC
 * then copies a Width-wide window of that bitmap, which NextPage advances by Width. With bNoSpace
 * the bitmap holds repeated copies so the window can wrap.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace CallaFen
{
	public class MyTextBox : RichTextBox, MyDrawControl
	{
		public Color BgColor;

		[System.Xml.Serialization.XmlIgnore]
		public bool bMultiline;

		private TextItemItem Item;

		public MyTextBox()
		{
			this.BackColor = Color.Black;
			this.BorderStyle = BorderStyle.None;
			this.ForeColor = Color.White;
			this.ScrollBars = RichTextBoxScrollBars.None;
			this.Multiline = true;
			this.Cursor = Cursors.Arrow;
		}

		private static IntPtr moduleHandle = IntPtr.Zero;
		
		/// <summary>
		/// The edit library is loaded once per process and kept in the static handle, so the
		/// RichEdit50W class exists when the window is created. Scroll-bar styles are only added
		/// when bMultiline is set, and a horizontal bar only when WordWrap is off.
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				if (moduleHandle == IntPtr.Zero)
				{
					moduleHandle = WinApi.LoadLibrary("msftedit.dll");
				}
				
				CreateParams cp = base.CreateParams;
				cp.ClassName = "RichEdit50W";
				if (bMultiline)
				{
					if ((ScrollBars & RichTextBoxScrollBars.Horizontal) != 0
						&& WordWrap == false)
					{
						cp.Style |= WinApi.WindowStyles.WS_HSCROLL;
						if ((ScrollBars & RichTextBoxScrollBars.ForcedHorizontal) == RichTextBoxScrollBars.ForcedHorizontal)
						{
							cp.Style |= WinApi.WindowStyles.ES_DISABLENOSCROLL;
						}
					}
					if ((ScrollBars & RichTextBoxScrollBars.Vertical) != 0)
					{
						cp.Style |= WinApi.WindowStyles.WS_VSCROLL;
						
						if ((ScrollBars & RichTextBoxScrollBars.ForcedVertical) == RichTextBoxScrollBars.ForcedVertical)
						{
							cp.Style |= WinApi.WindowStyles.ES_DISABLENOSCROLL;
						}
					}
				}
				if (BorderStyle.FixedSingle == this.BorderStyle)
				{
					if ((cp.Style & WinApi.WindowStyles.WS_BORDER) != 0)
					{
						// remove the standard border
						cp.Style &= ~WinApi.WindowStyles.WS_BORDER;
						// add the CLIENTEDGE border style
						cp.ExStyle |= WinApi.WindowStyles.WS_EX_CLIENTEDGE;
					}
				}
				return cp;
			}
		}

		/// <summary>
		/// Spacing is the font size plus pt, in points, times 20 to get twips. For example, a 12pt
		/// font with pt 3 gives 300 twips. (int)Font.Size truncates, so 10.5 counts as 10. The call
		/// applies to the paragraphs of the current selection.
		/// </summary>
		public void SetLineSpace(int pt)
		{
			WinApi.PARAFORMAT2 cf2 = new WinApi.PARAFORMAT2();
			cf2.cbSize = Marshal.SizeOf(cf2);
			cf2.bLineSpacingRule = 4;//exactly dyLineSpacing
			cf2.wAlignment = (ushort)WinApi.PARAFORMAT2.TextAlign.PFA_JUSTIFY;//两端对齐
			cf2.dxRightIndent = 0;
			cf2.dxOffset = 0;
			cf2.dxStartIndent = 0;
			cf2.dyLineSpacing = (pt + (int)this.Font.Size) * 20; //1磅=20缇
			cf2.dwMask = 0x10F; // PFM_STARTINDENT | PFM_RIGHTINDENT | PFM_OFFSET | PFM_ALIGNMENT | PFM_LINESPACING

			WinApi.SendMessage(new HandleRef(this, this.Handle), 
				WinApi.EM_SETPARAFORMAT, 0, ref cf2);
		}

		/// <summary>
		/// Only the alignment bit is in the mask, so indents and spacing set earlier are kept.
		/// </summary>
		public void AdjustAlignment(ushort wAlign)
		{
			WinApi.PARAFORMAT2 pf2 = new WinApi.PARAFORMAT2();
			pf2.cbSize = Marshal.SizeOf(pf2);
			pf2.wAlignment = wAlign;
			pf2.dwMask = WinApi.PARAFORMAT2.PFM_ALIGNMENT;

			WinApi.SendMessage(new HandleRef(this, this.Handle),
				WinApi.EM_SETPARAFORMAT, 0, ref pf2);
		}

		public void ResetPos()
		{
			_page_start = 0;
			_page_end = -1;
		}

		/// <summary>
		/// Rtf and the flags must be set before DrawBuf, which measures the new text using the new
		/// bKongge.
		/// </summary>
		public void SetItem(TextItemItem inItem)
		{
			Item = inItem;
			Rtf = Item.Rtf;
			bKongge = Item.Kongge;
			bOutLine = Item.Outline;
			ResetPos();
			DrawBuf();
		}

		/// <summary>
		/// A run of characters sharing one font and color: its start index in Text, its length, and
		/// its x position in the unpadded strip.
		/// </summary>
		class SectionInfo
		{
			public SectionInfo(int i, int l, float o)
			{
				index = i;
				length = l;
				offset = o;
			}

			public int index;
			public int length;
			public float offset;
		};

		// 滚动文字的横向长度
		private float _buf_width;

		/// <summary>
		/// Builds the scrolling strip for single-line mode. For multiline it returns at once,
		/// leaving _buf_width at 0.
		/// </summary>
		public void DrawBuf()
		{
			_buf_width = 0;
			if (bMultiline)
			{
				return;
			}

			Graphics g = CreateGraphics();
			g.SmoothingMode = SmoothingMode.None;
			g.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;

			StringFormat sf;
			// With bKongge, the format measures trailing spaces so runs of spaces take width.
			// GenericTypographic does not set MeasureTrailingSpaces.
			if (bKongge)
			{
				sf = new StringFormat();
				sf.FormatFlags =
				StringFormatFlags.FitBlackBox |
				StringFormatFlags.MeasureTrailingSpaces |
				StringFormatFlags.NoWrap |
				StringFormatFlags.LineLimit |
				StringFormatFlags.NoClip;
				sf.Alignment = StringAlignment.Near;
				sf.LineAlignment = StringAlignment.Near;
				sf.Trimming = StringTrimming.None;
				sf.HotkeyPrefix = HotkeyPrefix.None;
			}
			else
			{
				sf = StringFormat.GenericTypographic;
			}

			List<SectionInfo> section = new List<SectionInfo>();

			int index = 0;
			// Splits Text into runs by selecting one character at a time, ending a run on a change
			// of font or color or at a line break. A line break at a run's start is skipped, so no
			// run contains one. The selection moves as a side effect.
			while(index < Text.Length)
			{
				int len = 0;
				Font font = null;
				Color color = Color.Black;

				while (index + len < Text.Length)
				{
					Select(index + len, 1);
					if (len > 0)
					{
						if (!SelectionFont.Equals(font))
						{
							break;
						}
						if (!SelectionColor.Equals(color))
						{
							break;
						}
						if (SelectedText.Equals(string.Empty))
						{
							break;
						}
						if (SelectedText.ToCharArray()[0] == '\n' ||
							SelectedText.ToCharArray()[0] == '\r')
						{
							break;
						}
					}
					if (len == 0)
					{
						// 第一句不能以回车开头
						if (SelectedText.ToCharArray()[0] == '\n' ||
							SelectedText.ToCharArray()[0] == '\r')
						{
							index++;
							continue;
						}
					}
					font = SelectionFont;
					color = SelectionColor;
					len++;
				}

				if (len > 0)
				{
					// Runs are measured one by one and placed end to end. For example, runs 40 and
					// 25 wide start at 0 and 40, and _buf_width ends at 65.
					SizeF size = g.MeasureString(
						Text.Substring(index, len),
						font, new PointF(0, 0), sf);
					section.Add(new SectionInfo(index, len, _buf_width));
					_buf_width += size.Width;
					index += len;
				}
			}

			// Returns here with _text_bmp untouched when no character was measured.
			if (_buf_width == 0)
			{
				g.Dispose();
				return;
			}

			g.Dispose();

			// 调整贴图起点
			float offset = 0;

			// Without bNoSpace the strip is padded. A short strip is widened to Width and shifted
			// for center or right alignment; for example, Width 200 and text 80 centered gives
			// offset 60. A long strip is rounded up to a multiple of Width, so 450 becomes 600 and
			// every NextPage step shows a full Width. The alignment read is that of the last
			// selected character.
			if (!bNoSpace)
			{
				if (_buf_width <= Width)
				{
					if (SelectionAlignment == HorizontalAlignment.Center)
					{
						offset = (Width - _buf_width) / 2;
						_buf_width = Width;
					}
					else if (SelectionAlignment == HorizontalAlignment.Right)
					{
						offset = Width - _buf_width;
						_buf_width = Width;
					}
				}
				else
				{
					// 不足Width的部分由背景色补上
					int div = (int)_buf_width % Width;
					if (div > 0)
					{
						_buf_width += Width - div;
					}
				}
			}

			// 一次贴图(适用与循环显示)
			// 贴图区域的大小
			if (_text_bmp != null)
			{
				_text_bmp.Dispose();
			}

			// 防止当前框的大小过小(小于buf_width)使绘图异常
			int new_width = System.Math.Max(Width, (int)_buf_width);

			// 只贴一次图
			if (!bNoSpace)
			{
				_text_bmp = new Bitmap(new_width, Height);
				g = Graphics.FromImage(_text_bmp);// Width为控件的大小，图片比较小
				g.SmoothingMode = SmoothingMode.None;
				g.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
				g.Clear(BgColor);
				foreach (SectionInfo si in section)
				{
					Select(si.index, 1);
					// Each run is centered vertically using its own font's height.
					float top = (Height - SelectionFont.Height) / 2f;
					if (!bOutLine)
					{
						using (SolidBrush brush = new SolidBrush(SelectionColor))
							g.DrawString(
								Text.Substring(si.index, si.length),
								SelectionFont,
								brush,
								offset + si.offset, top);
					}
					else
					{
						// Outline mode turns the run into a path, with the size converted from
						// points to device pixels by DpiY/72, and strokes it with a 1-pixel pen
						// instead of filling it.
						GraphicsPath gp = new GraphicsPath();
						gp.AddString(
							Text.Substring(si.index, si.length),
							SelectionFont.FontFamily, (int)SelectionFont.Style, SelectionFont.SizeInPoints * g.DpiY / 72,
							new Point((int)(offset + si.offset), (int)top),
							null);
						using (Pen pen = new Pen(SelectionColor, 1))
							g.DrawPath(pen, gp);
						gp.Dispose();
					}
				}
				g.Dispose();
			}
			else // 如果滚动宽度超过一个Width，就贴多次，以保证滚动过程中不暴露背景色
			{
				// With bNoSpace the strip is repeated until it covers at least Width, so the wrap
				// in DrawToDC always has Width pixels to take. For example, a 70-wide strip with
				// Width 200 is drawn 3 times into 210 pixels, and _buf_width becomes 210.
				int moxi = 1;
				new_width = (int)_buf_width;
				while (new_width < Width)
				{
					moxi++;
					new_width += (int)_buf_width;
				}

				_text_bmp = new Bitmap(new_width, Height);
				g = Graphics.FromImage(_text_bmp);
				g.SmoothingMode = SmoothingMode.None;
				g.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
				g.Clear(BgColor);
				offset = 0;
				for (int m = 0; m < moxi; m++)
				{
					foreach (SectionInfo si in section)
					{
						Select(si.index, 1);
						float top = (Height - SelectionFont.Height) / 2f;
						if (!bOutLine)
						{
							using (SolidBrush brush = new SolidBrush(SelectionColor))
								g.DrawString(
									Text.Substring(si.index, si.length),
									SelectionFont,
									brush,
									new PointF(offset + si.offset, top),
									sf);
						}
						else
						{
							GraphicsPath gp = new GraphicsPath();
							gp.AddString(
								Text.Substring(si.index, si.length),
								SelectionFont.FontFamily, (int)SelectionFont.Style, SelectionFont.SizeInPoints * g.DpiY / 72,
								new Point((int)(offset + si.offset), (int)top),
								sf);
							using (Pen pen = new Pen(SelectionColor, 1))
								g.DrawPath(pen, gp);
							gp.Dispose();
						}
					}
					offset += _buf_width;
				}
				g.Dispose();
				_buf_width *= moxi;
			}
		}

		Bitmap _text_bmp;

		/// <summary>
		/// Clears dc to BgColor. It then either copies the current window of _text_bmp or lets the
		/// rich edit control render one page into dc's HDC.
		/// </summary>
		public void DrawToDC(GDIDC dc)
		{
			dc.Clear(BgColor);

			// 设置此参数，才能快速进行FlushEvent()
			BackColor = BgColor;

			if (!bMultiline)
			{
				if (_text_bmp != null)
				{
					Graphics g = Graphics.FromHdc(dc.hDC);
										
					// 滚动不足一屏，将头部接在尾部
					if (bNoSpace && _buf_width - _page_start < Width)
					{
						// 本次要显示的宽度
						float part = _buf_width - _page_start;
						// 下次要显示的宽度
						float part_next = Width - part;
						// 先取一部分
						g.DrawImage(_text_bmp, 0, 0, new RectangleF(_page_start, 0, part, Height), GraphicsUnit.Pixel);
						// Wrapping: the tail of the strip fills the left part and its head fills
						// the rest. With _buf_width 210, _page_start 180 and Width 200, 30 pixels
						// come from the tail and 170 from the head, and the next start becomes
						// 170.
						g.DrawImage(_text_bmp, part, 0, new RectangleF(0, 0, part_next, Height), GraphicsUnit.Pixel);
						_page_start = part_next;
						// bLoop makes the next NextPage report the end without advancing, and the
						// item is marked Looping.
						bLoop = true;
						Item.state = BindItem.State.Looping;
					}
					else
					{
						g.DrawImage(_text_bmp, 0, 0, new RectangleF(_page_start, 0, Width, Height), GraphicsUnit.Pixel);
						// Clearing bLoop lets NextPage step forward again.
						bLoop = false;
					}
					g.Dispose();
				}

				return;
			}

			// 设置可打印区域
			// 1440 twips /inch
			WinApi.RECT rc;
			rc.Top = 0;
			rc.Left = 0;
			float dpix = 96, dpiy = 96;

			// The rectangle is in twips at an assumed 96 dpi; for example, a 300-pixel-high box
			// gives 4500.
			rc.Bottom = (int)(Height * 1440 / dpiy);
			rc.Right = (int)(Width * 1440 / dpix);

			// 指定打印范围，指定起始字符位置，以格式化下一页
			WinApi.FORMATRANGE fmt;
			fmt.chrg.cpMax = -1;
			// Formats from _page_start to the end of the text. The control stops at the
			// rectangle's bottom and returns the index just past the last character that fit,
			// which is kept in _page_end.
			fmt.chrg.cpMin = (int)_page_start;
			fmt.hdc = dc.hDC;
			fmt.hdcTarget = dc.hDC;
			fmt.rc = rc;
			fmt.rcPage = rc;

			IntPtr wParam = IntPtr.Zero;
			IntPtr lParam = IntPtr.Zero;

			// 非零表示实际绘制
			wParam = (IntPtr)1;

			// allocate memory for the FORMATRANGE structure
			// 注意:不分配的话，格式化一次能成功，第二次总是失败
			lParam = Marshal.AllocCoTaskMem(Marshal.SizeOf(fmt));
			Marshal.StructureToPtr(fmt, lParam, false);

			// Render the contents of the RichTextBox for drawing computation
			_page_end = (int)WinApi.SendMessageA(Handle, WinApi.EM_FORMATRANGE, wParam, lParam);

			// free memory for lParam
			Marshal.FreeCoTaskMem(lParam);

			// release the cached formatting data
			WinApi.SendMessageA(Handle, WinApi.EM_FORMATRANGE, IntPtr.Zero, IntPtr.Zero);
		}

		/// <summary>
		/// Returns true when there is no further page. In multiline mode that is when the last
		/// formatted page reached TextLength; otherwise the next page starts at _page_end. In
		/// single-line mode it steps Width pixels and ends at _buf_width, or right after a wrapped
		/// frame. For example, with _buf_width 600 and Width 200, starts 200 and 400 return false
		/// and 600 returns true.
		/// </summary>
		public bool NextPage()
		{
			if (bMultiline)
			{
				if (_page_end >= TextLength)
				{
					return true;
				}
				else
				{
					_page_start = _page_end;
				}
			}
			else
			{
				if (!bLoop)
					_page_start += Width;
				else
					return true;
				// _buf_width 是循环显示一遍的距离
				if (_page_start >= _buf_width)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// _page_start is a character index in multiline mode and a pixel column in single-line
		/// mode.
		/// </summary>
		private float _page_start;
		private float _page_end;

		bool bKongge;
		public bool bNoSpace;
		public bool bOutLine;

		bool bLoop;
	}
}
