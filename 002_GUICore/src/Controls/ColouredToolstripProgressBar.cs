using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using infinity;

namespace GUICore.Controls {
	/// <summary>
    /// A ToolStripItem that implements a Progress Bar control.
    /// </summary>
    public class ColouredToolstripProgressBar : ToolStripItem, IToolStripSpringItem {
	    private int minimum;
	    private int value_;
	    private int? pendingValue_;
	    private int pendingValueDrawOffset;
	    private int currentEdge;
	    private BorderStyle borderStyle;
	    private readonly ToolStripSpringController controller;
	    private readonly ProgressBarHighlighter highlighter;
	    private bool spring;
	    private Padding outerPadding;
	    int maximum = 100;

	    /// <summary>
		/// Creates an instance of the ColouredToolstripProgressBar control.
		/// </summary>
		public ColouredToolstripProgressBar() {
			controller = new ToolStripSpringController();
			// Owner is still null at this point. The OwnerChanged handler hands the real owner to
			// the highlighter later.
			highlighter = new ProgressBarHighlighter(Owner, 150, () => DisplayRectangle.Width - Padding.Horizontal, 250, 10, 0.4f);
			OwnerChanged += (s, e) => highlighter.Control = Owner;
			// This background thread waits until the owner has a handle, then advances the hatch
			// offset every 50 ms and has the owner's UI thread repaint it. It ends once the owner
			// is disposed or detached. Being a background thread, it does not keep the process alive.
			new Thread(() => {
				while (Owner == null || !Owner.IsHandleCreated)
					Thread.Sleep(50);
				while (Owner?.IsDisposed == false) {
					pendingValueDrawOffset++;
					Thread.Sleep(50);
					Owner?.BeginInvokeChecked(() => Owner?.Invalidate());
				}
			}) { IsBackground = true }.Start();
		}

        /// <summary>
        /// This maps a value to a pixel edge. For example, a range of 0 to 100, a bar 200 wide and
        /// a value of 30 give 60. An empty range is treated as 1 to avoid dividing by zero, and the
        /// result is clamped to the bar width.
        /// </summary>
        int CalcEdge(int value) => Helpers.Constrain(
            (int)((float)BarBounds.Width / Math.Max(maximum - minimum, 1) * (value - minimum)),
            0, BarBounds.Width);

		/// <summary>
		/// Custom paint routine for the item.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e) {
			switch (BorderStyle) {
				case BorderStyle.FixedSingle:
					e.Graphics.DrawRectangle(Pens.Black, ClientRectangle.Truncate(1));
					break;
				case BorderStyle.Fixed3D:
					ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Sunken);
					break;
			}
			// Saving the state lets the clip set for the inner area be undone after painting.
			var gstate = e.Graphics.Save();
			e.Graphics.SetClip(DisplayRectangle);
			using (var backBrush = new SolidBrush(BackColor))  e.Graphics.FillRectangle(backBrush, DisplayRectangle);
			// currentEdge is cached and only recomputed when Value, Minimum or Maximum is set.
			var barRect = BarBounds.WithWidth(currentEdge);
			if (barRect.Width > 0 && barRect.Height > 0)
				using (var brBrush = new LinearGradientBrush(barRect, ControlPaint.Light(ForeColor), ForeColor, LinearGradientMode.Vertical)) e.Graphics.FillRectangle(brBrush, barRect);
			// Pending progress is drawn only beyond the current value. The band runs from the
			// current edge to the pending edge, with the filled part trimmed off the left.
			if (pendingValue_ is int pending && pending > value_) {
				barRect = BarBounds.WithWidth(CalcEdge(pending)).Deflate(barRect.Width, 0, 0, 0);
				// Shifting the rendering origin by the ticking offset makes the hatch pattern
				// appear to scroll.
				e.Graphics.RenderingOrigin = new Point(pendingValueDrawOffset, 0);
				using (var pendingBrush = new LinearGradientBrush(barRect, ControlPaint.LightLight(BackColor), Color.Transparent, LinearGradientMode.Vertical))e.Graphics.FillRectangle(pendingBrush, barRect);
				using (var pendingBrush2 = new HatchBrush(HatchStyle.WideDownwardDiagonal, ForeColor, Color.Transparent)) e.Graphics.FillRectangle(pendingBrush2, barRect);
			}
			if (AnimateBusy) highlighter.Paint(e.Graphics, BarBounds);
			e.Graphics.Restore(gstate);
		}

		/// <summary>
		/// Gets/sets the value of the control.
		/// </summary>
		public int Value {
			get => value_;
			set {
				value_ = value;
				// Setting a real value discards any pending value.
				pendingValue_ = null;
				currentEdge = CalcEdge(value_);
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets a value that will be shown as pending.
		/// </summary>
		public int? PendingValue {
			get => pendingValue_;
			set {
				pendingValue_ = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets/sets the minimum of the range of the progress bar.
		/// </summary>
		public int Minimum {
			get => minimum;
			set {
				minimum = value;
				currentEdge = CalcEdge(value_);
				Invalidate();
			}
		}
        
		/// <summary>
		/// Gets/sets the maximum of the range of the progress bar.
		/// </summary>
		public int Maximum {
			get => maximum;
			set {
				maximum = value;
				currentEdge = CalcEdge(value_);
				Invalidate();
			}
		}
        /// <summary>
		/// Gets/sets whether the busy highlight animation is drawn over the bar.
		/// </summary>
		[DefaultValue(false)]
		public bool AnimateBusy { get; set; }

		/// <summary>
		/// Gets/sets the border style of the control.
		/// </summary>
		[DefaultValue(BorderStyle.None)]
		public BorderStyle BorderStyle {
			get => borderStyle;
			set {
				borderStyle = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets the client rectangle of the control.
		/// </summary>
		public Rectangle ClientRectangle => new Rectangle(0, 0, Width, Height).Deflate(OuterPadding);

        /// <summary>
		/// Gets the display rectangle of the control.
		/// </summary>
		public Rectangle DisplayRectangle {
			get {
				switch (BorderStyle) {
					case BorderStyle.FixedSingle: return ClientRectangle.Deflate(1);
					case BorderStyle.Fixed3D: return ClientRectangle.Deflate(2);
					default: return ClientRectangle;
				}
			}
		}

		Rectangle BarBounds => DisplayRectangle.Deflate(Padding);

        /// <summary>
		/// Gets the default size of the control. This is used when the AutoSize property is 
		/// true and the control is being laid out. The layout engine adds the control's Margin 
		/// to the size returned by GetPreferredSize.
		/// </summary>
		/// <param name="constrainingSize">A pre-determined size that acts as a starting point for sizing the item. Use this size to take advantage of smart sizing.</param>
		/// <returns></returns>
		public Size GetBasePreferredSize(Size constrainingSize) => base.GetPreferredSize(constrainingSize);

		/// <summary>
		/// Gets the default size of the control. This is used when the AutoSize property is 
		/// true and the control is being laid out. The layout engine adds the control's Margin 
		/// to the size returned by GetPreferredSize.
		/// </summary>
		/// <param name="constrainingSize">A pre-determined size that acts as a starting point for sizing the item. Use this size to take advantage of smart sizing.</param>
		/// <returns></returns>
		public override Size GetPreferredSize(Size constrainingSize) => controller.GetPreferredSize(this, DefaultSize);

		/// <summary>
		/// The size used by the spring controller when the item does not spring.
		/// </summary>
		protected override Size DefaultSize => new Size(100, Height);

        /// <summary>
        /// Gets/sets whether the control acts as aspring, and shares the remaining empty space between all spring controls.
        /// </summary>
		public bool Spring {
			get => spring;
			set {
				spring = value;
				// Toggling spring recomputes the width straight away.
				Size = GetPreferredSize(Size);
			}
		}

		public Padding OuterPadding {
			get => outerPadding;
			set {
				outerPadding = value;
				Invalidate();
			}
		}
	}
}
