/*
 * Rows panel manager whose Rows hides the base member with program-row-typed controls.
 */
using System.Collections.Generic;

namespace GUICore {
    public interface IProgRowsPanelManager : IRowsPanelManager {
        IEnumerable<IProgRowControl> Rows { get; }
    }
}
