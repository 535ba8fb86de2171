/*
 * A double-buffered control that paints nothing itself: its look comes from whatever handles its
 * Paint event, and BorderStyle picks its border.
 */
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace GUICore.Controls
{
    public class IconPanel : Control
    {
        private BorderStyle borderStyle = BorderStyle.Fixed3D;
        [Browsable(true)]
        [DefaultValue(typeof(BorderStyle), "Fixed3D")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public BorderStyle BorderStyle
        {
            get { return borderStyle; }
            set
            {
                if (borderStyle == value) return;
                borderStyle = value;

                UpdateStyles();
                // Window styles are read only when the handle is created, so the handle is rebuilt
                // for a new border to show; the early return above avoids a needless rebuild.
                RecreateHandle();
            }
        }

        protected override CreateParams CreateParams
        {
            get 
            {
                CreateParams cp = base.CreateParams;

                // Fixed3D adds a bit to the extended window style and FixedSingle adds one to the
                // plain style, while None adds neither.
                switch (borderStyle)
                {
                    case BorderStyle.Fixed3D:
                        cp.ExStyle |= 0x200;
                        break;
                    case BorderStyle.FixedSingle:
                        cp.Style |= 0x800000;
                        break;
                }

                return cp;
            }
        }


        /// <summary>
        /// Re-declared so AutoSize appears in the designer and is serialized.
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override bool AutoSize {
            get => base.AutoSize;
            set => base.AutoSize = value; 
        }

        public IconPanel()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }
    }
}
