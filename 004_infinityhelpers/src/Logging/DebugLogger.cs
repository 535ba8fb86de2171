/*
 * Debug-channel logger that exists as one shared Instance, because its constructor is private; the
 * overload without flags forwards to the flagged LogLn with ELogFlags.None.
 */
namespace infinity.helpers.Logging
{
	public class DebugLogger : LoggerBase<EDebugLogLevel>
	{
		public static readonly DebugLogger Instance = new DebugLogger();

		private DebugLogger() { }

		public void LogLn(EDebugLogLevel context, ELogFlags flags, string message, params object[] args)
		{
		}

		public void LogLn(EDebugLogLevel context, string message, params object[] args)
		{
			LogLn(context, ELogFlags.None, message, args);
		}
	}
}
