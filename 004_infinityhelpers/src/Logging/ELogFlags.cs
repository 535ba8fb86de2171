/*
 * Formatting flags for LoggerBase.Write: ExtraNewline appends a newline and NewlineBefore prepends
 * one.
 */
using System;

namespace infinity.helpers.Logging
{
	[Flags]
	public enum ELogFlags
	{
		None = 0x00,
		ExtraNewline = 0x01,
		NewlineBefore = 0x02,
	}
}
