/*
 * Draws a horizontal strip of coloured, labelled tabs and lets the user pick one with the mouse.
 * Each paint measures the tab texts, lays the tabs out left to right, stores each tab's bounds,
 * and draws the selected tab raised and larger than the rest. MouseDown hit-tests those stored
 * bounds, so clicks map to tabs only after a paint has run. Setters that affect layout call
 * Invalidate, and SelectedIndex clamps to the tab range and raises SelectedIndexChanged only on an
 * actual change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using infinity.helpers;

namespace GUICore
{
	public partial class TabBarControl : Control
	{
        internal class Tab
        {
            internal string Text;
            internal Color BackColour;
            /// <summary>
            /// Written by OnPaint and read by the mouse hit test; a newly added tab has an empty
            /// rectangle until it is painted.
            /// </summary>
            internal Rectangle bounds;
        }

        /// <summary>
        /// Unselected tabs are shrunk by this many pixels, and the bottom line is this thick.
        /// </summary>
        const int BOTTOM_BORDER_SIZE = 2;

        List<Tab> tabs = new List<Tab>();
        
		public TabBarControl()
		{
			InitializeComponent();
		}

		public TabBarControl(IContainer container)
        {
            container.Add(this);
			InitializeComponent();
		}

		public void AddTabs(params string[] tabs) => AddTabs(tabs.Select(t => (t, SystemColors.Control)));

		public void AddTabs(IEnumerable<(string text, Color color)> tabs)
		{
			this.tabs.AddRange(tabs.Select(t => new Tab { Text = t.text, BackColour = t.color }));
			// Reassigning runs the setter's clamp: after ClearTabs left the index at 2, adding one
			// tab turns it into 0 and raises SelectedIndexChanged.
			SelectedIndex = SelectedIndex;
			Invalidate();
		}

		public void AddTab(string text, Color? colour = null)
		{
			tabs.Add(new Tab { Text = text, BackColour = colour ?? SystemColors.Control });
			Invalidate();
		}

		public void ClearTabs()
		{
			tabs.Clear();
			Invalidate();
		}

        public void SetTabColour(int tabIndex, Color colour)
		{
			tabs[tabIndex].BackColour = colour;
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(BackColor);

			// With no tabs, only a focus rectangle around the whole control is drawn.
			if (tabs.IsEmpty())
			{
				ControlPaint.DrawFocusRectangle(e.Graphics, ClientRectangle);
				return;
			}

			int x = Padding.Left + tabMargin.Left;
			// The query is deferred, so the text is measured again each time it is enumerated
			// below.
			var minSizes = tabs.Select(t =>
			{
				var sz = e.Graphics.MeasureString(t.Text, Font).ToSize();
				// With MinTabWidth 20, text measuring 14 px wide gets width 20; a null MinTabWidth
				// disables this.
				if (minTabWidth is int min && sz.Width < min)
					sz.Width = min;
				return sz;
			});

			if (sameSizeTabs)
			{
				var widest = minSizes.Max(msz => msz.Width);
				minSizes = minSizes.Select(sz => new Size(widest, sz.Height));
			}

			// Example: text 13 px high, zero TabMargin and the default TabPadding of 4 (Vertical
			// 8) give 13 + 0 + 8 + 2 = 23; the control grows to fit but never shrinks here.
			var requiredHeight = minSizes.Max(sz => sz.Height) + tabMargin.Vertical + tabPadding.Vertical + BOTTOM_BORDER_SIZE;
			if (Height < requiredHeight)
				Height = requiredHeight;

			foreach (var ((t, sz), i) in tabs.Zip(minSizes).Indexed())
			{
				t.bounds = new Rectangle(x, Padding.Top + tabMargin.Top, sz.Width + tabPadding.Horizontal, Height - Padding.Vertical - tabMargin.Vertical);

				// Unselected tabs lose BOTTOM_BORDER_SIZE of height, so the selected tab stays the
				// largest.
				if (i != selectedTabIndex__)
					t.bounds = t.bounds.Deflate(0, BOTTOM_BORDER_SIZE, 0, 0);

				x += t.bounds.Width + tabMargin.Horizontal;

				e.Graphics.FillRectangle(new SolidBrush(t.BackColour), t.bounds.Deflate(2, 2, 0, 0));

				// The selected tab's raised border is inflated by the border size, while other
				// tabs get only a sunken bottom edge.
				if (i == selectedTabIndex__)
					ControlPaint.DrawBorder3D(e.Graphics, t.bounds.Inflate(0, 0, BOTTOM_BORDER_SIZE, BOTTOM_BORDER_SIZE), Border3DStyle.Raised, Border3DSide.Left | Border3DSide.Top | Border3DSide.Right);
				else
					ControlPaint.DrawBorder3D(e.Graphics, t.bounds.Deflate(1, 0, 1, 0), Border3DStyle.Sunken, Border3DSide.Bottom);

				TextRenderer.DrawText(e.Graphics, t.Text, Font,
					t.bounds.Deflate(tabPadding).Inflate(0, 0, BOTTOM_BORDER_SIZE, 0),
					ForeColor,
					TextFormatFlags.HorizontalCenter | TextFormatFlags.NoClipping | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
			}

			// The tabs are cut out of the clip region so the bottom line drawn afterwards only
			// appears outside them.
			foreach (var (t, i) in tabs.Indexed())
				e.Graphics.ExcludeClip(t.bounds.Deflate(1, 0, i == selectedTabIndex__ ? -1 : 1, 0));

			var borderRect = new Rectangle(ClientRectangle.Left, ClientRectangle.Bottom - BOTTOM_BORDER_SIZE, ClientRectangle.Width, BOTTOM_BORDER_SIZE);
			ControlPaint.DrawBorder3D(e.Graphics, borderRect, Border3DStyle.Raised, Border3DSide.Left | Border3DSide.Top | Border3DSide.Right);
		}

		private void TabBarControl_MouseDown(object sender, MouseEventArgs e)
		{
			// The first tab whose stored bounds contain the click wins, and FirstOr(0) supplies
			// the index when no tab contains the point.
			SelectedIndex = tabs.Indexed().Where(t => t.Item1.bounds.Contains(e.Location)).Select(t => t.Item2).FirstOr(0);
		}

		/// <summary>
		/// Null means no selection, and OnPaint then draws every tab as unselected.
		/// </summary>
		int? selectedTabIndex__ = 0;
		bool sameSizeTabs;
		Padding tabMargin;
		Padding tabPadding = new Padding(4);
		int? minTabWidth = 20;

		public int? SelectedIndex
		{
			get => selectedTabIndex__;
			set
			{
				// With 3 tabs, 7 becomes 2 and -4 becomes 0; with no tabs, any number becomes -1,
				// and null passes through unclamped.
				if (value is int i)
					value = (Math.Min(Math.Max(0, i), tabs.Count() - 1));

				// An unchanged value causes no repaint and no event.
				if (selectedTabIndex__ == value)
					return;

				selectedTabIndex__ = value;
				Invalidate();
				SelectedIndexChanged.Raise(this);
			}
		}

		public event System.EventHandler SelectedIndexChanged;

		public bool SameSizeTabs
		{
			get { return sameSizeTabs; }
			set
			{
				sameSizeTabs = value;
				Invalidate();
			}
		}

		public Padding TabMargin
		{
			get { return tabMargin; }
			set
			{
				tabMargin = value;
				Invalidate();
			}
		}

		public Padding TabPadding
		{
			get { return tabPadding; }
			set
			{
				tabPadding = value;
				Invalidate();
			}
		}

		public int? MinTabWidth
		{
			get { return minTabWidth; }
			set
			{
				minTabWidth = value;
				Invalidate();
			}
		}
	}
}
