using System.Drawing;
using System.Windows.Forms;

namespace GUICore.Controls
{
	public abstract class HoverButtonController
	{
		public enum EStyle { Flat, Raised }

		/// <summary>
		/// Unhooks the controller from its control, so another controller can take over.
		/// </summary>
		internal abstract void Detach();
	}

	/// <summary>
	/// Paints a hover control and tracks the mouse over it. It hooks the control's paint and mouse
	/// events itself: background, then the image at ImageAlign, then the border.
	/// </summary>
	public class HoverButtonController<TControl> : HoverButtonController, IHoverButtonController
		where TControl : Control, IHoverControl
	{
		protected readonly TControl control;
		protected bool drawAsDropdownShowing;

		public HoverButtonController(TControl control)
		{
			this.control = control;
			control.Paint += Control_Paint;
			control.MouseEnter += Control_MouseEnter;
			control.MouseLeave += Control_MouseLeave;
			control.MouseMove += Control_MouseMove;
			control.MouseDown += Control_MouseDown;
			control.MouseUp += Control_MouseUp;
		}

		internal override void Detach()
		{
			control.Paint -= Control_Paint;
			control.MouseEnter -= Control_MouseEnter;
			control.MouseLeave -= Control_MouseLeave;
			control.MouseMove -= Control_MouseMove;
			control.MouseDown -= Control_MouseDown;
			control.MouseUp -= Control_MouseUp;
		}

		public bool IsMouseOver { get; private set; }
		public bool IsMouseDown { get; private set; }
		/// <summary>
		/// Where the mouse was last seen; a pressed button keeps getting moves outside itself.
		/// </summary>
		public bool IsMouseInside { get; private set; }

		protected Rectangle ClientRectangle => control.ClientRectangle;

		public int BorderWidth => ((IHoverControl)control).BorderStyle switch
		{
			BorderStyle.FixedSingle => 1,
			BorderStyle.Fixed3D => 2,
			_ => 0
		};

		public virtual void ShowMenu(ContextMenuStrip menu, ToolStripDropDownDirection direction)
		{
			drawAsDropdownShowing = true;
			control.Invalidate();
			menu.Closed += Menu_Closed;
			menu.Show(control, direction);
		}

		private void Menu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			((ContextMenuStrip)sender).Closed -= Menu_Closed;
			drawAsDropdownShowing = false;
			control.Invalidate();
		}

		protected virtual void PaintBackground(PaintEventArgs e)
		{
			if (!control.Enabled || !(control.IsDesignMode() || IsMouseOver || drawAsDropdownShowing))
				return;

			bool pressed = IsMouseDown && IsMouseInside || drawAsDropdownShowing;
			switch (((IHoverControl)control).Style)
			{
				case EStyle.Flat:
					e.Graphics.FillRectangle(pressed ? SystemBrushes.GradientInactiveCaption : Brushes.White, ClientRectangle);
					break;

				case EStyle.Raised:
					ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, pressed ? Border3DStyle.Sunken : Border3DStyle.Raised);
					break;
			}
		}

		protected virtual void PaintImage(PaintEventArgs e)
		{
			var hc = (IHoverControl)control;
			if (hc.Image == null)
				return;

			e.Graphics.DrawImageTranslucent(hc.Image, ImageBounds(hc.Image.Size), control.Enabled ? 1f : 0.3f);
		}

		protected virtual void PaintBorder(PaintEventArgs e)
		{
			switch (((IHoverControl)control).BorderStyle)
			{
				case BorderStyle.FixedSingle:
					e.Graphics.DrawRectangle(SystemPens.ControlDark, ClientRectangle.Truncate(1));
					break;

				case BorderStyle.Fixed3D:
					ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Sunken);
					break;
			}
		}

		/// <summary>
		/// The space inside the border and the control's Padding.
		/// </summary>
		public Rectangle ContentBounds => ClientRectangle.Deflate(BorderWidth).Deflate(control.Padding);

		/// <summary>
		/// Places an image of the given size at ImageAlign within ContentBounds.
		/// </summary>
		public Rectangle ImageBounds(Size size)
		{
			var r = ContentBounds;
			var align = ((IHoverControl)control).ImageAlign;

			int x = (align & (ContentAlignment.TopLeft | ContentAlignment.MiddleLeft | ContentAlignment.BottomLeft)) != 0 ? r.Left
				: (align & (ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight)) != 0 ? r.Right - size.Width
				: r.Left + (r.Width - size.Width) / 2;
			int y = (align & (ContentAlignment.TopLeft | ContentAlignment.TopCenter | ContentAlignment.TopRight)) != 0 ? r.Top
				: (align & (ContentAlignment.BottomLeft | ContentAlignment.BottomCenter | ContentAlignment.BottomRight)) != 0 ? r.Bottom - size.Height
				: r.Top + (r.Height - size.Height) / 2;

			return new Rectangle(new Point(x, y), size);
		}

		private void Control_Paint(object sender, PaintEventArgs e)
		{
			PaintBackground(e);
			PaintImage(e);
			PaintBorder(e);
		}

		private void Control_MouseEnter(object sender, System.EventArgs e)
		{
			IsMouseOver = IsMouseInside = true;
			control.Invalidate();
		}

		private void Control_MouseLeave(object sender, System.EventArgs e)
		{
			IsMouseOver = IsMouseInside = false;
			control.Invalidate();
		}

		private void Control_MouseMove(object sender, MouseEventArgs e)
		{
			bool inside = ClientRectangle.Contains(e.Location);
			if (inside == IsMouseInside)
				return;

			IsMouseInside = inside;
			control.Invalidate();
		}

		private void Control_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
				return;

			IsMouseDown = true;
			control.Invalidate();
		}

		private void Control_MouseUp(object sender, MouseEventArgs e)
		{
			IsMouseDown = false;
			control.Invalidate();
		}
	}
}
