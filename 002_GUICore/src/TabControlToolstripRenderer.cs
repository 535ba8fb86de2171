/*
 * Draws a tool strip as a row of tabs. The strip gets a raised 3D border that is open at the
 * bottom, and a checked button is filled with its colour and framed as a raised tab. The text of
 * buttons that are unchecked or disabled is centred by hand, and all other text is drawn by the
 * base renderer.
 */
using GUICore.Controls;
using System.Linq;
using System.Windows.Forms;
using static infinity.helpers.Extensions;
using System.Drawing;

namespace GUICore
{
    public class TabControlToolstripRenderer: System.Windows.Forms.ToolStripRenderer
    {
        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            e.Graphics.Clear(e.BackColor);
            ControlPaint.DrawBorder3D(e.Graphics,
                e.ToolStrip.ClientRectangle.Deflate(0, 0, 0, 2).Edge(Edge.ERectangleEdge.Bottom).toRect(10,Edge.ERectangleEdge.Top),Border3DStyle.Raised, Border3DSide.Top|Border3DSide.Left|Border3DSide.Right);
        }
        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            var tsb = e.Item as ToolstripTabButton;
            // A checked ToolstripTabButton uses ActiveColour and any other item uses its
            // BackColor. When Except(Color.Transparent) gives null, the colour falls through to
            // the strip's BackColor and then to SystemColors.Control.
            var backcolor = ((tsb?.Checked == true ? tsb.ActiveColour : e.Item.BackColor).Except(Color.Transparent)
                ?? e.ToolStrip.BackColor.Except(Color.Transparent)
                ??SystemColors.Control);
            var r = new Rectangle(Point.Empty, e.Item.Size);
            if (e.Item is ToolStripButton tsbutton && tsbutton.Checked)
            {
                e.Graphics.Clear(backcolor);
                // The left and top frame shrinks by one only when the item does not start at x 0,
                // while the right side below always shrinks. For example, the first tab (Left 0)
                // gets an unshrunk left and top frame.
                ControlPaint.DrawBorder3D(e.Graphics,
                    r.Deflate(0, 0, 0, e.Item.Bounds.Left > 0 ? 1 : 0), Border3DStyle.Raised, Border3DSide.Left | Border3DSide.Top);
                ControlPaint.DrawBorder3D(e.Graphics,
                    r.Deflate(0, 0, 0, 1), Border3DStyle.Raised, Border3DSide.Right);
            }
        }
        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            // Custom text drawing applies unless the button is both checked and enabled. A
            // checked, enabled tab keeps the base rendering.
            if (e.Item is ToolStripButton tsbutton && !(tsbutton.Checked && tsbutton.Enabled))
            {
                TextRenderer.DrawText(e.Graphics, e.Item.Text, e.Item.Font,
                    new Rectangle(Point.Empty, e.Item.Size).Deflate(0, 4, 0, 2), e.Item.ForeColor,
                    TextFormatFlags.HorizontalCenter| TextFormatFlags.VerticalCenter);
                return;
            }

            base.OnRenderItemText(e);
        }
    }
}
