/*
 * The face of a dropdown picker: a hover button that repaints when its text changes and, once its
 * handle exists, shows a right-aligned down arrow with its own padding.
 */
using System.Drawing;
using System.Windows.Forms;
using GUICore.Properties;

namespace GUICore.Controls
{
	public class DropdownPickerControl : HoverButton
	{
		public DropdownPickerControl()
		{
			TextChanged += (_, _) => Invalidate();
			HandleCreated += delegate { Image = Resources.down2; Padding = new Padding(1, 1, 2, 1); ImageAlign = ContentAlignment.MiddleRight; };
		}

		protected override IHoverButtonController CreateController() => new HoverButtonController<DropdownPickerControl>(this);
	}
}
