/*
 * Turns any control into a panel of hit-testable items by attaching to its Paint and mouse events.
 * Each paint has the painter measure the objects, passes the sizes to the layout, caches the
 * placed bounds in objectBounds and paints the objects there; mouse moves then hit-test against
 * that cache. Presses, releases and drags over items become LeftMouseDown, LeftMouseUp,
 * ItemSelected and PointedItemChanged events, and with AutoSize the control is resized to fit the
 * items.
 */
using infinity.helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace GUICore.Controls
{
    public class IconPanelController<TObject>
    {
        public interface IIconPanelPainter
        {
            void PaintObjects(PaintEventArgs pe, Control control, (TObject Object, Rectangle Bounds)[] objects);
            IEnumerable<Size> MeasureObjects(PaintEventArgs e, Control control, IEnumerable<TObject> objects);
            string GetTooltip(TObject item);
            void PaintPanel(Graphics g, Control control);
        }
        public interface IIconPanelLayout
        {
            LayoutResult LayoutObjects(IconPanelController<TObject> iconFlowController, Control control, IEnumerable<(TObject item, Size size)> objects);
            FlowDirection direction { get; }
            Rectangle GetContentArea(Control control);
        }

        public Control Control { get; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<TObject> Objects
        {
            get => objects;
            // The cached bounds belong to the old objects, so they are dropped; nothing can be
            // pointed at until the next paint lays out the new ones.
            set { objects = value; objectBounds = null; Control?.Invalidate(); }
        }

        public IIconPanelPainter Painter
        {
            get => painter;
            set { painter = value; Control?.Invalidate(); }
        }

        public IIconPanelLayout Layout
        {
            get => layout;
            set { layout = value; Control?.Invalidate(); }
        }

        private IEnumerable<TObject> objects;
        private IIconPanelPainter painter;
        private IIconPanelLayout layout;

        private (TObject Object, Rectangle Bounds)[] objectBounds = null;

        public event EventHandler<EventArgs<Option<TObject>>> LeftMouseDown;
        public event EventHandler LeftMouseUp;

        public event EventHandler<EventArgs<TObject>> ItemSelected;
        public event EventHandler<EventArgs<Option<TObject>>> PointedItemChanged;

        public bool IsMouseDown
        {
            get => isMouseDown;
            private set
            {
                if (isMouseDown == value) return;
                isMouseDown = value;

                // On a press, listeners get LeftMouseDown with the item under the pointer, or
                // none, and then ItemSelected when there is one.
                if (value)
                {
                    LeftMouseDown.Raise(this, PointedItem);
                    if (PointedItem.HasValue) ItemSelected.Raise(this, pointedItem.Value);
                }
                else LeftMouseUp.Raise(this);
            }
        }
        public Option<TObject> PointedItem
        {
            get => pointedItem;
            protected set
            {
                if (Equals(pointedItem, value)) return;
                pointedItem = value;

                toolTip.SetToolTip(Control, pointedItem.HasValue ? painter.GetTooltip(pointedItem.Value) : null);

                PointedItemChanged.Raise(this, value);

                // While the button is held, each new item the pointer enters is selected as well,
                // which gives drag selection.
                if (isMouseDown && pointedItem.HasValue) ItemSelected.Raise(this, pointedItem.Value);
            }
        }

        private bool isMouseDown = false;
        private Option<TObject> pointedItem;

        public class LayoutResult
        {
            public Rectangle bounds;
            /// <summary>
            /// Placed items with their bounds in control coordinates, in layout order; bounds is
            /// the area they cover together.
            /// </summary>
            public List<(TObject Item, Rectangle Bounds)> items = new();
        }

        private readonly ToolTip toolTip = new();

        public IconPanelController(Control control)
        {
            Control = control;
            control.Paint += (s, e) => PaintControl(e);
            control.MouseDown += (s, e) => { if (e.Button == MouseButtons.Left) IsMouseDown = true; };
            control.MouseUp += (s, e) => IsMouseDown = false;
            // Leaving the control counts as a release, so a drag does not resume when the pointer
            // comes back.
            control.MouseLeave += (s, e) => IsMouseDown = false;
            control.MouseMove += (s, e) =>
            {
                var bounds = objectBounds;
                // Hit-testing uses the bounds from the last paint and only inside the layout's
                // content area; with no layout or no bounds painted yet, nothing is pointed at.
                PointedItem = layout != null && layout.GetContentArea(control).Contains(e.Location) && bounds != null ? bounds.Where(o => o.Bounds.Contains(e.Location)).SingleOrNone(o => o.Object) : default;
            };
            // A zero-size control gets no Paint, and painting is where AutoSize grows it, so it
            // starts at 1 by 1.
            if (control.Size == Size.Empty) control.Size = new(1, 1);
            control.Invalidate();
        }

        private void PaintControl(PaintEventArgs e)
        {
            // The panel background is painted whenever there is a painter, even with no objects or
            // layout.
            painter?.PaintPanel(e.Graphics, Control);

            if (objects == null || layout == null || painter == null) return;

            var sizes = painter.MeasureObjects(e, Control, objects);
            var result = layout.LayoutObjects(this, Control, objects.Zip(sizes, (a, b) => (a, b)));
            objectBounds = result.items.ToArray();
            var contentRect = layout.GetContentArea(Control);

            painter.PaintObjects(e, Control, objectBounds);
            if (Control.AutoSize && objectBounds.IsNotEmpty())
            {
                switch (layout.direction)
                {
                    case FlowDirection.RightToLeft:
                    case FlowDirection.LeftToRight:
                        // Resizes along the axis the items wrap into: with a content area 100
                        // high, items reaching y 130 and bottom padding 2, Height grows by 32 to
                        // 132, and a later pass adds 130 - 132 + 2 = 0.
                        Control.Height += result.bounds.Bottom - contentRect.Height + Control.Padding.Bottom;
                        break;
                    case FlowDirection.BottomUp:
                    case FlowDirection.TopDown:
                        Control.Width += result.bounds.Right - contentRect.Width + Control.Padding.Right;
                        break;
                    default: throw new CaseElseException();
                }
            }
        }
    }
}
