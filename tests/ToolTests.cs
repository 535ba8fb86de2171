/*
 * Checks how programmers are listed and picked by type or name, and how target power is applied
 * and left on exit. The tools are given to Sim as type:name pairs, and further environment values
 * are set through Set. Most facts run a job and read its exit code and text.
 * ScanLooksOnlyForTheSupportedTools drives the static ToolCache instead, whose SupportedTools
 * value is shared by every later scan. PowerOnAtAVoltageOffAndMclrOnExit opens the tool directly
 * after a job to read its state.
 */
using System.Linq;
using infinity.helpers;
using infinity.helpers.Logging;
using PKCore;
using Xunit;

namespace Tests
{
    /// <summary>Issue 4: programmers found, chosen and powered, on the stand-in of stubs/.</summary>
    public class ToolTests
    {
        [Fact]
        public void ListsTwoConnectedProgrammers()
        {
            using (var sim = new Sim(tools: "PK2:SIM1,PK3:SIM2"))
            {
                // -j only lists the tools: each attached one is reported with its name and state,
                // then they are counted.
                var (code, output) = sim.Run("-j");
                Assert.Equal(EExitCode.Success, code);
                Assert.Contains("Found PK2 \"SIM1\" (Ready)", output);
                Assert.Contains("Found PK3 \"SIM2\" (Ready)", output);
                Assert.Contains("Found 2 device(s).", output);
            }
        }

        // The PIC18F J family has no 13 V VPP, which a PICkit 3 cannot yet encode.
        [Theory]
        [InlineData("-2", "Connected to PICkit 2 <SIM1>")]
        [InlineData("-3", "Connected to PICkit 3 <SIM2>")]
        [InlineData("-+", "Connected to PK+ <SIM3>")]
        public void ConnectsByToolType(string flag, string connected)
        {
            using (var sim = new Sim("PIC18F25J10", "PK2:SIM1,PK3:SIM2,PKPLUS:SIM3", "3.3"))
            {
                // These set the vendor and product strings that the third tool reports.
                sim.Set("PKSIM_PLUS_VENDOR", "Northwind Instruments");
                sim.Set("PKSIM_PLUS_PRODUCT", "PICKitPlus PK+ Programming Tool");
                var output = sim.Ok(flag, "-i");
                Assert.Contains(connected, output);
                // The device ID must be the same whichever tool type is used, so the part is read
                // the same way through each one.
                Assert.Contains("DeviceID = 0x00001C20", output);
            }
        }

        [Fact]
        public void ConnectsByNameOnlyToThatTool()
        {
            using (var sim = new Sim(tools: "PK2:SIM1,PK2:SIM2"))
            {
                // The name is matched without regard to case, so sim2 connects to SIM2 rather than
                // to the first tool.
                Assert.Contains("Connected to PICkit 2 <SIM2>", sim.Ok("-n", "sim2", "-i"));
                var (code, output) = sim.Job("-n", "SIM3", "-i");
                Assert.Equal(EExitCode.ToolNotFound, code);
                Assert.Contains("No PICkit found with the requested name", output);
            }
        }

        [Fact]
        public void ScanLooksOnlyForTheSupportedTools()
        {
            using (var sim = new Sim())
            {
                // SupportedTools is static, so the finally puts it back for later tests even when
                // an assertion fails.
                ToolCache.SupportedTools = ToolCache.ESupportedTools.MChipPoB;
                try
                {
                    ToolCache.Scan();
                    Assert.Empty(ToolCache.Tools.OfType<PKTool>());
                }
                finally { ToolCache.SupportedTools = ToolCache.ESupportedTools.Pickit; }
                // Scanning again with the restored setting finds the single tool this Sim
                // attached, and Clear then empties the shared cache.
                ToolCache.Scan();
                Assert.Single(ToolCache.Tools.OfType<PKTool>());
                ToolCache.Clear();
            }
        }

        [Fact]
        public void NoToolAttachedCannotConnect()
        {
            using (var sim = new Sim(tools: null))
            {
                var (code, output) = sim.Job("-i");
                Assert.Equal(EExitCode.ToolNotFound, code);
                Assert.Contains("Error 4: No PICkit found", output);
            }
        }

        [Fact]
        public void TargetAnswersOnlyWhenPoweredByTheToolOrItself()
        {
            // With no VDD given the target is unpowered, so identifying the part fails. It
            // succeeds once -w powers the target from the tool or PKSIM_TARGET_VDD makes it
            // self-powered.
            using (var sim = new Sim(vdd: null))
            {
                var (code, output) = sim.Job("-i");
                Assert.Equal(EExitCode.PartNotFound, code);
                Assert.Contains("Did not find a PIC16F84A. Check that you have power.", output);
                Assert.Contains("Target is not self-powered", sim.Ok("-w", "-i"));
                sim.Set("PKSIM_TARGET_VDD", "3.3");
                Assert.Contains("Target is already powered", sim.Ok("-i"));
            }
        }

        [Fact]
        public void PowerOnAtAVoltageOffAndMclrOnExit()
        {
            using (var sim = new Sim(vdd: null))
            {
                // -z v leaves VDD on after the job, so ToolState still reads about 3.3 V. -z m
                // keeps MCLR held instead, which shows as VPP_GND_ON with VDD at 0.
                Assert.Equal(EExitCode.Success, sim.Run("-w", "-a", "3.3", "-z", "v").code);
                var (status, vdd) = ToolState();
                Assert.True(status.HasFlag(PK.PKStatusBits.VDD_ON));
                // The voltage is compared to one decimal place, since a measured value need not be
                // exact.
                Assert.Equal(3.3m, vdd, 1);
                Assert.Equal(EExitCode.Success, sim.Run("-k", "-z", "m").code);
                (status, vdd) = ToolState();
                Assert.False(status.HasFlag(PK.PKStatusBits.VDD_ON));
                Assert.True(status.HasFlag(PK.PKStatusBits.VPP_GND_ON));
                Assert.Equal(0m, vdd);
            }
        }

        /// <summary>The status bits and VDD of the first PICkit 2, read after a job.</summary>
        static (PK.PKStatusBits, decimal) ToolState()
        {
            // Opens the first tool of that type outside any job, and the finally disconnects it so
            // the next job can open it again.
            var pk = new PK(new Logger());
            pk.OpenTool(PK.PICkitVersions.PK2);
            try
            {
                var status = PK.ReadPkStatus(pk.Tool).Value;
                // The voltages must be read before config.vdd holds the current value.
                pk.ReadPICkitVoltages();
                return (status, pk.config.vdd);
            }
            finally { pk.DisconnectTool(); }
        }
    }
}
