using System;
using System.Linq;
using System.Threading.Tasks;
using infinity.helpers;
using infinity.helpers.Logging;
using PKCore;

namespace GUICore
{
	/// <summary>
	/// Runs a command line of the command-line programmer for a tool, on a pool thread, and returns
	/// its exit code.
	/// </summary>
	public class PKCMDController
	{
		public class Options
		{
			public bool LeaveMCLROn;
			public bool LeavePowerOn;
		}

		private readonly Logger log;

		public PKCMDController(Logger log) => this.log = log;

		/// <summary>
		/// With a PICkit descriptor the run connects to that tool, performs the actions of the
		/// command line and leaves MCLR and power as the options say. Without one, the command line
		/// runs as the command-line program would run it, choosing the tool itself.
		/// </summary>
		public Task<(EExitCode errcode, Exception exception, TimeSpan? duration)> Run(IToolDescriptor tool, string commandline, Options options) => Task.Run(() =>
		{
			var program = new PKCommand.Program(log);
			var args = infinity.helpers.Helpers.ParseCommandLine(commandline).ToList();

			if (tool is not PKToolDescriptor descriptor)
				return program.Main(args);

			return program.WithExceptionHandling(() =>
			{
				program.Prepare3_ConnectToTool(descriptor);
				program.PerformActions(args);
				program.Finish(options?.LeaveMCLROn ?? false, options?.LeavePowerOn ?? false, false);
			}, DateTime.Now, false);
		});
	}
}
