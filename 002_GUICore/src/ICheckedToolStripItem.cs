/*
 * Contract for a tool strip item drawn with a three-state checkbox. It gives images for each
 * CheckState, the box bounds and a settable horizontal image offset.
 */
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace GUICore{
	internal interface ICheckedToolStripItem{
		Image UncheckedImage { get; }
		Image CheckedImage { get; }
		Image IndeterminateImage { get; }
		CheckState CheckState { get; }
		Rectangle CheckboxBounds { get; }
		int ImageOffsetX { get; set; }
	}
}
