using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GUICore.Controls
{
	/// <summary>
	/// A HoverButton that toggles Checked on each click; a checked button is drawn pressed in.
	/// </summary>
	public class CheckHoverButton : HoverButton
	{
		private bool isChecked;

		public event EventHandler CheckedChanged;

		[DefaultValue(false)]
		public bool Checked
		{
			get => isChecked;
			set
			{
				if (isChecked == value)
					return;

				isChecked = value;
				Invalidate();
				CheckedChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		protected override void OnClick(EventArgs e)
		{
			Checked = !Checked;
			base.OnClick(e);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);

			if (isChecked)
			{
				e.Graphics.FillRectangle(SystemBrushes.GradientInactiveCaption, ClientRectangle);
				ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.SunkenOuter);
			}
		}
	}
}
