/*
 * Paints an image button over CustomButtonBase: background, a 3D border for hover or pressed
 * state, then the image and any focus rectangle. While SuppressEvents is set, key, mouse and click
 * input stops before the base class.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using infinity.helpers;

namespace GUICore
{
    [ToolboxItem(false)]
    public class ImageButtonBase : CustomButtonBase
    {
        private bool sharedHover;

        protected override void OnPaint(PaintEventArgs e)
            {
            // Only the base background is painted, not base.OnPaint; a pressed button gets a
            // sunken border even when disabled, while the raised hover border needs Enabled.
            base.OnPaintBackground(e);
            if (Enabled && mouseover || IsDown)
                ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, IsDown ? Border3DStyle.Sunken : Border3DStyle.Raised);
            DrawImage(e.Graphics, ImageToShow, ImageRectangle);
            DrawFocusRectangleIfRequired(e.Graphics);
            }

        protected virtual Image ImageToShow => Image;

        protected override void OnKeyDown(KeyEventArgs kevent)
            {
            if (SuppressEvents) return;
            base.OnKeyDown(kevent);
            }

        protected override void OnKeyUp(KeyEventArgs kevent)
            {
            if (SuppressEvents) return;
            base.OnKeyUp(kevent);
            }

        protected override void OnMouseDown(MouseEventArgs e)
            {
            if (SuppressEvents) return;
            base.OnMouseDown(e);
            }

        protected override void OnClick(EventArgs e)
            {
            if (SuppressEvents) return;
            base.OnClick(e);
            }

        protected override void OnMouseUp(MouseEventArgs e)
            {
            if (SuppressEvents) return;
            base.OnMouseUp(e);
            }

        /// <summary>
        /// Only this assembly can set it; while true, the overrides above skip the base handlers
        /// and the events those raise.
        /// </summary>
        public     bool    SuppressEvents { get; internal set; }
        protected virtual Rectangle ImageRectangle => ClientRectangle.Deflate(2);

        public bool SharedHover { get => sharedHover;
            set { sharedHover = value; Invalidate(); }
            }
        }
}
