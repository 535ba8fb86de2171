using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

using infinity;
using infinity.helpers;

using static System.Threading.Tasks.TaskEx;

namespace GUICore
{
    /// <summary>
    /// Fades a bound control's BackColor, or any callback, between two colours. All fades on one
    /// instance share one status, so starting a fade or calling CancelAsync stops the one already
    /// running.
    /// </summary>
    public class ColourFader
    {
        enum EStatus { Idle, Running, Cancelling }
        readonly Control boundControl;
        Color? boundControlColour;
        readonly ThreadSafeObject<EStatus> status = new ThreadSafeObject<EStatus>(EStatus.Idle); 

        /// <summary>
        /// Leaves no bound control, so only FadeASync with its own callback applies.
        /// </summary>
        public ColourFader()
        {
        }

        public ColourFader(Control control)
        {
            boundControl = control;
            boundControlColour = null;
        }

        public async Task SetControlColour(Color colour, bool fade)
        {
            // BoundControlColour is null until the first call, so the first call always goes past
            // this check.
            if (BoundControlColour != colour)
            {
                await CancelAsync();
                // A fade needs a known previous colour, so the first call takes the else branch.
                if (fade && BoundControlColour is Color)
                {
                    // Recorded before the fade ends, so asking for the same colour during the fade
                    // does not restart it.
                    BoundControlColour = colour;
                    if (boundControl.IsHandleCreated)       // If handle is not created, fading isn't going to work. We need to handle that case in code below to 
                    {                                       // surpress the InvalidOperationException from nonexistant handle
                        // 40 steps of 20 ms after a 500 ms wait. Interpolate yields 41 colours, so
                        // about 820 ms of fading.
                        await FadeASync(boundControl.BackColor, colour, 40, 20, SetBoundControlBackColour, 500);
                    }
                    else
                        boundControl.BackColor = colour;
                }
                else
                {
                    if (fade)
                        boundControl.BackColor = colour;
                    BoundControlColour = colour;
                }
            }
        }

        /// <summary>
        /// A fade spans awaits, so the handle may be gone when a step lands. Only that case is
        /// swallowed; other exceptions propagate.
        /// </summary>
        void SetBoundControlBackColour(Color c)
        {
            try
            {
                boundControl.BackColor = c;
            }
            catch (InvalidOperationException) when (!boundControl.IsHandleCreated) {
                /* ignore */
            }
        }

        /// <summary>
        /// Cancels any ongoing fade operation.
        /// </summary>
        /// <returns>Task</returns>
        public async Task CancelAsync()
        {
            // Returns at once when idle. Otherwise it waits until the running fade sets Idle on
            // exit.
            if (status.Value != EStatus.Idle)
                status.Value = EStatus.Cancelling;
            while (status.Value != EStatus.Idle)
                await Yield();
        }

        /// <summary>
        /// Starts a fading operation by interpolating thecolours between the fromColour and toColour specified
        /// The specified number of steps are used to interpolate, where each step has an iddle time of totalTime / stepCount.
        /// Note that there is no guarantee that the full smooth operation would be achieved specially if the specificed
        /// step count is very large and total time so small, in which case the system would achieve this operation the fastest 
        /// it can, limited by the step interval of about 15.6ms
        /// </summary>
        /// <param name="fromColour">The initial colour</param>
        /// <param name="toColour">Final colour</param>
        /// <param name="stepCount">Number of steps in the fading sequence</param>
        /// <param name="totalTime">Total fading time</param>
        /// <param name="callback">Callback to be invoked at each step</param>
        /// <param name="initialDelayMillis">Initial wait before fading begins</param>
        /// <returns>Task</returns>
        public async Task FadeASync(
            Color fromColour, Color toColour, byte stepCount, TimeSpan totalTime,
            Action<Color> callback, int initialDelayMillis = 0)
        {
            // Integer division, with the remainder waited once up front. Example: 500 ms over 40
            // steps gives 12 ms per step and a 20 ms extra delay. A stepCount of 0 throws
            // DivideByZeroException.
            int stepMaxDelayMillis = (int)totalTime.TotalMilliseconds / stepCount;
            int extraDelayMillis = (int)totalTime.TotalMilliseconds - (stepMaxDelayMillis * stepCount);
            if (extraDelayMillis > 0)
                await Delay(extraDelayMillis);
            await FadeASync(fromColour, toColour, stepCount, stepMaxDelayMillis, callback, initialDelayMillis);
        }

        /// <summary>
        /// Starts a fading operation by interpolating the colours between the fromColour and toColour specified
        /// The specified number of steps are used to interpolate, where each step has an iddle time of totalTime / stepCount.
        /// Note that there is no guarantee that the full smooth operation would be achieved specially if the specificed
        /// step count is very large and total time so small, in which case the system would achieve this operation the fastest 
        /// it can, limited by the step interval of about 15.6ms
        /// </summary>
        /// <param name="fromColour">The initial colour</param>
        /// <param name="toColour">Final colour</param>
        /// <param name="stepCount">Number of steps in the fading sequence</param>
        /// <param name="stepDelayMillis">Delay for each step</param>
        /// <param name="callback">Callback to be invoked at each step</param>
        /// <param name="initialDelayMillis">Initial wait before fading begins</param>
        /// <returns>Task</returns>
        public async Task FadeASync(
            Color fromColour, Color toColour, byte stepCount, int stepDelayMillis,
            Action<Color> callback, int initialDelayMillis = 0)
        {
            // Only one fade runs per instance, so the previous one stops before this one marks
            // itself Running.
            await CancelAsync();
            status.Value = EStatus.Running;
            // The initial wait is cancellable too. If it is cancelled, no colour is applied.
            await DelayEx(initialDelayMillis);
            if (status.Value == EStatus.Running)
            {
                foreach (Color c in Interpolate(fromColour, toColour, stepCount))
                {
                    // A cancel ends the loop without the remaining colours, so the target keeps
                    // the last colour sent.
                    if (status.Value == EStatus.Cancelling)
                        break;
                    // If the cancel request interrupted the sleep, or if delay was cancelled externally, we should do jump forward to the end
                    await DelayEx(stepDelayMillis);
                    // Checked again after the wait, so a cancel that came in during it does not
                    // apply a stale colour.
                    if (status.Value == EStatus.Cancelling)
                        break;
                    callback(c);
                }
            }
            // Reached on a normal end and after a cancel. This is what releases CancelAsync.
            status.Value = EStatus.Idle;
        }

        /// <summary>
        /// Sleeps for the given amount of milliseconds, but the task is cancelled if cancel request comes in
        /// </summary>
        /// <param name="milliseconds">millis to wait</param>
        /// <param name="stepsize">sleep resolution</param>
        /// <returns></returns>
        async Task DelayEx(int milliseconds, int stepsize = 10)
        {
            // Sleeps in slices of at most stepsize, so a cancel is seen within about one slice.
            // Zero or negative returns at once.
            while (milliseconds > 0 && !(status.Value == EStatus.Cancelling))
            {
                await Delay(Math.Min(milliseconds, stepsize));
                milliseconds -= stepsize;
            }
        }

        /// <summary>
        /// Yields stepCount + 1 colours, the first equal to fromColour. Example: red 200 to 100
        /// over 40 steps moves -2.5 per step: 200, 197, 195, 192 … 100.
        /// </summary>
        static IEnumerable<Color> Interpolate(Color fromColour, Color toColour, byte stepCount)
        {
            float rStep = (float)(toColour.R - fromColour.R) / stepCount;
            float gStep = (float)(toColour.G - fromColour.G) / stepCount;
            float bStep = (float)(toColour.B - fromColour.B) / stepCount;
            float aStep = (float)(toColour.A - fromColour.A) / stepCount;
            float r = fromColour.R;
            float g = fromColour.G;
            float b = fromColour.B;
            float a = fromColour.A;
            for (int i = 0; i <= stepCount; ++i)
            {
                // The byte cast truncates the float. Arguments go alpha, red, green, blue.
                yield return Color.FromArgb((byte)a, (byte)r, (byte)g, (byte)b);
                r += rStep;
                g += gStep;
                b += bStep;
                a += aStep;
            }
        }

        /// <summary>
        /// The current colour of the control bound
        /// </summary>
        public Color? BoundControlColour
        {
            // Holds the target last asked for, which may differ from the control's BackColor while
            // a fade runs.
            get => boundControlColour;
            set => boundControlColour = value;
        }
    }
}
