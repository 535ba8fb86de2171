using System.Drawing;

namespace GUICore
{
	/// <summary>
	/// A rectangle that XmlSerializer can save, for window bounds in the settings file.
	/// </summary>
	public struct Rect
	{
		public int X { get; set; }
		public int Y { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }

		public static explicit operator Rectangle(Rect r) => new Rectangle(r.X, r.Y, r.Width, r.Height);

		public static explicit operator Rect(Rectangle r) => new Rect { X = r.X, Y = r.Y, Width = r.Width, Height = r.Height };
	}
}
