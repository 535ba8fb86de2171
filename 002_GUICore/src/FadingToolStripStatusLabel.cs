/*
 * A status-bar label whose text colour can be set at once or faded over a number of steps. Both
 * calls share one ColourFader, so a new call can cancel a fade that is still running.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GUICore
{
    public class FadingToolStripStatusLabel:ToolStripStatusLabel
    {
        readonly ColourFader colourFader = new ColourFader();

        public async Task SetColourAsync(Color colour)
        {
            // Cancels any running fade first, so a pending step can't overwrite the colour set
            // here.
            await colourFader.CancelAsync();
            ForeColor = colour;
        }

        public async Task FadeColourAsync(Color toColour, int initialDelayMillis, byte stepCount, int stepDelayMillis)
        {
            await colourFader.FadeASync(ForeColor, toColour, stepCount, stepDelayMillis, c=>
            {
                ForeColor = c;
            }, initialDelayMillis);
        }
    }
}
