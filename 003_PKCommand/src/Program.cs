/*
 * Drives a command-line programmer tool through a shared PK instance and a mutable Options object.
 * Main parses the arguments and answers listing requests, then loads the device file and connects
 * to a tool. PerformActions then applies pending settings and runs the read, write, verify, erase,
 * blank-check and ID actions in order. Option callbacks fill opts and pk while the parser runs,
 * and the actions read those values and clear opts.filename once a file has been used.
 * WithExceptionHandling turns every ExitException into an exit code, and Prepare1_Reinitialise
 * resets both pk and opts before another run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;
using PKCore;
using System.IO;
using infinity.helpers.Logging;
using infinity.helpers;

namespace PKCommand
{
	public partial class Program
	{
        internal const bool StrictInputNumbers = false;

        /// <summary>
        /// Text printed by WithExceptionHandling, after Dedent strips its indentation, only when a
        /// run ends with EExitCode.ArgumentError.
        /// </summary>
        public static readonly string disclaimer = @"Copyright(c) 2018-2020, Alex Sample and Jordan Example. All rights reserved.

			This PICkit(tm) 2 and PICkit(tm) 3 Programmer Software is maintained by Alex Sample and Jordan Example.
			This version supports the latest Microchip 8-bit microcontrollers, and is compatible with Windows XP,
			Windows 7, Windows 8 and Windows 10. This version IS NOT a revision to the the Microchip PK2CMD.EXE application.
			It does, however, have new protocols to support	newer microcontrollers, support for PICkit(tm) 2 and PICkit(tm) 3
			Programmers, improved programming protocols and many new features.
			It is licensed for sole use. You are not permitted to copy, modify or distribute this software.

			To the maximum extent permitted by law, this Software is distributed ""AS IS"" and WITHOUT ANY WARRANTY, INCLUDING
			BUT NOT LIMITED TO ANY IMPLIED WARRANTY OF MERCHANTABILITY, FITNESS FOR PARTICULAR PURPOSE, or NON-INFRINGEMENT.
			IN NO EVENT WILL THE DEVELOPERS BE LIABLE FOR ANY INCIDENTAL, SPECIAL, INDIRECT OR CONSEQUENTIAL DAMAGES OF ANY KIND
			ARISING FROM OR RELATED TO THE USE, MODIFICATION OR DISTRIBUTION OF THIS SOFTWARE OR ITS DERIVATIVES.";

        /// <summary>
        /// Runs just before exit, on both the success path in Main and the error path in
        /// WithExceptionHandling. The -d option may replace the default key wait set in the
        /// constructor.
        /// </summary>
        private Action delayFn;

        /// <summary>
        /// Logger shared with the PK instance, which receives it in the constructor.
        /// </summary>
        public readonly Logger Log;
        /// <summary>
        /// Single programmer session that every action in this class works through. It holds the
        /// connected tool, the found part, the memory buffers and the config words.
        /// </summary>
        public readonly PK pk;
        /// <summary>
        /// Returns true for the log levels that should be shown. It reads opts at call time, so -q
        /// parsed later in the run still takes effect.
        /// </summary>
        public Func<ELogLevel, bool> LogQuietFilter;

        /// <summary>
        /// Returns null when <paramref name="v"/> lies entirely within the current family's user ID mask,
        /// otherwise returns <paramref name="v"/>.
        /// </summary>
        private uint? FilterUserIDs(uint v)
        {
            // The value fits when masking removes no bits. For example, with a mask of 0x3FFF,
            // 0x1234 gives null and is accepted, while 0x4000 is returned and SET-USERIDS rejects
            // it.
            if ((v & pk.CurrentFamily.UserIDMask) == v) return null;
            return v;
        }

        /// <summary>
        /// Required before using any other methods in this class
        /// </summary>
        public Program(Logger log)
        {
            // Log is assigned before PK is built because PK takes the same logger.
            Log = log;

            pk = new PK(Log);
            // The lambda reads opts on every call, so it follows the Options instance that
            // Prepare1_Reinitialise swaps in. Quiet mode drops the Console and Info levels.
            LogQuietFilter = (ELogLevel l) => (opts?.quiet ?? false) ? l.EqualsAny(ELogLevel.Important, ELogLevel.Progress, ELogLevel.Content, ELogLevel.Error, ELogLevel.Warn) : l.EqualsAny(ELogLevel.Important, ELogLevel.Progress, ELogLevel.Content, ELogLevel.Error, ELogLevel.Console, ELogLevel.Info, ELogLevel.Warn);

            // By default the exit pause waits for a key only under a debugger and only when
            // standard input is not StreamReader.Null, so normal runs exit at once.
            delayFn = (() => { if (Debugger.IsAttached && Console.In != StreamReader.Null) { Console.Error.Write(Environment.NewLine + "(press any key)"); Console.ReadKey(true); } });
        }

        /// <summary>
        /// Attempt to connect.
        /// </summary>
        public bool Prepare3_ConnectToTool(PKToolDescriptor? descriptor = null)
        {
            // Dropping any existing connection first means a reconnect never leaves an earlier
            // tool open.
            DisconnectFromTool();
            // An explicit descriptor wins. Without one, the -n name filter picks the tool, and the
            // index defaults to the first match.
            DetectPICKit
                ( descriptor?.version
                , descriptor?.serial ?? opts.pknamefilter
                , descriptor?.index ?? 0
                );
            // The zero status value is treated here as a ready tool. Only then is MCLR set to
            // false, since a tool in any other status is left untouched.
            if (pk.Tool.status == 0)
                pk.SetMCLR(false);

            return pk.Tool.status == 0;
        }

        public void DisconnectFromTool()
        {
            // Safe to call before any tool was opened, because a null Tool is skipped.
            if (pk.Tool != null) pk.DisconnectTool();
        }

        /// <summary>
        /// The speed is controlled by the ICSP clock delay: none when programming fast, otherwise the requested delay, or 4 by default.
        /// </summary>
        private void SetProgrammingSpeed()
        {
            // For example, with no options the delay is 0. With --slow alone it is 4, and with
            // --icsp-delay 10 it is 10, because that option also clears FastProgramming.
            pk.SetProgrammingSpeed(pk.FastProgramming ? (byte)0 : opts.icsp_delay_us ?? (byte)4);
        }

        public void PerformActions(IEnumerable<string> cmdlineargs)
        {
            // Builds a fresh parser, so option callbacks run again against the current opts and
            // pk.
            PerformActions(CreateParser().ParseCommandLine(cmdlineargs));
        }

        /// <summary>
        /// Applies the pending settings (-a, -u, -r, --preserve-userids, -s), then runs the pending
        /// actions in command-line order, --firmware first.
        /// </summary>
        public void PerformActions(ParsedArgs parsedArgs)
        {
            // The settings loops below only read the queue. The while loop at the end dequeues
            // every item that is still pending.
            var pending = parsedArgs.PendingArgs();

            // Each occurrence is applied in turn, so the last -a wins. A value that ToDecimal
            // cannot parse stops the run with ArgumentError.
            foreach (var arg in pending.Get("VOLTAGE"))
                pk.config.vddoverride = arg.value.ToDecimal() ?? throw new ExitException(EExitCode.ArgumentError, $"{arg.value} is not a valid value for {arg.match}");
            // The byte count must parse as a ushort, from 0 to 65535.
            foreach (var arg in pending.Get("RESERVE"))
                opts.reservebytes = ushort.TryParse(arg.value, out var reserve) ? reserve : throw new ExitException(EExitCode.ArgumentError, $"{arg.value} is not a valid value for {arg.match}");
            if (pending.Includes("PRESERVE-USERIDS"))
                opts.preserveUserIDs = true;
            // An OSCCAL value is one hex word with a 0x prefix. It can only be checked against a
            // real part, so this step needs a ready tool and a found part before any action runs.
            foreach (var arg in pending.Get("OSCCAL"))
            {
                var osccal = ParseHexArg(arg, 1, EWordSize.Word2)[0];
                ValidatePICkitStatus();
                EnsureTargetPartFound();
                if (!pk.IsInputOSCCALValid(osccal))
                    throw new ExitException(EExitCode.ArgumentError, $"{arg.value} is not a valid OSCCAL value for this part");
                opts.osccal_override = osccal;
            }
            foreach (var arg in pending.Get("SET-USERIDS"))
            {
                ValidatePICkitStatus();
                EnsureTargetPartFound();
                // The number and width of the words come from the found part and its family. A
                // value such as 0x12345678 for two 2-byte words therefore gives [0x1234, 0x5678].
                var ids = ParseHexArg(arg, pk.CurrentPart.UserIDWords, pk.CurrentFamily.UserIDWordLength);
                // Every ID must fit the family's user ID mask, or the whole option is rejected.
                if (ids.Any(id => FilterUserIDs(id) != null))
                    throw new ExitException(EExitCode.ArgumentError, $"{arg.value} does not fit the UserIDs of this part");
                opts.UserIDsOverride = ids;
            }

            // Firmware is flashed before any other action. The status is then checked again so
            // ValidatePICkitStatus judges the new firmware.
            if (pending.Includes("FIRMWARE"))
            {
                pk.DownloadNewFirmwarePK2();
                pk.Tool.status = pk.CheckFirmware();
            }

            // Actions run strictly in command-line order. For example, "-f a.hex -m P -f b.hex -v
            // P" programs from a.hex and verifies against b.hex, because each use of the filename
            // clears it.
            while (pending.Count > 0)
            {
                var arg = pending.Dequeue();
                // Names without a case here are settings handled elsewhere and are dropped without
                // effect.
                switch (arg.syntax.name)
                {
                    case "FILENAME":
                        // The filename stays set only until the next read, write or verify that
                        // uses it.
                        opts.filename = arg.value;
                        break;
                    case "READ":
                        ValidatePICkitStatus();
                        DoRead(arg.ParseCmdLineCharEnum<PK.EOpMemTypes>(arg.value.ToCharArray()));
                        break;
                    case "WRITE":
                        // Letters in the value map to EOpMemTypes flags through
                        // ParseCmdLineCharEnum.
                        var memtypes = arg.ParseCmdLineCharEnum<PK.EOpMemTypes>(arg.value.ToCharArray());
                        // Literal config words follow the WRITE item as a separate argument.
                        var operand = pending.Count > 0 && pending.Peek().type == ArgType.Literal ? pending.Dequeue().value : null;
                        ValidatePICkitStatus();
                        // Verification after writing happens unless --no-verify was given.
                        DoWrite(memtypes, !opts.noverify, operand);
                        break;
                    case "VERIFY":
                        ValidatePICkitStatus();
                        DoVerify(arg.ParseCmdLineCharEnum<PK.EOpMemTypes>(arg.value.ToCharArray()));
                        break;
                    case "ERASE":
                        DoEraseAction();
                        break;
                    case "BLANKCHECK":
                        ValidatePICkitStatus();
                        DoBlankCheck();
                        break;
                    case "IDS":
                        ValidatePICkitStatus();
                        EnsureTargetPartFound();
                        // Both IDs are printed as eight hex digits.
                        Log.ContentLn("DeviceID = 0x{0:X8}", pk.CurrentPartDevID);
                        Log.ContentLn("Revision = 0x{0:X8}", pk.CurrentPartRev);
                        break;
                    // Power is cut without checking the tool status.
                    case "KILLPOWER":
                        pk.CutPower();
                        break;
                }
            }
        }

        /// <summary>
        /// ParseHexUInts for an option's value, with a parse error reported against the option.
        /// </summary>
        private static uint[] ParseHexArg(ParsedArg arg, byte wordcount, EWordSize wordsize)
        {
            try
            {
                // Only ParseError and FormatException are rewrapped. Any other exception passes
                // through unchanged.
                return ParseHexUInts(arg.value, wordcount, wordsize);
            }
            catch (Exception e) when (e is ParseError || e is FormatException)
            {
                throw new ExitException(EExitCode.ArgumentError, $"{arg.value} is not a valid value for {arg.match}");
            }
        }
        /// <summary>
        /// Erases the whole part while keeping the optional reserved tail of program memory and the
        /// user IDs. It captures them before the erase, then writes them back with one DeviceWrite.
        /// </summary>
        private void DoEraseAction()
        {
            ValidatePICkitStatus();
            EnsureTargetPartFound();

            // AllOpMemTypes always includes Program here, so a -r setting always preserves the
            // reserved area during an erase.
            var reservedProgMemBytes = MaybePreserveReservedProgMemArea(PK.AllOpMemTypes);
            var userids = MaybePreserveUserIDs();

            // The buffers are reset after the preserved data was read out and before anything is
            // put back into them.
            pk.InitBuffers(null);

            if (opts.osccal_override is uint osccal_override)
                pk.OSCCAL_Override = osccal_override;

            Log.Important("Erasing part...");
            // Passes the OSCCAL override flag only when -u supplied a value, which was stored on
            // pk above.
            pk.EraseDeviceAll(opts.osccal_override is not null ? PK.EOverrides.OSCCAL : 0);

            if (reservedProgMemBytes is not null || userids is not null)
                Log.Important("restoring reserved areas...");

            // Collects just the areas that were preserved, so the restore write touches nothing
            // else.
            PK.EOpMemTypes restore_areas = 0;
            if (reservedProgMemBytes is uint[] a)
            {
                pk.SetReservedProgramMemoryBytes(a);
                restore_areas |= PK.EOpMemTypes.Program;
            }
            if (userids is uint[] b)
            {
                pk.UserIDs = b;
                restore_areas |= PK.EOpMemTypes.UserIDs;
            }

            if (reservedProgMemBytes is not null || userids is not null)
                WithPKEvents(PK.EFeedbackTypes.Progress, null, () =>
                {
                    // The restore write runs with Erase set, and adds Verify unless --no-verify
                    // was given. It shows only dots, because only Progress feedback is forwarded.
                    pk.DeviceWrite
                      ( restore_areas
                      , 0
                      , !opts.noverify ? PK.EDeviceWriteFlags.Erase | PK.EDeviceWriteFlags.Verify : PK.EDeviceWriteFlags.Erase
                      , PK.EVerbosity.EllipsesOnly
                      );
                });

            Log.ImportantLn("done");
        }

        /// <summary>
        /// Each flag acts on its own. Main passes false for disconnecting because
        /// WithExceptionHandling disconnects in its finally block.
        /// </summary>
        public void Finish(bool leaveMCLROn, bool leavePowerOn, bool disconnectFromTool)
        {
            if (leaveMCLROn) pk.SetMCLR(true);
            if (leavePowerOn) pk.PowerIfShould(true);
            if (disconnectFromTool) pk.DisconnectTool();
        }

        /// <summary>
        /// A normal early exit also arrives here as an ExitException carrying EExitCode.Success. In
        /// that case the tuple holds that code together with a non-null exception. The duration is
        /// null when startTime is null.
        /// </summary>
        public (EExitCode errcode, Exception exception, TimeSpan? duration)
            WithExceptionHandling(Action callback, DateTime? startTime, bool stayConnectedToTool)
        {
            // The outer try makes sure the disconnect runs on both the return paths below.
            try
            {
                try
                {
                    callback();
                    // DateTime minus a null DateTime? gives null, which is how a null startTime
                    // leads to a null duration.
                    return (EExitCode.Success, null, DateTime.Now - startTime);
                }
                catch (Exception ex)
                {
                    TimeSpan? duration = DateTime.Now - startTime;

                    // Any exception that is not an ExitException is reported as
                    // InternalError.
                    var errcode = (ex as ExitException)?.exitCode ?? EExitCode.InternalError;
                    // Argument errors print the disclaimer text before the error is logged.
                    if (errcode == EExitCode.ArgumentError)
                        Console.WriteLine($"{disclaimer.Dedent()}{Environment.NewLine}");

                    Log.Exception(ex, duration);
                    // The exit pause runs on failure too, so a console opened under a debugger
                    // stays readable.
                    delayFn();

                    return (errcode, ex, duration);
                }
            }
            finally
            {
                // Runs even when the callback succeeded, so Main always releases the tool.
                if (!stayConnectedToTool) pk.DisconnectTool();
            }
        }

        /// <summary>
        /// Runs one full command line and returns its exit code, the exception if any, and the
        /// elapsed time.
        /// </summary>
        public (EExitCode errcode, Exception exception, TimeSpan? duration)
            Main(IEnumerable<string> args)
        {
            var start = DateTime.Now;
            return WithExceptionHandling(() =>
            {
                // Option callbacks fire here, so -b, -q, -p and similar take effect before
                // anything below reads them.
                var parsedArgs = CreateParser().ParseCommandLine(args);

                // Listing programmers needs neither the device file nor a connection to a specific
                // tool. Each tool found is logged, and the run ends with Success and no footer.
                if (parsedArgs.PendingArgs().Includes("LIST-DEVS"))
                {
                    var tools = pk.DetectAll();
                    foreach (var x in tools)
                        Log.ContentLn("Found {0}", x.ToString());
                    Log.ContentLn("Found {0} device(s).", tools.Count());
                    throw new ExitException(EExitCode.Success, EExitFlags.NoFooter);
                }

                /// Nothing else to do
                if (parsedArgs.PendingArgs().IsEmpty())
                {
                    // Connecting here still reports a missing programmer as ToolNotFound before
                    // the "no actions" failure.
                    DetectPICKit();
                    // This is reached only when DetectPICKit found a tool, because a missing tool
                    // has already thrown ToolNotFound.
                    throw new ExitException(EExitCode.ArgumentError, EExitFlags.NoFooter, "You didn't specify any actions to perform. Try -h for options.");
                }

                // The device file is loaded after parsing so that a -b path is already set. The
                // device lists and part searches below depend on it.
                Common.ReadDeviceFile(Log, null);

                if (parsedArgs.PendingArgs().Includes("DEVICELIST"))
                {
                    // Leading '*' characters are stripped from part names. The columns are name,
                    // family, 8-digit device ID, and '*' when the part is supported, separated by
                    // a gap of 3.
                    OutputTableToLog(
                        PKCore.DevFile.PartsList.Select(
                            p => new[] {
                                new string(p.PartName.SkipWhile(c => c=='*').ToArray()),
                                PKCore.DevFile.Families[(int)p.family].FamilyName,
                                $"0x{p.DeviceID:X8}",
                                PKCore.DevFile.IsPartSupported(p) ? "*" : " " })
                        , 3
                    );
                    throw new ExitException(EExitCode.Success, EExitFlags.NoFooter);
                }
                if (parsedArgs.PendingArgs().Includes("DEVICELIST-CSV"))
                {
                    // Same as the table, plus the family enum name as an extra column.
                    OutputCSVToConsole(
                        PKCore.DevFile.PartsList.Select(
                            p => new[] {
                                new string(p.PartName.SkipWhile(c => c=='*').ToArray()),
                                PKCore.DevFile.Families[(int)p.family].FamilyName,
                                $"0x{p.DeviceID:X8}",
                                p.family.ToString(),
                                PKCore.DevFile.IsPartSupported(p) ? "*" : " " })
                    );
                    throw new ExitException(EExitCode.Success, EExitFlags.NoFooter);
                }

                /// Cut power now, if the tool is ready and the firmware is not going to be flashed;
                /// PerformActions reports a tool that is not ready
                if (Prepare3_ConnectToTool() && !parsedArgs.PendingArgs().Includes("FIRMWARE"))
                    pk.CutPower();

                // Runs after the power cut above, so actions start from an unpowered target unless
                // they apply power themselves.
                PerformActions(parsedArgs);

                // With -z absent, onexit is null and both MCLR and Vdd are left as they are.
                Finish(opts.onexit?.HasFlag(EOnExit.MCLR_On) ?? false, opts.onexit?.HasFlag(EOnExit.Vdd_On) ?? false, false);

                var duration = DateTime.Now - start;
                // {0:%m} and {0:%s} show only the minutes and seconds parts. For example, 75
                // seconds prints "1 minutes and 15 seconds", and the plural depends only on the
                // seconds.
                Log.ConsoleLn("Completed in {0:%m} minutes and {0:%s} second{1}", duration, duration.Seconds == 1 ? "" : "s");
                delayFn();
            }, start, false);
        }

        /// <summary>
        /// Splits a "0x"-prefixed hex string into wordcount words of wordsize bytes each, without
        /// trimming spaces. The cast treats the enum's numeric value as bytes per word, and each
        /// byte takes two hex digits.
        /// </summary>
        private static uint[] ParseHexUInts(string hex, byte wordcount, EWordSize wordsize = EWordSize.Word2)
        {
            // A missing 0x or 0X prefix is a NotHex error, even when the rest is valid hex.
            if (hex.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase))
                hex = hex.Substring(2);
            else
                throw new ParseError(ParseError.EReason.NotHex);

            // For example, a word size value of 2 and a wordcount of 3 require exactly 12 digits
            // after the prefix.
            if (hex.Length != (wordcount * (byte)wordsize * 2))
                throw new ParseError(ParseError.EReason.WrongLength);

            // Each chunk is parsed on its own, so "0x12345678" with two 2-byte words gives
            // [0x1234, 0x5678]. A non-hex digit raises FormatException, which ParseHexArg reports
            // as an argument error.
            return hex.Batch((int)wordsize * 2).Select(chunk => uint.Parse(new string(chunk.ToArray()), System.Globalization.NumberStyles.HexNumber)).ToArray();
        }

        /// <summary>
        /// Each option with a callback changes opts or pk as soon as the parser meets it. The
        /// others stay pending under their name for Main and PerformActions.
        /// </summary>
        private CmdLineParser CreateParser()
        {
            var parser = new CmdLineParser();
            parser
            .AddOption("HELP", "-h", "--help", "Show this help", () =>
            {
                // Help ends the run with Success through WithExceptionHandling, which also
                // disconnects.
                parser.PrintHelp("A program for interfacing with the PICkit2 and PICkit3 microcontroller programmers");
                throw new ExitException(EExitCode.Success);
            })
                .AddKeyValue("DEVICEFILE", "-b", "--devicefile", "Specify the path to PK2DeviceFile.dat", a => Common.DeviceFileName = a.value)
                .AddKeyValue("FILENAME", "-f", "--filename", "Hex/bin file selection")
            .AddKeyValue("READ", "-g", "--read", "Read data from target")
            .AddOption("ERASE", "-e", "--erase", "Erase target")
            .AddKeyValue("WRITE", "-m", "--program", "Program target")
            .AddKeyValue("VERIFY", "-v", "--verify", "Verify target against a file")
                .AddOption("FIRMWARE", "", "--firmware", "Flash firmware to PK")
            .AddOption("PK2", "-2", "--pk2", "Use PK2 device only", a => opts.allowedPKversion = PK.PICkitVersions.PK2)
            .AddOption("PK3", "-3", "--pk3", "Use PK3 device only", a => opts.allowedPKversion = PK.PICkitVersions.PK3)
            .AddOption("PKPLUS", "-+", "--pkplus", "Use PK+ device only", a => opts.allowedPKversion = PK.PICkitVersions.PKPLUS)
            .AddKeyValue("PART", "-p", "--part", "Part selection", a => opts.part = a.value)
                .AddOption("APPLYPOWER", "-w", "--applypower", "Power target from programmer, if safe to do so", () => pk.config.allowpower = true)
            .AddOption("KILLPOWER", "-k", "--killpower", "Stop providing power")
            .AddOption("SLOW", "-l", "--slow", "Program more slowly", () => pk.FastProgramming = false)
                .AddKeyValue("ONEXIT", "-z", "--onexit", "Specify states on exit (v=power, m=mclr)", a => opts.onexit = a.ParseCmdLineCharEnum<EOnExit>(a.value.ToCharArray()))
                .AddOption("QUIET", "-q", "--quiet", "Suppress progress messages", () => { opts.quiet = true; Log.AllowExtraNewline = false; })
                .AddOption("DEVICELIST", "", "--devicelist", "List all supported devices")
                .AddOption("DEVICELIST-CSV", "", "--devicelist-csv", "List all supported devices, in csv format")
            .AddOption("BLANKCHECK", "-c", "--blankcheck", "Determine if the target is blank (completely erased)")
            .AddOption("IDS", "-i", "--queryids", "Display the target's DeviceID and silicon revision")
                .AddKeyValue("SET-USERIDS", "-s", "--set-userids", "Specify UserIDs to be written to the target")
                .AddKeyValue("DELAY", "-d", "--delay", "Delay before exit, in seconds; or K to wait on keypress", a =>
                    {
                        // "K" waits for a key whenever standard input is available, with or
                        // without a debugger. A number from 0 to 255 waits that many seconds, and
                        // anything else is an argument error.
                        if (a.value == "K")
                            delayFn = (() => { if (Console.In != StreamReader.Null) { Console.Error.Write("(press any key)"); Console.ReadKey(true); } });
                        else if ((a.value.Length > 0) && byte.TryParse(a.value, out var seconds))
                            delayFn = (() => Thread.Sleep(1000 * seconds));
                        else
                            throw new ExitException(EExitCode.ArgumentError, $"{a.value} is not a valid option for {a.match}");
                    })
                    .AddKeyValue("OSCCAL", "-u", "--osccal", "Specify new OSCCAL value to program during an erase or program write")
                    .AddKeyValue("RESERVE", "-r", "--reserve", "Preserve a number of reserved bytes at the end of program memory")
                    .AddOption("PRESERVE-USERIDS", "", "--preserve-userids", "Preserve user ids during erase or write operations")
            .AddOption("LIST-DEVS", "-j", "--list-devices", "List all connected programmers")
            .AddKeyValue("BY-NAME", "-n", "--by-name", "Connect only to a specific named programmer", n => opts.pknamefilter = n.value)
            .AddOption("NO-VERIFY", "", "--no-verify", "Do not verify after writing", () => opts.noverify = true)
            .AddOption("NO-TURBO", "", "--no-turbo", "Do not write using turbo mode", () => pk.AllowTurboProgramming = false)
            .AddOption("NO-LOG", "", "--nolog", "Do not write to a log file", CmdLineParser.DiscardCallback)
                .AddKeyValue("ICSP-DELAY", "", "--icsp-delay", "Add an arbitrary ICSP clock delay. Implies --slow.", arg =>
                {
                    // byte.Parse throws for a value that is not a whole number from 0 to 255.
                    opts.icsp_delay_us = byte.Parse(arg.value);
                    // A fixed delay only applies when slow programming is on, since
                    // SetProgrammingSpeed uses 0 while FastProgramming is true.
                    pk.FastProgramming = false;
                })
                .AddKeyValue("VOLTAGE", "-a", "--voltage", "Set VDD voltage");
            return parser;
        }

        /// <summary>
        /// Settings for the current run. Prepare1_Reinitialise replaces the whole object, and
        /// LogQuietFilter reads it at call time.
        /// </summary>
        Options opts = new Options();

        /// <summary>
        /// Attaches debug log files for the comma-separated level names in the option's value.
        /// </summary>
        private void ParseDebugLogArg(ParsedArg arg)
        {
            var clauses = arg.value.Split(',');

            var logs = DebugLogger.Instance;

            // An enum value is selected when its short names, or its own name when it has none,
            // include one of the clauses, ignoring case. Values that share a file name are grouped
            // so each file is attached once, with all its levels.
            foreach(var pair in Helpers.EnumerateEnum<EDebugLogLevel>()
                            .Select(v => new { v, fileName = v.GetAttr<FilenameAttribute>()?.filename ?? $"{v}.log" })
                            .Select(a => new { a, shortName = a.v.GetAttr<ShortNameAttribute>()?.shortNames ?? new []{a.v.ToString()} })
                            .Where(x => clauses.Any(clause => x.shortName.ContainsCaseInsensitive(clause)))
                            .GroupBy(x => x.a.fileName, x => x.a.v)
                       )
            {
                logs.AttachOutput(Helpers.MakeLogFilePath(pair.Key), pair.ToArray());
            }
        }

        /// <summary>
        /// Reads the chosen memories from the part. They are shown on the console, or the run
        /// exports them to opts.filename when one is set.
        /// </summary>
        private void DoRead(PK.EOpMemTypes memtypes)
        {
            EnsureTargetPartFound();

            // The read is refused only when EEPROM is the sole memory asked for. With other
            // memories in the request, a missing EEPROM just logs a warning below.
            if ((memtypes == PK.EOpMemTypes.EEPROM) && (pk.CurrentPart.EEMem == 0))
                throw new ExitException(EExitCode.NotPossible, "Attempt to read only EEPROM when there is no EEPROM to read");

            if (memtypes.HasFlag(PK.EOpMemTypes.Program))
            {
                Log.Important("Reading program memory...");
                // Program memory output groups bytes by the family's bytes per location and keeps
                // ProgMemDataGroupSize hex digits per group.
                var data = WithPKEvents(PK.EFeedbackTypes.All, PK.EOpMemTypes.Program, () =>
                {
                    return pk.ReadProgramMemory();
                });
                Log.ImportantLn("done");

                // When a filename is set, printing is skipped and the data is only exported at the
                // end.
                if (opts.filename.IsEmpty()) DoOutputData(data, pk.CurrentFamily.BytesPerLocation, pk.ProgMemDataGroupSize, null);
            }

            if (memtypes.HasFlag(PK.EOpMemTypes.EEPROM))
            {
                if (pk.CurrentPart.EEMem > 0)
                {
                    Log.Important("Reading EEPROM...");
                    var data = WithPKEvents(PK.EFeedbackTypes.All, PK.EOpMemTypes.EEPROM, () => pk.ReadEEPROM());
                    Log.ImportantLn("done");

                    if (opts.filename.IsEmpty()) DoOutputData(data, 1, pk.EEPROMDataGroupSizes.Item1, null);
                }
                else
                    Log.WarnLn("Not reading EEPROM because there isn't one.");
            }

            // User IDs are read from the device when either user IDs or config words are
            // requested.
            var fetchUserIDs = memtypes.HasAnyFlags(PK.EOpMemTypes.UserIDs, PK.EOpMemTypes.ConfigWords);
            IEnumerable<uint> userids = null;
            if (fetchUserIDs) userids = pk.ReadUserIDs();

            if (memtypes.HasFlag(PK.EOpMemTypes.UserIDs))
                Log.ContentLn("UserIDs = " + userids.Select(id => $"0x{id:X4}").Join(" "));

            if (memtypes.HasFlag(PK.EOpMemTypes.ConfigWords))
            {
                // Config words kept in program memory are read with it.
                if (pk.IsConfigInProgramSpace && memtypes.LacksFlag(PK.EOpMemTypes.Program))
                    pk.ReadProgramMemory();
                // ReadFuses loads pk.ConfigWords, which the output below and the export use.
                pk.ReadFuses();

                if (opts.filename.IsEmpty())
                {
                    /// 12F675 has an OSCCAL register
                    /// 12F629 doesn't..
                    uint osccal;
                    if (pk.CurrentPart.OSCCALSave)
                    {
                        Log.Content("OSCCAL = ");
                        (osccal, var valid) = pk.ReadOSCCAL(null);
                        // On a little-endian machine, Take(2) keeps the low two bytes and Reverse
                        // puts the high byte first. For example, 0x3454 prints as "3454".
                        DoOutputData(BitConverter.GetBytes(osccal).Take(2).Reverse(), 2, 4, null);
                        if (!valid)
                            Log.WarnLn("WARNING: OSCCAL IS NOT VALID");
                    }
                    else Log.InfoLn("(No OSCCAL on this chip)");

                    // A null result means the part has no bandgap value.
                    if (pk.ExtractBandGapValue() is uint bandgap)
                    {
                        Log.ContentLn($"BANDGAP = {bandgap:X4}");
                    }
                    else
                        Log.InfoLn("(No BANDGAP on this chip)" + Environment.NewLine);

                    Log.Content("ConfigWords = ");
                    // Each config word is masked and cut to 16 bits, then written high byte first.
                    // Output stops after the part's pertinent byte count. For example, 0x3FF4
                    // prints as "3FF4".
                    DoOutputData(StripExcessConfigBits(pk.ConfigWords).SelectMany(w => BitConverter.GetBytes((ushort)w).Reverse()), 2, 4, pk.CurrentPart.PertinentConfigByteCount);
                }
            }

            if (opts.filename.IsNotEmpty())
            {
                // Config words stored in program space cannot be exported unless program memory is
                // in the same request.
                if (memtypes.HasFlag(PK.EOpMemTypes.ConfigWords) && memtypes.LacksFlag(PK.EOpMemTypes.Program) && pk.IsConfigInProgramSpace)
                    throw new ExitException(EExitCode.NotSupported, "This part keeps its config words inside program memory. Cannot export config words by themselves.");

                Log.ImportantLn("Writing to file");
                pk.ExportHexFile(opts.filename, memtypes);
                // Clearing the filename means the next action needs its own -f.
                opts.filename = null;
            }
        }

        /// <summary>
        /// Writes the chosen memories from a hex file, from literal config words and from user ID
        /// overrides, keeping any preserved areas. It then calls DeviceWrite once, with or without
        /// verify.
        /// </summary>
        private void DoWrite(PK.EOpMemTypes memtypes, bool verify, string operand = null)
        {
            EnsureTargetPartFound();

            if ((memtypes == PK.EOpMemTypes.EEPROM) && (pk.CurrentPart.EEMem == 0))
                throw new ExitException(EExitCode.NotPossible, "Attempt to write only EEPROM when there is no EEPROM to write");

            // This only logs a message. Whether turbo mode is actually used is left to PK.
            if (pk.AllowTurboProgramming)
            {
                if (pk.CurrentPart.SupportsTurboMode)
                    if (memtypes.HasFlag(PK.EOpMemTypes.Program))
                        Log.InfoLn("Turbo mode engaged!");
            }

            // Both are read from the device before the file is imported, so they still hold what
            // was on the part.
            var reservedProgMemBytes = MaybePreserveReservedProgMemArea(memtypes);
            var userids = MaybePreserveUserIDs();

            /// import the hexfile, unless the config words or user ids have been explicitly given externally
            if (memtypes.HasAnyFlags(PK.EOpMemTypes.Program, PK.EOpMemTypes.EEPROM)
                || (memtypes.HasFlag(PK.EOpMemTypes.ConfigWords) && operand is null)
                || (memtypes.HasFlag(PK.EOpMemTypes.UserIDs) && (opts.UserIDsOverride is null))
                )
            {
                // A file is needed whenever some requested memory has no other source.
                if (opts.filename.IsEmpty()) throw new ExitException(EExitCode.ArgumentError, "No input filename specified");

                pk.ImportHexFile(opts.filename, memtypes);
                opts.filename = null;

                // Preserved data is put over the freshly imported file contents, so the reserved
                // tail and the old user IDs win over the file.
                if (reservedProgMemBytes is uint[] a) pk.SetReservedProgramMemoryBytes(a);
                if (userids is uint[] b)
                {
                    pk.UserIDs = b;
                    // Adds the UserIDs flag, so the preserved IDs are written even when the
                    // request did not name them.
                    memtypes |= PK.EOpMemTypes.UserIDs; // ensure it is written
                }
            }

            /// take the config words from the operand, or load them up from the device to the buffer
            if (memtypes.HasFlag(PK.EOpMemTypes.ConfigWords))
            {
                if (operand.IsNotEmpty())
                {
                    // The literal operand has no 0x prefix and is cut into 4-digit chunks. For
                    // example, "3FF40FFF" gives [0x3FF4, 0x0FFF] and is accepted only for a part
                    // with two config words.
                    var configwords = operand.Batch(4)
                       .Select(chunk => uint.Parse(new string(chunk.ToArray()), System.Globalization.NumberStyles.HexNumber))
                       .ToArray();
                    if (configwords.Length != pk.CurrentPart.ConfigWords)
                        throw new ExitException(EExitCode.ArgumentError, $"Must specify exactly {pk.CurrentPart.ConfigWords} literal configwords");
                    pk.ConfigWords = configwords;
                }
            }
            else
                pk.ReadFuses();

            // Applied after the import and after the preserved IDs, so -s always overrides both.
            if (memtypes.HasFlag(PK.EOpMemTypes.UserIDs) && opts.UserIDsOverride.IsNotEmpty())
                pk.UserIDs = opts.UserIDsOverride;

            if (opts.osccal_override is uint osccal_override)
                pk.OSCCAL_Override = osccal_override;

            if (memtypes.HasFlag(PK.EOpMemTypes.EEPROM) && (pk.CurrentPart.EEMem == 0))
            {
                // The write fails if the file carried EEPROM data for a part without EEPROM. With
                // no such data, EEPROM is skipped with a warning.
                if (pk.MemoryLoaded(PK.EOpMemTypes.EEPROM))
                    throw new ExitException(
                        EExitCode.NotSupported,
                        "Cannot write EEPROM data because there is no EEPROM on this chip"
                    );
                else
                {
                    Log.WarnLn("Skipping write of EEPROM because there is no EEPROM on this chip");
                    memtypes.RemoveFlags(PK.EOpMemTypes.EEPROM);
                }
            }

            // Sets the OSCCAL override flag only when -u gave a value, and otherwise uses 0.
            var overrides = Helpers.ConditionalEnumFlags((opts.osccal_override.HasValue, PK.EOverrides.OSCCAL)) ?? 0;

            // Any requested memory with no buffered data gets a warning. It is still passed on in
            // memtypes.
            foreach (var missing in memtypes.ExceptFlags(pk.MemoriesLoaded).GetFlags())
                Log.WarnLn($"Skipping write of {missing.GetDescription()} because there is no data to write");

            WithPKEvents(PK.EFeedbackTypes.All, memtypes, () =>
            {
                var flags = verify ? PK.EDeviceWriteFlags.Verify : 0;
                // A -r value switches the write into HEFSAF mode, so the reserved tail is handled
                // separately.
                if (opts.reservebytes is not null) flags |= PK.EDeviceWriteFlags.HEFSAFMode;
                pk.DeviceWrite(memtypes, overrides, flags, PK.EVerbosity.Normal);
            });

            Log.ProgressLn("done");
        }

        /// <summary>
        /// Imports opts.filename and compares it with the part, printing a pass or detail line for
        /// each memory. It throws VerificationFailed if any requested memory failed.
        /// </summary>
        private void DoVerify(PK.EOpMemTypes memtypes)
        {
            if (memtypes.HasFlag(PK.EOpMemTypes.UserIDs)) throw new ExitException(EExitCode.NotImplemented, "Verifying UserIDs is not implemented");
            if (opts.filename.IsEmpty()) throw new ExitException(EExitCode.ArgumentError, "No input filename specified");
            EnsureTargetPartFound();
            pk.ImportHexFile(opts.filename, memtypes);
            opts.filename = null;

            Log.Progress("Verifying...");
            // The reserve byte count is passed on, so a -r area is handled by Verify itself.
            var failuresByMemType = WithPKEvents(PK.EFeedbackTypes.All, null, () => pk.Verify(memtypes, opts.reservebytes));
            Log.ProgressLn("");

            // The EEPROM flag is removed after verifying, so it is left out of the report and the
            // failure check that follow.
            if (memtypes.HasFlag(PK.EOpMemTypes.EEPROM) && (pk.CurrentPart.EEMem == 0))
            {
                Log.WarnLn("WARNING: Not verifying EEPROM because there isn't one");
                memtypes = memtypes.ExceptFlags(PK.EOpMemTypes.EEPROM);
            }

            // Each line goes out at error level, including "pass" lines, so the results stay
            // visible in quiet mode.
            foreach (var x in memtypes.GetFlags())
                Log.ErrorLn("{0}: {1}", x.GetDescription(), failuresByMemType.ContainsKey(x)
                       ? failuresByMemType[x].detail
                       : "pass");

            // Failures for memories outside the reported set do not fail the run.
            if (failuresByMemType.Any(f => memtypes.HasFlag(f.Key)))
                throw new ExitException(EExitCode.VerificationFailed);
        }

        private void DoBlankCheck()
        {
            EnsureTargetPartFound();
            // Buffers are reset first, so the blank check does not start from data an earlier
            // action left in them.
            pk.InitBuffers(null);

            Log.Progress("Blank check...");
            var results = pk.BlankCheck();
            Log.ProgressLn("");

            // Any failure detail is printed, and the run then ends with BlankCheckFailed.
            foreach (var failure in results)
                Log.ErrorLn(failure.detail);

            if (results.IsNotEmpty())
                throw new ExitException(EExitCode.BlankCheckFailed);

            Log.ImportantLn("Device is empty.");
        }

        /// <summary>
        /// Writes textual hexadecimal data values to standard output
        /// </summary>
        private void DoOutputData(IEnumerable<byte> data, int batchsize, int displaydigits, ushort? byteslimit, bool? newline = null)
        {
            // The limit is applied to the bytes before they are grouped.
            if (byteslimit is ushort limit) data = data.Take(limit);

            // Each group of batchsize bytes becomes one string, of which only the last
            // displaydigits characters are kept. For example, bytes 12 34 56 78 with batchsize 2
            // and 4 digits give "1234 5678", while 3 digits give "234 678".
            var text = data
                .Select(b => b.ToString("X2"))
                .Batch(batchsize).Select(s => s.Join("").TakeRight(displaydigits))
                .Join(" ");
            if (newline ?? true) text += Environment.NewLine;

            Log.ContentLn(text);
        }

        /// <summary>
        /// Runs a callback, where its <see cref="PK.Feedback"/> event is hooked back up to <see cref="Log"/>
        /// </summary>
        private void WithPKEvents(PK.EFeedbackTypes feedbacktypes, PK.EOpMemTypes? requestedmemtypes, Action callback)
            => WithPKEvents(feedbacktypes, requestedmemtypes, () => { callback(); return true; });
        /// <summary>
        /// Subscribes a handler that turns PK feedback events into log lines for the length of one
        /// callback. It returns the callback's result.
        /// </summary>
        private T WithPKEvents<T>(PK.EFeedbackTypes feedbacktypes, PK.EOpMemTypes? requestedmemtypes, Func<T> callback)
        {
            pk.Feedback += WatchPK;
            try
            {
                return callback();
            }
            finally
            {
                // Removing the handler in finally stops handlers from piling up across calls, even
                // when the callback throws.
                pk.Feedback -= WatchPK;
            }

            // Local function, so it captures this call's feedback types and requested memories.
            void WatchPK(object sender, EventArgs e)
            {
                // A memory that was not requested, such as a preserved area, is reported as
                // "Preserving" rather than "Reading".
                if (e is PK.ReadingEventArgs a && feedbacktypes.HasFlag(PK.EFeedbackTypes.Reading))
                    Log.InfoLn((requestedmemtypes.HasFlag(a.memtype) ? "Reading" : "Preserving") + " " + a.memtype.GetDescription().ToLower());

                if (e is PK.WritingEventArgs b && feedbacktypes.HasFlag(PK.EFeedbackTypes.Writing))
                    Log.InfoLn((requestedmemtypes.HasFlag(b.memtype) ? "Writing" : "Restoring") + " " + b.memtype.GetDescription().ToLower());

                if (e is PK.VerifyingEventArgs c && feedbacktypes.HasFlag(PK.EFeedbackTypes.Verifying))
                {
                    // A turbo program-memory verify is labelled "minimal".
                    if (c.memtype == PK.EOpMemTypes.Program && c.flags.HasFlag(PK.EVerifyFlags.AllowTurbo))
                        Log.InfoLn("Verifying minimal " + c.memtype.GetDescription().ToLower());
                    else
                        Log.InfoLn("Verifying " + c.memtype.GetDescription().ToLower());
                }

                // Progress dots are suppressed in quiet mode.
                if ((e is PK.ProgressEventArgs) && feedbacktypes.HasFlag(PK.EFeedbackTypes.Progress))
                    if (!opts.quiet)
                        Log.Progress(".");
            }
        }

        /// <summary>
        /// When programming the user of the device can request that a block of program memory be preserved before flashing-
        /// often done for storing calibration data, bootloaders, or some other application binary.
        /// </summary>
        private uint[] MaybePreserveReservedProgMemArea(PK.EOpMemTypes affectedMemTypes)
        {
            // Returns the reserved tail of program memory only when Program is affected and -r
            // gave a byte count. A null result means there is nothing to restore.
            if (affectedMemTypes.HasFlag(PK.EOpMemTypes.Program) && opts.reservebytes is ushort reservedBytes)
            {
                Log.Info("Preserving reserved area of program memory...");
                // The reserved area is read into pk first, and the bytes are then taken from it.
                WithPKEvents(PK.EFeedbackTypes.All, null, () => pk.ReadHEFSAF(reservedBytes));
                var bytes = pk.GetReservedProgramMemoryBytes(reservedBytes);
                Log.InfoLn("done");
                return bytes;
            }
            return null;
        }

        /// <summary>
        /// Returns the current user IDs when --preserve-userids is set, and otherwise null.
        /// </summary>
        private uint[] MaybePreserveUserIDs()
        {
            if (opts.preserveUserIDs)
            {
                Log.Info("Preserving user ids...");
                var userids = WithPKEvents(PK.EFeedbackTypes.All, null, () => pk.ReadUserIDs());
                Log.InfoLn("done");
                return userids;
            }
            return null;
        }

        private void EnsureTargetPartFound()
        {
            // The speed is applied on every call, so a change made by --slow or --icsp-delay is
            // used before the next part access.
            SetProgrammingSpeed();
            switch (pk.PartFoundStatus)
            {
                case PartFoundStatus.NotLooked:
                case PartFoundStatus.NotFound:
                case PartFoundStatus.UnknownPart:
                case PartFoundStatus.WrongPart:
                    // Searches for the part again in any not-ready state, matching against -p when
                    // it was given. Other states keep the part already found.
                    Common.FindTargetPart(pk, opts.part, Log);
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Detects the type of PICkit attached to the computer, and opens it.
        /// </summary>
        private void DetectPICKit(PK.PICkitVersions? version = null, string serial = null, ushort pkIndex = 0)
        {
            // Without a name, the tool is chosen by version and index alone. With one, only a tool
            // matching that name is opened.
            if (serial is null)
            {
                pk.OpenTool(version ?? opts.pkversion, pkIndex);
                
                if (pk.Tool.status == PK.PICkitStatus.notFound) throw new ExitException(EExitCode.ToolNotFound, "No PICkit found");
            }
            else
            {
                pk.OpenTool(serial, version ?? opts.pkversion, pkIndex);
                
                if (pk.Tool.status == PK.PICkitStatus.notFound) throw new ExitException(EExitCode.ToolNotFound, "No PICkit found with the requested name");
            }
            // The serial is shown in angle brackets unless it starts with '-'.
            Log.InfoLn("Connected to {0}{1}", pk.Tool.version.GetDescription(), pk.Tool.serial[0] != '-' ? " <" + pk.Tool.serial + ">" : "");

            // The firmware check result replaces the status, and ValidatePICkitStatus later
            // decides from it.
            pk.Tool.status = pk.CheckFirmware();
            Log.InfoLn("Status is: {0}", ELogFlags.None, pk.Tool.status.GetDescription());
        }

        /// <summary>
        /// Throws an <see cref="ExitException"/> if the current PICkit isn't connected/valid/supported.
        /// </summary>
        private void ValidatePICkitStatus()
        {
            /// throw here, if we didn't detect a valid firmware revision
            switch (pk.Tool.status)
            {
                case PK.PICkitStatus.bootloader:
                    // A PK+ in bootloader status gets its own message. Any other version gets the
                    // reflash message.
                    if (pk.Tool.version == PK.PICkitVersions.PKPLUS)
                        throw new ExitException(EExitCode.FirmwareError, "This PK+ has corrupted firmware.");
                    throw new ExitException(EExitCode.FirmwareError, "This PICkit has no bootloader. Reflash the device using the --firmware option.");

                case PK.PICkitStatus.firmwareInvalid:
                    if (pk.Tool.version == PK.PICkitVersions.PKPLUS)
                        throw new ExitException(EExitCode.FirmwareError, "This PK+ has corrupted firmware.");
                    // firmwareInvalid throws only for PKPLUS and PK2 versions.
                    if (pk.Tool.version == PK.PICkitVersions.PK2)
                        throw new ExitException(EExitCode.FirmwareError, "This PICkit2 has invalid firmware. Reflash the device using the --firmware option.");
                    break;

                // A PICkit3 in MPLAB mode must be reflashed with --firmware before use.
                case PK.PICkitStatus.pk3mplab:
                    throw new ExitException(EExitCode.FirmwareError, "This PICkit3 is in MPLAB mode.  Reflash the device using the --firmware option.");

                default: break;
            }
        }

        /// <summary>
        /// Logs rows as left-aligned columns. Each cell is padded to its column's widest value plus
        /// gap spaces, then cells are joined with one more space.
        /// </summary>
        private void OutputTableToLog(IEnumerable<string[]> rows, int gap)
        {
            // An empty input logs nothing.
            if (rows.IsEmpty()) return;
            rows = rows.ToArray();
            // The column count comes from the first row, so every row needs at least that many
            // cells.
            var columncount = rows.First().Length;
            // For example, cells "ab" and "abcd" in one column give a width of 4, so with gap 3
            // "ab" gets 5 trailing spaces.
            var widths = Enumerable.Range(0, columncount).Select(columnindex => rows.Max(r => r[columnindex].Length)).ToArray();
            var lines = rows.Select(row => Enumerable.Range(0, columncount).Select(columnindex => row[columnindex] + new string(' ', widths[columnindex] - row[columnindex].Length + gap)).Join(" "));
            Log.ContentLn(lines.Join(Environment.NewLine));
        }

        private void OutputCSVToConsole(IEnumerable<string[]> rows)
        {
            if (rows.IsEmpty()) return;
            // Every value is wrapped in double quotes, fields are joined with commas and rows with
            // "\n".
            Log.ContentLn(rows.Select(row => row.Select(value => "\"" + value + "\"").Join(",")).Join("\n"));
        }

        /// <summary>
        /// Rerender the variable <c>configwords</c> after applying the config-word masks
        /// </summary>
        private IEnumerable<uint> StripExcessConfigBits(IEnumerable<uint> configwords)
        {
            // Config words are matched by index with the part's ConfigMasks.
            return configwords.Select((configWord, index) =>
            {
                switch (opts.excessConfigBitsDispMode)
                {
                    // Bits outside the mask are cleared. For example, mask 0x0FFF and word 0x3ABC
                    // give 0x0ABC.
                    case EExcessConfigBitsDispMode.As_0: return configWord & pk.CurrentPart.ConfigMasks[index];
                    // Bits outside the mask are set. The same example gives 0xFFFFFABC, which the
                    // 16-bit cast in DoRead shows as FABC.
                    case EExcessConfigBitsDispMode.As_1: return configWord | ~(uint)pk.CurrentPart.ConfigMasks[index];
                    default: throw new CaseElseException();
                }
            });
        }

        /// <summary>
        /// (Re)sets:
        /// Program device memory to all empty
        /// HexBuffer as a clean slate
        /// Empty PIC MCLR
        /// </summary>
        public void Prepare1_Reinitialise()
        {
            // The PK state is reset before the options are replaced.
            pk.Reinitialise();
            // A fresh Options object drops every setting from an earlier parse.
            opts = new Options();
        }
    }
}
