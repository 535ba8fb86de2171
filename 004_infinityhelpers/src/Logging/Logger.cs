/*
 * Gives the ELogLevel logger one shortcut per level. The plain forms go through Write, and the Ln
 * forms go through WriteLn, which appends a newline; each form exists with and without ELogFlags.
 * The message argument is the string.Format pattern, so literal braces in it must be doubled.
 * Exception turns a caught exception into three parts: an Error line, an optional stack trace at
 * File level and a timing footer at Console level. Which outputs see each part depends on the
 * levels those outputs were attached with.
 */
using System;
using System.Runtime.CompilerServices;

namespace infinity.helpers.Logging
{
	public class Logger : LoggerBase<ELogLevel>
	{
		public void Progress(string message, params object[] args) => Write(ELogLevel.Progress, message, ELogFlags.None, args);
		public void Info    (string message, params object[] args) => Write(ELogLevel.Info,     message, ELogFlags.None, args);
		public void Warn    (string message, params object[] args) => Write(ELogLevel.Warn,     message, ELogFlags.None, args);
		public void Important(string message, params object[] args) => Write(ELogLevel.Important,message, ELogFlags.None, args);
		public void Content (string message, params object[] args) => Write(ELogLevel.Content,  message, ELogFlags.None, args);
		public void Error   (string message, params object[] args) => Write(ELogLevel.Error,    message, ELogFlags.None, args);

		public void Console (string message, params object[] args) => Write(ELogLevel.Console,  message, ELogFlags.None, args);
		public void File    (string message, params object[] args) => Write(ELogLevel.File,     message, ELogFlags.None, args);

		public void ProgressLn(string message, params object[] args) => WriteLn(ELogLevel.Progress,  message, ELogFlags.None, args);
		public void InfoLn    (string message, params object[] args) => WriteLn(ELogLevel.Info,      message, ELogFlags.None, args);
		public void WarnLn    (string message, params object[] args) => WriteLn(ELogLevel.Warn,      message, ELogFlags.None, args);
		public void ImportantLn(string message, params object[] args) => WriteLn(ELogLevel.Important, message, ELogFlags.None, args);
		public void ContentLn (string message, params object[] args) => WriteLn(ELogLevel.Content,   message, ELogFlags.None, args);
		public void ErrorLn   (string message, params object[] args) => WriteLn(ELogLevel.Error,     message, ELogFlags.None, args);

		public void SeparatorLn (string message, params object[] args) => WriteLn(ELogLevel.Separator, message, ELogFlags.None, args);

		public void ConsoleLn (string message, params object[] args) => WriteLn(ELogLevel.Console,   message, ELogFlags.None, args);
		public void FileLn    (string message, params object[] args) => WriteLn(ELogLevel.File,      message, ELogFlags.None, args);

		public void Progress (string message, ELogFlags flags, params object[] args) => Write(ELogLevel.Progress,  message, flags, args);
		public void Info     (string message, ELogFlags flags, params object[] args) => Write(ELogLevel.Info,      message, flags, args);
		public void Warn     (string message, ELogFlags flags, params object[] args) => Write(ELogLevel.Warn,      message, flags, args);
		public void Important(string message, ELogFlags flags, params object[] args) => Write(ELogLevel.Important, message, flags, args);
		public void Content  (string message, ELogFlags flags, params object[] args) => Write(ELogLevel.Content,   message, flags, args);
		public void Error    (string message, ELogFlags flags, params object[] args) => Write(ELogLevel.Error,     message, flags, args);

		public void ProgressLn (string message, ELogFlags flags, params object[] args) => WriteLn(ELogLevel.Progress,  message, flags, args);
		public void InfoLn     (string message, ELogFlags flags, params object[] args) => WriteLn(ELogLevel.Info,      message, flags, args);
		public void WarnLn     (string message, ELogFlags flags, params object[] args) => WriteLn(ELogLevel.Warn,      message, flags, args);
		public void ImportantLn(string message, ELogFlags flags, params object[] args) => WriteLn(ELogLevel.Important, message, flags, args);
		public void ContentLn  (string message, ELogFlags flags, params object[] args) => WriteLn(ELogLevel.Content,   message, flags, args);
		public void ErrorLn    (string message, ELogFlags flags, params object[] args) => WriteLn(ELogLevel.Error,     message, flags, args);

		public void SeparatorLn(string message, ELogFlags flags, params object[] args) => WriteLn(ELogLevel.Separator, message, flags, args);


		/// <summary>
		/// A null timeTaken suppresses the footer entirely.
		/// </summary>
		public void Exception(Exception e, TimeSpan? timeTaken = null)
		{
			var t = e as ExitException;
			// An ExitException with Success and no message counts as a normal exit: it skips the
			// error lines, and only the footer can be written.
			if (t == null || t.message != null || t.exitCode != EExitCode.Success)
			{
				// The reported message and stack trace come from e.InnermostException(), while t
				// keeps the outer ExitException for its code and flags.
				e = e.InnermostException();
				// For example, an ExitException with PartNotFound gives "Error 3: <message>"; a
				// null Message falls back to the exception type's full name.
				if(t == null)
					ErrorLn("Exception: {0}", e.Message ?? e.GetType().FullName);
				else
					ErrorLn("Error {0}: {1}", (int)t.exitCode, e.Message ?? e.GetType().FullName);
				// Stack traces go only to File-level outputs, and only for exceptions that are not
				// ExitException or that carry InternalError.
				if(t == null || t.exitCode == EExitCode.InternalError)
					FileLn(e.StackTrace);
			}

			// The footer reads "Completed in" only for an ExitException with Success; plain
			// exceptions get "Failed after". A timeTaken of 75 seconds prints "1 minutes and 15
			// seconds", because %m and %s take the TimeSpan's minutes and seconds components.
			if(!(t?.flags.HasFlag(EExitFlags.NoFooter) ?? false) && timeTaken != null)
				ConsoleLn(
				"{0} {1:%m} minutes and {1:%s} seconds", 
				(t != null && t.exitCode == EExitCode.Success) ? "Completed in" : "Failed after", timeTaken);
		}

	}
}
