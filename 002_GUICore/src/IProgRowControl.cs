/*
 * Row control for a program operation, linked to its manager, with events for status updates and
 * changes to Hidden.
 */
using System;
using System.Windows.Forms;

namespace GUICore {
    public interface IProgRowControl : IRowControl {
        event EventHandler StatusUpdated;
        event EventHandler HiddenChanged;

        IProgRowsPanelManager Manager { get; }
        bool Hidden { get; }
    }
}
