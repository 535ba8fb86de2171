/*
 * Base row control contract: a settable export definition for the row.
 */
using System.Windows.Forms;

namespace GUICore {
    public interface IRowControl {
        IRowExportDefinition Definition { get; set; }
    }
}
