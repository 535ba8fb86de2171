/*
 * Flags that change how an exit is reported; NoFooter suppresses the timing line written by
 * Logger.Exception.
 */
using System;

namespace infinity.helpers
{
	[Flags]
	public enum EExitFlags
	{
		None = 0x00,
		NoFooter = 0x01,
	}
}
