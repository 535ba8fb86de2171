using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GUICore.Properties;
using infinity.helpers;

namespace GUICore.Controls
{
	public class CollapsableSplitter : Splitter, IHoverControl
	{
		public CollapsableSplitter()
		{
			// The splitter paints itself fully, double-buffered, and redraws whenever it is
			// resized.
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			controller = new CollapsableSplitterController(this);
			// Leaving the control clears the hover state so the cursor and highlight reset.
			MouseLeave += (_, _) => PointingAtToggleArea = false;
			DoubleClick += (_, _) =>
			{
				if (Target != null && PointingAtToggleArea)
					Target.Visible = !Target.Visible;
			};
			Click += (_, _) =>
			{
				// Toggling needs a Target and only happens inside the toggle area; clicks
				// elsewhere are left to the normal splitter behaviour.
				if (Target != null && PointingAtToggleArea)
					Target.Visible = !Target.Visible;
			};
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			PointingAtToggleArea = controller.ToggleArea.Contains(e.Location);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			//If location is in toggle area, pass the event on with a click count of 0, so that no resize operation is started.
			bool toggle = controller.ToggleArea.Contains(e.Location);
			if (toggle)
			{
				e = new MouseEventArgs(e.Button, 0, e.X, e.Y, e.Delta);
			}
			base.OnMouseDown(e);
			// Mono's Splitter starts a resize on any left press, also in the toggle area or with
			// the target hidden, and follows it while it holds the capture; letting the capture go
			// ends that resize before it moves anything.
			if ((toggle || Target?.Visible == false) && Meta.Platform != Meta.EPlatform.Windows)
				Capture = false;
		}

		Image IHoverControl.Image
		{
			get
			{
				switch (Dock)
				{
					case DockStyle.Top:
						// While the target is visible the arrow points towards the docked edge,
						// and away from it while hidden; other dock styles show no image.
						return Target?.Visible ?? false ? Resources.up_small : Resources.down_small;
					case DockStyle.Bottom:
						return Target?.Visible ?? false ? Resources.down_small : Resources.up_small;
					case DockStyle.Left:
						return Target?.Visible ?? false ? Resources.left_small : Resources.right_small;
					case DockStyle.Right:
						return Target?.Visible ?? false ? Resources.right_small : Resources.left_small;
				}
				return null;
			}
		}

		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Control Target { get; set; }

		HoverButtonController.EStyle IHoverControl.Style => HoverButtonController.EStyle.Raised;

		private int buttonLength = 40;
		public int ButtonLength
		{
			get => buttonLength;
			set
			{
				buttonLength = value;
				Invalidate();
			}
		}

		public bool IsHorizontal => Dock == DockStyle.Top || Dock == DockStyle.Bottom;

		private bool pointingAtToggleArea;

		public bool PointingAtToggleArea
		{
			get => pointingAtToggleArea;
			set
			{
				if (pointingAtToggleArea == value)
					return;

				pointingAtToggleArea = value;

				// The cursor is No without a target. It is Default over the toggle area or while
				// the target is hidden, since no resize is possible then. Otherwise it is the
				// resize cursor for the orientation.
				Cursor = Target == null ? Cursors.No : value || !Target.Visible ? Cursors.Default : IsHorizontal ? Cursors.SizeNS : Cursors.SizeWE;

				Invalidate();
			}
		}

		ContentAlignment IHoverControl.ImageAlign => ContentAlignment.MiddleCenter;

		BorderStyle IHoverControl.BorderStyle => BorderStyle;

		private readonly CollapsableSplitterController controller;
	}

	internal class CollapsableSplitterController : HoverButtonController<CollapsableSplitter>
	{
		public CollapsableSplitterController(CollapsableSplitter control) : base(control) {}

		/// <summary>
		/// This is centred along the splitter (the width when docked top or bottom, else the height)
		/// and spans its thickness, with one pixel added when both lengths have the same parity.
		/// With Height 100 and ButtonLength 40 it is 41 high from y 30; with Height 101 it is 40
		/// high from y 30.
		/// </summary>
		public Rectangle ToggleArea => control.IsHorizontal
			? new Rectangle(control.Width / 2 - control.ButtonLength / 2, 0, control.Width.IsEven() == control.ButtonLength.IsEven() ? control.ButtonLength + 1 : control.ButtonLength, control.Height)
			: new Rectangle(0, control.Height / 2 - control.ButtonLength / 2, control.Width, control.Height.IsEven() == control.ButtonLength.IsEven() ? control.ButtonLength + 1 : control.ButtonLength);

		protected override void PaintBackground(PaintEventArgs e)
		{
			// The hover background is drawn only when enabled, and only in design mode, under the
			// mouse or while the dropdown shows.
			if (control.IsDesignMode() || IsMouseOver || drawAsDropdownShowing)
				if (control.Enabled)
					switch (((IHoverControl)control).Style)
					{
						case HoverButtonController.EStyle.Flat:
							e.Graphics.FillRectangle(IsMouseDown && !drawAsDropdownShowing && IsMouseInside ? SystemBrushes.GradientInactiveCaption : Brushes.White, ClientRectangle.Deflate(control.BorderStyle is BorderStyle.None ? 1 : 0));
							if (control.BorderStyle is BorderStyle.None && control.PointingAtToggleArea)
								e.Graphics.DrawRectangle(Pens.Black, ToggleArea.Truncate(1));
							break;

						case HoverButtonController.EStyle.Raised:
							if (control.PointingAtToggleArea)
								ControlPaint.DrawBorder3D(e.Graphics, ToggleArea, IsMouseDown && IsMouseInside && !drawAsDropdownShowing ? Border3DStyle.Sunken : Border3DStyle.Raised);
							break;
					}

			// When the mouse is not over the toggle area, a faint outline slightly wider than the
			// button marks where it is.
			if (control.Enabled && !control.PointingAtToggleArea)
			{
				Rectangle rect = ToggleArea.Truncate(1);
				if (control.IsHorizontal)
					rect.Inflate(0, 2);
				else
					rect.Inflate(2, 0);

				e.Graphics.DrawRectangle(SystemPens.ControlLight, rect);
			}
		}
	}
}
