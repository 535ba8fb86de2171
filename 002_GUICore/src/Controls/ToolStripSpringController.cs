/*
 * Computes a tool strip item's width: a spring item shares the owner's width left after non-spring
 * items, all margins and a visible overflow button.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace GUICore.Controls {
	internal class ToolStripSpringController {
		internal Size GetPreferredSize<TItem>(TItem self, Size defaultSize) where TItem: ToolStripItem, IToolStripSpringItem {
			// Items on overflow, non-spring items, items with no owner and items in vertical
			// strips keep the default size.
			if (self.IsOnOverflow || !self.Spring || self.Owner == null || self.Owner.Orientation == Orientation.Vertical)
				return defaultSize;
			int width = self.Owner.DisplayRectangle.Width;
			if (self.Owner.OverflowButton.Visible)
				width -= self.Owner.OverflowButton.Width + self.Owner.OverflowButton.Margin.Horizontal;
			int springCount = 0;
			foreach (var i in self.Owner.Items.OfType<ToolStripItem>())
				if (i.Available && !i.IsOnOverflow) {
					IToolStripSpringItem tsi = i as IToolStripSpringItem;
					if (tsi?.Spring == true) {
						springCount++;
						width -= i.Margin.Horizontal;
					}
					else
						width -= i.Width + i.Margin.Horizontal;
				}
			// Example: 400 px left for two spring items gives 200 each, and never less than the
			// default width.
			if (springCount > 1)
				width /= springCount;
			if (width < defaultSize.Width)
				width = defaultSize.Width;
			return new Size(width, self.Height);
		}
	}
}
