/*
 * Row control whose colour can be set from outside with a Color.
 */
using System.Drawing;

namespace GUICore{
	public interface IColouredRowControl{
		void SetColour(Color colour);
	}
}
