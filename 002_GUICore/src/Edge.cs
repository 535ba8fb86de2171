/*
 * Immutable anchor point (x, y) with a length, centred on that point along one side of a
 * rectangle. toRect builds a rectangle whose given side lies on the point and is centred on it.
 * WithLength and Adjust return new instances.
 */
using System.Drawing;
using infinity.helpers;

namespace GUICore
{
	public class Edge
	{
		readonly int x;
		readonly int y;
		readonly int length;

		public Edge(int x, int y, int length)
		{
			this.x = x;
			this.y = y;
			this.length = length;
		}

		public enum ERectangleEdge { Left, Top, Right, Bottom }

		public Rectangle toRect(int breadth, ERectangleEdge anchor)
		{
			switch (anchor) {
				case ERectangleEdge.Left:
					// For Edge(10, 20, 8) with breadth 4, the result is Rectangle(10, 16, 4, 8),
					// which extends right from x. Odd lengths truncate, so 7 gives an offset of 3.
					return new Rectangle(x, y - length / 2, breadth, length);
				case ERectangleEdge.Top:
					return new Rectangle(x - length / 2, y, length, breadth);
				case ERectangleEdge.Right:
					// Right and Bottom place the rectangle inward from x or y, so its far side
					// touches the point.
					return new Rectangle(x - breadth, y - length / 2, breadth, length);
				case ERectangleEdge.Bottom:
					return new Rectangle(x - length / 2, y - breadth, length, breadth);
				default:
					throw new CaseElseException();
			}
		}

		/// <summary>
		/// Ignores length and centres the given size on the point instead.
		/// </summary>
		public Rectangle toRect(Size size, ERectangleEdge anchor)
		{
			switch (anchor) {
				case ERectangleEdge.Left:
					return new Rectangle(x, y - size.Height / 2, size.Width, size.Height);
				case ERectangleEdge.Top:
					return new Rectangle(x - size.Width / 2, y, size.Width, size.Height);
				case ERectangleEdge.Right:
					return new Rectangle(x - size.Width, y - size.Height / 2, size.Width, size.Height);
				case ERectangleEdge.Bottom:
					return new Rectangle(x - size.Width / 2, y - size.Height, size.Width, size.Height);
				default:
					throw new CaseElseException();
			}
		}

		public Edge WithLength(int newlength)
		{
			return new Edge(x, y, newlength);
		}

		public Edge Adjust(int xdelta, int ydelta)
		{
			return new Edge(x + xdelta, y + ydelta, length);
		}
	}
}
