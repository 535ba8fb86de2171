using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using infinity.helpers;
using PKCore;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One test's stand-in programmer set-up (stubs/pkstub.c): its tools, target part and target
    /// supply, with its own state file in its own temporary folder. Dispose puts back the
    /// stand-in's settings, the device file name (a -b value stays for the process otherwise) and
    /// the current folder, and deletes the folder.
    /// </summary>
    sealed class Sim : IDisposable
    {
        static readonly string[] Vars = { "PKSIM_TOOLS", "PKSIM_PART", "PKSIM_STATE", "PKSIM_DEVFILE", "PKSIM_TARGET_VDD", "PKSIM_PLUS_VENDOR", "PKSIM_PLUS_PRODUCT" };
        static readonly string DeviceFileName = Common.DeviceFileName;
        readonly Dictionary<string, string> saved = Vars.ToDictionary(v => v, Environment.GetEnvironmentVariable);
        readonly string cwd = Directory.GetCurrentDirectory();
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "pksim-" + Guid.NewGuid().ToString("N"));
        public readonly string Part;

        /// <param name="vdd">volts of the target's own supply (fast: no power-up waits); null for none</param>
        public Sim(string part = "PIC16F84A", string tools = "PK2:SIM1", string vdd = "5")
        {
            Part = part;
            Directory.CreateDirectory(Dir);
            foreach (var v in Vars) Set(v, null);
            Set("PKSIM_TOOLS", tools);
            Set("PKSIM_PART", part);
            Set("PKSIM_TARGET_VDD", vdd);
            Set("PKSIM_STATE", In("state"));
        }

        public void Set(string name, string value) => Environment.SetEnvironmentVariable(name, value);
        public string In(string name) => Path.Combine(Dir, name);

        public (EExitCode code, string output) Run(params string[] args)
        {
            var (code, output, _) = Cli.Run(args.Where(a => a != "").ToArray());
            return (code, output);
        }

        /// <summary>Runs a job on this part (-p first).</summary>
        public (EExitCode code, string output) Job(params string[] args) => Run(new[] { "-p", Part }.Concat(args).ToArray());

        /// <summary>Runs a job on this part; it must succeed.</summary>
        public string Ok(params string[] args)
        {
            var (code, output) = Job(args);
            Assert.True(code == EExitCode.Success, output);
            return output;
        }

        /// <summary>The chip's memories read to a hex file, as text.</summary>
        public string Export(string memtypes = "P")
        {
            Ok("-f", In("out.hex"), "-g" + memtypes);
            return File.ReadAllText(In("out.hex"));
        }

        /// <summary>
        /// Known data for the part: program words, EEPROM, config words and user IDs (for the
        /// 16F1509 no EEPROM, for the 18F25J10 only program memory and its config words).
        /// </summary>
        public string KnownHex(string name, params (int addr, int[] words)[] more)
        {
            var blocks = Part == "PIC16F1509" ? new[] { (0, new[] { 0x3181, 0x2A05 }), (0x1000E, new[] { 0x3EE4, 0x3F03 }), (0x10000, new[] { 9, 10, 11, 12 }) }
                : Part == "PIC18F25J10" ? new[] { (0, new[] { 0x3412, 0x7856 }), (0x7FF8, new[] { 0xF4E1, 0xFDC7, 0xF8FF, 0xF1FF }) }
                : new[] { (0, new[] { 0x2801, 0x3FA5, 0x0123, 0x1555 }), (0x4200, new[] { 0x11, 0x22, 0x33 }), (0x400E, new[] { 0x3FF1 }), (0x4000, new[] { 1, 2, 3, 4 }) };
            return Hex(name, blocks.Concat(more).ToArray());
        }

        public string WriteKnown(string memtypes = "pecs") => Ok("-f", KnownHex("known.hex"), "-m" + memtypes);

        /// <summary>Writes an Intel hex file of 16-bit words, low byte first, at hex byte addresses.</summary>
        public string Hex(string name, params (int addr, int[] words)[] blocks)
        {
            var lines = new List<string>();
            foreach (var (addr, words) in blocks)
            {
                var bytes = words.SelectMany(w => new[] { (byte)w, (byte)(w >> 8) }).ToArray();
                lines.Add(Record(0, 4, (byte)(addr >> 24), (byte)(addr >> 16)));
                for (int i = 0; i < bytes.Length; i += 16)
                    lines.Add(Record(addr + i, 0, bytes.Skip(i).Take(16).ToArray()));
            }
            lines.Add(":00000001FF");
            File.WriteAllLines(In(name), lines);
            return In(name);
        }

        /// <summary>
        /// A copy of the device file with bytes put at an offset after a family's or part's name,
        /// which the stand-in reads from now on (the program too, given it with -b).
        /// </summary>
        public string DeviceFileWith(string name, int offset, params byte[] bytes)
        {
            var data = File.ReadAllBytes(Path.Combine(Cli.Dir, "PKPlusDeviceFile.dat"));
            bytes.CopyTo(data, Encoding.ASCII.GetString(data).IndexOf(name, StringComparison.Ordinal) + name.Length + offset);
            File.WriteAllBytes(In("dev.dat"), data);
            Set("PKSIM_DEVFILE", In("dev.dat"));
            return In("dev.dat");
        }

        public static string Record(int addr, int type, params byte[] data)
        {
            var b = new[] { (byte)data.Length, (byte)(addr >> 8), (byte)addr, (byte)type }.Concat(data).ToArray();
            return ":" + string.Concat(b.Select(x => x.ToString("X2"))) + ((byte)-b.Sum(x => x)).ToString("X2");
        }

        public void Dispose()
        {
            foreach (var v in saved) Set(v.Key, v.Value);
            Common.DeviceFileName = DeviceFileName;
            Directory.SetCurrentDirectory(cwd);
            Directory.Delete(Dir, true);
        }
    }
}
