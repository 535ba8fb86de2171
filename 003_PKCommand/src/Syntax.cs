using System;
using infinity.helpers;

namespace PKCommand
{
	/// <summary>
	/// One registered operand; matching against command-line text goes through MatchWith.
	/// </summary>
	public struct Syntax
	{
		internal readonly string name;
		internal readonly string shortopt;
		internal readonly string longopt;
		internal readonly Action<ParsedArg> callback;
		internal readonly ArgType type;
		internal readonly string description;

		/// <summary>
		/// Constructor for N command operands.
		/// </summary>
		/// <param name="name">Operand name for lookup.</param>
		/// <param name="shortopt">Operand short form. null if non existent.</param>
		/// <param name="longopt">Operand long form. null if non existent.</param>
		/// <param name="type">Operand type.</param>
		public Syntax(string name, string shortopt, string longopt, Action<ParsedArg> callback, ArgType type, string description)
		{
			this.name = name;
			this.shortopt = shortopt;
			this.longopt = longopt;
			this.callback = callback;
			this.type = type;
			this.description = description;
		}

		/// <summary>
		/// A command operand object equals the given string if the short form or long form are
		/// exactly the same, disregarding case.
		/// </summary>
		/// <param name="obj">Value to compare</param>
		/// <returns>True if obj is a string and it exactly matches the shortform or longform,
		/// disregarding case. Use comparison operator to handle start of string</returns>
		public override bool Equals(object obj)
		{
			// Anything other than a string falls back to value-type equality of the fields.
			if(!(obj is string cmp))
				return base.Equals(obj);

			return string.Equals(shortopt, cmp, StringComparison.OrdinalIgnoreCase) || string.Equals(longopt, cmp, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// A command operand object `opt` equals the string `str` if the string `str` starts with
		/// `opt.shortopt` or the string `str` equals `opt.longopt`, disregarding case.
		/// </summary>
		/// <param name="arg">Command operand object to compare with.</param>
		/// <param name="what">String argument to compare with.</param>
		/// <returns>True if `arg` equals `what` string.</returns>
		public static bool operator ==(Syntax arg, string what)
		{
			// Unlike Equals, this uses prefix matching on the short form, so "-PIC16f84a" equals
			// an operand whose short form is "-P".
			return arg.MatchWith(what).result != EMatchResult.None;
		}

		/// <summary>
		/// A command operand object `opt` does not equal the string `str` if, accounting for the string
		/// `str` starting with `opt.shortopt` or the string `str` equalling `opt.longopt`, disregarding
		/// case, they are still unequal.
		/// </summary>
		/// <param name="arg">Command operand object to compare with.</param>
		/// <param name="what">String argument to compare with.</param>
		/// <returns>True if `arg` (via its short or long argument attribute) does not equal `what` string.</returns>
		public static bool operator !=(Syntax arg, string what)
		{
			return arg.MatchWith(what).result == EMatchResult.None;
		}

		internal enum EMatchResult
		{
			None, Short, Long
		}

		/// <summary>
		/// Null or empty forms are skipped, so an operand may have only a short or only a long
		/// form.
		/// </summary>
		internal (EMatchResult result, string matchedStr) MatchWith(string what)
		{
			// The long form is tried first and must match the whole argument. If the short-form
			// prefix were tried first, a long form starting with it would be read as the short
			// form with a glued value.
			if(longopt.IsNotEmpty() && what.ToLower() == longopt.ToLower())
				return (EMatchResult.Long, longopt);

			// Short form is a prefix match because a value may follow it directly, e.g.
			// "-PIC16f84a".
			if(shortopt.IsNotEmpty() && what.ToLower().StartsWith(shortopt.ToLower()))
				return (EMatchResult.Short, shortopt);

			return (EMatchResult.None, null);
		}
	}
}
