using System.IO;
using infinity.helpers;
using infinity.helpers.Logging;
using Xunit;

namespace Tests
{
    public class CommandLineTests
    {
        static (EExitCode code, string output) Run(params string[] args)
        {
            var log = new Logger();
            var text = new StringWriter();
            log.AttachOutput(text, l => true);
            var (code, _, _) = new PKCommand.Program(log).Main(args);
            return (code, text.ToString());
        }

        [Fact]
        public void BadOptionIsASyntaxError()
        {
            var (code, output) = Run("--no-such-option");
            Assert.Equal(EExitCode.ArgumentError, code);
        }
    }
}
