/*
 * Attribute holding the short names a debug level can be selected by.
 */
using System;

namespace infinity.helpers.Logging
{
	public class ShortNameAttribute : Attribute
	{
		public readonly string[] shortNames;

		public ShortNameAttribute(params string[] shortNames)
		{
			this.shortNames = shortNames;
		}
	}
}
