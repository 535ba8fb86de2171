/*
 * Button that paints the base background, then one image chosen by its state, then a focus
 * rectangle when needed.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GUICore.Controls
{
	[ToolboxItem(true)]
	public class SkinnedButton : CustomButtonBase
	{
		private Image imageHovered, imagePressed, imageDisabled;

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaintBackground(e);
			DrawImage(e.Graphics, this.ImageToShow, this.ClientRectangle);
			DrawFocusRectangleIfRequired(e.Graphics);
		}
		
		protected Image ImageToShow {
			get {
				if (this.Enabled) {
					// While enabled, pressed-while-hovered uses ImagePressed, hovered uses
					// ImageHovered, and anything else uses Image; an unset state image falls back
					// to Image. Disabled uses ImageDisabled with no fallback.
					var image = mouseover ? mousedown ? this.ImagePressed : ImageHovered : Image;
					return image ?? Image;
				}
				else
					return this.ImageDisabled;
			}
		}
		
		public Image ImageHovered {
			get { return this.imageHovered; }
			set {
				this.imageHovered = value;
				Invalidate();
			}
		}
		
		public Image ImagePressed {
			get { return this.imagePressed; }
			set {
				this.imagePressed = value;
				Invalidate();
			}
		}
		
		public Image ImageDisabled {
			get { return this.imageDisabled; }
			set {
				this.imageDisabled = value;
				Invalidate();
			}
		}
		
	}
}
