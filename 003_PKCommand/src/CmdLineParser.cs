/*
 * Builds a list of option definitions through chained Add calls, then turns command-line strings
 * into ParsedArgs and can print a sorted help table to standard error. Parsing walks the args
 * front to back: any arg starting with "-" must match a registered Syntax, by long form exactly or
 * by short form as a prefix, ignoring case. Key-value options take their value either glued to the
 * short form or from the next arg. Every other string becomes a literal arg. Callbacks run as each
 * ParsedArg is built, so they fire in command-line order while ParseCommandLine runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using infinity.helpers;
using PKCore;

namespace PKCommand
{
	public class CmdLineParser
	{
		/// <summary>
		/// A do-nothing callback that still gives a Syntax a non-null callback, which keeps its
		/// matching args out of ParsedArgs.PendingArgs.
		/// </summary>
		public static readonly Action DiscardCallback = () => { };
		/// <summary>
		/// Order matters: when an arg matches several entries, the earliest registered one wins.
		/// </summary>
		private readonly List<Syntax> syntax = new List<Syntax>();

		/// <summary>
		/// Adds an additional command operand `name` with the short operand `opt`.
		/// </summary>
		/// <param name="name">Operand name for lookup in the Command object.</param>
		/// <param name="shortopt">Short operand from. Eg: -a filename.ext</param>
		public CmdLineParser AddOption(string name, string shortopt, string longopt, string description, Action<ParsedArg> callback = null)
		{
			syntax.Add(new Syntax(name, shortopt, longopt, callback, ArgType.Option, description));
			return this;
		}

		/// <summary>
		/// Adds an additional command operand `name` with the short operand `opt`.
		/// </summary>
		/// <param name="name">Operand name for lookup in the Command object.</param>
		/// <param name="shortopt">Short operand from. Eg: -a filename.ext</param>
		public CmdLineParser AddKeyValue(string name, string shortopt, string longopt, string description, Action<ParsedArg> callback = null)
		{
			syntax.Add(new Syntax(name, shortopt, longopt, callback, ArgType.KeyValue, description));
			return this;
		}

		/// <summary>
		/// Wraps a parameterless callback as an Action&lt;ParsedArg&gt; that ignores the parsed
		/// arg.
		/// </summary>
		public CmdLineParser AddOption(string name, string shortopt, string longopt, string description, Action callback)
		{
			syntax.Add(new Syntax(name, shortopt, longopt, a => callback(), ArgType.Option, description));
			return this;
		}

		public CmdLineParser AddKeyValue(string name, string shortopt, string longopt, string description, Action callback)
		{
			syntax.Add(new Syntax(name, shortopt, longopt, a => callback(), ArgType.KeyValue, description));
			return this;
		}

		public ParsedArgs ParseCommandLine(IEnumerable<string> args)
		{
			IEnumerable<ParsedArg> ParseArgs()
			{
				// Args are consumed by reassigning args to a Skip view, so each pass drops the arg
				// just read.
				while(args.IsNotEmpty()) {
					var arg = args.First(); args = args.Skip(1);
					if(arg.StartsWith("-")) {
						var found = syntax.Select(s => (syntax: s, match: s.MatchWith(arg))).Where(a => a.match.result != Syntax.EMatchResult.None).Select(a => a.syntax).FirstOrNULL();
						// A dash-prefixed arg that matches no registered syntax ends the program
						// with an argument error.
						if(found == null)
							throw new ExitException(EExitCode.ArgumentError, arg + " is not a valid argument");

						var _found = (Syntax)found;
						var (result, matchstr) = _found.MatchWith(arg);
						// Example: with shortopt "-P", the arg "-PIC16f84a" is a short
						// fallthrough, so its value "IC16f84a" comes from the same arg. A bare
						// "-P" takes its value from the next arg instead.
						var isshortfallthrough = _found.type == ArgType.KeyValue && result == Syntax.EMatchResult.Short && _found.shortopt != arg;

						// Option-type args carry a null value.
						var val = _found.type == ArgType.KeyValue ? (isshortfallthrough ? arg.Substring(_found.shortopt.Length) : args.FirstOrDefault()) : null;
						// A bare key-value option given as the last arg gets a null value from
						// FirstOrDefault and is rejected here.
						if(_found.type == ArgType.KeyValue && val.IsEmpty()) {
							throw new ExitException(EExitCode.ArgumentError, "Option " + matchstr + " requires a value");
						}

						yield return new ParsedArg(arg, _found, matchstr, val);
						// Drops the value arg only after the yield, so it is never read again as
						// an option or a literal.
						if(_found.type == ArgType.KeyValue && !isshortfallthrough)
							args = args.Skip(1);
					}
					else {
						yield return new ParsedArg(arg);
					}
				}
			}

			return new ParsedArgs(ParseArgs());
		}

		/// <summary>
		/// Lists each option's forms joined by ", ", sorted by the first non-dash character. Each
		/// entry is padded to the widest one so the descriptions line up after a tab.
		/// </summary>
		public void PrintHelp(string description)
		{
			System.Console.Error.WriteLine(description);
			System.Console.Error.WriteLine();
			var syntaxlines = syntax.Select(syn => (syn, opts: new[] { syn.shortopt, syn.longopt }.Compact().Join(", ")))
									.Select(a => (a, firstchar: a.opts.First(c => c != '-')))
									.OrderBy(a => a.firstchar)
									.Select(a => (a.a.opts, a.a.syn.description));
			// Needs at least one registered option, since Max over an empty sequence throws.
			var maxoptlength = syntaxlines.Max(l => l.Item1.Length);
			System.Console.Error.Write(syntaxlines.Select(line => "   " + line.Item1 + new string(' ', maxoptlength - line.Item1.Length) + "\t" + line.Item2).Join("\n"));
			System.Console.Error.WriteLine();

		}
	}
}
