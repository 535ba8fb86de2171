using System.Linq;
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

		/// <summary>
		/// A layout engine of one's own has no say in the preferred size, so an AutoSize panel
		/// measures itself: down to the lowest visible row and its margin, plus the padding.
		/// </summary>
		public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize) =>
			new System.Drawing.Size(proposedSize.Width, Controls.Cast<Control>().Where(c => c.Visible).Select(c => c.Bounds.Bottom + c.Margin.Bottom).DefaultIfEmpty(0).Max() + Padding.Bottom);
	}
}
