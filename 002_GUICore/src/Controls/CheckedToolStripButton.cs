/*
 * Toolstrip button that by default flips Checked on mouse down, and exposes its CheckState through
 * ICheckedToolStripItem. It also holds images for the checked and indeterminate states and a
 * checked back colour, and setting any of these invalidates the item so it repaints.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using GUICore;
using infinity.helpers;
using static infinity.helpers.Extensions;

namespace GUICore.Controls
{
	[ToolboxItem(true)]
	public class CheckedToolStripButton : ToolStripButton, ICheckedToolStripItem
	{
		CheckState ICheckedToolStripItem.CheckState => this.CheckState;
		public bool CheckOnMousedown { get; set; } = true;
		
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e) {
			// The toggle happens before the base handler runs, so MouseDown subscribers already
			// see the new Checked value.
			if (CheckOnMousedown)
				Checked = !Checked;
			base.OnMouseDown(e);
		}
		
		public Image CheckedImage {
			get { return this.checkedImage; }
			set {
				this.checkedImage = value;
				this.Invalidate();
			}
		}
		private Image checkedImage = Properties.Resources.retro_checked;
		
		public Image IndeterminateImage {
			get { return this.indeterminateImage; }
			set {
				this.indeterminateImage = value;
				this.Invalidate();
			}
		}
		private Image indeterminateImage = Properties.Resources.Indeterminate;
		
		public Color CheckedBackColour {
			get { return this.checkedBackColour; }
			set {
				this.checkedBackColour = value;
				this.Invalidate();
			}
		}
		private Color checkedBackColour = Color.Transparent;
		
		/// <summary>
		/// The unchecked image is just the item's ordinary Image.
		/// </summary>
		public Image UncheckedImage => Image;
		
		public Rectangle CheckboxBounds {
			get {
				// With visible text, the box is Image-sized and placed at ImageOffsetX plus the
				// left padding, centred vertically; for example, Height 24 and a 16-pixel image
				// give Y 4. Otherwise the whole item is the box. Image must be non-null on the
				// first path.
				if (Text.Length > 0 && (DisplayStyle == ToolStripItemDisplayStyle.Text || DisplayStyle == ToolStripItemDisplayStyle.ImageAndText))
					return new Rectangle(ImageOffsetX + Padding.Left, (Height - Image.Height) / 2, Image.Width, Image.Height);
				else
					return new Rectangle(Point.Empty, Bounds.Size);
			}
		}

		public int ImageOffsetX { get; set; }
	}
}
