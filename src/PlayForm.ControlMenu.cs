/*
 * Context-menu commands that place, size, tile and restack page items inside the play form. The
 * single-item commands act on the selected item in _select and do nothing when no item is
 * selected. After changing the item they call RefreshItemWnd, which moves the handles to the new
 * bounds, repaints the item, invalidates the form and refreshes the LED window. The tiling
 * commands lay out every item of page and then call page.SetForm(null, this). The layering
 * commands leave the reordering to page.
 */
using System;
using System.Windows.Forms;

namespace CallaFen {
	// PlayForm.ControlMenu.cs -- PlayForm 的用户控制菜单和移动控制.

	public partial class PlayForm : System.Windows.Forms.Form, System.Windows.Forms.IMessageFilter {
		/// <summary>
		/// Integer centring, for example a 320-wide form with a 100-wide item gives Left 110; the
		/// item is not clamped, so an item wider than the form gets a negative Left.
		/// </summary>
		private void 居中放置Menu_Click(object sender, EventArgs e) {
			if (_select != null) {
				_select.Left = (this.Width - _select.Width) / 2;
				_select.Top = (this.Height - _select.Height) / 2;
				RefreshItemWnd();
			}
		}

		private void 水平居中Menu_Click(object sender, EventArgs e) {
			if (_select != null) {
				_select.Left = (this.Width - _select.Width) / 2;
				RefreshItemWnd();
			}
		}

		private void 垂直居中Menu_Click(object sender, EventArgs e) {
			if (_select != null) {
				_select.Top = (this.Height - _select.Height) / 2;
				RefreshItemWnd();
			}
		}

		private void 靠左放置Menu_Click(object sender, EventArgs e) {
			if (_select != null) {
				_select.Left = 0;
				RefreshItemWnd();
			}
		}

		private void 靠右放置Menu_Click(object sender, EventArgs e) {
			if (_select != null) {
				_select.Left = this.Width - _select.Width;
				RefreshItemWnd();
			}
		}

		private void 靠上放置Menu_Click(object sender, EventArgs e) {
			if (_select != null) {
				_select.Top = 0;
				RefreshItemWnd();
			}
		}

		private void 靠下放置Menu_Click(object sender, EventArgs e) {
			if (_select != null) {
				_select.Top = this.Height - _select.Height;
				RefreshItemWnd();
			}
		}

		/// <summary>
		/// Splits the form width evenly among all page items in list order; for example 320 px over
		/// 3 items gives 106 px each at Left 0, 106 and 212, leaving the 2-px remainder unused.
		/// </summary>
		private void 水平平铺Menu_Click(object sender, EventArgs e) {
			if (page != null && page.Items.Count > 0) {
				int width = this.Width / page.Items.Count;
				int nJ = 0;
				foreach (PlayItem item in page.Items) {
					item.Left = width * nJ;
					item.Top = 0;
					item.Height = this.Height;
					item.Width = width;
					++ nJ;
				}
				page.SetForm(null, this);
				led_window.Refresh();
			}
		}

		private void 垂直平铺Menu_Click(object sender, EventArgs e) {
			if (page != null && page.Items.Count > 0) {
				int height = this.Height / page.Items.Count;
				int nJ = 0;
				foreach (PlayItem item in page.Items) {
					item.Top = height * nJ;
					item.Left = 0;
					item.Width = this.Width;
					item.Height = height;
					++nJ;
				}
				page.SetForm(null, this);
				led_window.Refresh();
			}
		}

		private void 全屏Menu_Click(object sender, EventArgs e) {
			if (_select != null) {
				_select.Left = 0;
				_select.Top = 0;
				_select.Width = this.Width;
				_select.Height = this.Height;
				RefreshItemWnd();
			}
		}

		/// <summary>
		/// Shared by the four horizontal size items, whose Tag strings "1" to "4" give the divisor.
		/// For example Tag "2" on a 320-wide form sets Width 160; if Left was 200, 200+160 exceeds
		/// 320, so Left moves to 160. Tag "1" always resets Left to 0.
		/// </summary>
		private void 水平全屏Menu_Click(object sender, EventArgs e) {
			ToolStripMenuItem item = sender as ToolStripMenuItem;
			if (item != null && _select != null) {
				int n = int.Parse((string)item.Tag);
				_select.Width = this.Width / n;
				if (n == 1) {
					_select.Left = 0;
				}
				else if (_select.Left + _select.Width > this.Width) {
					_select.Left = this.Width - _select.Width;
				}
				RefreshItemWnd();
			}
		}

		/// <summary>
		/// Vertical counterpart of the handler above, driven by the same Tag divisors but applied
		/// to Height and Top.
		/// </summary>
		private void 垂直全屏Menu_Click(object sender, EventArgs e) {
			ToolStripMenuItem item = sender as ToolStripMenuItem;
			if (item != null && _select != null) {
				int n = int.Parse((string)item.Tag);
				_select.Height = this.Height / n;
				if (n == 1) {
					_select.Top = 0;
				}
				else if (_select.Top + _select.Height > this.Height) {
					_select.Top = this.Height - _select.Height;
				}
				RefreshItemWnd();
			}
		}

		/// <summary>
		/// These four handlers only reorder the item within page and do not call RefreshItemWnd
		/// themselves.
		/// </summary>
		private void 置于顶层ToolStripMenuItem_Click(object sender, EventArgs e) {
			if (_select != null) {
				page.BringToFront(_select);
			}
		}

		private void 置于底层ToolStripMenuItem_Click(object sender, EventArgs e) {
			if (_select != null) {
				page.SendToBack(_select);
			}
		}

		private void 上浮一层ToolStripMenuItem_Click(object sender, EventArgs e) {
			if (_select != null) {
				page.MoveUp(_select);
			}
		}

		private void 下沉一层ToolStripMenuItem_Click(object sender, EventArgs e) {
			if (_select != null) {
				page.MoveDown(_select);
			}
		}
	}
}
