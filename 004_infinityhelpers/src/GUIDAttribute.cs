/*
 * Attribute that stores the GUID string passed to its constructor in a read-only field.
 */
using System;

namespace infinity.helpers
{
	public class GUIDAttribute : Attribute
	{
		public readonly string guid;

		public GUIDAttribute(string guid)
		{
			this.guid = guid;
		}
	}
}
