using System;
using System.Drawing;

namespace GUICore
{
	/// <summary>
	/// The text colour of an enum value, by colour name; read with GetColour().
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class ColourAttribute : Attribute
	{
		public readonly Color colour;

		public ColourAttribute(string colourName) => colour = Color.FromName(colourName);
	}
}
