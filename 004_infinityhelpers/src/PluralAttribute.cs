/*
 * Attribute holding a plural word, read back through an explicit conversion to string.
 */
using System;

namespace infinity.helpers
{
	public class PluralAttribute : Attribute
	{
		private readonly string s;

		public PluralAttribute(string s)
		{
			this.s = s;
		}

		public static explicit operator string(PluralAttribute a) => a.s;
	}
}
