/*
 * Attribute holding a singular word, read back through an explicit conversion to string.
 */
using System;

namespace infinity.helpers
{
	public class SingularAttribute: Attribute
	{
		private readonly string s;

		public SingularAttribute(string s)
		{
			this.s = s;
		}

		public static explicit operator string(SingularAttribute a) => a.s;
	}
}
