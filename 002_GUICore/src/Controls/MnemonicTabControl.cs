/*
 * Draws each tab caption itself and lets Alt plus a caption's underlined letter select that tab.
 * Captions of disabled pages are drawn grey, and each page's EnabledChanged is hooked while the
 * page belongs to the control, so toggling it repaints the tabs. Left and right alignments draw
 * the text turned a quarter turn.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace GUICore.Controls
{
	/// <summary>TabControl subclass that
	/// <list type="bullet">
	/// <item>supports mnemonics (alt+key)</item>
	/// <item>supports hot keys (takes &amp; sign in the caption)</item>
	/// </list>  
	/// </summary>
	public class MnemonicTabControl : TabControl
	{
		public MnemonicTabControl()
		{
			this.DrawMode = TabDrawMode.OwnerDrawFixed;
			// The next line unhooks the same handler when a page is removed, so a removed page no
			// longer repaints this control.
			ControlAdded += delegate(object s, ControlEventArgs e) { e.Control.EnabledChanged += this.OnTabPageEnabledChanged; };
			ControlRemoved += delegate(object s, ControlEventArgs e) { e.Control.EnabledChanged -= this.OnTabPageEnabledChanged; };
		}

		protected override bool ProcessMnemonic(char charCode)
		{
			// Pages are scanned in tab order and the first caption whose mnemonic matches wins;
			// returning false lets the form keep looking for another handler.
			foreach (var np in this.TabPages.Cast<TabPage>()
				.Select(p => new { tp = p, isMnemMatch = Control.IsMnemonic(charCode, p.Text) }))
				if (np.isMnemMatch)
				{
					this.SelectedTab = np.tp;
					return true;
				}
			return false;
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			// TabAlignment runs Top, Bottom, Left, Right, so any value above Bottom means a side
			// alignment.
			var isVertical = this.Alignment > TabAlignment.Bottom;
			var selectedOffset = e.State.HasFlag(DrawItemState.Selected) ? -1 : +1;

			var state = e.State;
			// The draw state does not carry the page's Enabled flag, so it is added here.
			if (!this.TabPages[e.Index].Enabled) state |= DrawItemState.Disabled;

			Rectangle textBounds;

			if (isVertical)
			{
				var matrix = new System.Drawing.Drawing2D.Matrix();
				matrix.Translate(0.0f, e.Bounds.Height - this.TabPages[0].Top);
				matrix.RotateAt(270, new PointF(e.Bounds.X, e.Bounds.Y));
				e.Graphics.Transform = matrix;
				textBounds = new Rectangle(e.Bounds.Left - TabPages[0].Top, e.Bounds.Top + selectedOffset, e.Bounds.Height, e.Bounds.Width);
			}
			else
			{
				textBounds = new Rectangle(e.Bounds.X, e.Bounds.Y + selectedOffset, e.Bounds.Width, e.Bounds.Height);
			}

			//The text colour based on the state.
			Color foreColor;
			// Selected, Focus and Default are masked off, so the colour depends only on Disabled
			// or HotLight; if both are set, the default colour is used.
			switch (state & ~(DrawItemState.Selected | DrawItemState.Focus | DrawItemState.Default))
			{
				case DrawItemState.Disabled:
					foreColor = SystemColors.GrayText;
					break;
				case DrawItemState.HotLight:
					foreColor = SystemColors.HotTrack;
					break;
				default:
					foreColor = SystemColors.MenuText;
					break;
			}

			TextRenderer.DrawText(e.Graphics, this.TabPages[e.Index].Text, this.Font, textBounds, foreColor,
			         TextFormatFlags.HorizontalCenter | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);

			if (isVertical) e.Graphics.ResetTransform();

			if (e.State.HasFlag(DrawItemState.Selected))
				e.Graphics.DrawLine(SystemPens.Control, textBounds.Left, textBounds.Bottom - 1, textBounds.Right, textBounds.Bottom - 1);
		}

		void OnTabPageEnabledChanged(object sender, EventArgs e)
		{
			this.Invalidate();
		}
	}
}
