/*
 * Contract for a hover button's host: gives the border width and opens context menus in a chosen
 * direction.
 */
using System.Windows.Forms;

namespace GUICore.Controls{
	public interface IHoverButtonController{
		int BorderWidth { get; }
		void ShowMenu(ContextMenuStrip menu, ToolStripDropDownDirection direction);
	}
}
