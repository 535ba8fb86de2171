/*
 * Keeps the pointer's position over the status label, reset to null when it leaves, and
 * invalidates on each change so a repaint can read mouseLocation.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GUICore.Controls
{
    public class HoverableToolStripStatusLabel : ToolStripStatusLabel
    {
        protected Point? mouseLocation;

        protected override void OnMouseMove(MouseEventArgs mea)
        {
            this.mouseLocation = mea.Location;

            base.OnMouseMove(mea);

            this.Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            this.mouseLocation = null;

            base.OnMouseLeave(e);

            this.Invalidate();
        }
    }
}
