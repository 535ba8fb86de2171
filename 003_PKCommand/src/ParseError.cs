/*
 * Exception whose readonly reason records whether input was not hex or had the wrong length.
 */
using System;


namespace PKCommand
{
	[Serializable]
	class ParseError : Exception
	{
		public enum EReason { NotHex, WrongLength }
		public readonly EReason reason;

		public ParseError(EReason reason) { this.reason = reason; }
	}
}
