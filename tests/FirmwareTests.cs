/*
 * Exercises the PICkit 2 firmware flash on a simulated tool. Each test writes or breaks the image
 * file the flasher reads from the current folder, then flashes through the command line or the
 * flasher itself. Each checks the tool's status afterwards with an "-i" query. Image must run
 * before any flash that should succeed, because it both writes the file and makes its folder
 * current. A failed flash leaves the tool still Ready when there is no file, or in bootloader mode
 * when the file is bad. A later good flash brings it back to Ready.
 */
using System.IO;
using System.Linq;
using infinity.helpers;
using infinity.helpers.Logging;
using PKCore;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Issue 8: flashing a PICkit 2's firmware through its bootloader, with a small image made
    /// here (the real one is not shipped), read as PK2V023200.hex from the current folder.
    /// </summary>
    public class FirmwareTests
    {
        static void Image(Sim sim)
        {
            // Forty values placed from address 0x2000: 0, 0x0101, 0x0202 and so on, each repeating
            // its index in both bytes.
            sim.Hex("PK2V023200.hex", (0x2000, Enumerable.Range(0, 40).Select(i => i * 0x0101).ToArray()));
            // The flasher looks for the image in the current folder, so the simulator's folder is
            // made current.
            Directory.SetCurrentDirectory(sim.Dir);
        }

        [Fact]
        public void FlashesThePicKit2WhichIsReadyAfterwards()
        {
            using (var sim = new Sim())
            {
                Image(sim);
                var (code, output) = sim.Run("--firmware");
                Assert.Equal(EExitCode.Success, code);
                Assert.Contains("Downloading PICkit 2 Operating System", output);
                Assert.Contains("Verifying PICkit 2 Operating System", output);
                Assert.Contains("Status is: Ready", sim.Ok("-i"));
            }
        }

        [Fact]
        public void MissingImageFailsAndLeavesTheToolReady()
        {
            using (var sim = new Sim())
            {
                Directory.SetCurrentDirectory(sim.Dir);
                var (code, output) = sim.Run("--firmware");
                Assert.NotEqual(EExitCode.Success, code);
                Assert.Contains("Could not find file", output);
                Assert.Contains("PK2V023200.hex", output);
                Assert.Contains("Status is: Ready", sim.Ok("-i"));
            }
        }

        [Fact]
        public void ToolLeftInBootloaderModeNeedsTheFirmware()
        {
            using (var sim = new Sim())
            {
                // The record holds characters that are not hex, so the flash fails after the tool
                // has entered its bootloader, as the status check below shows.
                File.WriteAllText(sim.In("PK2V023200.hex"), ":10200000ZZ0102030405060708090A0B0C0D0E0F00\n");
                Directory.SetCurrentDirectory(sim.Dir);
                Assert.NotEqual(EExitCode.Success, sim.Run("--firmware").code);
                // Job gives back the exit code along with the output, which is needed because this
                // query itself reports FirmwareError.
                var (code, output) = sim.Job("-i");
                Assert.Equal(EExitCode.FirmwareError, code);
                Assert.Contains("Status is: Bootloader mode", output);
                Assert.Contains("Reflash the device using the --firmware option.", output);
                Image(sim);
                Assert.Equal(EExitCode.Success, sim.Run("--firmware").code);
                Assert.Contains("Status is: Ready", sim.Ok("-i"));
            }
        }

        [Fact]
        public void FlashPKFirmwareHandsPicKit2sToTheFlasherAndRefusesOthers()
        {
            using (var sim = new Sim())
            {
                var pk = new PK(new Logger());
                // The exit code is NotImplemented, not a missing-file error, so a PICkit 3 is
                // refused before any image is looked for.
                var e = Assert.Throws<ExitException>(() => pk.FlashPKFirmware(PK.PICkitVersions.PK3));
                Assert.Equal(EExitCode.NotImplemented, e.exitCode);
                Image(sim);
                pk.FlashPKFirmware(PK.PICkitVersions.PK2);
                Assert.Equal(PK.PICkitStatus.ready, pk.Tool.status);
                // Releases the tool the direct call connected to before the simulator is disposed.
                pk.DisconnectTool();
            }
        }
    }
}
