using System;
using System.Windows.Forms;

namespace GUICore.Controls {

    /// <summary>
    /// Special VScrollBar subclass where the max scroll value is the extent minus the extent window size,
    /// so that the thumbtrack fills the entire slider length when scrolled to max.
    /// </summary>
    public class NotFuckedVScrollbar : VScrollBar {

        /// <summary>
        /// For example, an extent of 1000 with LargeChange 100 stores 900, making base.Maximum 1000
        /// and the public Maximum 900.
        /// </summary>
        public void SetExtent(int extent) => Maximum = extent - LargeChange;

        public new int Maximum {
            get => Math.Max(base.Maximum - base.LargeChange, 0);
            set => Math.Max(base.Maximum = value + base.LargeChange, 0);
        }

        public new int LargeChange {
            get => base.LargeChange;
            set {
                base.LargeChange = value;
                Maximum = Maximum;
            }
        }
    }
}
