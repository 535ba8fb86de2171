/*
 * Exercises programming, erasing, verifying and blank checking on the simulated chip. Each job
 * runs through Sim, and the chip is read back with -g or Export. Hex inputs come from KnownHex,
 * which adds extra words to the known image, or from Hex, which holds only the words given.
 * Addresses in both are hex-file byte addresses, so they are twice the word address. Most facts
 * follow the same order: put known data on the chip, run the job under test, then read back and
 * compare, checking failures by exit code and message.
 */
using infinity.helpers;
using Xunit;

namespace Tests
{
    /// <summary>Issue 7: programming, erasing, verifying and blank checking the simulated chip.</summary>
    public class WriteTests
    {
        [Fact]
        public void ProgramsFromAHexFileAndReadsBackTheSameWords()
        {
            using (var sim = new Sim())
            {
                // WriteKnown with pec writes program memory, EEPROM and config but not user IDs,
                // so the IDs read back blank as 3FFF below.
                var written = sim.WriteKnown("pec");
                Assert.Contains("Writing program memory", written);
                Assert.Contains("Verifying minimal program memory", written);
                var output = sim.Ok("-gPECS");
                Assert.Contains("\n2801 3FA5 0123 1555 3FFF", output);
                Assert.Contains("\n11 22 33 FF", output);
                Assert.Contains("ConfigWords = 3FF1", output);
                Assert.Contains("UserIDs = 0x3FFF 0x3FFF 0x3FFF 0x3FFF", output);
            }
        }

        [Fact]
        public void VerifiesAgainstTheSameFileAndNamesTheMemoryThatDiffers()
        {
            using (var sim = new Sim())
            {
                sim.WriteKnown();
                // Verifying against the same image passes for each memory named by p, e and c.
                var pass = sim.Ok("-f", sim.KnownHex("known.hex"), "-vpec");
                Assert.Contains("Program memory: pass", pass);
                Assert.Contains("EEPROM memory: pass", pass);
                Assert.Contains("Configwords: pass", pass);
                // Only the second word differs, 3FA6 against 3FA5, so the first failing address is
                // 0x000001 while the config word still matches.
                var other = sim.Hex("other.hex", (0, new[] { 0x2801, 0x3FA6 }), (0x400E, new[] { 0x3FF1 }));
                var (code, output) = sim.Job("-f", other, "-vpc");
                Assert.Equal(EExitCode.VerificationFailed, code);
                Assert.Contains("Program memory: Verification of program memory failed at address 0x000001", output);
                Assert.Contains("Configwords: pass", output);
                // The last used word opens a read chunk.
                (code, output) = sim.Job("-f", sim.KnownHex("last.hex", (0x80, new[] { 0x1234 })), "-vp");
                Assert.Equal(EExitCode.VerificationFailed, code);
                Assert.Contains("Verification of program memory failed at address 0x000040", output);
            }
        }

        [Fact]
        public void TurboVerifyReadsEverySliceHoldingData()
        {
            using (var sim = new Sim("PIC16F1509"))
            {
                // The stand-in's chip keeps only 64 words, so the word at 0x41, in a 64-word slice
                // with blank words, is not written.
                sim.DeviceFileWith("PIC16F1509", 6, 0x40, 0, 0, 0);
                // Byte address 0x82 is word 0x41, the second word of the 64-word slice that starts
                // at 0x40.
                var (code, output) = sim.Job("-f", sim.KnownHex("k.hex", (0x82, new[] { 0x1234 })), "-mpc");
                Assert.Equal(EExitCode.VerificationFailed, code);
                Assert.Contains("Verification of program memory failed at address 0x000041", output);
            }
        }

        [Fact]
        public void NoVerifyWritesWithoutVerifying()
        {
            using (var sim = new Sim())
            {
                // The write still happens with --no-verify, as the read-back below shows.
                var output = sim.Ok("-f", sim.KnownHex("known.hex"), "-mpec", "--no-verify");
                Assert.DoesNotContain("Verifying minimal program memory", output);
                Assert.Contains("\n2801 3FA5 0123 1555", sim.Ok("-gP"));
            }
        }

        // OSCCAL and band gap (12F675), config words in program memory (18F25J10), baseline.
        [Theory]
        [InlineData("PIC16F84A")]
        [InlineData("PIC12F675")]
        [InlineData("PIC18F25J10")]
        [InlineData("PIC12F508")]
        public void EraseLeavesTheChipBlank(string part)
        {
            // The 3.3 V part is given program memory and config only, while the others also take
            // EEPROM and user IDs.
            using (var sim = new Sim(part, vdd: part == "PIC18F25J10" ? "3.3" : "5"))
            {
                sim.WriteKnown(part == "PIC18F25J10" ? "pc" : "pecs");
                // Each part listed must pass a blank check after the erase.
                Assert.Contains("Erasing part...done", sim.Ok("-e"));
                Assert.Contains("Device is empty.", sim.Ok("-c"));
            }
        }

        [Fact]
        public void BlankCheckOfAProgrammedChipFails()
        {
            using (var sim = new Sim())
            {
                sim.WriteKnown();
                var (code, output) = sim.Job("-c");
                Assert.Equal(EExitCode.BlankCheckFailed, code);
                // Blank check reports the first non-blank address of each memory, which is 0 for
                // both here.
                Assert.Contains("Blank Check failed at program memory address 0x000000", output);
                Assert.Contains("EEPROM is not blank at address 0x0000", output);
            }
        }

        [Fact]
        public void EraseKeepsOsccalAndBandGap()
        {
            using (var sim = new Sim("PIC12F675"))
            {
                sim.WriteKnown();
                sim.Ok("-e");
                var output = sim.Ok("-gC");
                // OSCCAL and BANDGAP keep their values through the erase, while the config word
                // reads 11FF instead of the 11F1 it held after WriteKnown.
                Assert.Contains("OSCCAL = 3448", output);
                Assert.Contains("BANDGAP = 1000", output);
                Assert.Contains("ConfigWords = 11FF", output);
            }
        }

        [Fact]
        public void WritesLiteralConfigWordsOfTheExactCount()
        {
            using (var sim = new Sim("PIC16F1509"))
            {
                // Both config words are given as one string of four hex digits each, and a single
                // word, as below, is refused.
                sim.Ok("-mc", "3FE43FFF");
                Assert.Contains("ConfigWords = 3EE4 3F13", sim.Ok("-gC"));
                var (code, output) = sim.Job("-mc", "3FE4");
                Assert.Equal(EExitCode.ArgumentError, code);
                Assert.Contains("Must specify exactly 2 literal configwords", output);
            }
        }

        [Fact]
        public void ConfigWordsAloneAreRefusedWhereTheirEraseTakesProgramMemory()
        {
            using (var sim = new Sim())
            {
                var (code, output) = sim.Job("-mc", "3FF1");
                Assert.Equal(EExitCode.NotPossible, code);
                Assert.Contains("Cannot write config without erasing (or writing) program memory", output);
            }
        }

        [Fact]
        public void SetsUserIDs()
        {
            using (var sim = new Sim())
            {
                // Sixteen hex digits are split into four 4-digit IDs. 0x000A alone is too short
                // and gives an argument error.
                Assert.Contains("Writing UserIDs", sim.Ok("-ms", "-s", "0x000A000B000C000D"));
                Assert.Contains("UserIDs = 0x000A 0x000B 0x000C 0x000D", sim.Ok("-gS"));
                Assert.Equal(EExitCode.ArgumentError, sim.Job("-ms", "-s", "0x000A").code);
            }
        }

        [Fact]
        public void PreservedUserIDsSurviveAWriteAndAnErase()
        {
            using (var sim = new Sim())
            {
                sim.WriteKnown();
                // The file's user IDs of 9 are ignored because of --preserve-userids, so the IDs
                // from WriteKnown stay at 1 to 4.
                sim.Ok("-f", sim.Hex("other.hex", (0, new[] { 0x0001 }), (0x400E, new[] { 0x3FF1 }), (0x4000, new[] { 9, 9, 9, 9 })), "-mpcs", "--preserve-userids");
                Assert.Contains("UserIDs = 0x0001 0x0002 0x0003 0x0004", sim.Ok("-gS"));
                sim.Ok("-e", "--preserve-userids");
                Assert.Contains("UserIDs = 0x0001 0x0002 0x0003 0x0004", sim.Ok("-gS"));
                // Without the option, the erase blanks the IDs to 3FFF.
                sim.Ok("-e");
                Assert.Contains("UserIDs = 0x3FFF 0x3FFF 0x3FFF 0x3FFF", sim.Ok("-gS"));
            }
        }

        // The 16F1509 reads its HEF/SAF area by turbo (or not, with --no-turbo); the 16F84A has none.
        [Theory]
        [InlineData("PIC16F1509", 0x3FE0, "32", "")]
        [InlineData("PIC16F1509", 0x3FE0, "96", "")]
        [InlineData("PIC16F1509", 0x3F40, "96", "--no-turbo")]
        [InlineData("PIC16F84A", 0x7E0, "32", "")]
        public void ReservedAreaSurvivesAWriteAndAnErase(string part, int addr, string words, string turbo)
        {
            using (var sim = new Sim(part))
            {
                // This is the start of the record that should hold the area: 16 bytes at addr,
                // type 00, then 0x1111 and 0x2222 low byte first as 11 11 22 22.
                var area = $":10{addr:X4}0011112222";
                sim.Ok("-f", sim.KnownHex("area.hex", (addr, new[] { 0x1111, 0x2222 })), "-mpc");
                // The plain image has nothing at addr, so the area is still exported afterwards
                // only if -r preserved it.
                sim.Ok("-f", sim.KnownHex("plain.hex"), "-mpc", "-r", words, turbo);
                Assert.Contains(area, sim.Export());
                sim.Ok("-e", "-r", words, turbo);
                Assert.Contains(area, sim.Export());
                // A plain erase with no reserve must clear the area.
                sim.Ok("-e");
                Assert.DoesNotContain(area, sim.Export());
            }
        }

        [Fact]
        public void ReserveIsWholeHefSafPages()
        {
            using (var sim = new Sim("PIC16F1509"))
            {
                // 33 words is one more than a 32-word page, so it is refused.
                var (code, output) = sim.Job("-e", "-r", "33");
                Assert.Equal(EExitCode.ArgumentError, code);
                Assert.Contains("Amount must be a multiple of 32 words", output);
            }
        }

        [Fact]
        public void OsccalOverrideIsWrittenByEraseAndWriteIfValid()
        {
            using (var sim = new Sim("PIC12F675"))
            {
                // -u sets OSCCAL during an erase and during a write, and 0x1234 is rejected for
                // this part.
                sim.Ok("-e", "-u", "0x3420");
                Assert.Contains("OSCCAL = 3420", sim.Ok("-gC"));
                sim.Ok("-f", sim.KnownHex("known.hex"), "-mpec", "-u", "0x3430");
                Assert.Contains("OSCCAL = 3430", sim.Ok("-gC"));
                var (code, output) = sim.Job("-e", "-u", "0x1234");
                Assert.Equal(EExitCode.ArgumentError, code);
                Assert.Contains("0x1234 is not a valid OSCCAL value for this part", output);
            }
        }

        [Theory]
        [InlineData(null, EExitCode.FileNotFoundError, "Could not find file")]
        [InlineData(":10000000ZZ\n", EExitCode.BadHexFile, "is not an Intel hex record")]
        [InlineData(":0400000001020304F1\n:00000001FF\n", EExitCode.BadHexFile, "has a bad length or checksum")]
        public void MissingOrMalformedHexFileFails(string text, EExitCode expected, string message)
        {
            using (var sim = new Sim())
            {
                // A null text leaves x.hex unwritten, which gives the missing-file case. In the
                // third case 04+01+02+03+04 sums to 0x0E, so the checksum would be F2, not F1.
                if (text != null) System.IO.File.WriteAllText(sim.In("x.hex"), text);
                var (code, output) = sim.Job("-f", sim.In("x.hex"), "-mpec");
                Assert.Equal(expected, code);
                Assert.Contains(message, output);
            }
        }

        [Fact]
        public void WriteWithoutAFileNameFails()
        {
            using (var sim = new Sim())
            {
                // Writing with -m and p needs an input file named by -f.
                var (code, output) = sim.Job("-mp");
                Assert.Equal(EExitCode.ArgumentError, code);
                Assert.Contains("No input filename specified", output);
            }
        }

        [Fact]
        public void WriteNeedsTheEraseVoltage()
        {
            // At 3.3 V the write is refused, since this part needs at least 4.5 V for it.
            using (var sim = new Sim(vdd: "3.3"))
            {
                var (code, output) = sim.Job("-f", sim.KnownHex("known.hex"), "-mpec");
                Assert.Equal(EExitCode.PowerError, code);
                Assert.Contains("would require a VDD of at least 4.5V", output);
            }
        }
    }
}
