/*
 * Custom-painted button built on PictureBox that tracks mouse and space-key state and draws a
 * pressed background from it. Each mouse, key and focus override updates mouseover, mousedown or
 * spacedown and then invalidates, so the next paint shows the new state. OnPaintBackground clears
 * to SelectedBackColour while IsDown holds, otherwise to BackColor. Pressing space also raises
 * KeyActivate.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using infinity.helpers;

namespace GUICore
{
    public class CustomButtonBase : PictureBox
    {
        protected bool mouseover;
        protected bool mousedown;
        protected bool spacedown;
        Color selectedBackColour = Color.PaleGoldenrod;
        Size? imageSize;
        public bool ImageTranslucentWhenDisabled { get; set; } = true;

        public event EventHandler KeyActivate;
        public CustomButtonBase()
        {
            // These three styles together make the control paint everything itself during WM_PAINT
            // into a back buffer, so there is no separate background erase to flicker.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        internal void DrawFocusRectangleIfRequired(Graphics g)
        {
            // The focus rectangle is inset 2 pixels and drawn only when the control has focus and
            // can be reached by tab.
            if (Focused && TabStop)
                ControlPaint.DrawFocusRectangle(g, ClientRectangle.Deflate(2));
        }

        internal void DrawImage(Graphics g, Image image, Rectangle? bounds = null)
        {
            if (image != null)
            {
                // When ImageSize is set it overrides the image's own size; placement uses bounds,
                // or ClientRectangle when bounds is null.
                Size sz = ImageSize is Size s ? s : image.Size;
                if (Enabled)
                    g.DrawImage(image, (bounds ?? ClientRectangle).Centre().toRect(sz));
                else
                    g.DrawImageTranslucent(image, (bounds ?? ClientRectangle).Centre().toRect(sz), ImageTranslucentWhenDisabled ? 0.2f : 1.0f);
            }
            else
                using (var pen = new Pen(Color.LightGray) { DashStyle = DashStyle.Dash })
                    g.DrawRectangle(pen, (bounds ?? ClientRectangle).Deflate(2).Truncate(1));
        }



        protected override void OnKeyDown(KeyEventArgs kevent)
        {
            base.OnKeyDown(kevent);
            if (kevent.KeyCode == Keys.Space)
            {
                spacedown = true;
                Invalidate();
                // Key auto-repeat sends repeated KeyDowns, so holding space raises KeyActivate
                // repeatedly.
                KeyActivate.Raise(this);
            }
        }

        protected override void OnKeyUp(KeyEventArgs kevent)
        {
            base.OnKeyUp(kevent);
            if (kevent.KeyCode == Keys.Space)
            {
                spacedown = false;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            this.mouseover = false;
            this.Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.mousedown = true;
            this.Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            this.mousedown = false;
            this.Invalidate();
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Rechecked on every move, so dragging out while pressed drops the pressed look and
            // moving back in restores it.
            this.mouseover = this.ClientRectangle.Contains(e.Location);
            this.Invalidate();
            base.OnMouseMove(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // Without this reset, a space KeyUp sent to another control would leave the button
            // drawn pressed.
            spacedown = false;
            Invalidate();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            e.Graphics.Clear(IsDown ? SelectedBackColour : BackColor);
        }

        public Color SelectedBackColour
        {
            get => selectedBackColour;
            set { selectedBackColour = value; Invalidate(); }
        }

        /// <summary>
        /// A mouse press counts only while the pointer is inside.
        /// </summary>
        protected virtual bool IsDown 
            => (mouseover && mousedown) || spacedown;

        public Size? ImageSize
        {
            get => imageSize; set { imageSize = value; Invalidate(); }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public virtual new Image Image
        {
            get => base.Image;
            set => base.Image = value;
        }
    }
}
