using System;
using System.IO;
using infinity.helpers;
using infinity.helpers.Logging;

namespace Tests
{
    /// <summary>
    /// Runs the console program's jobs in-process, behind its licence check: the real exe runs
    /// first (and refuses, unlicensed), which also makes it the entry assembly the code reads its
    /// paths and titles from; then each job runs through PKCommand.Program.
    /// </summary>
    static class Cli
    {
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        static readonly Lazy<int> licenceExitCode = new Lazy<int>(() => RunExe("--nolog"));

        public static int LicenceExitCode => licenceExitCode.Value;

        /// <summary>The console program's own Main, as the exe runs it.</summary>
        public static int RunExe(params string[] args)
        {
            var cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Dir);
            try { return AppDomain.CurrentDomain.ExecuteAssemblyByName("PICkitCommandline", args); }
            finally { Directory.SetCurrentDirectory(cwd); }
        }

        public static (EExitCode code, string output, Exception error) Run(params string[] args)
        {
            _ = LicenceExitCode;
            var log = new Logger();
            var text = new StringWriter();
            log.AttachOutput(text, l => true);
            var (code, error, _) = new PKCommand.Program(log).Main(args);
            return (code, text.ToString(), error);
        }
    }
}
