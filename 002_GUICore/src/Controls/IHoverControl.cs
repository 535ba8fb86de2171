/*
 * Appearance a hover control exposes, read-only: border, image and its alignment, and hover-button
 * style.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GUICore.Controls {
    public interface IHoverControl {
		BorderStyle BorderStyle { get; }
		Image Image { get; }
		HoverButtonController.EStyle Style { get; }
        ContentAlignment ImageAlign { get; }
    }
}
