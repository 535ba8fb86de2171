/*
 * Starts a WinForms application around a caller-chosen form type. It refuses to start a second
 * instance, then opens the log file and sets the visual styles and toolstrip renderer. It then
 * checks the license and runs the form built through its (string, string[]) constructor.
 * HandleException is the shared error path for both unhandled UI-thread exceptions and startup
 * failures: it logs, shows a message box and can exit the application. The chip MRU list is
 * created first and saved only if the main form's message loop returns without throwing.
 */
using System;
using System.Windows.Forms;
using infinity.helpers;
using infinity.helpers.Logging;
using PKCore;
using static PKCore.Licensing;
using static infinity.helpers.Extensions;
using static infinity.helpers.Helpers;
using static infinity.helpers.Meta;
using static PKCommand.Meta;
using static PKCommand.Program;
using EExitCode = infinity.helpers.EExitCode;
using ExitException = infinity.helpers.ExitException;
using System.Reflection;

namespace GUICore
{
	public static class GUIApp
	{
		public static ChipMRU ChipMRU { get; internal set; }

		/// <summary>
		/// Capacity handed to the ChipMRU list at startup.
		/// </summary>
		static readonly int MAX_CHIP_MRU_COUNT = 10;
		private static Logger logger;

		public static void Main<TForm>(string[] args)
			where TForm : Form
		{
			ChipMRU = new ChipMRU(MAX_CHIP_MRU_COUNT);
	
			// Checked before the log is opened, so a second instance returns without creating or
			// writing the log file.
			if (!IsSingleInstanceApp())
			{
				MessageBox.Show(AppTitle + " is already running", AppTitle,
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			logger = OpenLogFile();

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			ToolStripManager.Renderer = new GUICore.ToolStripRenderer();
			// Unhandled exceptions on the UI thread during Application.Run are treated as fatal,
			// so the application exits after the message box.
			Application.ThreadException += (sender, e) => HandleException(e.Exception, true);

			try
			{
				License = Licensing.EnsureLicensed();
				logger.ImportantLn("{0} v{1}", AppTitle, AppVersion.ToFullString());
				logger.ImportantLn("Product licensed to " + (License.LicenseeName ?? "NULL") + ".", ELogFlags.None);
				logger.File(disclaimer.Dedent(), ELogFlags.None);

				// TForm needs a public constructor taking the licensee name and the command-line
				// arguments; GetConstructor with a type list finds only public instance
				// constructors.
				var ctor = typeof(TForm).GetConstructor(new[] { typeof(string), typeof(string[]) });
				if (ctor is null)
					throw new ExitException(EExitCode.InternalError, $"Could not find an appropriate constructor for type {typeof(TForm)}");

				// ctor.Invoke wraps anything the form's constructor throws in a
				// TargetInvocationException, which HandleException unwraps.
				Application.Run((Form)ctor.Invoke(new object[] { License.LicenseeName, args }));

				ChipMRU.Save();
			}
			catch (Exception e)
			{
				HandleException(e, true);
			}
		}

		public static void HandleException(Exception exception, bool fatal, IWin32Window? owner = null)
		{
			// For reflection-wrapped failures, the innermost exception is logged and shown: an
			// ExitException shows only its message, and anything else shows its standard
			// information.
			if (exception is TargetInvocationException tie && tie.InnermostException() is Exception x)
			{
				logger.Exception(x);
				if (x is ExitException)
					MessageBox.Show(x.Message, AppExeFilename, MessageBoxButtons.OK, MessageBoxIcon.Error);
				else
					MessageBox.Show(x.GetStandardInformation(), AppExeFilename, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if (exception is ExitException ee)
			{
				// An ExitException carrying Success is a normal exit request, so it is neither
				// logged nor reported, and only the fatal exit below follows.
				if (ee.exitCode != EExitCode.Success)
				{
					logger.Exception(ee);
					MessageBox.Show(owner, ee.message ?? ee.exitCode.GetDescription(), AppExeFilename,
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			else
			{
				logger.Exception(exception);
				MessageBox.Show("Unexpected exception: " + exception.ToString(), AppExeFilename,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// Non-fatal callers keep the application running after the message box.
			if (fatal)
				Application.Exit();
		}

		static Logger OpenLogFile()
		{
			var logger = new Logger();
			var logfile = MakeLogFilePath();
			// The log file takes the Important, Error, Info and File levels.
			logger.AttachOutput(logfile, ELogLevel.Important, ELogLevel.Error, ELogLevel.Info, ELogLevel.File);
			return logger;
		}

		public static Logger Logger { get => logger; }

		static readonly Locale locale = new Locale();
		public static Locale Locale { get => locale; }
		public static License License { get; private set; }
	}
}
