/*
 * Routes formatted messages from a logger with enum levels to any number of outputs. AttachOutput
 * registers a TargetMapping for a TextWriter, a file or a callback, filtered by a list of levels
 * or by a predicate. It returns that mapping as the handle whose Dispose detaches the output.
 * Write applies the flags, formats the text once and hands it to each matching mapping. A mapping
 * inserts a line break when a different, non-Inline level interrupts an unfinished line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace infinity.helpers.Logging
{
	public class LoggerBase<TLevel>
	 where TLevel: struct, Enum
	{
		public static readonly string endl = Environment.NewLine;

		internal List<TargetMapping> mappings = new List<TargetMapping>();
		public bool AllowExtraNewline { get; set; } = true;

		public LoggerBase()
		{
			// Disposing is static, so every logger drops a disposed mapping from its own list;
			// Remove does nothing on loggers that never held that mapping.
			TargetMapping.Disposing += (s, e) => mappings.Remove((TargetMapping)s); 
		}

		public IDisposable AttachOutput(TextWriter writer, params TLevel[] loglevels)
		{
			var mapping = new TargetMapping { target = new LogTarget(writer), contexts = loglevels };
			mappings.Add(mapping);
			return mapping;
		}

		public IDisposable AttachOutput(Action<string, TLevel> action, params TLevel[] loglevels)
		{
			var mapping = new TargetMapping { target = new LogTarget(action), contexts = loglevels };
			mappings.Add(mapping);
			return mapping;
		}

		public IDisposable AttachOutput(TextWriter writer, Func<TLevel, bool> predicate)
		{
			var mapping = new TargetMapping { target = new LogTarget(writer), predicate = predicate };
			mappings.Add(mapping);
			return mapping;

		}

		public IDisposable AttachOutput(string logfile, params TLevel[] levels)
		{
			return AttachOutput(logfile, (lvl) => levels.Contains(lvl));
		}

		public IDisposable AttachOutput(string logfile, Func<TLevel, bool> predicate)
		{
			StreamWriter sw;
			try
			{
				// An existing file is deleted so each attach starts an empty log; failures here,
				// including creating directories, become an ExitException with SystemError.
				if (File.Exists(logfile))
					File.Delete(logfile);
				Helpers.EnsureDirectoriesExist(logfile);
			}
			catch (SystemException e)
			{
				throw new ExitException(EExitCode.SystemError, $"Could not prepare log file: {Helpers.GetStandardInformation(e)}");
			}

			// Opening the writer is outside the try, so its exceptions pass through unwrapped;
			// AutoFlush writes each message to disk at once.
			sw = File.AppendText(logfile);
			sw.AutoFlush = true;

			return AttachOutput(sw, predicate);
		}

		internal class LogTarget : IDisposable
		{
			private (TextWriter writer, Action<string, TLevel> action) targets;

			public LogTarget(TextWriter w)
			{
				targets = (w, null);
			}

			public LogTarget(Action<string, TLevel> a)
			{
				targets = (null, a);
			}

			public void Dispose() => targets.writer?.Dispose();

			public void Write(string s, TLevel lvl)
			{
				targets.writer?.Write(s);
				targets.action?.Invoke(s, lvl);
			}
		}

		internal class TargetMapping : IDisposable
		{
			public LogTarget target;
			/// <summary>
			/// Level of the last text if it did not end with a newline; null means the output is at
			/// the start of a line.
			/// </summary>
			public TLevel? lastLevel;
			public IEnumerable<TLevel> contexts;
			internal Func<TLevel, bool> predicate;

			public void Write(string s, TLevel tc)
			{
				if (predicate?.Invoke(tc) == false)
					return;
				var lastC = lastLevel ?? default;
				// After Progress "Reading..." with no newline, an Error "Failed" plus a newline
				// reaches the output as a newline, "Failed" and a newline. Text at the same level,
				// or at an Inline level such as Progress, continues the line without a break.
				if(lastLevel != null && tc.GetAttr<InlineAttribute>() == null && !lastC.EnumEquals(tc))
				{
					lastLevel = null;
					s = endl + s;
				}
				target.Write(s, tc);
				lastLevel = (!s.EndsWith(endl))? tc: (TLevel?)null;
			}

			internal static event EventHandler Disposing;

			void IDisposable.Dispose()
			{
				Disposing.Raise(this);
				target.Dispose();
			}
		}

		public void Write(TLevel tc, string message, ELogFlags flags = ELogFlags.None, params object[] args)
		{
			// ExtraNewline is appended before NewlineBefore prepends. string.Format runs even with
			// no args, so both added newlines are part of the pattern.
			if (flags.HasFlag(ELogFlags.ExtraNewline) && AllowExtraNewline)
				message += endl;
			if (flags.HasFlag(ELogFlags.NewlineBefore))
				message = (endl + message);
			message = string.Format(message, args);
			// Mappings whose contexts is null, as the predicate overloads leave it, receive every
			// level and filter through their predicate instead.
			foreach(TargetMapping mapping in mappings.Where(t => t.contexts == null || tc.EqualsAny(t.contexts)))
				mapping.Write(message, tc);
		}

		public void WriteLn(TLevel level, string message, params object[] args)
		{
			Write(level, message + endl, ELogFlags.None, args);
		}

		public void WriteLn(TLevel level, string message, ELogFlags flags, params object[] args)
		{
			Write(level, message + endl, flags, args);
		}
	}
}
