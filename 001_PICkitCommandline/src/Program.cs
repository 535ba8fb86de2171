/*
 * Runs a PKCommand.Program with startup, logging and result reporting around it. Main first runs
 * an initialization step under WithExceptionHandling, which attaches the console log and an
 * optional file log, checks the licence and writes banner lines. Only if that step succeeds does
 * it run program.Main with the arguments. The outcome then goes to the log file as a summary line,
 * and to an exit file when the INI names one; that file is empty on success. Exceptions that
 * escape this stage become console messages, and the exit code becomes the process result.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

using infinity.helpers;
using infinity.helpers.Logging;
using PKCommand;
using PKCore;


namespace PICkitCommandline {
	class Program {
		#region Globals
		/// <summary>
		/// The INI path is the executable's file name with ".ini" appended, and it is read again
		/// each time it is used.
		/// </summary>
		internal static string INI_FILE = infinity.helpers.Meta.AppExeFilename + ".ini";

		internal static Logger Log = new Logger();
		internal static PKCommand.Program program;

		public static Licensing.License Licence { get; private set; }
		#endregion


		static int Main(string[] args) {
			program = new PKCommand.Program(Log);

			var (exit, err, elapsed) = program.WithExceptionHandling(() => {
				// File logging stays on unless an argument equals "--nolog", compared
				// case-insensitively.
				InitLogFile(args.None(arg =>	String.Equals(arg, "--nolog", StringComparison.InvariantCultureIgnoreCase)));
				Licence = Licensing.EnsureLicensed();
			
				Log.ImportantLn("{0} v{1}", infinity.helpers.Meta.AppTitle, PKCommand.Meta.AppVersion.ToFullString());
				Log.ImportantLn("Product licensed to " + (Licence.LicenseeName ?? "NULL") + ".", ELogFlags.None);
				Log.File(PKCommand.Program.disclaimer.Dedent(), ELogFlags.None);
			}, DateTime.Now, false);

			try {
				// If initialization failed, program.Main is skipped, no summary or exit file is
				// written, and that step's exit code is returned.
				if(exit == EExitCode.Success) {
					(exit, err, elapsed) = program.Main(args);

					WriteLogSummary(exit == EExitCode.Success, elapsed);

					if(exit == EExitCode.Success) {
						WriteExitFile("");
					}
					else {
						WriteExitFile("{0} (1): {1}",
							Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName),
							err.GetStandardInformation() 
						);
					}
				}
			}
			catch(ExitException ex) {
				Console.WriteLine("\n" + (string) ex);
				exit = ex.exitCode;
			}
			catch(Exception ex) {
				Console.WriteLine("\nFatal Error: " + ex.GetStandardInformation());
				exit = EExitCode.FatalError;
			}

			return (int) exit;
		}


		#region Logging
		static void InitLogFile(bool allowLogToFile) {
			// When LogQuietFilter is set, each console entry passes through it; when it is null,
			// every entry is shown.
			Log.AttachOutput(Console.Out, ctx => program.LogQuietFilter?.Invoke(ctx) ?? true);

			if(allowLogToFile) {
				var configFilename = new SimpleINI(INI_FILE).TryGetValue("GENERAL", "LOGFILE");
				// A LOGFILE value from the INI is resolved relative to the executable; without
				// one, Helpers supplies a default path.
				var filename = configFilename != null
					? configFilename.MakeExeRelativeFilename()
					: Helpers.MakeLogFilePath();

				Log.AttachOutput(
					filename,
					ELogLevel.Info, ELogLevel.Content, ELogLevel.Important, ELogLevel.Warn,
					ELogLevel.Error, ELogLevel.File
				);
			}
		}


		static void WriteLogSummary(bool success, TimeSpan? duration) {
			var verb = duration != null ? (success ? "Completed in" : "Failed after") :
				                          (success ? "Completed" : "Failed");
			var part = program.pk.PartFound ? $"{program.pk.CurrentPartName} (family {program.pk.CurrentFamily.FamilyID}): " : "";
			if(duration != null) {
				// This prints the minutes and seconds components, so 125 seconds reads "2 minutes
				// and 5 seconds"; the plural "s" is dropped only when Seconds is 1.
				Log.FileLn("{0}: {1}{2}{3} {4:%m} minutes and {4:%s} second{5}",
					infinity.helpers.Meta.AppTitle, program.pk.Tool.Summary(false), part, verb, duration,
					duration.Value.Seconds == 1 ? "" : "s");
				return;
			}
			Log.FileLn("{0}: {1}{2}{3}", infinity.helpers.Meta.AppTitle, program.pk.Tool.Summary(false), part, verb);
		}
		#endregion
		#region ExitFile
		/// <summary>
		/// Write the exit file in the location specified by the INI file; otherwise, do nothing
		/// </summary>
		static void WriteExitFile(string content, params string[] args) {
			var filename = new SimpleINI(INI_FILE).TryGetValue("GENERAL", "ERRORFILE");
			if(filename != null) {
				try {
					// Content is used as a format string; on success it is "", so the file ends up
					// empty.
					File.WriteAllText(filename, String.Format(content, args));
				}
				catch(UnauthorizedAccessException) {
					// Only access-denied is mapped to its own exit code; other write errors reach
					// the general handler as FatalError.
					throw new ExitException(EExitCode.ExitfileCannotBeWritten, "Unable to write to exit file \"" + filename + "\"");
				}
			}
		} 
		#endregion
	}
}
