/*
 * A hover button that paints the fixed caption centred and ignores Text, then sizes its own height
 * to fit that caption. Each paint measures the caption. When the height changes, the height is
 * stored and the bounds are applied again, so SetBoundsCore substitutes the preferred size.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GUICore.Controls
{
	public class AddRowControl : HoverButton
	{
		private readonly StringFormat sf = new(StringFormatFlags.NoWrap) {Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center};
		private const string CAPTION = "Add new row";

		private int? textHeight;

		private void SizeSelf() => SetBoundsCore(Left, Top, Width, Height, BoundsSpecified.Size);

		/// <summary>
		/// Until a paint has measured the caption, the proposed size passes through unchanged. With
		/// a text height of 15 and padding of 2 top and 2 bottom, a 200x50 proposal becomes 200x19.
		/// </summary>
		public override Size GetPreferredSize(Size proposedSize) => textHeight.HasValue ? new Size(proposedSize.Width, textHeight.Value + Padding.Vertical) : proposedSize;

		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			if (!DesignMode && (specified & BoundsSpecified.Size) != 0)
				(width, height) = GetPreferredSize(new Size(width, height));

			base.SetBoundsCore(x, y, width, height, specified);
		}

		protected override void OnTextChanged(System.EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			using (SolidBrush br = new(ForeColor))
				e.Graphics.DrawString(CAPTION, Font, br, DisplayRectangle, sf);

			int newHeight = (int)e.Graphics.MeasureString(CAPTION, Font, ClientSize, sf).Height;

			if (!DesignMode && textHeight != newHeight)
			{
				textHeight = newHeight;
				SizeSelf();
			}
		}
	}
}
