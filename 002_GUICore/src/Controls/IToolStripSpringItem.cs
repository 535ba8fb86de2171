/*
 * Contract for tool strip items that can stretch (Spring) and report a preferred size for a
 * constraining size.
 */
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace GUICore.Controls {
    internal interface IToolStripSpringItem {
        bool Spring { get; }
        Size GetBasePreferredSize(Size constrainingSize);
    }
}
