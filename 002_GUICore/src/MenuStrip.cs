namespace GUICore
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// PICkitPlus variant of the standard <see cref="System.Windows.Forms.MenuStrip"/>.
    /// </summary>
    public class MenuStrip : System.Windows.Forms.MenuStrip
    {
        private static readonly IntPtr MA_ACTIVATE = new IntPtr(1);
        private static readonly IntPtr MA_ACTIVATEANDEAT = new IntPtr(2);
        private const uint WM_MOUSEACTIVATE = 0x0021;

        /// <summary>
        /// Gets or sets a value indicating whether a click that activates the parent window is also passed on to the menu.
        /// </summary>
        /// <value>True, if the first click on the menu is not swallowed by the window activation.</value>
        public bool ClickThrough { get; set; } = true;

        /// <inheritdoc />
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // The base class decides first. If it answered WM_MOUSEACTIVATE with activate-and-eat,
            // this downgrades the result to plain activate, so the window still activates and the
            // same click reaches the menu.
            if (this.ClickThrough && m.Msg == WM_MOUSEACTIVATE && m.Result == MA_ACTIVATEANDEAT)
            {
                m.Result = MA_ACTIVATE;
            }
        }
    }
}
