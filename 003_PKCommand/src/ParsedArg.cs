/*
 * Represents one command-line arg, either an option matched to a Syntax or a bare literal, and
 * collects them into ParsedArgs. Building an option arg checks its value and then runs the Syntax
 * callback at once. Exceptions the callback throws become an argument-error exit. ParsedArgs
 * materialises the whole sequence on construction. PendingArgs returns, in order, the args whose
 * Syntax has no callback, including every literal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PKCore;
using infinity.helpers;

namespace PKCommand
{
	public class ParsedArg
	{
		internal readonly ArgType type;
		internal readonly Syntax syntax;
		internal readonly string value;
		internal readonly string match;
		/// <summary>
		/// The entire arg as received from the command line, unparsed.
		/// e.g. If the received command line is -PIC16f84a, verbatim will be -PIC16f84a while match will be -P.
		/// </summary>
		internal readonly string verbatim;

		public ParsedArg(string verbatim, Syntax syntax, string match, string value)
		{
			if(syntax.type == ArgType.KeyValue && value.IsEmpty())
				throw new ExitException(EExitCode.ArgumentError, "Value not specified for " + match);

			this.type = syntax.type;
			this.verbatim = verbatim;
			this.syntax = syntax;
			this.match = match;
			this.value = value;

			// The fields are set before the callback runs, so the callback can read value and
			// match from this object.
			try {
				syntax.callback?.Invoke(this);
			} catch(InvalidCastException) when(syntax.type == ArgType.KeyValue) {
				throw new ExitException(EExitCode.ArgumentError, value + " is not a valid value for " + match);
			} catch(ArgumentException) {
				throw new ExitException(EExitCode.ArgumentError, value + " is not a valid value for " + match);
			}
		}

		/// <summary>
		/// Literal args keep a default Syntax, so their syntax name and callback are null.
		/// </summary>
		public ParsedArg(string arg)
		{
			this.type = ArgType.Literal;
			this.value = arg;
		}

		/// <summary>
		/// Equality compares only value, so a literal "x" equals a key-value arg whose value is
		/// "x".
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is ParsedArg arg && value == arg.value;
		}

		public override int GetHashCode()
		{
			var hashCode = 615990026;
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(value);
			return hashCode;
		}

		public T ParseCmdLineCharEnum<T>(char[] chars) where T : struct, Enum
		{
			return Helpers.ParseCmdLineCharEnum<T>(chars, c => throw new ExitException(EExitCode.ArgumentError, $"{c} is not a valid operand for {match}"));
		}

		public static bool operator ==(ParsedArg arg, string what)
		{
			return arg.value == what;
		}

		public static bool operator !=(ParsedArg arg, string what)
		{
			return arg.value != what;
		}
	}

	public class ParsedArgs : IEnumerable<ParsedArg>
	{
		private readonly ParsedArg[] args;

		public ParsedArgs(IEnumerable<ParsedArg> args) {
			this.args = args.ToArray();
		}

		public IEnumerator<ParsedArg> GetEnumerator()
		{
			return ((IEnumerable<ParsedArg>)args).GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return args.GetEnumerator();
		}

		internal Queue<ParsedArg> PendingArgs()
		{
			// Literals are included because their default Syntax has a null callback.
			return args.Where(a => a.syntax.callback == null).ToQueue();
		}
	}
}
