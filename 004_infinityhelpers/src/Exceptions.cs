/*
 * Exception types for ending the program with an exit code. ExitException holds the code, an
 * optional message and optional flags. Its Message falls back to the code's description, and its
 * explicit string conversion formats the code's byte value and description, with the message on a
 * following line. The subclasses fix the code: SystemError with the Win32 last error appended, or
 * CommunicationError.
 */
using System;
using System.Runtime.InteropServices;

namespace infinity.helpers
{
    public class CaseElseException : Exception
    {
        public CaseElseException() { }
        public CaseElseException(string message) : base(message) { }
    }

    public class SanityException : Exception
    {
        public SanityException(string message) : base(message) { }
    }

    public class ExitException : Exception
    {
        public readonly EExitCode exitCode;
        public readonly string message;
        public readonly EExitFlags flags;

        /// <summary>
        /// Flags keep their default value with this constructor.
        /// </summary>
        public ExitException(EExitCode exitCode, string message = null)
        {
            this.exitCode = exitCode;
            this.message = message;
        }

        public ExitException(EExitCode exitCode, EExitFlags flags, string message = null)
        {
            this.exitCode = exitCode;
            this.message = message;
            this.flags = flags;
        }

        /// <summary>
        /// E.g. a code whose byte value is 3, with message "x", gives "Error 3: " plus the code's
        /// description, then a newline and "x".
        /// </summary>
        public static explicit operator string(ExitException e)
        {
            string message = string.Format("Error {0}: {1}", (byte)e.exitCode, e.exitCode.GetDescription());
            if(e.message != null) message += Environment.NewLine + e.message;
            return message;
        }

        /// <summary>
        /// The base constructor is never given the message, so this override supplies it.
        /// </summary>
        public override string Message
        {
            get
            {
                return message ?? exitCode.GetDescription();
            }
        }
    }

    public class APIErrorExitException : ExitException
    {
        [DllImport("kernel32")] static extern int GetLastError();

        /// <summary>
        /// GetLastError is read while the constructor runs, so this must be built right after the
        /// failing API call, before another call can replace the error value.
        /// </summary>
        public APIErrorExitException(string message)
            : base(EExitCode.SystemError, message + string.Format(" [{0}]", GetLastError()))
        {
        }
    }

    public class ToolUSBCommunicationException : ExitException
    {
        public ToolUSBCommunicationException(string message = null)
            : base(EExitCode.CommunicationError, message) { }
    }
}
