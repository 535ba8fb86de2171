/*
 * A double-buffered table layout panel that draws a raised 3D border round its client area, but
 * only when all four padding sides are at least 2 pixels.
 */
#nullable enable

using System.Windows.Forms;

namespace GUICore.Controls
{
	public class BorderedTableLayoutPanel : TableLayoutPanel
	{
		public BorderedTableLayoutPanel() => SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (Padding.Left >= 2 && Padding.Top >= 2 && Padding.Right >= 2 && Padding.Bottom >= 2)
				ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Raised);
		}
	}
}
