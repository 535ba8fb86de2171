using System.IO;
using System.Linq;
using System.Text;
using infinity.helpers;
using Xunit;

namespace Tests
{
    /// <summary>Issue 5: the shipped device file, device lists, -b, and part lookup and detection.</summary>
    public class DeviceFileTests
    {
        [Fact]
        public void DeviceListIsAPaddedTableWithSupportedPartsStarred()
        {
            using (var sim = new Sim())
            {
                var (code, output) = sim.Run("--devicelist");
                Assert.Equal(EExitCode.Success, code);
                // Only the lines that start with PIC are part rows; the shipped file gives six.
                var rows = output.Split('\n').Where(l => l.StartsWith("PIC")).ToArray();
                Assert.Equal(6, rows.Length);
                // Every row has the same length once the trailing carriage return is trimmed, so
                // each column is padded to a common width.
                Assert.Single(rows.Select(r => r.TrimEnd('\r').Length).Distinct());
                // A row gives name, family and device ID, and a star marks the parts found
                // supported.
                Assert.Matches(@"^PIC16F84A +Midrange +0x00000560 +\*", rows[0]);
                // PIC12F508 has device ID zero and no star, so its row ends in padding only.
                Assert.Matches(@"^PIC12F508 +Baseline +0x00000000 +$", rows[3].TrimEnd('\r'));
            }
        }

        [Fact]
        public void DeviceListCsvQuotesEachField()
        {
            using (var sim = new Sim())
            {
                var output = sim.Run("--devicelist-csv").output;
                // Each field is quoted, the fourth is 1 or 0 alongside the star or a blank, and
                // the next row follows a bare newline.
                Assert.Contains("\"PIC16F84A\",\"Midrange\",\"0x00000560\",\"1\",\"*\"\n\"PIC16F716\"", output);
                Assert.Contains("\"PIC12F508\",\"Baseline\",\"0x00000000\",\"0\",\" \"", output);
            }
        }

        [Fact]
        public void DashBReadsAnotherDeviceFileAndAMissingOneFails()
        {
            using (var sim = new Sim())
            {
                // The two names are the same length, so the copy keeps the size and layout of the
                // shipped file.
                var data = Encoding.ASCII.GetString(File.ReadAllBytes(Path.Combine(Cli.Dir, "PKPlusDeviceFile.dat")));
                var other = sim.In("other.dat");
                File.WriteAllBytes(other, Encoding.ASCII.GetBytes(data.Replace("PIC16F716", "PIC16F717")));
                var output = sim.Run("-b", other, "--devicelist").output;
                Assert.Contains($"Using data file \"{other}\"", output);
                Assert.Contains("PIC16F717 ", output);
                Assert.DoesNotContain("PIC16F716", output);

                // A missing -b file ends in FileNotFoundError, and the output carries the
                // exception's "Could not find file" text.
                var (code, missing) = sim.Run("-b", sim.In("none.dat"), "--devicelist");
                Assert.Equal(EExitCode.FileNotFoundError, code);
                Assert.Contains("Could not find file", missing);
            }
        }

        [Fact]
        public void PartNotInTheFileIsNotFound()
        {
            using (var sim = new Sim())
            {
                var (code, output) = sim.Run("-p", "PIC99X1", "-i");
                Assert.Equal(EExitCode.PartNotFound, code);
                Assert.Contains("Did not find a PIC99X1", output);
            }
        }

        [Fact]
        public void QueryIdsPrintsDeviceIdAndRevision()
        {
            using (var sim = new Sim())
            {
                // Ok puts -p and the Sim's default part, PIC16F84A, in front of -i.
                var output = sim.Ok("-i");
                Assert.Contains("Found PIC16F84A (family 2)", output);
                Assert.Contains("DeviceID = 0x00000560", output);
                Assert.Contains("Revision = 0x00000003", output);
            }
        }

        [Fact]
        public void PartNamesGetThePicPrefixInAnyCase()
        {
            // Lower case and no PIC prefix still find PIC16F84A.
            using (var sim = new Sim())
                Assert.Equal(EExitCode.Success, sim.Run("-p", "16f84a", "-i").code);
        }

        [Fact]
        public void AnotherChipAttachedIsNotThePart()
        {
            // The attached chip reports the ID of PIC16F716, which does not match the requested
            // part.
            using (var sim = new Sim("PIC16F716"))
                Assert.Equal(EExitCode.PartNotFound, sim.Run("-p", "PIC16F84A", "-i").code);
        }

        [Fact]
        public void PartWithoutDeviceIdIsTakenOnFaith()
        {
            // PIC12F508 lists device ID zero, so it cannot be detected; the job still succeeds,
            // with a warning.
            using (var sim = new Sim("PIC12F508"))
                Assert.Contains("Cannot auto-detect a PIC12F508. Will take it on faith.", sim.Ok("-i"));
        }
    }
}
