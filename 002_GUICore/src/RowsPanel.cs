using System.Windows.Forms;
using System.Windows.Forms.Layout;

namespace GUICore
{
	/// <summary>
	/// The panel holding the rows; its manager lays them out by becoming its layout engine.
	/// </summary>
	public class RowsPanel : Panel
	{
		private LayoutEngine layoutEngine;

		public RowsPanel()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
		}

		public void SetLayoutEngine(LayoutEngine engine)
		{
			layoutEngine = engine;
			PerformLayout();
		}

		public override LayoutEngine LayoutEngine => layoutEngine ?? base.LayoutEngine;
	}
}
