/*
 * Status-bar item that draws the spinner2 image turned by an angle that a timer advances,
 * repainting only while visible.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using GUICore.Properties;

namespace GUICore.Controls
{
	public class ToolStripSpinner : ToolStripStatusLabel
	{
		int rotation;
		/// <summary>
		/// 2 degrees per 10ms tick, one turn per 180 ticks; the timer runs from construction until
		/// the item is disposed, even while hidden.
		/// </summary>
		readonly Timer timer = new Timer() { Interval = 10, Enabled = true };

		public ToolStripSpinner()
		{
			this.timer.Tick += delegate {
				this.rotation += 2;
				// 358 + 2 = 360 exceeds 359 and wraps to 0, so the angle runs from 0 to 358.
				if (this.rotation > 359) this.rotation = 0;
				if (this.Visible) this.Invalidate();
			};
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) this.timer.Dispose();
			base.Dispose(disposing);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.SmoothingMode = SmoothingMode.None;

			// Fits the image's smaller side into the smaller padded side: 16 pixels of room for a
			// 32-pixel image gives 0.5.
			var scale = Math.Min(this.Width - this.Padding.Horizontal, this.Height - this.Padding.Vertical) / (float)Math.Min(Resources.spinner2.Width, Resources.spinner2.Height);
			// Moving to the centre before scaling and rotating makes the image turn about the
			// item's centre.
			e.Graphics.TranslateTransform(this.Width / 2, this.Height / 2);
			e.Graphics.ScaleTransform(scale, scale);
			e.Graphics.RotateTransform(this.rotation);

			e.Graphics.DrawImageCentred(Resources.spinner2, new Point(), 0.2f);

			e.Graphics.ResetTransform();
		}
	}
}
