/*
 * Panel that fills with BackColor and draws a 3D border on the chosen sides unless the style is
 * Flat.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GUICore.Controls
{
	public class BorderedPanel : Panel
	{
		public Border3DSide BorderSides { get; set; } = Border3DSide.All;
		public Border3DStyle BorderStyle { get; set; } = Border3DStyle.Raised;
		
		public BorderedPanel() {
			// Repaint on resize so the border follows the new edges.
			SetStyle(ControlStyles.ResizeRedraw, true);
		}
		
		protected override void OnPaint(PaintEventArgs e) {
			e.Graphics.Clear(BackColor);
			if (BorderStyle != Border3DStyle.Flat)
				ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, BorderStyle, BorderSides);
		}
	}
}
