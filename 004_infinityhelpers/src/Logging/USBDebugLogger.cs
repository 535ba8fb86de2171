/*
 * Holds state for USB traffic logging: a regex for parsing stack-trace lines, a shared fnargs
 * table, an operation hint and the LogEntry record type. LogEntry.Match filters recorded entries
 * by uuid and by the calls they list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace infinity.helpers.Logging
{
	public static class USBDebugLogger
	{
		/// <summary>
		/// Captures the method and its arguments without the namespace prefix, the file text after
		/// a drive-letter path, and the line number.
		/// </summary>
		private static readonly Regex stacktrace_regex = new Regex(@"^\s*at (?:\S+\.|)*(\S+\(.*?\)) in (?:[a-zA-Z]:(?:.*\\)+?)(.*?):line (\d+)");

		public enum USBDirection { IN, OUT }

		public static Dictionary<string, string> fnargs = new Dictionary<string, string>();

		private static string ophint;
		public static void SetOperationHint(string hint) => ophint = hint;

		public struct LogEntry
		{
			public int lineindex;
			public USBDirection direction;
			public int bytecount;
			public byte[] bytes;
			public List<string> callstack;
			public string uuid;
			public List<string> fnargs;

			/// <summary>
			/// A null uuid skips the uuid test. Every given call must equal an item in this entry's
			/// own fnargs list, not the static dictionary, and with no calls only the uuid decides.
			/// </summary>
			public bool Match(string uuid = null, params string[] calls)
			{
				if (uuid != null && this.uuid != uuid)
					return false;
				foreach(string call in calls)
					if (!fnargs.Any(a => a == call))
						return false;
				return true;
			}
		}

		public static void Log(USBDirection direction, byte[] byte_array, int bytecount, bool result)
		{
		}
	}
}
