/*
 * Runs the console program's options through Cli, mostly in-process, and checks exit codes,
 * console and log text, and the ini's LOGFILE and ERRORFILE settings. The tests that write
 * PICkitCommandline.ini beside the binaries delete it in a finally block, so that later runs see
 * no settings.
 */
using System;
using System.IO;
using System.Reflection;
using infinity.helpers;
using Xunit;

namespace Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void UnlicensedExeRefusesWithExitCode19()
        {
            // LicenceExitCode comes from the first, lazy run of the exe; even -h then gets 19, so
            // the licence check comes before any option handling.
            Assert.Equal((int)EExitCode.InvalidLicense, Cli.LicenceExitCode);
            Assert.Equal(19, Cli.RunExe("-h"));
        }

        [Fact]
        public void HelpListsTheOptionsAndSucceeds()
        {
            // Help goes to Console.Error, so it is captured here and the old writer is put back
            // even if the assertion fails.
            var stderr = Console.Error;
            var help = new StringWriter();
            Console.SetError(help);
            try
            {
                // The unknown option after -h still ends in Success, so help is handled before the
                // syntax error is reported.
                var (code, _, _) = Cli.Run("-h", "--no-such-option");
                Assert.Equal(EExitCode.Success, code);
            }
            finally { Console.SetError(stderr); }
            Assert.Contains("-f, --filename", help.ToString());
            Assert.Contains("--firmware", help.ToString());
        }

        [Theory]
        [InlineData("--no-such-option")]
        [InlineData("-p")]
        [InlineData("-z", "q")]
        public void SyntaxErrorsEndWithArgumentError(params string[] args)
        {
            var (code, output, _) = Cli.Run(args);
            Assert.Equal(EExitCode.ArgumentError, code);
            Assert.Contains("Error 1:", output);
        }

        [Fact]
        public void NoActionsNeedsAToolFirst()
        {
            // No Sim is set up here, so no tool is found; that error comes before anything is said
            // about the missing actions.
            var (code, output, _) = Cli.Run("-p", "PIC16F84A");
            Assert.Equal(EExitCode.ToolNotFound, code);
            Assert.Contains("No PICkit found", output);
        }

        [Fact]
        public void LogFileComesFromTheIniAndNologTurnsItOff()
        {
            // RunExe sets the current folder to Cli.Dir, so the exe finds this ini beside it.
            var ini = Path.Combine(Cli.Dir, "PICkitCommandline.ini");
            var logfile = Path.Combine(Cli.Dir, "ini-named.log");
            File.Delete(logfile);
            File.WriteAllText(ini, "[GENERAL]\nLOGFILE=ini-named.log\n");
            try
            {
                // The option's case differs from --nolog, yet no log file is made.
                Cli.RunExe("--NoLog");
                Assert.False(File.Exists(logfile));
                Cli.RunExe();
                Assert.Contains("Error 19: Product license could not be validated", File.ReadAllText(logfile));
            }
            finally { File.Delete(ini); }
            // Without a LOGFILE setting the log goes to the user's application data folder.
            var defaultLog = Helpers.MakeLogFilePath();
            // The default log is deleted first, so the text found afterwards comes from this run.
            File.Delete(defaultLog);
            Cli.RunExe();
            Assert.Contains("Error 19:", File.ReadAllText(defaultLog));
        }

        [Fact]
        public void ExitFileIsEmptyOnSuccessAndHoldsTheErrorOnFailure()
        {
            var ini = Path.Combine(Cli.Dir, "PICkitCommandline.ini");
            var exitfile = Path.Combine(Cli.Dir, "exit.txt");
            File.WriteAllText(ini, "[GENERAL]\nERRORFILE=" + exitfile + "\n");
            // WriteExitFile is private and static, so it is reached by reflection and given a
            // format string and its values.
            var write = Type.GetType("PICkitCommandline.Program, PICkitCommandline")
                .GetMethod("WriteExitFile", BindingFlags.NonPublic | BindingFlags.Static);
            var cwd = Directory.GetCurrentDirectory();
            // The folder is changed as RunExe does, so the program finds the ini written into
            // Cli.Dir.
            Directory.SetCurrentDirectory(Cli.Dir);
            try
            {
                write.Invoke(null, new object[] { "", new string[0] });
                Assert.Equal("", File.ReadAllText(exitfile));
                // The values fill the placeholders, so the file holds exactly the formatted line,
                // with nothing added.
                write.Invoke(null, new object[] { "{0} (1): {1}", new[] { "mono", "No PICkit found" } });
                Assert.Equal("mono (1): No PICkit found", File.ReadAllText(exitfile));
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                File.Delete(ini);
            }
        }
    }
}
