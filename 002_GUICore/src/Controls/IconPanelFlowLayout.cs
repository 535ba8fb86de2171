/*
 * Places items in rows left to right or in columns top down inside the control's padded content
 * area, wrapping when the next item would pass the edge. Each row is as tall as the tallest item
 * and each column as wide as the widest; with uniformSize every item also takes the largest width
 * and height.
 */
using infinity.helpers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace GUICore.Controls
{
    public class IconPanelFlowLayout<TObject> : IconPanelController<TObject>.IIconPanelLayout
    {
        public class FlowBehaviour
        {
            public FlowDirection direction;
            public bool uniformSize = true;
            public bool wrap = true;
            public Padding margin = new(1);
        }

        readonly FlowBehaviour behaviour;

        public IconPanelFlowLayout(FlowBehaviour behaviour = null)
        { this.behaviour = behaviour ?? new FlowBehaviour(); }

        public virtual IconPanelController<TObject>.LayoutResult LayoutObjects(IconPanelController<TObject> iconFlowController, Control control, IEnumerable<(TObject item, Size size)> objects)
        {
            var result = new IconPanelController<TObject>.LayoutResult();

            // No items gives an empty list and an empty bounds rectangle.
            if (objects.IsEmpty()) return result;

            var contentRectangle = GetContentArea(control).Deflate(control.Padding);

            (int x, int y) = contentRectangle.Location;
            Size maxSize = new(objects.Max(o => o.size.Width), objects.Max(o => o.size.Height));
            int maxX = 0, maxY = 0;

            var margin = behaviour.margin;

            foreach ((var item, var size) in objects)
            {
                Size imageSize = new Size(behaviour.uniformSize ? maxSize.Width : size.Width, behaviour.uniformSize ? maxSize.Height : size.Height);

                Rectangle itemBounds;
                switch (behaviour.direction)
                {
                    case FlowDirection.LeftToRight:
                        // Wraps only when the item would overflow and is not first in its row, so
                        // an item wider than the area still gets a row of its own. With X 0, Right
                        // 100, 30-wide items and a 1-pixel margin, items start at 0, 32 and 64;
                        // the fourth would reach 128, so it wraps.
                        if (behaviour.wrap && x + imageSize.Width + margin.Horizontal > contentRectangle.Right && x > contentRectangle.X)
                        {
                            x = contentRectangle.X;
                            y += maxSize.Height + margin.Vertical;
                        }
                        // The height is maxSize.Height even without uniformSize, so the items in a
                        // row line up.
                        itemBounds = new(x + margin.Left, y + margin.Top, imageSize.Width, maxSize.Height);

                        x += imageSize.Width + margin.Horizontal;
                        break;
                    case FlowDirection.TopDown:
                        if (behaviour.wrap && y + imageSize.Height + margin.Vertical > contentRectangle.Bottom && y > contentRectangle.Y)
                        {
                            y = contentRectangle.Y;
                            x += maxSize.Width + margin.Horizontal;
                        }
                        itemBounds = new(x + margin.Left, y + margin.Top, maxSize.Width, imageSize.Height);

                        y += imageSize.Height + margin.Vertical;
                        break;
                    default:
                        throw new CaseElseException($"A flow direction of {behaviour.direction} is not supported");
                }

                // maxX and maxY track the farthest right and bottom edges, margin included,
                // relative to the content origin, and become the size of result.bounds.
                maxX = Math.Max(maxX, itemBounds.Right + margin.Right - contentRectangle.X);
                maxY = Math.Max(maxY, itemBounds.Bottom + margin.Bottom - contentRectangle.Y);

                result.items.Add((item, itemBounds));
            }

            result.bounds = new(contentRectangle.Location, new(maxX, maxY));

            return result;
        }

        public FlowDirection direction => behaviour.direction;

        public virtual Rectangle GetContentArea(Control control) => control.DisplayRectangle;
    }
}
