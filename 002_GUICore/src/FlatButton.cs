/*
 * Paints a flat button: background, then a one-pixel dark border only while hovered, pressed or
 * space-held, then the image and focus rectangle.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GUICore
{
	using static Extensions;

	public class FlatButton : CustomButtonBase
	{
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaintBackground(e);
			if( mouseover || mousedown || spacedown )
				e.Graphics.DrawRectangle(SystemPens.ControlDark, ClientRectangle.Truncate(1));
			DrawImage(e.Graphics, Image);
			DrawFocusRectangleIfRequired(e.Graphics);
		}
	}
}
