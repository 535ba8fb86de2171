/*
 * Picture box that outlines its client area with a grey dotted rectangle and draws any Image
 * centred, in place of the base PictureBox painting.
 */
using System.Windows.Forms;
using System.Drawing;
using GUICore.Properties;
using infinity.helpers;

namespace GUICore.Controls
{
    #region IconPreview 
    public class IconPreviewControl : PictureBox
    {
		protected override void OnPaint(PaintEventArgs pe)
		{
			var r = ClientRectangle.Truncate(1);
			using (var pen = new Pen(Color.Gray) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot })
				pe.Graphics.DrawRectangle(pen, r);

			if(Image != null)
				pe.Graphics.DrawImageCentred(Image, ClientRectangle.Centre());
		}
    }
    #endregion
}
