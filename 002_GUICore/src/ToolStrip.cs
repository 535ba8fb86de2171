/*
 * A tool strip that lets the click which activates its window also reach the clicked item. It also
 * tracks the item under the pointer in Mouseover and repaints whenever that item changes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using static infinity.helpers.Extensions;

namespace GUICore
{
    public class ToolStrip:System.Windows.Forms.ToolStrip
    {
        const uint WM_MOUSEACTIVATE = 0x0021;
        static readonly IntPtr MA_ACTIVATE = new IntPtr(1);
        static readonly IntPtr MA_ACTIVATEANDEAT = new IntPtr(2);

        public bool ClickThrough { get; set; } = true;
        ToolStripItem mouseover_;

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // The reply is changed only after base handling. If it asks to activate and discard
            // the click, it becomes a plain activate, so the first click is not swallowed.
            if (ClickThrough && m.Msg == WM_MOUSEACTIVATE && m.Result == MA_ACTIVATEANDEAT)
                m.Result = MA_ACTIVATE;
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Picks the first item whose bounds contain the pointer, or null over empty strip
            // area.
            Mouseover = Items.OfType<ToolStripItem>().Where(i=>i.Bounds.Contains(e.Location)).FirstOrDefault();
            base.OnMouseMove(e);
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            Mouseover = null;
            base.OnMouseLeave(e);
        }
        public System.Windows.Forms.ToolStripItem Mouseover
        {
            get { return mouseover_; }
            private set
            {
                if (mouseover_ == value) return;
                mouseover_ = value;
                Invalidate();
            }
        }

    }
}
