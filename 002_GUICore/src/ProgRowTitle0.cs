/*
 * A vertical title strip for a row: it paints its Text centred and keeps two auto-sizing button
 * tables centred horizontally, one at the top (move up, close, extras) and one at the bottom
 * (enable checkbox, configure, logs, move down). Resizing, text changes and table size changes all
 * run DoLayout, which widens the control to MinSize, positions the tables and repaints. Painting
 * measures the text into TitleSize, and a changed TitleSize runs DoLayout again. Button clicks and
 * mouse drags on the tables are passed to owners as events. Locked, CanBeClosed and
 * ShowConfigButton combine in UpdateButtons to set button images, enabled state and visibility.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using GUICore.Controls;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Drawing;
using infinity;
using System.Security;
using System.Runtime.InteropServices;
using infinity.helpers;

namespace GUICore {
	public class ProgRowTitle0 : UserControl, IRowTitle {
		public class MouseDragStartedEventArgs : EventArgs {
			public readonly Size mouseOffset;

			public MouseDragStartedEventArgs(Size mouseOffset) {
				this.mouseOffset = mouseOffset;
			}
		}
		public class MouseDragEndedEventArgs : EventArgs {
			public readonly bool aborted;

			public MouseDragEndedEventArgs(bool aborted) {
				this.aborted = aborted;
			}
		}
		public event EventHandler CloseClicked;
		public event EventHandler AddClicked;
		public event EventHandler CheckedChanged;
		public event EventHandler LockedChanged;
		public event EventHandler ConfigClicked;
		public event EventHandler LogButtonClicked;
		public event EventHandler MoveUpClicked;
		public event EventHandler MoveDownClicked;
		public event EventHandler<MouseDragStartedEventArgs> DragStarted;
		public event EventHandler<MouseDragEndedEventArgs> DragEnded;
		private bool closeable_ = true;
		private bool locked__ = false;
		private Size titleSize__ = new Size(0, 0);
		/// <summary>
		/// Used only to measure the title: one unwrapped line, centred, with no trimming, so the
		/// measured width is the full text width.
		/// </summary>
		private readonly StringFormat sf = new StringFormat(StringFormatFlags.NoWrap) { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.None };
		private Padding titlePadding = new Padding(1);

		private Point? mouseDownLocation = null;
		private Size? dragStartOffset = null;
		/// <summary>
		/// Minimum press-to-move distance on either axis, taken from the system drag size, before a
		/// drag counts.
		/// </summary>
		private Size dragGraceDistance;
		private bool showConfigButton__ = true;
		private readonly ColourFader colourFader;

		private IContainer components;
		private HoverButton btnClose;
		private HoverButton btnLog;
		private CheckHoverButton btnChecked;
		private HoverButton btnConfig;
		private TableLayoutPanel tblBottom;
		private TableLayoutPanel tblTop;
		private ToolTip toolTip1;
		private HoverButton ExtrasMenuButton;
		private HoverButton MoveUpButton;
		private Label MoveUpSeparator;
		private HoverButton MoveDownButton;
		private Label MoveDownSeparator;

		public ProgRowTitle0() {
			InitializeComponent();
			colourFader = new ColourFader(this);
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			btnClose.Click += (s, e) => CloseClicked.Raise(this);
			btnConfig.Click += (s, e) => ConfigClicked.Raise(this);
			MoveUpButton.Click += (s, e) => MoveUpClicked.Raise(this);
			MoveDownButton.Click += (s, e) => MoveDownClicked.Raise(this);
			TextChanged += (s, e) => { DoLayout(); };
			// Runs before the handler below is attached, so this first set does not recompute
			// BackColor through it.
			Checked = true;
			CheckedChanged += (s, e) => {
				BackColor = ApparentBackColour;
			};
			btnChecked.CheckedChanged += (_s, _e) => CheckedChanged.Raise(this);
			// The system drag threshold in pixels, so a jittery click does not start a drag.
			dragGraceDistance = SystemInformation.DragSize;
		}

		/// <summary>
		/// The fade receives the Checked state, and ColourChanged fires only after the fade task
		/// completes.
		/// </summary>
		public async Task SetColour(Color colour) {
			await colourFader.SetControlColour(colour, Checked);
			ColourChanged.Raise(this);
		}

		/// <summary>
		/// Checked rows show Colour, or the system control colour when Colour is null; unchecked
		/// rows are always light grey.
		/// </summary>
		public Color ApparentBackColour
			=> Checked ? Colour ?? SystemColors.Control : Color.LightGray;

		/// <summary>
		/// Grows Width to MinSize.Width first, so the tables and title fit before they are placed
		/// inside the padded client area.
		/// </summary>
		private void DoLayout() {
			if(Width < MinSize.Width) Width = MinSize.Width;
			Rectangle rr = ClientRectangle.Deflate(Padding);
			// The top table sits below the top edge by its top margin, and the bottom table sits
			// above the bottom edge by its height plus its bottom margin.
			tblTop.Location = new Point(rr.Centre().toRect(tblTop.Size).X, rr.TopMiddle().Y + tblTop.Margin.Top);
			tblBottom.Location = new Point(rr.Centre().toRect(tblBottom.Size).X, rr.BottomMiddle().Y - tblBottom.Height - tblBottom.Margin.Bottom);
			PerformedLayout.Raise(this);
			Invalidate();
		}

		private void UpdateButtons() {
			btnChecked.Enabled = !locked__; // When Locked is true, the tidiness button should be disabled.
			// The padlock replaces the close icon whenever the row is locked; an unlocked row that
			// cannot be closed shows no image.
			btnClose.Image = locked__ ? Properties.Resources.padlock : closeable_ ? Properties.Resources.delete2 : null;
			btnClose.Enabled = closeable_ && !locked__;
			btnConfig.Visible = showConfigButton__ && !locked__;
		}

		private void GangRowTitle_Load(object sender, EventArgs e) {
			tblTop.SizeChanged += (_s, _e) => DoLayout();
			tblBottom.SizeChanged += (_s, _e) => DoLayout();
			DoLayout();
		}

		protected override void OnPaint(PaintEventArgs e) {
			e.Graphics.Clear(BackColor);
			// Setting TitleSize here calls DoLayout and Invalidate only when the measured size
			// changes, so repaints stop once the text size is stable.
			TitleSize = e.Graphics.MeasureString(Text, Font, new Size(1000, 1000), sf).ToSize().Inflate(titlePadding);
			// Removes titlePadding again and adds 2 pixels on each side, giving the box the text
			// is drawn into.
			Rectangle r = ClientRectangle.Centre().toRect(TitleSize).Deflate(titlePadding).Inflate(2); // 2 = space from edges
			// If the text box would overlap the bottom button table, it is moved up so its bottom
			// meets the table's top.
			if(r.Bottom > tblBottom.Top) r.Y = tblBottom.Top - r.Height;
			TextRenderer.DrawText(e.Graphics, Text, Font, r, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}
		private void GangRowTitle_SizeChanged(object sender, EventArgs e) {
			DoLayout();
		}

		private void TableLayoutPanel1_MouseDown(object sender, MouseEventArgs e) {
			mouseDownLocation = e.Location;
		}
		private void TableLayoutPanel1_MouseUp(object sender, MouseEventArgs e) {
			mouseDownLocation = null;
			// Once a drag has started, any later release ends it with aborted set to true.
			if(dragStartOffset != null) {
				dragStartOffset = null;
				DragEnded.Raise(this, new MouseDragEndedEventArgs(aborted: true));
			}
		}
		private void TableLayoutPanel1_MouseMove(object sender, MouseEventArgs e) {
			if(!locked__) {
				// A drag starts once per press: later moves of the same drag raise nothing.
				if(mouseDownLocation is Point start && dragStartOffset == null) {
					var offset = e.Location.Subtract(start);
					if(Math.Abs(offset.Width) > dragGraceDistance.Width || Math.Abs(offset.Height) > dragGraceDistance.Height) {
						// The offset is the press point minus this control's Location, and it is
						// passed to DragStarted listeners.
						dragStartOffset = start.Subtract(Location);
						DragStarted.Raise(this, new MouseDragStartedEventArgs(dragStartOffset.Value));
					}
				}
			}
		}

		private void btnLog_Click(object sender, EventArgs e) {
			LogButtonClicked.Raise(this);
		}

		private void TblBottom_SizeChanged(object sender, EventArgs e) {
			DoLayout();
		}

		private void TblTop_SizeChanged(object sender, EventArgs e) {
			DoLayout();
		}

		public bool CanBeClosed {
			get => closeable_;
			set {
				// Returns early when the value is unchanged, so button state is only refreshed on
				// a real change.
				if(closeable_ == value) return;
				closeable_ = value;
				UpdateButtons();
			}
		}
		public bool ShowCheckbox {
			get => btnChecked.Visible;
			set => btnChecked.Visible = value;
		}
		public bool ShowConfigButton {
			get => showConfigButton__;
			set {
				showConfigButton__ = value;
				UpdateButtons();  // need to do this to hide config when locked = true
			}
		}
		public bool ShowLogButton {
			get => btnLog.Visible;
			set => btnLog.Visible = value;
		}
		public bool Checked {
			get => btnChecked.Checked;
			set {
				// CheckedChanged is raised on every set, even when the value is unchanged, so
				// BackColor is recomputed each time.
				btnChecked.Checked = value;
				CheckedChanged.Raise(this);
			}
		}
		public bool Locked {
			get => locked__;
			set {
				locked__ = value;
				UpdateButtons(); // need to do this to disable the tidy/enable checkbox when locked = true
				// Layout runs after UpdateButtons because hiding the configure button changes the
				// bottom table's size.
				DoLayout();
				LockedChanged.Raise(this);
			}
		}

		public Color? Colour {
			get => colourFader.BoundControlColour;
			set => colourFader.BoundControlColour = value;
		}
		/// <summary>
		/// Width is the widest of the two tables and the title, each with its margins or padding,
		/// plus the control's Padding. Height adds up all three because they are stacked. Example:
		/// 24-pixel tables and a 22-pixel title give a width of 24 plus Padding.Horizontal.
		/// </summary>
		public Size MinSize => new Size(infinity.helpers.Extensions.Max(tblTop.Width + tblTop.Margin.Horizontal, tblBottom.Width + tblBottom.Margin.Horizontal, TitleSize.Width + titlePadding.Horizontal) + Padding.Horizontal,
			tblTop.Height + tblTop.Margin.Vertical + tblBottom.Height + tblBottom.Margin.Vertical + TitleSize.Height + titlePadding.Vertical + Padding.Vertical);
		public Size TitleSize {
			get => titleSize__;
			set {
				if(titleSize__ == value) return;
				titleSize__ = value;
				DoLayout();
			}
		}
		public event EventHandler PerformedLayout;
		public event EventHandler ColourChanged;

		public bool ExtrasButtonEnabled {
			get => ExtrasMenuButton.Enabled;
			set => ExtrasMenuButton.Enabled = value;
		}
		public ContextMenuStrip ExtrasMenu {
			get => ExtrasMenuButton.DropdownMenu?.Item1;
			set {
				// A menu always opens to the right, and assigning null removes the dropdown.
				ExtrasMenuButton.DropdownMenu = value == null ? null : ((ContextMenuStrip, ToolStripDropDownDirection)?)(value, ToolStripDropDownDirection.Right);
				// The extras button is shown only when the menu has at least one item; a null menu
				// makes the comparison false.
				ExtrasMenuButton.Visible = ExtrasMenuButton.DropdownMenu?.Item1.Items.Count > 0;
			}
		}

		public bool ShowUpDownButtons {
			get => MoveUpButton.Visible;
			set => MoveUpButton.Visible = MoveDownButton.Visible = MoveUpSeparator.Visible = MoveDownSeparator.Visible = value;
		}

		/// <summary>
		/// The nearest ancestor implementing IRowControl, cast to Control.
		/// </summary>
		public Control RowControl => (Control)this.ParentOfType<IRowControl>();

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Top table rows, from the top: move up, separator, close, extras. Bottom table rows:
		/// checkbox, configure, logs, separator, move down. The move buttons and separators start
		/// hidden, and both a click and a double-click on the log button raise LogButtonClicked.
		/// </summary>
		private void InitializeComponent() {
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ProgRowTitle0));
			this.tblBottom = new TableLayoutPanel();
			this.MoveDownButton = new HoverButton();
			this.MoveDownSeparator = new Label();
			this.btnChecked = new CheckHoverButton();
			this.btnConfig = new HoverButton();
			this.btnLog = new HoverButton();
			this.tblTop = new TableLayoutPanel();
			this.MoveUpButton = new HoverButton();
			this.MoveUpSeparator = new Label();
			this.ExtrasMenuButton = new HoverButton();
			this.btnClose = new HoverButton();
			this.toolTip1 = new ToolTip(this.components);
			this.tblBottom.SuspendLayout();
			this.tblTop.SuspendLayout();
			this.SuspendLayout();
			// 
			// tblBottom
			// 
			this.tblBottom.AutoSize = true;
			this.tblBottom.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tblBottom.ColumnCount = 1;
			this.tblBottom.ColumnStyles.Add(new ColumnStyle());
			this.tblBottom.Controls.Add(this.MoveDownButton, 0, 4);
			this.tblBottom.Controls.Add(this.MoveDownSeparator, 0, 3);
			this.tblBottom.Controls.Add(this.btnChecked, 0, 0);
			this.tblBottom.Controls.Add(this.btnConfig, 0, 1);
			this.tblBottom.Controls.Add(this.btnLog, 0, 2);
			this.tblBottom.Location = new Point(3, 91);
			this.tblBottom.Margin = new Padding(0);
			this.tblBottom.Name = "tblBottom";
			this.tblBottom.Padding = new Padding(1, 0, 1, 0);
			this.tblBottom.RowCount = 5;
			this.tblBottom.RowStyles.Add(new RowStyle());
			this.tblBottom.RowStyles.Add(new RowStyle());
			this.tblBottom.RowStyles.Add(new RowStyle());
			this.tblBottom.RowStyles.Add(new RowStyle());
			this.tblBottom.RowStyles.Add(new RowStyle());
			this.tblBottom.Size = new Size(24, 79);
			this.tblBottom.TabIndex = 6;
			this.tblBottom.SizeChanged += new EventHandler(this.TblBottom_SizeChanged);
			// 
			// MoveDownButton
			// 
			this.MoveDownButton.Anchor = AnchorStyles.Left;
			this.MoveDownButton.BorderStyle = BorderStyle.None;
			this.MoveDownButton.Image = Properties.Resources.down2;
			this.MoveDownButton.Location = new Point(1, 67);
			this.MoveDownButton.Margin = new Padding(0);
			this.MoveDownButton.Name = "MoveDownButton";
			this.MoveDownButton.Padding = new Padding(2, 0, 2, 0);
			this.MoveDownButton.Size = new Size(20, 12);
			this.MoveDownButton.TabIndex = 9;
			this.MoveDownButton.TabStop = false;
			this.toolTip1.SetToolTip(this.MoveDownButton, "Move down");
			this.MoveDownButton.Visible = false;
			// 
			// MoveDownSeparator
			// 
			this.MoveDownSeparator.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.MoveDownSeparator.BackColor = SystemColors.Control;
			this.MoveDownSeparator.Location = new Point(1, 66);
			this.MoveDownSeparator.Margin = new Padding(0, 1, 0, 0);
			this.MoveDownSeparator.Name = "MoveDownSeparator";
			this.MoveDownSeparator.Size = new Size(22, 1);
			this.MoveDownSeparator.TabIndex = 8;
			this.MoveDownSeparator.Visible = false;
			// 
			// btnChecked
			// 
			this.btnChecked.Anchor = AnchorStyles.Left;
			this.btnChecked.BorderStyle = BorderStyle.None;
			this.btnChecked.Checked = false;
			this.btnChecked.Image = (Image)resources.GetObject("btnChecked.Image");
			this.btnChecked.Location = new Point(1, 0);
			this.btnChecked.Margin = new Padding(0, 0, 0, 1);
			this.btnChecked.Name = "btnChecked";
			this.btnChecked.Padding = new Padding(2);
			this.btnChecked.Size = new Size(20, 20);
			this.btnChecked.TabIndex = 3;
			this.btnChecked.TabStop = false;
			this.toolTip1.SetToolTip(this.btnChecked, "Enable/Disable");
			// 
			// btnConfig
			// 
			this.btnConfig.Anchor = AnchorStyles.Left;
			this.btnConfig.BorderStyle = BorderStyle.None;
			this.btnConfig.Image = Properties.Resources.configure;
			this.btnConfig.Location = new Point(1, 22);
			this.btnConfig.Margin = new Padding(0, 1, 0, 1);
			this.btnConfig.Name = "btnConfig";
			this.btnConfig.Padding = new Padding(2);
			this.btnConfig.Size = new Size(20, 20);
			this.btnConfig.TabIndex = 5;
			this.btnConfig.TabStop = false;
			this.toolTip1.SetToolTip(this.btnConfig, "Configure...");
			// 
			// btnLog
			// 
			this.btnLog.Anchor = AnchorStyles.Left;
			this.btnLog.BorderStyle = BorderStyle.None;
			this.btnLog.Image = Properties.Resources.log;
			this.btnLog.Location = new Point(1, 44);
			this.btnLog.Margin = new Padding(0, 1, 0, 1);
			this.btnLog.Name = "btnLog";
			this.btnLog.Padding = new Padding(2);
			this.btnLog.Size = new Size(20, 20);
			this.btnLog.TabIndex = 2;
			this.btnLog.TabStop = false;
			this.toolTip1.SetToolTip(this.btnLog, "Logs...");
			this.btnLog.Click += new EventHandler(this.btnLog_Click);
			this.btnLog.DoubleClick += new EventHandler(this.btnLog_Click);
			// 
			// tblTop
			// 
			this.tblTop.AutoSize = true;
			this.tblTop.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tblTop.ColumnCount = 1;
			this.tblTop.ColumnStyles.Add(new ColumnStyle());
			this.tblTop.Controls.Add(this.MoveUpButton, 0, 0);
			this.tblTop.Controls.Add(this.MoveUpSeparator, 0, 1);
			this.tblTop.Controls.Add(this.ExtrasMenuButton, 0, 3);
			this.tblTop.Controls.Add(this.btnClose, 0, 2);
			this.tblTop.Location = new Point(3, 3);
			this.tblTop.Margin = new Padding(0);
			this.tblTop.Name = "tblTop";
			this.tblTop.Padding = new Padding(1, 0, 1, 0);
			this.tblTop.RowCount = 4;
			this.tblTop.RowStyles.Add(new RowStyle());
			this.tblTop.RowStyles.Add(new RowStyle());
			this.tblTop.RowStyles.Add(new RowStyle());
			this.tblTop.RowStyles.Add(new RowStyle());
			this.tblTop.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
			this.tblTop.Size = new Size(24, 51);
			this.tblTop.TabIndex = 7;
			this.tblTop.SizeChanged += new EventHandler(this.TblTop_SizeChanged);
			// 
			// MoveUpButton
			// 
			this.MoveUpButton.Anchor = AnchorStyles.Left;
			this.MoveUpButton.BorderStyle = BorderStyle.None;
			this.MoveUpButton.Image = Properties.Resources.up2;
			this.MoveUpButton.Location = new Point(1, 0);
			this.MoveUpButton.Margin = new Padding(0);
			this.MoveUpButton.Name = "MoveUpButton";
			this.MoveUpButton.Padding = new Padding(2, 0, 2, 0);
			this.MoveUpButton.Size = new Size(20, 12);
			this.MoveUpButton.TabIndex = 6;
			this.MoveUpButton.TabStop = false;
			this.toolTip1.SetToolTip(this.MoveUpButton, "Move up");
			this.MoveUpButton.Visible = false;
			// 
			// MoveUpSeparator
			// 
			this.MoveUpSeparator.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.MoveUpSeparator.BackColor = SystemColors.Control;
			this.MoveUpSeparator.Location = new Point(1, 12);
			this.MoveUpSeparator.Margin = new Padding(0, 0, 0, 1);
			this.MoveUpSeparator.Name = "MoveUpSeparator";
			this.MoveUpSeparator.Padding = new Padding(0, 0, 1, 0);
			this.MoveUpSeparator.Size = new Size(22, 1);
			this.MoveUpSeparator.TabIndex = 7;
			this.MoveUpSeparator.Visible = false;
			// 
			// ExtrasMenuButton
			// 
			this.ExtrasMenuButton.Anchor = AnchorStyles.Left;
			this.ExtrasMenuButton.BorderStyle = BorderStyle.None;
			this.ExtrasMenuButton.Image = Properties.Resources.right_arrows;
			this.ExtrasMenuButton.Location = new Point(1, 38);
			this.ExtrasMenuButton.Margin = new Padding(0, 1, 0, 2);
			this.ExtrasMenuButton.Name = "ExtrasMenuButton";
			this.ExtrasMenuButton.Padding = new Padding(2);
			this.ExtrasMenuButton.Size = new Size(20, 11);
			this.ExtrasMenuButton.TabIndex = 5;
			this.ExtrasMenuButton.TabStop = false;
			this.toolTip1.SetToolTip(this.ExtrasMenuButton, "Extras");
			// 
			// btnClose
			// 
			this.btnClose.Anchor = AnchorStyles.Left;
			this.btnClose.BorderStyle = BorderStyle.None;
			this.btnClose.Image = null;
			this.btnClose.Location = new Point(1, 15);
			this.btnClose.Margin = new Padding(0, 1, 0, 2);
			this.btnClose.Name = "btnClose";
			this.btnClose.Padding = new Padding(2);
			this.btnClose.Size = new Size(20, 20);
			this.btnClose.TabIndex = 0;
			this.btnClose.TabStop = false;
			this.toolTip1.SetToolTip(this.btnClose, "Close");
			// 
			// ProgRowTitle0
			// 
			this.AutoSize = true;
			this.BackColor = SystemColors.Control;
			this.Controls.Add(this.tblTop);
			this.Controls.Add(this.tblBottom);
			this.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.Margin = new Padding(0);
			this.MinimumSize = new Size(0, 10);
			this.Name = "ProgRowTitle0";
			this.Size = new Size(27, 170);
			this.Load += new EventHandler(this.GangRowTitle_Load);
			this.SizeChanged += new EventHandler(this.GangRowTitle_SizeChanged);
			this.tblBottom.ResumeLayout(false);
			this.tblTop.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
