/*
 * Runs the borderless playback window that shows an LED page, lets the user select, move and
 * resize page items or the window itself with the mouse, and can send frames over the network.
 * Mouse input arrives through PreFilterMessage, which is registered in Load and removed in
 * FormClosing, and is routed to MyDown, MyMove and MyUp. Those methods share _state, _pos,
 * _pushed, _select and _sel, while _set keeps _sel and the eight handle rectangles in _rects in
 * step. Draw renders the LED into gdi_dc or gdi_dcB, sends the result when network output is
 * active and then copies tmp_dc onto the form; PlayForm_Paint repaints from gdi_dc.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace CallaFen {
	// PlayForm.cs -- 动画播放窗口.
	public partial class PlayForm : System.Windows.Forms.Form, System.Windows.Forms.IMessageFilter {
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ContextMenuStrip ControlMenu;
		private System.Windows.Forms.ToolStripMenuItem 位置ToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem 大小Menu;
		private System.Windows.Forms.ToolStripMenuItem 全屏Menu;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem 水平全屏Menu;
		private System.Windows.Forms.ToolStripMenuItem 水平2Menu;
		private System.Windows.Forms.ToolStripMenuItem 水平3Menu;
		private System.Windows.Forms.ToolStripMenuItem 水平4Menu;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
		private System.Windows.Forms.ToolStripMenuItem 垂直全屏Menu;
		private System.Windows.Forms.ToolStripMenuItem 垂直2Menu;
		private System.Windows.Forms.ToolStripMenuItem 垂直3Menu;
		private System.Windows.Forms.ToolStripMenuItem 垂直4Menu;
		private System.Windows.Forms.ToolStripMenuItem 置于顶层ToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem 上浮一层ToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem 下沉一层ToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem 置于底层ToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
		private System.Windows.Forms.ToolStripMenuItem 居中放置Menu;
		private System.Windows.Forms.ToolStripMenuItem 水平居中Menu;
		private System.Windows.Forms.ToolStripMenuItem 垂直居中Menu;
		private System.Windows.Forms.ToolStripMenuItem 靠左放置Menu;
		private System.Windows.Forms.ToolStripMenuItem 靠右放置Menu;
		private System.Windows.Forms.ToolStripMenuItem 靠上放置Menu;
		private System.Windows.Forms.ToolStripMenuItem 靠下放置Menu;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
		private System.Windows.Forms.ToolStripMenuItem 水平平铺Menu;
		private System.Windows.Forms.ToolStripMenuItem 垂直平铺Menu;
		public Page page;
		public WMPLib.WindowsMediaPlayerClass BgSoundPlayer;
		public LEDWindow led_window;
		private MainForm main_form;
		public bool Playing;
		/// <summary>
		/// Half the side of each square resize handle, and also the width of the edge band that the
		/// hit test in _set_state treats as the window border.
		/// </summary>
		private static int DOT_SIZE = 3;
		public Bitmap bmpTexture;
		public int iDegree;//旋转角度
		/// <summary>
		/// Drag mode. 0 to 7 are handle indexes (top-left, top-middle, top-right, left-middle,
		/// right-middle, bottom-left, bottom-middle, bottom-right), 8 means inside the selected
		/// item, so the drag moves it, and -1 means no handle.
		/// </summary>
		private int _state = -1;
		/// <summary>
		/// Handle rectangles in the same index order as _state, rebuilt by _set each time the
		/// selection bounds change.
		/// </summary>
		private Rectangle[] _rects = new Rectangle[8];
		/// <summary>
		/// True between MyDown and MyUp. While it is false, MyMove only updates _state and the
		/// cursor.
		/// </summary>
		public bool _pushed;
		/// <summary>
		/// Last mouse position in client coordinates; MyMove takes its deltas from it and moves the
		/// window relative to it.
		/// </summary>
		private Point _pos;
		private PlayItem _select;
		/// <summary>
		/// Working bounds of the selected item during a drag; these are copied onto _select after
		/// each _set.
		/// </summary>
		private Rectangle _sel;
		/// <summary>
		/// Set when the press hit the window's own edge band rather than an item handle, so MyMove
		/// resizes the form and LED window instead of the item.
		/// </summary>
		private bool _set_led;
		/// <summary>
		/// Points to whichever bitmap Draw filled last, and is the one copied to the screen.
		/// </summary>
		private GDIDC tmp_dc;
		/// <summary>
		/// Maps an item's Border string to a pen width from 0 to 3; a Border value not among these
		/// keys makes the indexer throw KeyNotFoundException.
		/// </summary>
		private static Dictionary<string, int> BorderBrushes = new Dictionary<string, int>() {
			{ ZjStr.str_Null, 0 }, 
			{ ZjStr.str_LineW_1, 1 }, 
			{ ZjStr.str_LineW_2, 2 }, 
			{ ZjStr.str_LineW_3, 3 }
		};

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Handlers for the size items 水平2/3/4 and 垂直2/3/4 reuse the full-size handlers; each
		/// item's Tag string ("1" to "4") is the divisor those handlers parse.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlayForm));
			this.ControlMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.位置ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.置于顶层ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.上浮一层ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.下沉一层ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.置于底层ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
			this.居中放置Menu = new System.Windows.Forms.ToolStripMenuItem();
			this.水平居中Menu = new System.Windows.Forms.ToolStripMenuItem();
			this.垂直居中Menu = new System.Windows.Forms.ToolStripMenuItem();
			this.靠左放置Menu = new System.Windows.Forms.ToolStripMenuItem();
			this.靠右放置Menu = new System.Windows.Forms.ToolStripMenuItem();
			this.靠上放置Menu = new System.Windows.Forms.ToolStripMenuItem();
			this.靠下放置Menu = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
			this.水平平铺Menu = new System.Windows.Forms.ToolStripMenuItem();
			this.垂直平铺Menu = new System.Windows.Forms.ToolStripMenuItem();
			this.大小Menu = new System.Windows.Forms.ToolStripMenuItem();
			this.全屏Menu = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.水平全屏Menu = new System.Windows.Forms.ToolStripMenuItem();
			this.水平2Menu = new System.Windows.Forms.ToolStripMenuItem();
			this.水平3Menu = new System.Windows.Forms.ToolStripMenuItem();
			this.水平4Menu = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
			this.垂直全屏Menu = new System.Windows.Forms.ToolStripMenuItem();
			this.垂直2Menu = new System.Windows.Forms.ToolStripMenuItem();
			this.垂直3Menu = new System.Windows.Forms.ToolStripMenuItem();
			this.垂直4Menu = new System.Windows.Forms.ToolStripMenuItem();
			this.ControlMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// ControlMenu
			// 
			this.ControlMenu.AccessibleDescription = null;
			this.ControlMenu.AccessibleName = null;
			resources.ApplyResources(this.ControlMenu, "ControlMenu");
			this.ControlMenu.BackgroundImage = null;
			this.ControlMenu.Font = null;
			this.ControlMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.位置ToolStripMenuItem,
            this.大小Menu});
			this.ControlMenu.Name = "ControlMenu";
			// 
			// 位置ToolStripMenuItem
			// 
			this.位置ToolStripMenuItem.AccessibleDescription = null;
			this.位置ToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.位置ToolStripMenuItem, "位置ToolStripMenuItem");
			this.位置ToolStripMenuItem.BackgroundImage = null;
			this.位置ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.置于顶层ToolStripMenuItem,
            this.上浮一层ToolStripMenuItem,
            this.下沉一层ToolStripMenuItem,
            this.置于底层ToolStripMenuItem,
            this.toolStripMenuItem4,
            this.居中放置Menu,
            this.水平居中Menu,
            this.垂直居中Menu,
            this.靠左放置Menu,
            this.靠右放置Menu,
            this.靠上放置Menu,
            this.靠下放置Menu,
            this.toolStripMenuItem5,
            this.水平平铺Menu,
            this.垂直平铺Menu});
			this.位置ToolStripMenuItem.Name = "位置ToolStripMenuItem";
			this.位置ToolStripMenuItem.ShortcutKeyDisplayString = null;
			// 
			// 置于顶层ToolStripMenuItem
			// 
			this.置于顶层ToolStripMenuItem.AccessibleDescription = null;
			this.置于顶层ToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.置于顶层ToolStripMenuItem, "置于顶层ToolStripMenuItem");
			this.置于顶层ToolStripMenuItem.BackgroundImage = null;
			this.置于顶层ToolStripMenuItem.Name = "置于顶层ToolStripMenuItem";
			this.置于顶层ToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.置于顶层ToolStripMenuItem.Click += new System.EventHandler(this.置于顶层ToolStripMenuItem_Click);
			// 
			// 上浮一层ToolStripMenuItem
			// 
			this.上浮一层ToolStripMenuItem.AccessibleDescription = null;
			this.上浮一层ToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.上浮一层ToolStripMenuItem, "上浮一层ToolStripMenuItem");
			this.上浮一层ToolStripMenuItem.BackgroundImage = null;
			this.上浮一层ToolStripMenuItem.Name = "上浮一层ToolStripMenuItem";
			this.上浮一层ToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.上浮一层ToolStripMenuItem.Click += new System.EventHandler(this.上浮一层ToolStripMenuItem_Click);
			// 
			// 下沉一层ToolStripMenuItem
			// 
			this.下沉一层ToolStripMenuItem.AccessibleDescription = null;
			this.下沉一层ToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.下沉一层ToolStripMenuItem, "下沉一层ToolStripMenuItem");
			this.下沉一层ToolStripMenuItem.BackgroundImage = null;
			this.下沉一层ToolStripMenuItem.Name = "下沉一层ToolStripMenuItem";
			this.下沉一层ToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.下沉一层ToolStripMenuItem.Click += new System.EventHandler(this.下沉一层ToolStripMenuItem_Click);
			// 
			// 置于底层ToolStripMenuItem
			// 
			this.置于底层ToolStripMenuItem.AccessibleDescription = null;
			this.置于底层ToolStripMenuItem.AccessibleName = null;
			resources.ApplyResources(this.置于底层ToolStripMenuItem, "置于底层ToolStripMenuItem");
			this.置于底层ToolStripMenuItem.BackgroundImage = null;
			this.置于底层ToolStripMenuItem.Name = "置于底层ToolStripMenuItem";
			this.置于底层ToolStripMenuItem.ShortcutKeyDisplayString = null;
			this.置于底层ToolStripMenuItem.Click += new System.EventHandler(this.置于底层ToolStripMenuItem_Click);
			// 
			// toolStripMenuItem4
			// 
			this.toolStripMenuItem4.AccessibleDescription = null;
			this.toolStripMenuItem4.AccessibleName = null;
			resources.ApplyResources(this.toolStripMenuItem4, "toolStripMenuItem4");
			this.toolStripMenuItem4.Name = "toolStripMenuItem4";
			// 
			// 居中放置Menu
			// 
			this.居中放置Menu.AccessibleDescription = null;
			this.居中放置Menu.AccessibleName = null;
			resources.ApplyResources(this.居中放置Menu, "居中放置Menu");
			this.居中放置Menu.BackgroundImage = null;
			this.居中放置Menu.Name = "居中放置Menu";
			this.居中放置Menu.ShortcutKeyDisplayString = null;
			this.居中放置Menu.Click += new System.EventHandler(this.居中放置Menu_Click);
			// 
			// 水平居中Menu
			// 
			this.水平居中Menu.AccessibleDescription = null;
			this.水平居中Menu.AccessibleName = null;
			resources.ApplyResources(this.水平居中Menu, "水平居中Menu");
			this.水平居中Menu.BackgroundImage = null;
			this.水平居中Menu.Name = "水平居中Menu";
			this.水平居中Menu.ShortcutKeyDisplayString = null;
			this.水平居中Menu.Click += new System.EventHandler(this.水平居中Menu_Click);
			// 
			// 垂直居中Menu
			// 
			this.垂直居中Menu.AccessibleDescription = null;
			this.垂直居中Menu.AccessibleName = null;
			resources.ApplyResources(this.垂直居中Menu, "垂直居中Menu");
			this.垂直居中Menu.BackgroundImage = null;
			this.垂直居中Menu.Name = "垂直居中Menu";
			this.垂直居中Menu.ShortcutKeyDisplayString = null;
			this.垂直居中Menu.Click += new System.EventHandler(this.垂直居中Menu_Click);
			// 
			// 靠左放置Menu
			// 
			this.靠左放置Menu.AccessibleDescription = null;
			this.靠左放置Menu.AccessibleName = null;
			resources.ApplyResources(this.靠左放置Menu, "靠左放置Menu");
			this.靠左放置Menu.BackgroundImage = null;
			this.靠左放置Menu.Name = "靠左放置Menu";
			this.靠左放置Menu.ShortcutKeyDisplayString = null;
			this.靠左放置Menu.Click += new System.EventHandler(this.靠左放置Menu_Click);
			// 
			// 靠右放置Menu
			// 
			this.靠右放置Menu.AccessibleDescription = null;
			this.靠右放置Menu.AccessibleName = null;
			resources.ApplyResources(this.靠右放置Menu, "靠右放置Menu");
			this.靠右放置Menu.BackgroundImage = null;
			this.靠右放置Menu.Name = "靠右放置Menu";
			this.靠右放置Menu.ShortcutKeyDisplayString = null;
			this.靠右放置Menu.Click += new System.EventHandler(this.靠右放置Menu_Click);
			// 
			// 靠上放置Menu
			// 
			this.靠上放置Menu.AccessibleDescription = null;
			this.靠上放置Menu.AccessibleName = null;
			resources.ApplyResources(this.靠上放置Menu, "靠上放置Menu");
			this.靠上放置Menu.BackgroundImage = null;
			this.靠上放置Menu.Name = "靠上放置Menu";
			this.靠上放置Menu.ShortcutKeyDisplayString = null;
			this.靠上放置Menu.Click += new System.EventHandler(this.靠上放置Menu_Click);
			// 
			// 靠下放置Menu
			// 
			this.靠下放置Menu.AccessibleDescription = null;
			this.靠下放置Menu.AccessibleName = null;
			resources.ApplyResources(this.靠下放置Menu, "靠下放置Menu");
			this.靠下放置Menu.BackgroundImage = null;
			this.靠下放置Menu.Name = "靠下放置Menu";
			this.靠下放置Menu.ShortcutKeyDisplayString = null;
			this.靠下放置Menu.Click += new System.EventHandler(this.靠下放置Menu_Click);
			// 
			// toolStripMenuItem5
			// 
			this.toolStripMenuItem5.AccessibleDescription = null;
			this.toolStripMenuItem5.AccessibleName = null;
			resources.ApplyResources(this.toolStripMenuItem5, "toolStripMenuItem5");
			this.toolStripMenuItem5.Name = "toolStripMenuItem5";
			// 
			// 水平平铺Menu
			// 
			this.水平平铺Menu.AccessibleDescription = null;
			this.水平平铺Menu.AccessibleName = null;
			resources.ApplyResources(this.水平平铺Menu, "水平平铺Menu");
			this.水平平铺Menu.BackgroundImage = null;
			this.水平平铺Menu.Name = "水平平铺Menu";
			this.水平平铺Menu.ShortcutKeyDisplayString = null;
			this.水平平铺Menu.Click += new System.EventHandler(this.水平平铺Menu_Click);
			// 
			// 垂直平铺Menu
			// 
			this.垂直平铺Menu.AccessibleDescription = null;
			this.垂直平铺Menu.AccessibleName = null;
			resources.ApplyResources(this.垂直平铺Menu, "垂直平铺Menu");
			this.垂直平铺Menu.BackgroundImage = null;
			this.垂直平铺Menu.Name = "垂直平铺Menu";
			this.垂直平铺Menu.ShortcutKeyDisplayString = null;
			this.垂直平铺Menu.Click += new System.EventHandler(this.垂直平铺Menu_Click);
			// 
			// 大小Menu
			// 
			this.大小Menu.AccessibleDescription = null;
			this.大小Menu.AccessibleName = null;
			resources.ApplyResources(this.大小Menu, "大小Menu");
			this.大小Menu.BackgroundImage = null;
			this.大小Menu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.全屏Menu,
            this.toolStripMenuItem1,
            this.水平全屏Menu,
            this.水平2Menu,
            this.水平3Menu,
            this.水平4Menu,
            this.toolStripMenuItem2,
            this.垂直全屏Menu,
            this.垂直2Menu,
            this.垂直3Menu,
            this.垂直4Menu});
			this.大小Menu.Name = "大小Menu";
			this.大小Menu.ShortcutKeyDisplayString = null;
			// 
			// 全屏Menu
			// 
			this.全屏Menu.AccessibleDescription = null;
			this.全屏Menu.AccessibleName = null;
			resources.ApplyResources(this.全屏Menu, "全屏Menu");
			this.全屏Menu.BackgroundImage = null;
			this.全屏Menu.Name = "全屏Menu";
			this.全屏Menu.ShortcutKeyDisplayString = null;
			this.全屏Menu.Click += new System.EventHandler(this.全屏Menu_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.AccessibleDescription = null;
			this.toolStripMenuItem1.AccessibleName = null;
			resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			// 
			// 水平全屏Menu
			// 
			this.水平全屏Menu.AccessibleDescription = null;
			this.水平全屏Menu.AccessibleName = null;
			resources.ApplyResources(this.水平全屏Menu, "水平全屏Menu");
			this.水平全屏Menu.BackgroundImage = null;
			this.水平全屏Menu.Name = "水平全屏Menu";
			this.水平全屏Menu.ShortcutKeyDisplayString = null;
			this.水平全屏Menu.Tag = "1";
			this.水平全屏Menu.Click += new System.EventHandler(this.水平全屏Menu_Click);
			// 
			// 水平2Menu
			// 
			this.水平2Menu.AccessibleDescription = null;
			this.水平2Menu.AccessibleName = null;
			resources.ApplyResources(this.水平2Menu, "水平2Menu");
			this.水平2Menu.BackgroundImage = null;
			this.水平2Menu.Name = "水平2Menu";
			this.水平2Menu.ShortcutKeyDisplayString = null;
			this.水平2Menu.Tag = "2";
			this.水平2Menu.Click += new System.EventHandler(this.水平全屏Menu_Click);
			// 
			// 水平3Menu
			// 
			this.水平3Menu.AccessibleDescription = null;
			this.水平3Menu.AccessibleName = null;
			resources.ApplyResources(this.水平3Menu, "水平3Menu");
			this.水平3Menu.BackgroundImage = null;
			this.水平3Menu.Name = "水平3Menu";
			this.水平3Menu.ShortcutKeyDisplayString = null;
			this.水平3Menu.Tag = "3";
			this.水平3Menu.Click += new System.EventHandler(this.水平全屏Menu_Click);
			// 
			// 水平4Menu
			// 
			this.水平4Menu.AccessibleDescription = null;
			this.水平4Menu.AccessibleName = null;
			resources.ApplyResources(this.水平4Menu, "水平4Menu");
			this.水平4Menu.BackgroundImage = null;
			this.水平4Menu.Name = "水平4Menu";
			this.水平4Menu.ShortcutKeyDisplayString = null;
			this.水平4Menu.Tag = "4";
			this.水平4Menu.Click += new System.EventHandler(this.水平全屏Menu_Click);
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.AccessibleDescription = null;
			this.toolStripMenuItem2.AccessibleName = null;
			resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			// 
			// 垂直全屏Menu
			// 
			this.垂直全屏Menu.AccessibleDescription = null;
			this.垂直全屏Menu.AccessibleName = null;
			resources.ApplyResources(this.垂直全屏Menu, "垂直全屏Menu");
			this.垂直全屏Menu.BackgroundImage = null;
			this.垂直全屏Menu.Name = "垂直全屏Menu";
			this.垂直全屏Menu.ShortcutKeyDisplayString = null;
			this.垂直全屏Menu.Tag = "1";
			this.垂直全屏Menu.Click += new System.EventHandler(this.垂直全屏Menu_Click);
			// 
			// 垂直2Menu
			// 
			this.垂直2Menu.AccessibleDescription = null;
			this.垂直2Menu.AccessibleName = null;
			resources.ApplyResources(this.垂直2Menu, "垂直2Menu");
			this.垂直2Menu.BackgroundImage = null;
			this.垂直2Menu.Name = "垂直2Menu";
			this.垂直2Menu.ShortcutKeyDisplayString = null;
			this.垂直2Menu.Tag = "2";
			this.垂直2Menu.Click += new System.EventHandler(this.垂直全屏Menu_Click);
			// 
			// 垂直3Menu
			// 
			this.垂直3Menu.AccessibleDescription = null;
			this.垂直3Menu.AccessibleName = null;
			resources.ApplyResources(this.垂直3Menu, "垂直3Menu");
			this.垂直3Menu.BackgroundImage = null;
			this.垂直3Menu.Name = "垂直3Menu";
			this.垂直3Menu.ShortcutKeyDisplayString = null;
			this.垂直3Menu.Tag = "3";
			this.垂直3Menu.Click += new System.EventHandler(this.垂直全屏Menu_Click);
			// 
			// 垂直4Menu
			// 
			this.垂直4Menu.AccessibleDescription = null;
			this.垂直4Menu.AccessibleName = null;
			resources.ApplyResources(this.垂直4Menu, "垂直4Menu");
			this.垂直4Menu.BackgroundImage = null;
			this.垂直4Menu.Name = "垂直4Menu";
			this.垂直4Menu.ShortcutKeyDisplayString = null;
			this.垂直4Menu.Tag = "4";
			this.垂直4Menu.Click += new System.EventHandler(this.垂直全屏Menu_Click);
			// 
			// PlayForm
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.Black;
			this.BackgroundImage = null;
			this.CausesValidation = false;
			this.ControlBox = false;
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = null;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PlayForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.PlayForm_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.PlayForm_Paint);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PlayForm_FormClosing);
			this.ControlMenu.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Loads the background texture from the main form's pattern path when it names an existing
		/// file, otherwise from lsppro6.bmp in the startup folder. Any load failure leaves
		/// bmpTexture null, and the texture fill in PlayForm_Paint then does nothing.
		/// </summary>
		public PlayForm(MainForm the_form) {
			main_form = the_form;

			InitializeComponent();

			Playing = false;

			try {
				if (string.IsNullOrEmpty(main_form.myPattern) || !System.IO.File.Exists(main_form.myPattern)) {
					bmpTexture = new Bitmap(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "lsppro6.bmp"));
				}
				else {
					bmpTexture = new Bitmap(main_form.myPattern);
				}
			} catch {
				bmpTexture = null;
			}
		}

		/// <summary>
		/// Returns true only when it assigned a new URL or when an exception was caught. A new URL
		/// is assigned when bForceChange is set or the player is undefined, waiting or stopped. A
		/// null name stops playback and reports position 0 of 0. While the player is playing, the
		/// handler only reports the duration and current position to the main form and returns
		/// false.
		/// </summary>
		public bool SoundTick(string sound_name, bool bForceChange) {
			try {
				if (BgSoundPlayer == null) {
					BgSoundPlayer = new WMPLib.WindowsMediaPlayerClass();
				}

				if (sound_name == null) {
					BgSoundPlayer.stop();
					main_form.SetSoundPosition(0, 0);
				}
				else {
					if (bForceChange ||
						BgSoundPlayer.playState == WMPLib.WMPPlayState.wmppsUndefined ||
						BgSoundPlayer.playState == WMPLib.WMPPlayState.wmppsWaiting ||
						BgSoundPlayer.playState == WMPLib.WMPPlayState.wmppsStopped) {
							BgSoundPlayer.URL = sound_name;
							return true;
					}
					else if (BgSoundPlayer.playState == WMPLib.WMPPlayState.wmppsPlaying) {
						main_form.SetSoundPosition(BgSoundPlayer.currentMedia.duration, BgSoundPlayer.currentPosition);
					}
				}

				return false;
			}
			catch {
				return true;
			}
		}

		/// <summary>
		/// Gates the live-send branch of Draw; recording ignores it.
		/// </summary>
		public bool NetSendEnabled = true;
		private bool bAbuff = true;		// 是不是等着填充A恢复缓冲.
		private bool bBbuff = true;		// 是不是等着填充B恢复缓冲.
		/// <summary>
		/// The A and B frame buffers of Draw; dc_dsk holds a desktop capture that is sent when the
		/// form is not playing.
		/// </summary>
		public GDIDC gdi_dc = new GDIDC();
		public GDIDC gdi_dcB = new GDIDC();
		private GDIDC dc_dsk = new GDIDC();

		/// <summary>
		/// Returns true only for 0x14, which drops that message. Mouse messages 0x200, 0x201 and
		/// 0x202 go to MyMove, MyDown and MyUp, but only when their target is this form or one of
		/// its direct child controls. The cursor position is read globally and converted to client
		/// coordinates. 0x205 opens ControlMenu unless Playing.
		/// </summary>
		public bool PreFilterMessage(ref Message m) {
			if (m.Msg == 0x14) {
				// 屏蔽窗口擦除消息.
				return true;
			}
			else if (m.Msg == 0x200 || m.Msg == 0x201 || m.Msg == 0x202
				|| m.Msg == 0x205) {
					bool bOK = false;
					if (m.HWnd == this.Handle) {
						bOK = true;
					}
					else {
						foreach (System.Windows.Forms.Control ctrl in this.Controls) {
							if (ctrl.Handle == m.HWnd) {
								bOK = true;
								break;
							}
						}
					}

					if (bOK) {
						Point pos = this.PointToClient(System.Windows.Forms.Control.MousePosition);
						if (m.Msg == 0x200) {
							MyMove(pos);
						}
						else if (m.Msg == 0x201) {
							MyDown(pos);
						}
						else if (m.Msg == 0x202) {
							MyUp(pos);
						}
						else if (m.Msg == 0x205) {
							if (Playing) {
								return false;
							}
							ControlMenu.Show(this, pos);
						}
					}
			}

			return false;
		}

		/// <summary>
		/// Stops the sound, unregisters the message filter added in PlayForm_Load, and disposes the
		/// texture bitmap.
		/// </summary>
		private void PlayForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
			if (BgSoundPlayer != null) {
				BgSoundPlayer.stop();
			}
			System.Windows.Forms.Application.RemoveMessageFilter( this );
			if (bmpTexture != null) {
				bmpTexture.Dispose();
			}
		}

		private void PlayForm_Load(object sender, EventArgs e) {
			System.Windows.Forms.Application.AddMessageFilter( this );
		}

		/// <summary>
		/// Hit test for the point. It first checks the eight handles, then accepts the inside of
		/// the selection (state 8) only if page.Select finds the same item there. If nothing of the
		/// item is hit and the LED window is unlocked, a DOT_SIZE band along the form edge maps to
		/// the same 0 to 7 codes and sets _set_led. The cursor is then chosen from the resulting
		/// state.
		/// </summary>
		private void _set_state(Point pos) {
			if (_select == null) {
				_state = -1;
			}
			else {
				int nI;
				for (nI = 0; nI < 8; ++ nI) {
					if (_rects[nI].Contains(pos.X , pos.Y )) {
						break;
					}
				}
				if (nI == 8) {
					// 如果点的不是位置点,则判断一下是不是在选中项上.
					if (page.Select(pos, true) != _select || ! _sel.Contains(pos.X, pos.Y)) {
						nI = -1;
					}
				}

				if (_state != nI) {
					_state = nI;
				}
			}

			_pos.X = pos.X;
			_pos.Y = pos.Y;
			_set_led = false;

			if (_state == -1 && ! led_window.Locked) {
				// 判断是不是点的LED窗口.
				if (pos.X <= DOT_SIZE) {
					if (pos.Y <= DOT_SIZE) {
						_state = 0;
					}
					else if (pos.Y >= this.Height - DOT_SIZE && pos.Y <= this.Height) {
						_state = 5;
					}
					else {
						_state = 3;
					}
				}
				else if (pos.X >= this.Width - DOT_SIZE && pos.X <= this.Width) {
					if (pos.Y <= DOT_SIZE) {
						_state = 2;
					}
					else if (pos.Y >= this.Height - DOT_SIZE && pos.Y <= this.Height) {
						_state = 7;
					}
					else {
						_state = 4;
					}
				}
				else if (pos.Y <= DOT_SIZE) {
					_state = 1;
				}
				else if (pos.Y >= this.Height - DOT_SIZE && pos.Y <= this.Height) {
					_state = 6;
				}
				if (_state != -1) {
					_set_led = true;
				}
			}
			if (_state == 0 || _state == 7) {
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.SizeNWSE;
			}
			else if (_state == 1 || _state == 6) {
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.SizeNS;
			}
			else if (_state == 2 || _state == 5) {
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.SizeNESW;
			}
			else if (_state == 3 || _state == 4) {
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.SizeWE;
			}
			else if (_state == 8 && _pushed) {
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.SizeAll;
			}
			else {
				// When HideMouse is set during playback, TxNone.cur is loaded once from the
				// executable's folder and kept in myCursor.
				if (MainForm.lspcfg.HideMouse && Playing) {
					if (myCursor == null) {
						myCursor = new Cursor(System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\TxNone.cur");
					}
					this.Cursor = myCursor;
				}
				else {
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				}
			}
		}

		private Cursor myCursor = null;

		/// <summary>
		/// Normalizes the bounds before storing them: a negative x or y becomes 0 and a negative
		/// size becomes DOT_SIZE. Overflow past the right or bottom edge moves the item back when
		/// the drag is a move (state 8) and trims its size otherwise. When no drag is active, the
		/// trimmed size is also written to _select, with _pushed raised only for that assignment.
		/// For example, x=10, y=20, w=40, h=30 gives _rects[0] at (7,17) and _rects[7] at (47,47),
		/// each 6×6.
		/// </summary>
		private void _set(int x, int y, int w, int h) {
			if (x < 0) {
				x = 0;
			}
			if (y < 0) {
				y = 0;
			}
			if (w < 0) {
				w = DOT_SIZE;
			}
			if (h < 0) {
				h = DOT_SIZE;
			}
			if (x + w > this.Width) {
				// 修正.
				if (_pushed) {
					if (_state == 8) {
						x = this.Width - w;
					}
					else {
						w = this.Width - x;
					}
				}
				else {
					w = this.Width - x;
					if (_select != null) {
						_pushed = true;
						_select.Width = w;
						_pushed = false;
					}
				}
			}
			if (y + h > this.Height) {
				// 修正.
				if (_pushed) {
					if (_state == 8) {
						y = this.Height - h;
					}
					else {
						h = this.Height - y;
					}
				}
				else {
					h = this.Height - y;
					if (_select != null) {
						_pushed = true;
						_select.Height = h;
						_pushed = false;
					}
				}
			}

			_sel = new Rectangle(x, y, w, h);
			// left top
			_rects[0] = new Rectangle(x - DOT_SIZE, y - DOT_SIZE, DOT_SIZE + DOT_SIZE, DOT_SIZE + DOT_SIZE);
			// up middle
			_rects[1] = new Rectangle(x + w / 2 - DOT_SIZE, y - DOT_SIZE, DOT_SIZE + DOT_SIZE, DOT_SIZE + DOT_SIZE);
			// 右上
			_rects[2] = new Rectangle(x + w - DOT_SIZE, y - DOT_SIZE, DOT_SIZE + DOT_SIZE, DOT_SIZE + DOT_SIZE);
			// 左中
			_rects[3] = new Rectangle(x - DOT_SIZE, y + h / 2 - DOT_SIZE, DOT_SIZE + DOT_SIZE, DOT_SIZE + DOT_SIZE);
			// 右中
			_rects[4] = new Rectangle(x + w - DOT_SIZE, y + h / 2 - DOT_SIZE, DOT_SIZE + DOT_SIZE, DOT_SIZE + DOT_SIZE);
			// 左下
			_rects[5] = new Rectangle(x - DOT_SIZE, y + h - DOT_SIZE, DOT_SIZE + DOT_SIZE, DOT_SIZE + DOT_SIZE);
			// 中下
			_rects[6] = new Rectangle(x + w / 2 - DOT_SIZE, y + h - DOT_SIZE, DOT_SIZE + DOT_SIZE, DOT_SIZE + DOT_SIZE);
			// 右下
			_rects[7] = new Rectangle(x + w - DOT_SIZE, y + h - DOT_SIZE, DOT_SIZE + DOT_SIZE, DOT_SIZE + DOT_SIZE);
		}

		/// <summary>
		/// While the button is pressed, moves the form and the LED window when no handle is active.
		/// Otherwise it applies the delta from _pos according to _state, and this is skipped during
		/// playback. For example, with state 0 and a delta of (+5,+2), X and Y grow by 5 and 2
		/// while Width and Height shrink by the same amounts, which keeps the opposite corner
		/// fixed.
		/// </summary>
		public void MyMove(Point pos) {
			if (! _pushed) {
				_set_state(pos);
				return;
			}

			Point pt;
			if (_state < 0 && ! led_window.Locked) {
				// Move LED.
				pt = this.PointToScreen(pos);
				led_window.Left = this.Left = pt.X - _pos.X;
				led_window.Top = this.Top = pt.Y - _pos.Y;
				led_window.Refresh();
				return;
			}

			int x, y;
			if (! Playing) {
				x = y = 0;
				if (pos.X != _pos.X) {
					x = pos.X - _pos.X;
					_pos.X = pos.X;
				}
				if (pos.Y != _pos.Y) {
					y = pos.Y - _pos.Y;
					_pos.Y = pos.Y;
				}
				if (x != 0 || y != 0) {
					if (_select != null && ! _set_led) {
						switch (_state) {
							case 0:
								_set(_sel.X + x, _sel.Y + y, _sel.Width - x, _sel.Height - y);
								break;
							case 1:
								_set(_sel.X, _sel.Y + y, _sel.Width, _sel.Height - y);
								break;
							case 2:
								_set(_sel.X, _sel.Y + y, _sel.Width + x, _sel.Height - y);
								break;
							case 3:
								_set(_sel.X + x, _sel.Y, _sel.Width - x, _sel.Height);
								break;
							case 4:
								_set(_sel.X, _sel.Y, _sel.Width + x, _sel.Height);
								break;
							case 5:
								_set(_sel.X + x, _sel.Y, _sel.Width - x, _sel.Height + y);
								break;
							case 6:
								_set(_sel.X, _sel.Y, _sel.Width, _sel.Height + y);
								break;
							case 7:
								_set(_sel.X, _sel.Y, _sel.Width + x, _sel.Height + y);
								break;
							case 8:
								_set(_sel.X + x, _sel.Y + y, _sel.Width, _sel.Height);
								break;
							default:
								break;
						}
						// _sel holds the bounds clamped by _set, so the item receives the
						// corrected values.
						_select.Left = _sel.X;
						_select.Top = _sel.Y;
						_select.Width = _sel.Width;
						_select.Height = _sel.Height;
						_select.Refresh();

						if (page != null) {
							Draw();
						}
					}
					else {
						if (! led_window.Locked) {
							switch (_state) {
								case 0:
									this.Left += x;
									this.Top += y;
									this.Width -= x;
									this.Height -= y;
									break;
								case 1:
									this.Top += y;
									this.Height -= y;
									break;
								case 2:
									this.Top += y;
									this.Width += x;
									this.Height -= y;
									break;
								case 3:
									this.Left += x;
									this.Width -= x;
									break;
								case 4:
									this.Width += x;
									break;
								case 5:
									this.Left += x;
									this.Width -= x;
									this.Height += y;
									break;
								case 6:
									this.Height += y;
									break;
								case 7:
									this.Width += x;
									this.Height += y;
									break;
								case 8:
									this.Left += x;
									this.Top += y;
									break;
								default:
									break;
							}
							// Redraws and then copies the form bounds onto led_window so both
							// windows stay aligned.
							Draw();
							led_window.Left = this.Left;
							led_window.Top = this.Top;
							led_window.Width = this.Width;
							led_window.Height = this.Height;

							led_window.Refresh();
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws an item's border onto a GDIDC, with a minimum width of 1 when control dots are
		/// shown and the LED is not playing. A 1-px border is drawn one pixel smaller so it stays
		/// inside the item. For the selected item the handles are filled black when R+G+B of the
		/// back colour is at least 384 (for example 128,128,128) and white otherwise, to keep
		/// contrast.
		/// </summary>
		public void DrawItemFrame(GDIDC dc, PlayItem item) {
			int nB = BorderBrushes[item.Border];
			if (MainForm.lspcfg.ShowCtrlDot && ! (led_window.GetLED().playing) && nB < 1) {
				nB = 1;
			}
			if (nB > 0) {
				Graphics g = Graphics.FromHdc(dc.hDC);
				Pen pen = new Pen(item.BorderColor, nB);
				pen.Alignment = PenAlignment.Inset;
				if (nB == 1) {
					g.DrawRectangle(pen, item.Left, item.Top, item.Width - 1, item.Height - 1);
				}
				else {
					g.DrawRectangle(pen, item.Left, item.Top, item.Width, item.Height);
				}
				pen.Dispose();
				g.Dispose();
			}
			if (! (led_window.GetLED().playing) && _select == item && MainForm.lspcfg.ShowCtrlDot) {
				if (this.BackColor.R + this.BackColor.G + this.BackColor.B >= 384) {
					for (int nI = 0; nI < 8; ++ nI) {
						dc.FillRect(System.Drawing.Color.Black, _rects[nI].X, _rects[nI].Y, _rects[nI].Width, _rects[nI].Height);
					}
				}
				else {
					for (int nI = 0; nI < 8; ++ nI) {
						dc.FillRect(System.Drawing.Color.White, _rects[nI].X, _rects[nI].Y, _rects[nI].Width, _rects[nI].Height);
					}
				}
			}
		}

		/// <summary>
		/// Graphics variant of DrawItemFrame. It tests Playing instead of the LED's playing flag
		/// and draws the forced frame and the handles without checking ShowCtrlDot.
		/// </summary>
		public void DrawItemFrame(Graphics g, PlayItem item) {
			int nB = BorderBrushes[item.Border];
			if (! Playing && nB < 1) {
				nB = 1;
			}
			if (nB > 0) {
				Pen pen = new Pen(item.BorderColor, nB);
				g.DrawRectangle(pen,
					new Rectangle(item.Left, item.Top, item.Width - 1, item.Height - 1));
				pen.Dispose();
			}
			if (! Playing && _select == item) {
				if (this.BackColor.R + this.BackColor.G + this.BackColor.B >= 384) {
					for (int nI = 0; nI < 8; ++ nI) {
						g.FillRectangle(Brushes.Black, _rects[nI]);
					}
				}
				else {
					for (int nI = 0; nI < 8; ++ nI) {
						g.FillRectangle(Brushes.White, _rects[nI]);
					}
				}
			}
		}

		/// <summary>
		/// A null item clears the selection but leaves _rects and _sel holding the previous bounds.
		/// </summary>
		public void SelectItem(PlayItem item) {
			_select = item;
			if (_select != null) {
				// set left & top.
				_set(item.Left, item.Top, item.Width, item.Height);
			}
		}

		/// <summary>
		/// Records the press and hit-tests it. When not playing and no handle was hit, it picks the
		/// item under the point and hit-tests again, because _state depends on the new _select. The
		/// selected item is hidden until MyUp shows it again.
		/// </summary>
		public void MyDown(Point pos) {
			main_form.appFocus = true;
			if (new Rectangle(0, 0, this.Width, this.Height).Contains(pos)) {
				led_window.Select();

				_pushed = true;
				_set_state(pos);
				if (! led_window.Playing) {
					if (_state < 0 && page != null) {
						SelectItem(page.Select(pos, false));
					}
					_set_state(pos);
					if (_select != null) {
						_select.Hide();
					}
				}
			}
		}

		/// <summary>
		/// Ends a drag. It shows the item again, or, when the window edge was dragged without a
		/// selection, re-lays the page on this form. It then lets the main form adjust its position
		/// and returns focus to it unless the main form is in msLEDSet state.
		/// </summary>
		public void MyUp(Point pos) {
			if (_pushed) {
				_pushed = false;
				if (! led_window.Playing) {
					if (_select != null) {
						_select.Show();
					}
					else if (_set_led) {
						// Select whole LED.
						if (page != null) {
							page.SetForm(null, this);
						}
					}
					main_form.AdjustMyPosition(this);

					if (main_form.iMyMainStatu != MainForm.MyMainState.msLEDSet) {
						main_form.Focus();
					}
				}
			}
		}

		/// <summary>
		/// Called after menu commands change the item directly, so the handles follow the new
		/// bounds.
		/// </summary>
		private void RefreshItemWnd() {
			if (_select != null) {
				_set(_select.Left, _select.Top, _select.Width, _select.Height);
				_select.Refresh();
			}
			if (page != null) {
				this.Invalidate();
			}
			led_window.Refresh();
		}

		public int nRecFrmNum = 0;

		/// <summary>
		/// Fills gdi_dc or gdi_dcB from the LED and its playing notify, then shows tmp_dc on the
		/// form. While recording, it waits up to 1000 ms with DoEvents for the network to stop
		/// sending and sends with a scale factor, for example a 512×256 hub gives 4. During live
		/// playback the A/B flags alternate buffers: a buffer whose Send fails stays pending and is
		/// sent again on the next call, while the other buffer takes the new frame.
		/// </summary>
		public void Draw() {
			gdi_dc.CreateBitmap(this.Width, this.Height);

			if (MainForm.lspcfg.EnableNetSend && main_form.net.Active && MainForm.bRecing) {
				// 录像.
				led_window.Pause();
				gdi_dcB.CreateBitmap(this.Width, this.Height);
				led_window.GetLED().Draw(gdi_dc);
				if (led_window.GetLED().notify != null && led_window.GetLED().notify.Playing) {
					led_window.GetLED().notify.Draw(gdi_dc);
				}
				tmp_dc = gdi_dc;
				// sending.
				DateTime dt = DateTime.Now;
				// Send!
				while (main_form.net.sending && DateTime.Now.Subtract(dt).TotalMilliseconds < 1000) {
					Application.DoEvents();
				}
				if (!main_form.net.sending) {
					float fRate = main_form.net.HubWidth * main_form.net.HubHeight / (256f * 128f);
					gdi_dc.Send(main_form.net, fRate);
					++ nRecFrmNum;
				}
				led_window.Pause();

			}
			else if (MainForm.lspcfg.EnableNetSend && main_form.net.Active
				&& NetSendEnabled && ! MainForm.bRecing) {
					if (Playing) {
						gdi_dcB.CreateBitmap(this.Width, this.Height);
						if (bAbuff) {
							led_window.GetLED().Draw(gdi_dc);
							if (led_window.GetLED().notify != null && led_window.GetLED().notify.Playing) {
								led_window.GetLED().notify.Draw(gdi_dc);
							}
							tmp_dc = gdi_dc;
							bAbuff = false;
						}
						else {
							led_window.GetLED().Draw(gdi_dcB);
							if (led_window.GetLED().notify != null && led_window.GetLED().notify.Playing) {
								led_window.GetLED().notify.Draw(gdi_dcB);
							}
							tmp_dc = gdi_dcB;
							bBbuff = false;
						}

						if (! bBbuff) {
							if (iDegree != 0) {
								gdi_dcB.rotate(iDegree);
							}
							if (gdi_dcB.Send(main_form.net)) {
								bBbuff = true;
							}
						}
						if (! bAbuff) {
							if (iDegree != 0) {
								gdi_dc.rotate(iDegree);
							}
							if (gdi_dc.Send(main_form.net)) {
								bAbuff = true;
							}
						}
					}
					else {
						dc_dsk.CreateDesktopBitmap(this.Left, this.Top, main_form.CAP_WIDTH, main_form.CAP_HEIGHT);
						dc_dsk.Send(main_form.net);

						led_window.GetLED().Draw(gdi_dc);
						if (led_window.GetLED().notify != null && led_window.GetLED().notify.Playing) {
							led_window.GetLED().notify.Draw(gdi_dc);
						}
						tmp_dc = gdi_dc;
					}
			}
			else {
				led_window.GetLED().Draw(gdi_dc);
				if (led_window.GetLED().notify != null && led_window.GetLED().notify.Playing) {
					led_window.GetLED().notify.Draw(gdi_dc);
				}
				tmp_dc = gdi_dc;
			}

			// On-screen output is skipped only while playing with network send enabled and
			// NoDisplayOnNetSend set, and even then it is drawn if the network is inactive.
			bool bTheFormDraw = false;
			if (Playing) {
				if (!MainForm.lspcfg.EnableNetSend) {
					bTheFormDraw = true;
				}
				else if (! MainForm.lspcfg.NoDisplayOnNetSend) {
					bTheFormDraw = true;
				}
			}
			else {
				bTheFormDraw = true;
			}
			if (bTheFormDraw || !main_form.net.Active) {
				Graphics g = this.CreateGraphics();
				if (! Playing || iDegree == 0) {
					tmp_dc.Draw(g.GetHdc(), 0, 0, 0, 0);
				}
				else if (!gdi_dc.bIsBusy) {
					tmp_dc.Draw2(g.GetHdc(), iDegree, Color.Black);
				}
				g.ReleaseHdc();
				g.Dispose();
			}
		}

		private bool bClearScreen = false;
		public void ClearScreen() {
			bClearScreen = true;
			this.Refresh();
		}
		/// <summary>
		/// Draws the LED window's name in lime five times, once in each corner and once in the
		/// centre. For example, on a 200×100 form with 40×14 text, the right copies start at x=160,
		/// the bottom copies at y=86 and the centre copy at (80,43).
		/// </summary>
		public void ShowLedName(Graphics g) {
			Font myFont = new Font("Arial", 9);
			Brush myBrush = new SolidBrush(Color.Lime);
			SizeF sf = g.MeasureString(led_window.Name, myFont);
			int nW = (int)(sf.Width);
			int nH = (int)(sf.Height);
			g.DrawString(led_window.Name, myFont, myBrush, 0, 0);
			g.DrawString(led_window.Name, myFont, myBrush, this.Width - nW, 0);
			g.DrawString(led_window.Name, myFont, myBrush, 0, this.Height - nH);
			g.DrawString(led_window.Name, myFont, myBrush, this.Width - nW, this.Height - nH);
			g.DrawString(led_window.Name, myFont, myBrush, (this.Width - nW) / 2, (this.Height - nH) / 2);
			myBrush.Dispose();
			myFont.Dispose();
		}
		/// <summary>
		/// Without rotation, it tiles the texture and name when ShowBackImg is set and then copies
		/// the stored frame. With rotation during playback, it draws gdi_dc rotated on black unless
		/// gdi_dc is busy.
		/// </summary>
		private void PlayForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
			if (! Playing || iDegree == 0) {
				if (bmpTexture != null && MainForm.lspcfg.ShowBackImg) {
					TextureBrush tb = new TextureBrush(this.bmpTexture);
					e.Graphics.FillRectangle(tb, new Rectangle(0, 0, this.Width, this.Height));
					tb.Dispose();
		
					ShowLedName(e.Graphics);
				}
				// The paint after ClearScreen leaves the stored frame out; the next ones draw it again.
				if (!bClearScreen) {
					gdi_dc.Draw(e.Graphics.GetHdc(), 0, 0, 0, 0);
					e.Graphics.ReleaseHdc();
				}
				bClearScreen = false;
			}
			else if (!gdi_dc.bIsBusy) {
				gdi_dc.Draw2(e.Graphics.GetHdc(), iDegree, Color.Black);
				e.Graphics.ReleaseHdc();
			}
		}
	}
}
