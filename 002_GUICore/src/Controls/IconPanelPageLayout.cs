/*
 * Abstract base for layouts that also paint their items, so one object can serve as a controller's
 * Layout and Painter. Its content area is the control's DisplayRectangle and its direction is
 * always TopDown, so the controller's AutoSize changes the width.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GUICore.Controls
{
    public abstract class IconPanelPageLayout<TObject> : IconPanelController<TObject>.IIconPanelLayout, IconPanelController<TObject>.IIconPanelPainter
    {
        public abstract IconPanelController<TObject>.LayoutResult LayoutObjects(IconPanelController<TObject> iconFlowController, Control control, IEnumerable<(TObject item, Size size)> objects);

        protected abstract int GetItemInnerHeight(TObject item);

        public abstract IEnumerable<Size> MeasureObjects(PaintEventArgs e, Control control, IEnumerable<TObject> objects);

        public abstract string GetTooltip(TObject item);

        public abstract void PaintObjects(PaintEventArgs pe, Control control, (TObject Object, Rectangle Bounds)[] objects);

        public abstract void PaintPanel(Graphics g, Control control);

        public Rectangle GetContentArea(Control control) => control.DisplayRectangle;

        public FlowDirection direction => FlowDirection.TopDown;
    }
}
