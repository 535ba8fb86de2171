/*
 * Status-bar item that shows an integer as a row of white digits on black cells, zero-padded to at
 * least three digits. Its border looks raised while the mouse hovers and sunken otherwise.
 * Clicking opens EditCounterDialog and stores the count only when the result is OK. Setting Value
 * resizes the item when AutoSize is on, then repaints it.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using GUICore.Forms;

namespace GUICore.Controls
{
	public class RunCounterToolStripItem : HoverableToolStripStatusLabel
	{
		private int count;
		private readonly int digitSegmentWidth = 8;
		private readonly Padding innerMargin = new Padding(3);
		private readonly int digitGap = 1;

		protected override void OnPaint(PaintEventArgs e)
		{
			var rect = new Rectangle(0, 0, this.Width, this.Height);

			var isHovered = this.mouseLocation.HasValue;

			// main border
			ControlPaint.DrawBorder3D(e.Graphics, rect, isHovered ? Border3DStyle.Raised : Border3DStyle.Sunken);

			// inner rect for digits
			rect = rect.Deflate(innerMargin);

			// Formatting with DigitCount zeros pads the number, so 7 with three digits becomes
			// 007.
			var digits = this.Value.ToString(new string('0', this.DigitCount)).ToCharArray();
			using var font = new Font("Tahoma", 7);
			using var stringFormat = new StringFormat(StringFormatFlags.NoWrap)
			{
				Alignment = StringAlignment.Center,
				LineAlignment = StringAlignment.Center
			};
			for (int i = 0; i < DigitCount; i++)
			{
				// Each cell is digitSegmentWidth wide at the left of the remaining rect, which is
				// then shifted right by one cell plus the gap.
				var digitRect = rect.Edge(Edge.ERectangleEdge.Left).toRect(digitSegmentWidth, Edge.ERectangleEdge.Left);
				e.Graphics.FillRectangle(Brushes.Black, digitRect);

				//NOTE: funny looking workaround needed for digit to be rendered perfectly in the middle vertically by DrawString()
				e.Graphics.TranslateTransform(0.5f, 0);
				e.Graphics.DrawString(digits[i].ToString(), font, Brushes.White, digitRect, stringFormat);
				e.Graphics.TranslateTransform(-0.5f, 0);

				rect.Offset(digitSegmentWidth + digitGap, 0);
			}
		}

		public override System.Drawing.Size GetPreferredSize(System.Drawing.Size constrainingSize)
		{
			// Three digits give 3 * (8 + 1) - 1 + 6 = 32 pixels: there is no trailing gap, and the
			// inner margin is added on both sides.
			return new Size(this.DigitCount * (digitSegmentWidth + digitGap) - digitGap + innerMargin.Horizontal,
							constrainingSize.Height);
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);

			using (var dlg = new EditCounterDialog())
			{
				var res = dlg.ShowDialog(this.Parent.TopLevelControl, this.Value);
				
				if (res.Result == DialogResult.OK)
					this.Value = res.count;
			};
		}

		public int Value {
			get { return count; }
			set {
				// Resizing at once lets the item widen when the value gains a digit; the height is kept.
				count = value; if (this.AutoSize) this.Size = this.GetPreferredSize(this.Size);
				Invalidate();
			}
		}

		/// <summary>
		/// 999 gives Ceiling(Log10(1000)) = 3 and 1000 gives Ceiling(3.0004) = 4; 0 gives 0, which
		/// is raised to the minimum of 3.
		/// </summary>
		int DigitCount { get { return Math.Max(3, (int)Math.Ceiling(Math.Log10(this.Value + 1))); } }
	}

}
