/*
 * Hosts one child control in a drop-down the user can resize with a bottom-right grip. The host
 * item tracks the client size minus Padding, the padding keeps a 16-pixel bottom strip free for
 * the grip, and WndProc reports the grip area to Windows as the bottom-right sizing border.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using infinity.helpers;

namespace GUICore
{
    public class ResizablePopup : ToolStripDropDown
    {
        const uint                       WM_NCHITTEST             = 0x84;
        const uint                       WM_MOUSEMOVE             = 0x200;
        readonly static IntPtr           HTBOTTOMRIGHT            = new IntPtr(17);
        readonly static Size             RESIZE_HANDLE_SIZE       = new Size(14, 14);
        readonly        ToolStripControlHost host;
        private System.ComponentModel.IContainer components;

        public ResizablePopup()
            {
            InitializeComponent();
            }

        public ResizablePopup(Control child) : this()
            {
            host = new ToolStripControlHost(child) { AutoSize = child.AutoSize, BackColor = Color.Transparent };
            Items.Add(host);

            // Keeps the child filling the area inside Padding after every resize.
            SizeChanged += (s, e) => 
                {
                Size size = ClientSize.Deflate(Padding);
                host.Width = size.Width;
                host.Height = size.Height;
                };
            }

        public void DoPopup(Control owner, Point position, Size size, Extensions.ERectangleCorner anchor)
            {
            // A popup made with the parameterless constructor has no host item, so nothing is
            // shown.
            if (Items.Count == 0)
                return;

            Size = size;
            Show(owner, position.toRect(size, anchor).Location);
            }

        protected override void OnPaint(PaintEventArgs e)
            {
            base.OnPaint(e);
            ControlPaint.DrawSizeGrip(e.Graphics, BackColor, ResizeHandleRectangle);
            ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Raised);
            // DrawRectangle covers one pixel more than width and height, so shrinking by one keeps
            // the right and bottom edges inside the client area.
            e.Graphics.DrawRectangle(Pens.Black, ClientRectangle.Deflate(0,0,1,1));
            }

        protected override void WndProc(ref Message m)
            {
            if (m.Msg == WM_NCHITTEST || m.Msg == WM_MOUSEMOVE)
                {
                // Point(int) takes x from the low 16 bits of lParam and y from the high 16 bits;
                // answering HTBOTTOMRIGHT makes Windows start a bottom-right resize here.
                Point pt = PointToClient(new Point(m.LParam.ToInt32()));
                if (ResizeHandleRectangle.Contains(pt))
                    {
                    m.Result = HTBOTTOMRIGHT;
                    return;
                    }
                }

            base.WndProc(ref m);
            }

        /// <summary>
        /// A 14×14 box anchored at the bottom-right corner, measured one pixel in from the right
        /// edge.
        /// </summary>
        Rectangle ResizeHandleRectangle =>
            ClientRectangle.Deflate(0, 0, 1, 0).Corner(Extensions.ERectangleCorner.BottomRight).toRect(RESIZE_HANDLE_SIZE, Extensions.ERectangleCorner.BottomRight);

        private void ResizablePopup_Leave(object sender, EventArgs e)
            {
            Hide();
            }

        protected override void Dispose(bool disposing)
            {
            if (disposing && (components != null))
                {
                components.Dispose();
                }
            base.Dispose(disposing);
            }

        private void InitializeComponent()
            {
            this.SuspendLayout();
            this.AutoSize = false;
            this.Padding = new Padding(1, 0, 1, 16);
            this.Leave += new EventHandler(this.ResizablePopup_Leave);
            this.ResumeLayout(false);
            }
        }
}
