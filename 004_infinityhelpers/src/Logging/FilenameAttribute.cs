/*
 * Attribute naming the log file that a debug level is written to.
 */
using System;

namespace infinity.helpers.Logging
{
	public class FilenameAttribute : Attribute
	{
		public readonly string filename;

		public FilenameAttribute(string filename)
		{
			this.filename = filename;
		}
	}
}
