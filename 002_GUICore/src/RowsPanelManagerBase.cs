using System.Drawing;
using System.Windows.Forms.Layout;

namespace GUICore
{
	/// <summary>
	/// The non-generic part of RowsPanelManager: the layout engine base and the row colours, which
	/// are used in turn by row number.
	/// </summary>
	public abstract class RowsPanelManager : LayoutEngine
	{
		public static readonly Color[] colours =
		{
			Color.FromArgb(0xFF, 0xE0, 0xE0),
			Color.FromArgb(0xE0, 0xFF, 0xE0),
			Color.FromArgb(0xE0, 0xE8, 0xFF),
			Color.FromArgb(0xFF, 0xF4, 0xD0),
			Color.FromArgb(0xF0, 0xE0, 0xFF),
			Color.FromArgb(0xD8, 0xF4, 0xF4),
		};
	}
}
