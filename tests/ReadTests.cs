/*
 * Runs read jobs against a simulated programmer and chip, usually after WriteKnown has loaded
 * known data, and checks the printed or exported memory. Each fact builds its own Sim in a using
 * block, so it is disposed at the end. Ok returns a job's output text, and Job returns the exit
 * code together with the output. Exported hex files are parsed back record by record, which checks
 * both their format and their content.
 */
using System;
using System.IO;
using System.Linq;
using infinity.helpers;
using Xunit;

namespace Tests
{
    /// <summary>Issue 6: reading the chip to the console or a hex file, after writing known data.</summary>
    public class ReadTests
    {
        [Fact]
        public void ReadsAllOfProgramMemoryWithOsccalInTheLastWord()
        {
            using (var sim = new Sim("PIC12F675"))
            {
                sim.WriteKnown();
                // Program memory prints as one line that starts with the first known word, and
                // Single fails if that line is missing or repeated.
                var line = sim.Ok("-gP").Split('\n').Single(l => l.StartsWith("2801 "));
                var words = line.Trim().Split(' ');
                // 0x400 words means the whole memory is on that one line, and its last word, 3448,
                // is the OSCCAL location.
                Assert.Equal(0x400, words.Length);
                Assert.Equal("2801 3FA5 0123 1555 3FFF", string.Join(" ", words.Take(5)));
                Assert.Equal("3448", words.Last());
            }
        }

        [Fact]
        public void ReadsWholeWordsOfAFamilyWiderThan16Bits()
        {
            using (var sim = new Sim("PIC18F25J10", vdd: "3.3"))
            {
                // The PIC18F J family made 24 bits wide: blank value 0xFFFFFF, 3 bytes a location.
                var wide = sim.DeviceFileWith("PIC18F J", 10, 0xFF, 0xFF, 0xFF, 0, 3);
                // The leading newline anchors the match at the start of a line, and each blank
                // 24-bit location prints as six hex digits.
                Assert.Contains("\nFFFFFF FFFFFF FFFFFF ", sim.Ok("-b", wide, "-gP"));
            }
        }

        [Fact]
        public void ReadsEeprom()
        {
            using (var sim = new Sim())
            {
                sim.WriteKnown();
                Assert.Contains("\n11 22 33 FF FF", sim.Ok("-gE"));
            }
        }

        [Fact]
        public void EepromOnAPartWithoutItIsSkippedOrRefused()
        {
            using (var sim = new Sim("PIC16F716"))
            {
                // When program memory is also requested, the missing EEPROM is reported and
                // skipped. Asking for EEPROM alone, in lower case here, is refused.
                Assert.Contains("Not reading EEPROM because there isn't one.", sim.Ok("-gPE"));
                var (code, output) = sim.Job("-ge");
                Assert.Equal(EExitCode.NotPossible, code);
                Assert.Contains("Attempt to read only EEPROM when there is no EEPROM to read", output);
            }
        }

        [Theory]
        [InlineData("PIC12F675", "OSCCAL = 3448", "BANDGAP = 1000", "ConfigWords = 11F1")]
        [InlineData("PIC16F84A", "(No OSCCAL on this chip)", "(No BANDGAP on this chip)", "ConfigWords = 3FF1")]
        public void ReadsConfigWordsWithOsccalAndBandGap(string part, string osccal, string bandgap, string config)
        {
            using (var sim = new Sim(part))
            {
                sim.WriteKnown();
                var output = sim.Ok("-gC");
                Assert.Contains(osccal, output);
                Assert.Contains(bandgap, output);
                Assert.Contains(config, output);
            }
        }

        [Fact]
        public void ReadsUserIDs()
        {
            using (var sim = new Sim())
            {
                sim.WriteKnown();
                Assert.Contains("UserIDs = 0x0001 0x0002 0x0003 0x0004", sim.Ok("-gS"));
            }
        }

        [Fact]
        public void ReadsEverythingToAHexFile()
        {
            using (var sim = new Sim())
            {
                sim.WriteKnown();
                var lines = sim.Export("PECS").Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                // Each line is rebuilt by Sim.Record from its parsed count, address, type and
                // data, so a bad checksum or a bad layout makes the two strings differ.
                Assert.All(lines, l => Assert.Equal(Sim.Record(Convert.ToInt32(l.Substring(3, 4), 16), Convert.ToInt32(l.Substring(7, 2), 16),
                    Enumerable.Range(0, Convert.ToInt32(l.Substring(1, 2), 16)).Select(i => Convert.ToByte(l.Substring(9 + 2 * i, 2), 16)).ToArray()), l));
                // This is the extended linear address record for 0: count 02, type 04, data 0000.
                // The sum 02+04 = 06 has the two's complement FA, which is the checksum.
                Assert.Equal(":020000040000FA", lines.First());
                // Words are stored low byte first, so 2801 is written as 01 28 and 3FA5 as A5 3F.
                Assert.StartsWith(":100000000128A53F23015515FF3F", lines[1]);
                // 0x800 bytes is 0x400 words at two bytes each, which fills 128 full 16-byte
                // records below address 0800.
                Assert.Equal(0x800 / 16, lines.Count(l => l.StartsWith(":10") && l.Substring(3, 4).CompareTo("0800") < 0));
                // Each EEPROM byte takes a whole word in the file, with the data byte first and 00
                // above it.
                Assert.Contains(lines, l => l.StartsWith(":10420000110022003300FF00"));
                // This is config word 3FF1 as the bytes F1 3F. The sum 02+40+0E+F1+3F is 0x180,
                // whose low byte 80 is its own two's complement.
                Assert.Contains(":02400E00F13F80", lines);
                Assert.Contains(lines, l => l.StartsWith(":08400000010002000300040"));
                Assert.Equal(":00000001FF", lines.Last());
            }
        }

        [Fact]
        public void BadOperandLetterIsASyntaxError()
        {
            using (var sim = new Sim())
            {
                var (code, output) = sim.Job("-gPX");
                Assert.Equal(EExitCode.ArgumentError, code);
                Assert.Contains("X is not a valid operand for -g", output);
            }
        }

        [Fact]
        public void ConfigWordsInProgramMemoryAreExportedOnlyWithIt()
        {
            using (var sim = new Sim("PIC18F25J10", vdd: "3.3"))
            {
                // Only program memory and config words are written here, and -gC still prints the
                // config words.
                sim.WriteKnown("pc");
                Assert.Contains("ConfigWords = F4E1 FDC7 F8FF F1FF", sim.Ok("-gC"));
                // Exporting config words alone to a file is refused, because on this part they sit
                // inside program memory.
                var (code, output) = sim.Job("-f", sim.In("c.hex"), "-gC");
                Assert.Equal(EExitCode.NotSupported, code);
                Assert.Contains("Cannot export config words by themselves", output);
                var hex = sim.Export("PC");
                Assert.Contains(":1000000012345678FFFF", hex);
                // The config words fill the last 8 bytes of the record at 7FF0, each low byte
                // first, so F4E1 appears as E1F4.
                Assert.Contains(":107FF000FFFFFFFFFFFFFFFFE1F4C7FDFFF8FFF109", hex);
            }
        }
    }
}
