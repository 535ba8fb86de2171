using System;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace GUICore.Controls
{
	public class ProgressBarHighlighter
	{
		private int? highlightPos;
		private readonly int highlightLength;
		private readonly int opacity;

		public ProgressBarHighlighter(Control control, int highlightLength, Func<int> barWidthGetter, int preDelayMS, int stepDelayMS, float opacity)
		{
			Control = control;
			this.highlightLength = highlightLength;
			// Opacity is given from 0 to 1 and scaled to an alpha value, so 0.5 gives 127.
			this.opacity = (int)(opacity * 255f);

			new Thread(() =>
			{
				while (Control == null)
					Thread.Sleep(stepDelayMS);

				while (!Control.IsHandleCreated)
					Thread.Sleep(stepDelayMS);

				// Control turns null when the item leaves its strip (also when the strip is
				// disposed); the thread then ends, as the progress bar's own one does.
				while (Control?.IsDisposed == false)
				{
					if (!highlightPos.HasValue)
					{
						Thread.Sleep(preDelayMS);
						// Starting at minus the highlight length puts the shine fully left of the
						// bar, so it slides in from the edge.
						highlightPos = -highlightLength;
					}

					Thread.Sleep(stepDelayMS);

					// The repaint is asked of the control's UI thread, which alone may paint it.
					Control?.BeginInvokeChecked(() => Control?.Invalidate());
					highlightPos = highlightPos + 1;

					int barWidth = barWidthGetter();
					// Once past the bar width the position resets to null, so the next sweep waits
					// preDelayMS again before starting.
					if (highlightPos > barWidth)
						highlightPos = null;
				}
			})
			{IsBackground = true}.Start();
		}

		public Control Control { get; internal set; }

		public void Paint(Graphics g, Rectangle bounds)
		{
			if (highlightPos is not null)
			{
				Rectangle rect = new(highlightPos.Value, bounds.Y, highlightLength, bounds.Height + 2);
				using LinearGradientBrush colourFade = new(rect, Color.Transparent, Color.FromArgb(opacity, Color.White), LinearGradientMode.Horizontal)
				{
					WrapMode = WrapMode.TileFlipX
				};
				g.SetClip(bounds);
				g.FillRectangle(colourFade, rect);
				g.ResetClip();
			}
		}
	}
}
