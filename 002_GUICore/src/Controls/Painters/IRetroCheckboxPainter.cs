/*
 * Pluggable painting for a RetroCheckbox. The caller passes in the bounds for the box and the
 * text, and the painter draws the box, the text and the focus rectangle into them. The control's
 * current state arrives as a CheckboxStates bit set.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GUICore.Controls.Painters {
    public interface IRetroCheckboxPainter {
        void DrawCheckbox(RetroCheckbox checkbox, Graphics graphics, Rectangle checkboxBounds, CheckboxStates states);
        void DrawText(RetroCheckbox checkbox, Graphics graphics, Rectangle textBounds, CheckboxStates states);
        void DrawFocusRectangle(RetroCheckbox checkbox, Graphics graphics, Rectangle checkboxBounds, Rectangle textBounds);
    }

    /// <summary>
    /// Flags combine: a checked box under the mouse is 0x08 | 0x01 = 0x09, and Normal (0) means no
    /// flag is set.
    /// </summary>
    [System.Flags]
    public enum CheckboxStates {
        Normal = 0x00,
        MouseOver = 0x01,
        MouseDown = 0x02,
        SpaceDown = 0x04,
        Checked = 0x08,
        Disabled = 0x10
    }
}
