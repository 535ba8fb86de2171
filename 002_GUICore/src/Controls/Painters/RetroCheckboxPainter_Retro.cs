/*
 * Paints a RetroCheckbox from fixed bitmap resources. CheckboxImage picks the image from the
 * Applicable and Checked properties and the state flags, and DrawCheckbox centres that image on
 * the box bounds. DrawText renders single-line text, greyed when the box is disabled or not
 * applicable. The focus rectangle wraps the text, or the box when there is no text. Subclasses can
 * override CheckboxImage to supply other images.
 */
using System.Drawing;
using System.Windows.Forms;
using infinity.helpers;
using GUICore.Controls;
using GUICore.Properties;

namespace GUICore.Controls.Painters
{
    public class RetroCheckboxPainter_Retro : IRetroCheckboxPainter
    {
        #region IRetroCheckboxPainter Members

        public void DrawCheckbox(RetroCheckbox checkbox, Graphics graphics, System.Drawing.Rectangle checkboxBounds, CheckboxStates states)
        {
            // The last argument is .7 only when the state is Disabled and the checkbox is also not
            // Applicable; either condition alone passes 1.
            graphics.DrawImageCentred(CheckboxImage(checkbox, states), checkboxBounds.Centre(), (states.HasFlag(CheckboxStates.Disabled) && !checkbox.Applicable) ? .7f : 1f);
        }

        public void DrawFocusRectangle(RetroCheckbox checkbox, Graphics graphics, System.Drawing.Rectangle checkboxBounds, System.Drawing.Rectangle textBounds)
        {
            // The focus rectangle follows the text when there is any, otherwise the box itself,
            // each widened by its own margin.
            var box = (checkbox.Text.IsNotEmpty()) ? textBounds.Inflate(1) : checkboxBounds.Inflate(2);
            ControlPaint.DrawFocusRectangle(graphics, box);
        }

        public void DrawText(RetroCheckbox checkbox, Graphics graphics, System.Drawing.Rectangle textBounds, CheckboxStates states)
        {
            // Unlike the image alpha above, either condition alone is enough to grey the text.
            var textColour = (states.HasFlag(CheckboxStates.Disabled) || !checkbox.Applicable) ? SystemColors.GrayText : checkbox.ForeColor;
            TextRenderer.DrawText(graphics, checkbox.Text, checkbox.Font, textBounds, textColour, TextFormatFlags.SingleLine);
        }

        #endregion

        protected virtual Image CheckboxImage(RetroCheckbox checkbox, CheckboxStates states)
        {
            // Checked-but-not-applicable wins over every state flag. It reads the Checked
            // property, so this image shows even when the states lack Checked.
            if (!checkbox.Applicable && checkbox.Checked) return Resources.retro_checked_disabled_notapplicable;
           
            // Unchecked-but-not-applicable also lands here. Unlike the line above, the choice
            // between the two disabled images uses the Checked state flag, not the property.
            if (states.HasFlag(CheckboxStates.Disabled) || !checkbox.Applicable)
            {
                return (states.HasFlag(CheckboxStates.Checked)) ? Resources.retro_checked_disabled : Resources.retro_unchecked_disabled;
            }

            return (states.HasFlag(CheckboxStates.Checked)) ? Resources.retro_checked : Resources.retro_unchecked;
        }
    }
}
