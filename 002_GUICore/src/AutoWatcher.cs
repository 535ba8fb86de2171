/*
 * Watches a configured hex file and, when it changes or a caller asks, runs the selected tool on
 * it: a PK tool gets a generated command line through PKCMDController, and an MChipPoBTool gets
 * the file copied to its target path. A FileWatchTimer polls the file, and its FileChanged handler
 * calls RunAsync, which stops the watch, holds a shared read lock on the hex file for the whole
 * run, and then re-arms the watch from the shouldWatch flag set by SetWatch. Status moves between
 * Idle, Watching and Running, and every assignment raises StatusChanged. Listeners also get
 * RunStarted, RunStopped and Error events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Runtime.CompilerServices;
using PKCore;
using static PKCore.Common;
using infinity.helpers;
using static infinity.helpers.Helpers;
using infinity.helpers.Logging;

namespace GUICore
{
    public class AutoWatcher
    {
        public class ErrorEventArgs : EventArgs
        {
            public readonly string message;
            public ErrorEventArgs(string message) => this.message = message;
        }
        
        /// <summary>
        /// Base for run events, carrying what started the run; the file-change handler in Init
        /// passes Implicit.
        /// </summary>
        public abstract class RunEventArgs : EventArgs
        {
            public readonly ERunTrigger trigger;

            protected RunEventArgs(ERunTrigger trigger) => this.trigger = trigger;
        }

        public class RunStoppedEventArgs : RunEventArgs
        {
            public readonly EExitCode exitcode;

            public RunStoppedEventArgs(EExitCode exitcode, ERunTrigger trigger) : base(trigger)
                => this.exitcode = exitcode;
        }

        public class RunStartedEventArgs : RunEventArgs
        {
            public RunStartedEventArgs(ERunTrigger trigger) : base(trigger) { }
        }

        private readonly Logger Log;
        private readonly PKCMDController pkController;
        /// <summary>
        /// Polls once every 1000 ms and stays off until SetWatchInternal starts it.
        /// </summary>
        private readonly FileWatchTimer tmrFileWatch = new FileWatchTimer {Enabled = false, Interval = 1000};

        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<RunStartedEventArgs> RunStarted;
        public event EventHandler<RunStoppedEventArgs> RunStopped;
        public event EventHandler StatusChanged;
        public event EventHandler CommandLineChanged;
        private readonly WatchConfig config = new WatchConfig();
        private ITool tool = NullTool.Instance;
        private string avrDudeFilename = "avrdude.exe";
        private EStatus status_ = EStatus.Idle;
        /// <summary>
        /// Whether a finished run may re-arm the watch: set from the real outcome of SetWatch, and
        /// cleared by CancelWatch or by a change of Tool.
        /// </summary>
        private bool shouldWatch = false;
        /// <summary>
        /// When true, a run that does not end in Success leaves the watch off even if shouldWatch
        /// is set.
        /// </summary>
        public bool StopOnError = false;
        /// <summary>
        /// Used by CanRun for every tool except MChipPoBTool; set in Init to accept only chips in
        /// the device file's supported PIC list.
        /// </summary>
        private Func<IChipRef, bool> chipValidator;

        public enum ERunResult { None, Success, Failure }
        public enum ERunTrigger
        {
            Explicit, Implicit, TCPServer
        }

        /// <summary>
        /// Used by RunAsync through TryGetReadLockOn; with the defaults the file is tried 5 times
        /// with 0.5 s sleeps, about 2.5 s in all, before the run fails. Zero tries fails at once.
        /// </summary>
        public int MaxFileLockTries { get; set; } = 5;
        public TimeSpan FileLockRetryInterval { get; set; } = TimeSpan.FromSeconds(0.5);

        public AutoWatcher(Logger log)
        {
            this.Log = log;
            this.pkController = new PKCMDController(log);
            Init();
        }

        private void Init()
        {
            // The device file is read at the end of Init, so the supported list is filled after
            // construction, before any run can call this check.
            chipValidator = cr => PKCore.DevFile.SupportedPICChipRefs.Contains(cr);
            
            // Change events are ignored unless a run is possible and the watch is on; an ignored
            // event leaves the timer running.
            tmrFileWatch.FileChanged += async (s, e) =>
            {
                if (CanRun && Status == EStatus.Watching)
                {
                    // Stopping the timer first keeps further writes during the countdown from
                    // queueing more runs; RunAsync restarts it if the run allows.
                    tmrFileWatch.Stop();

                    if (PriorDelaySeconds > 0)
                    {
                        Log.Info("Waiting");
                        // For example, PriorDelaySeconds 3 logs "...3", "...2", "...1" one second
                        // apart and then runs about 3 s after the change.
                        for (var cnt = PriorDelaySeconds; cnt > 0; cnt--)
                        {
                            Log.Info($"...{cnt}");
                            await TaskEx.Delay(1000);
                        }

                        Log.InfoLn("");
                    }
                
                    await RunAsync(e.Filename, ERunTrigger.Implicit);
                }
            };

            PKCore.Common.ReadDeviceFile(this.Log);
        }

        public void SetWatch(bool onoff)
        {
            // The previous result is cleared on every request to watch, even when already
            // watching. A run re-arming the watch keeps its own result.
            if (onoff)
            {
                RunResult = ERunResult.None;
            }

            SetWatchInternal(onoff);
            // A start that fails because the hex file is missing leaves Status Idle, so
            // shouldWatch becomes false and a later run will not re-arm the watch.
            this.shouldWatch = Status == EStatus.Watching;
        }

        private void SetWatchInternal(bool onoff)
        {
            // Asking for a state already in effect does nothing. The hex path is made absolute, so
            // a relative path resolves against the current directory.
            if (onoff && Status != EStatus.Watching)
            {
                var filename = Path.GetFullPath(Config.HexFile);
                if (!File.Exists(filename))
                {
                    Log.ErrorLn("Hex file does not exist");
                    RunResult = ERunResult.Failure;
                    Error?.Raise(this, new ErrorEventArgs("Hex file does not exist"));
                    return;
                }
            
                // The timer polls the absolute path found above.
                tmrFileWatch.Filename = filename;
                tmrFileWatch.Start();
            
                Status = EStatus.Watching;
            }
            else if (Status == EStatus.Watching)
            {
                tmrFileWatch.Stop();
                Status = EStatus.Idle;
            }
        }

        public async Task RunAsync(string watchfile, ERunTrigger trigger)
        {
            // Stopping the watch and setting Running makes CanRun false, so the timer cannot start
            // a second run while this one is in progress.
            SetWatchInternal(false);
            Status = EStatus.Running;
            RunStarted?.Raise(this, new RunStartedEventArgs(trigger));

            var filename = Config.HexFile;
            // The stream is opened with FileShare.Read, so other readers are allowed but writers
            // are blocked until the run ends and the using block releases it. A null result, from
            // a missing watch file or from lock attempts that ran out, leads to the failure
            // branch.
            using (var fhexRead = File.Exists(watchfile) ? await TryGetReadLockOn(Path.GetFullPath(filename), MaxFileLockTries, FileLockRetryInterval) : null)
            {
                if (fhexRead != null)
                {
                    EExitCode exitcode = EExitCode.Success;
                    if (Tool is PKTool pkTool)
                    {
                        var commandline = GenerateCommandline();
                        if (Config.SelectedChip is PICChipRef selchip)
                        {
                            // Only the first item of the controller's result, the exit code, is
                            // used here.
                            var result = await pkController.Run(pkTool.Descriptor, commandline, new PKCMDController.Options
                            {
                                LeaveMCLROn = Config.LeaveMCLROn,
                                LeavePowerOn = Config.ComputedLeavePowerOn
                            });
                            exitcode = result.Item1;
                        }
                        else
                        {
                            // should never happen
                            throw new CaseElseException();
                        }
                    }
                    else if (Tool is MChipPoBTool mchip)
                    {
                        // copying to board
                        try
                        {
                            if (File.Exists(filename))
                            {
                                // The old target is deleted first because File.Copy without
                                // overwrite fails when the destination already exists.
                                if (File.Exists(mchip.Filename))
                                {
                                    Log.ProgressLn($"Deleting existing target...");
                                    File.Delete(mchip.Filename);
                                }

                                Log.Progress("Copying hexfile...");
                                File.Copy(filename, mchip.Filename);
                                Log.Progress("done");

                                exitcode = EExitCode.Success;
                            }
                            else
                            {
                                exitcode = EExitCode.FileNotFoundError;
                            }
                        }
                        catch (Exception e)
                        {
                            // Any failure while deleting or copying is reported as SystemError
                            // rather than propagated.
                            Log.Exception(e);
                            exitcode = EExitCode.SystemError;
                        }
                    }
                    else
                    {
                        throw new ExitException(EExitCode.NotImplemented, $"AutoWatcher::RunAsync fallthrough ({Tool.GetType().FullName})");
                    }

                    Log.SeparatorLn("");
                    Log.SeparatorLn($"---");
                    Log.SeparatorLn("");

                    // Any exit code other than Success counts as Failure.
                    RunResult = exitcode == EExitCode.Success ? ERunResult.Success : ERunResult.Failure;
                    Status = EStatus.Idle;

                    // The watch is re-armed before RunStopped is raised, so handlers already see
                    // Status Watching.
                    if (exitcode == EExitCode.Success || !StopOnError)
                    {
                        if (Tool.IsValid && shouldWatch)
                        {
                            SetWatchInternal(true);
                        }
                    }

                    RunStopped?.Raise(this, new RunStoppedEventArgs(exitcode, trigger));

                }
                else
                {
                    // This branch never re-arms the watch, so watching stays off after a hex file
                    // that is missing or locked.
                    RunResult = ERunResult.Failure;
                    Status = EStatus.Idle;
                    Log.ErrorLn(File.Exists(watchfile) ? "Error: Hexfile cannot be opened." : "Error: Hexfile does not exist.");
                    RunStopped?.Raise(this, new RunStoppedEventArgs(EExitCode.FileNotFoundError, trigger));
                }
            }
        }

        public void ClearRunResult() => RunResult = ERunResult.None;
        
        /// <summary>
        /// Retries only on IOException other than DirectoryNotFoundException and
        /// PathTooLongException, sleeping between attempts; any other exception is logged and ends
        /// the loop with null.
        /// </summary>
        private Task<IDisposable> TryGetReadLockOn(string file, int maxtries, TimeSpan interval)
        {
            return Task.Factory.StartNew(() =>
            {
                for (int i = 0; i < maxtries; i++)
                {
                    try
                    {
                        return File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }
                    catch (IOException e) when (!(e is DirectoryNotFoundException) && !(e is PathTooLongException)) { Thread.Sleep(interval); }
                    catch (Exception e) { Log.Exception(e); return (IDisposable) null; }
                }

                // Reached when every attempt failed with a retryable IOException.
                return (IDisposable) null;
            });
        }

        /// <summary>
        /// Builds the tool's arguments from Config in a fixed order: tool parameters, chip, hex
        /// file, power, voltage, turbo, slow mode, HEF, memory types, the -z flags and quiet. With
        /// elidefilename the hex path is replaced by the literal "%filename%".
        /// </summary>
        public String GenerateCommandline(bool elidefilename = false)
        {
            var cmdline = new List<string>();

            if (Tool is PKTool pkTool && pkTool.IsValid && pkTool.Descriptor is PKToolDescriptor pktd)
            {
                cmdline.AddRange(pktd.GenerateCommandlineParams());
            }

            if (config.SelectedChip?.name is string selchip)
            {
                cmdline.Add("-p");
                cmdline.Add(selchip);
            }

            var hexfile = Config.HexFile;
            if (hexfile.IsNotEmpty())
            {
                cmdline.Add("-f");
                var hexout = elidefilename ? "%filename%" : hexfile;
                cmdline.Add(hexout);
            }

            if (Config.Power && !Config.AlreadyProvidingPower)
            {
                cmdline.Add("-w");
            }

            if (Config.Power && !Config.AlreadyProvidingPower && Config.PowerOverride)
            {
                // Voltage is clamped from below: an override of 0.1 is written as 0.25, and 3.3
                // stays 3.3.
                if (Config.PowerOverrideValue is decimal voltage)
                {
                    cmdline.Add("-a");
                    cmdline.Add(Math.Max(voltage, 0.25m).ToString());
                }
            }

            if (!Config.Turbo)
            {
                cmdline.Add("--no-turbo");
            }

            if (Config.SlowMode)
            {
                cmdline.Add("-l");
            }

            if (Config.SlowMode)
            {
                var delay = Config.SlowModeValue;
                if (delay > 0)
                {
                    cmdline.Add("--icsp-delay");
                    cmdline.Add(delay.ToString());
                }
            }

            if (Config.HEF && SelectedPartHasHEF)
            {
                cmdline.Add($"-r{Config.HEFValue}");
            }

            // The flags are sorted by value and each one's CmdLineCharAttribute character is
            // lowercased, giving a single argument; flags whose characters are P and C, in that
            // value order, give "-mpc".
            var opMemTypes = Config.opMemTypes.GetFlags();
            if (opMemTypes.IsNotEmpty())
            {
                cmdline.Add("-m" + opMemTypes.OrderBy(o => o).Select(omt => omt.GetAttr<CmdLineCharAttribute>().c.ToLower().ToString()).Join(""));
            }

            List<string> smMemTypes = new List<string>();

            if (Config.Power && Config.LeavePowerOn)
            {
                smMemTypes.Add("v");
            }

            if (Config.LeaveMCLROn)
            {
                smMemTypes.Add("m");
            }

            if (smMemTypes.Count > 0)
            {
                // With both flags set the argument is "-zvm". "v" needs Power as well as
                // LeavePowerOn.
                cmdline.Add($"-z{smMemTypes.Join("")}");
            }

            if (Config.Quiet)
            {
                cmdline.Add("-q");
            }
            
            // An argument that contains a space is wrapped in double quotes, so a hex file named
            // my file.hex is passed as "my file.hex".
            return cmdline.Select(a => a.Contains(" ") ? $"\"{a}\"" : a).Join(" ");
        }

        public void CancelWatch()
        {
            // Stops only future re-arming: a watch that is on stays on until a run stops it or
            // SetWatch(false) is called.
            this.shouldWatch = false;
        }

        public ITool Tool
        {
            // A null assignment reads back as NullTool, so callers never get null.
            get => tool ?? NullTool.Instance;
            set
            {
                // Changing the tool stops any watch and, through SetWatch, clears shouldWatch.
                tool = value;
                SetWatch(false);
            }
        }

        public EStatus Status
        {
            get => status_;
            set
            {
                // StatusChanged is raised even when the new value equals the old one.
                status_ = value;
                StatusChanged?.Raise(this);
            }
        }

        public ERunResult RunResult { get; private set; }

        public bool CanRun
        {
            get
            {
                if (Config.HexFile.IsEmpty())
                    return false;

                if (Tool == null || !Tool.IsReady)
                    return false;

                // An MChipPoBTool needs only a hex file and a ready tool; other tools also need an
                // accepted chip and at least one memory-type flag.
                if (!(Tool is MChipPoBTool))
                {
                    if (!chipValidator(this.config.SelectedChip))
                        return false;

                    if (this.Config.opMemTypes == 0)
                        return false;
                }

                if (status_ == EStatus.Running)
                    return false;
                
                return true;
            }
        }

        public enum EStatus
        {
            [Localised(5008)]
            [Colour("Black")]
            Idle,
            [Localised(5002)]
            [Colour("Blue")]
            Watching,
            [Localised(5003)]
            [Colour("DarkGreen")]
            Running,
        }

        /// <summary>
        /// Both are false when no chip is selected or it is not a PICChipRef, because the
        /// null-conditional yields null and the comparisons fail.
        /// </summary>
        public bool SelectedPartHasHEF => (config.SelectedChip as PICChipRef)?.part.HEFSAFFlashWords > 0;
        public bool SelectedPartHasTurbo => (config.SelectedChip as PICChipRef)?.part.SupportsTurboMode == true;

        public WatchConfig Config => config;

        public int PriorDelaySeconds { get; set; } = 0;
        public String AVRDudeFilename
        {
            get => avrDudeFilename;
            set
            {
                avrDudeFilename = value;
                // Raised on every assignment, including one to the same value.
                CommandLineChanged?.Raise(this);
            }
        }
    }
}
