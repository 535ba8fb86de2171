/*
 * Image button that shows DropdownMenu on mouse down or on KeyActivate, and draws a small arrow at
 * its right. ImageRectangle shrinks so the image leaves room for the arrow. While the menu is
 * open, IsMenuShowing keeps IsDown true so the button stays drawn pressed until the menu's Closed
 * event. For upward drop-down directions the arrow is flipped vertically. Each property setter
 * invalidates the control to repaint it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using infinity.helpers;
using PKCommand;
using GUICore.Properties;
namespace GUICore
{
	public class ImageDropdownButton : ImageButtonBase
	{
		private static readonly Padding arrowBorderMargin = new Padding(2);
		private static readonly Image arrow = Resources.down_small;
		private bool showDropdownArrow = true;
		bool isMenuShowing = false;
		ToolStripDropDownDirection dropDownDirection = ToolStripDropDownDirection.BelowRight;

		public ImageDropdownButton()
		{
			KeyActivate += (s, e) => ShowMenu();
			MouseDown += (s, e) => ShowMenu();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			if (showDropdownArrow) {
				var client = ClientRectangle.Deflate(2);
				var topright = client.Deflate(0, 0, arrowBorderMargin.Right, 0).Corner(Extensions.ERectangleCorner.TopRight);
				// An arrow-sized rectangle, centred in a column the width of the arrow at the top
				// right of the inset client area, less the right margin.
				var arrowRect = topright.toRect(arrow.Width, client.Height, Extensions.ERectangleCorner.TopRight).Centre().toRect(arrow.Size);

				if (dropDownDirection == ToolStripDropDownDirection.AboveLeft
				    || dropDownDirection == ToolStripDropDownDirection.AboveRight) {
					// Translating to the centre, scaling y by -1 and translating back mirrors the
					// drawing about the horizontal midline, so the arrow points up.
					e.Graphics.TranslateTransform(Width/2, Height/2);
				 	e.Graphics.ScaleTransform(1, -1);
				 	e.Graphics.TranslateTransform(-Width/2, -Height/2);
				}
				// Passes 1 when enabled and 0.2f when disabled.
				e.Graphics.DrawImageCentred(Resources.down_small, arrowRect.Centre(), Enabled
				                                                                      	? 1
				                                                                      	: 0.2f);
				// Removes the flip so later drawing is not mirrored.
				e.Graphics.ResetTransform();
			}
		}

		private void ShowMenu()
		{
			var menu = DropdownMenu;
			// With no menu assigned, a press does nothing and the button is not held down.
			if (menu != null) {
				IsMenuShowing = true;
				menu.Show(this, dropDownDirection);
				menu.Closed += (s, e) => IsMenuShowing = false;
			}
		}

		[DefaultValue(true)]
		public bool ShowDropdownArrow {
			get { return showDropdownArrow; }
			set { showDropdownArrow = value; Invalidate(); }
		}

		protected override Rectangle ImageRectangle {
			get {
				if (!showDropdownArrow)
					return base.ImageRectangle;
				// Reserves the arrow width plus the 2-pixel right margin on the right.
				return base.ImageRectangle.Deflate(0, 0, arrow.Width + arrowBorderMargin.Right, 0);
			}
		}

		protected override bool IsDown {
			get { return base.IsDown || IsMenuShowing; }
		}

		public ContextMenuStrip DropdownMenu { get; set; }

		bool IsMenuShowing {
			get { return isMenuShowing; }
			set { isMenuShowing = value; Invalidate(); }
		}

		[DefaultValue(ToolStripDropDownDirection.BelowRight)]
		public ToolStripDropDownDirection DropDownDirection {
			get { return dropDownDirection; }
			set { dropDownDirection = value; Invalidate(); }
		}
	}
}
