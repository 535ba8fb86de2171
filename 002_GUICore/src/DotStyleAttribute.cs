using System;
using System.Drawing;

namespace GUICore
{
	/// <summary>
	/// The status dot of an enum value: its colour, by name or as ARGB, and whether it is drawn
	/// filled; read with GetDotStyle().
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class DotStyleAttribute : Attribute
	{
		public readonly Color colour;
		public readonly bool filled;

		public DotStyleAttribute(string colourName, bool filled = true)
		{
			colour = Color.FromName(colourName);
			this.filled = filled;
		}

		public DotStyleAttribute(uint argb, bool filled = true)
		{
			colour = Color.FromArgb(unchecked((int)argb));
			this.filled = filled;
		}
	}
}
