/*
 * Queries the queue of pending args by option name, ignoring case. They can test presence, return
 * all matches, or check whether any WRITE option's value letters cover a required set of
 * memory-type flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PKCore;
using infinity.helpers;

namespace PKCommand
{
	public static class Extensions
	{
		public static bool Includes(this Queue<ParsedArg> self, string name)
		{
			// Literal args have a default Syntax whose name is null, so the null-conditional check
			// returns false for them.
			return self.Any(a => a.syntax.name?.Equals(name, StringComparison.OrdinalIgnoreCase) ?? false);
		}

		public static IEnumerable<ParsedArg> Get(this Queue<ParsedArg> self, string opt)
		{
			return self.Where(a => a.type.EqualsAny(ArgType.KeyValue, ArgType.Option) && a.syntax.name.Equals(opt, StringComparison.OrdinalIgnoreCase));
		}

		public static bool IncludesWriteOp(this Queue<ParsedArg> self, PK.EOpMemTypes withmemtypes)
		{
			// The value letters are parsed with a null error handler.
			return self.Where(a => a.type.EqualsAny(ArgType.KeyValue, ArgType.Option) && a.syntax.name.Equals("WRITE", StringComparison.OrdinalIgnoreCase)).Select(a => (a: a, memtypes: Helpers.ParseCmdLineCharEnum<PK.EOpMemTypes>(a.value.ToCharArray(), null))).Where(a => a.memtypes.HasAllFlags(withmemtypes)).Select(a => a.a).Any();
		}
	}
}
