/*
 * An image button that flips a checked state on each mouse press or Space key. While checked it
 * draws itself pressed and switches to the checked image. Setting Checked repaints and raises
 * CheckedChanged only when the value really changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using static infinity.helpers.Extensions;

namespace GUICore
{
    [ToolboxItem(true),DefaultEvent("CheckedChanged")]
    public class CheckedImageButton : ImageButtonBase
    {
        Image checkedimage_;
        bool checked_;

        [Browsable(true)]
        public event EventHandler CheckedChanged;

        public CheckedImageButton()
        {
            KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Space)
                    Checked = !checked_;
            };
            // The state flips on press, not on release, so each mouse down toggles it exactly
            // once.
            MouseDown += (s, e) => Checked = !checked_;
        }

        public virtual Image CheckedImage
        {
            get => checkedimage_;
            set
            {
                checkedimage_ = value;
                Invalidate();
            }
        }
        public bool Checked
        {
            get => checked_;
            set
            {
                if (checked_ == value)
                    return;
                checked_ = value;
                Invalidate();
                CheckedChanged.Raise(this);
            }
        }

        protected override bool IsDown => checked_;
        /// <summary>
        /// When the button is checked but CheckedImage is null, it falls back to the normal Image.
        /// </summary>
        protected override Image ImageToShow => checked_ ?checkedimage_??Image:Image;
    }
}
