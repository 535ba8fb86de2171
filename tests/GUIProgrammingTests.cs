/*
 * Drives the programming controls against simulated tools and a simulated part, which are chosen
 * through the PKSIM_TOOLS and PKSIM_PART environment variables. The tests assert on menu texts,
 * selections, config values, generated command lines and log output. The constructor loads the
 * device file, empties the recent-parts list and attaches two tools and a part; Dispose detaches
 * them, clears the tool cache and removes the temp directory. Each test runs through OnThisThread,
 * which builds a fresh form, routes posted callbacks back to it with a FormContext and disposes it
 * at the end. Watcher builds an AutoWatcher with short polling and retry intervals so
 * file-triggered runs finish quickly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GUICore;
using GUICore.Controls;
using infinity.helpers;
using infinity.helpers.Logging;
using PKCore;
using Xunit;
using static Tests.Ui;

namespace Tests
{
    /// <summary>
    /// GUICore's programming panel on the simulated tools and chip (stubs/): pick a programmer and
    /// a part, set the options, auto-watch a hex file and program it, switch target power.
    /// </summary>
    public class GUIProgrammingTests : IDisposable
    {
        /// <summary>
        /// Written to each watched or locked file; the tests only check that programming from it
        /// succeeds.
        /// </summary>
        const string Hex = ":0400000001300028A3\n:02400E00F13F80\n:00000001FF\n";
        /// <summary>
        /// A fresh directory per test instance, so tests never share hex files; Dispose deletes it
        /// with everything inside.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "guiprog-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every logged line passes the filter into logText, so tests can assert on messages from
        /// detection, programming and the watcher.
        /// </summary>
        readonly Logger log = new Logger();
        readonly StringWriter logText = new StringWriter();
        /// <summary>
        /// Set anew by OnThisThread for each test; Show adds controls to it and FormContext
        /// marshals through it.
        /// </summary>
        Form form;

        /// <summary>
        /// Posts to this test's thread through its form. Mono's WinForms context posts through one
        /// control made on the first thread that used it, and xunit may run this test on another.
        /// Controls of earlier tests stay subscribed to ToolCache.Scanned; their posts are dropped.
        /// </summary>
        class FormContext : SynchronizationContext
        {
            readonly Control control;
            /// <summary>
            /// Reading Handle creates the native window now, on the constructing thread, so later
            /// BeginInvoke and Invoke calls have a handle to marshal to and run on this thread.
            /// </summary>
            public FormContext(Control control) { this.control = control; _ = control.Handle; }
            /// <summary>
            /// Queues the callback without waiting; once the form is disposed, posts are dropped
            /// instead of throwing.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { if (!control.IsDisposed) control.BeginInvoke(d, new[] { state }); }
            /// <summary>
            /// Blocks the caller until the callback has run on the form's thread, with the same
            /// disposed-form guard as Post.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) { if (!control.IsDisposed) control.Invoke(d, new[] { state }); }
        }

        public GUIProgrammingTests()
        {
            // The value is discarded; only evaluating the getter matters, so any setup it triggers
            // runs before the device file is read.
            _ = Cli.LicenceExitCode;
            Directory.CreateDirectory(dir);
            log.AttachOutput(logText, l => true);
            // Loads the part data behind DevFile.SupportedParts and SupportedPICChipRefs, which
            // Chip and the pickers read.
            Common.ReadDeviceFile(log);
            // The setter is reached by reflection, and a ChipMRU made from an empty array replaces
            // whatever earlier tests remembered. Recent-part assertions therefore start from
            // nothing.
            typeof(GUIApp).GetProperty(nameof(GUIApp.ChipMRU)).SetValue(null, new ChipMRU(10, new string[0]));
            // Two tools with serials SERIAL1 and SERIAL2 plus one part; tests call Attach again to
            // unplug tools or change the part.
            Attach("PK2:SERIAL1,PK3:SERIAL2", "PIC16F84A");
        }

        public void Dispose()
        {
            // Clearing both variables detaches everything, and clearing the cache drops this
            // test's tools so the next test's Scan starts fresh.
            Attach(null, null);
            ToolCache.Clear();
            Directory.Delete(dir, true);
        }

        /// <summary>Runs a test with its posts and awaits coming back to this thread's form.</summary>
        void OnThisThread(Action test) => Ui.With(() => { try { test(); } finally { form.Dispose(); } },
            () => new FormContext(form = new Form { ShowInTaskbar = false, Width = 480, Height = 420 }));

        /// <summary>
        /// Passing null removes a variable. The change is seen only at the next ToolCache.Scan or
        /// detection, which is why tests scan after calling this.
        /// </summary>
        static void Attach(string tools, string part)
        {
            Environment.SetEnvironmentVariable("PKSIM_TOOLS", tools);
            Environment.SetEnvironmentVariable("PKSIM_PART", part);
        }

        /// <summary>
        /// Disabled items get " (x)" appended, so one array checks both order and greyed state;
        /// separators show as empty strings.
        /// </summary>
        static string[] Texts(ContextMenuStrip menu) => menu.Items.Cast<ToolStripItem>().Select(i => i.Text + (i.Enabled ? "" : " (x)")).ToArray();

        /// <summary>Hands a window message (here a key press) to the control's own WndProc.</summary>
        static void Send(Control control, int msg, IntPtr wParam) =>
            typeof(Control).GetMethod("WndProc", Private).Invoke(control, new object[] { Message.Create(control.Handle, msg, wParam, IntPtr.Zero) });

        /// <summary>
        /// DoEvents lets the shown form create handles and process pending messages before the test
        /// touches the control, which is returned for chaining.
        /// </summary>
        T Show<T>(T control) where T : Control
        {
            form.Controls.Add(control);
            form.Show();
            Application.DoEvents();
            return control;
        }

        /// <summary>
        /// Single throws if the name is absent or appears twice among the supported parts.
        /// </summary>
        static Common.IChipRef Chip(string name) => DevFile.SupportedPICChipRefs.Single(c => c.name == name);

        /// <summary>
        /// Only tools found by the last scan are searched, so call this after ToolCache.Scan;
        /// Single throws for an unknown serial.
        /// </summary>
        static PKTool Tool(string serial) => ToolCache.Tools.OfType<PKTool>().Single(t => t.UniqueID == serial);

        [Fact]
        public void ToolPickersListScannedToolsSelectBySerialOrDescriptorAndRefresh()
            => OnThisThread(() =>
            {
                // Scanning before the controls exist makes them list the tools as soon as they are
                // created.
                ToolCache.Scan();
                // Counts handlers on the static events that pickers subscribe to. The snapshot is
                // taken before any picker exists, so after disposal the counts must return to it.
                int[] Listeners() => new[] { Handlers(typeof(ToolCache), "Scanned"), Handlers(typeof(ToolCache), "SupportedToolsChanged"), Handlers(typeof(PKTool), "ToolAliasLookupCallbackChanged"),
                    Handlers(typeof(DropdownListPickerController<ITool>), "ObjectsInUseChanged"), Handlers(typeof(ToolPickerButton), "ToolsInUseChanged") };
                var listeners = Listeners();
                var picker = Show(new PKToolControl());
                var button = Show(new ToolPickerButton { Top = 60 });
                var menu = picker.DropdownMenu.Value.Item1;

                // A button made after the scan lists the tools before the next one.
                Assert.Equal(new[] { "PICkit 2 <SERIAL1>", "PICkit 3 <SERIAL2>", "", "Refresh" }, Texts(Field<ContextMenuStrip>(button, "mnuPKSelector")));
                // The button takes its tool by serial, like the picker below.
                button.TrySelectTool("SERIAL2");
                Assert.Equal("SERIAL2", button.Tool.UniqueID);

                picker.TrySelectTool("SERIAL1");
                // The picker's own text carries a "(Ready)" status suffix that the button's menu
                // items lack.
                Assert.Equal("PICkit 2 <SERIAL1> (Ready)", picker.Text);
                // A descriptor selects the same way a serial does.
                picker.TrySelectTool(Tool("SERIAL2").descriptor(PK.EToolDescriptorType.BySerial));
                Assert.Equal("SERIAL2", picker.Tool.UniqueID);
                // An unknown serial does not keep the previous choice; the picker falls back to
                // NullTool.
                picker.TrySelectTool("NOSUCH");
                Assert.Same(NullTool.Instance, picker.Tool);
                Assert.Equal("(no tool)", picker.Text);

                // Refresh rescans: an unplugged tool leaves the list.
                Attach("PK3:SERIAL2", "PIC16F84A");
                // Clicking Refresh rescans; the rebuilt menu arrives later, hence the wait for one
                // tool, a separator and Refresh.
                menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Refresh").PerformClick();
                Pump(() => menu.Items.Count == 3);
                Assert.Equal(new[] { "PICkit 3 <SERIAL2> (Ready)", "", "Refresh" }, Texts(menu));
                menu.Close();

                // Disposed pickers stop listening to the tool cache, aliases and claims.
                picker.Dispose();
                button.Dispose();
                // Unsubscribing may happen through posted callbacks, so the counts are waited for
                // before being compared.
                Pump(() => Listeners().SequenceEqual(listeners), 1000);
                Assert.Equal(listeners, Listeners());
            });

        [Fact]
        public void OwningPickersGreyEachOthersToolsReleaseThemAndReacquireAReplug()
            => OnThisThread(() =>
            {
                ToolCache.Scan();
                // Only a reacquires its tool after a replug; b keeps defaults.
                var a = Show(new PKToolControl { AutoReacquire = true });
                var b = Show(new PKToolControl { Top = 30 });

                a.TrySelectTool("SERIAL1");
                b.TrySelectTool("SERIAL2");
                // b owns SERIAL2, so a's menu lists it disabled.
                Assert.Contains("PICkit 3 <SERIAL2> (Ready) (x)", Texts(a.DropdownMenu.Value.Item1));

                // Both can let their tools go, and the other may then take one.
                a.ClearTool();
                b.ClearTool();
                b.TrySelectTool("SERIAL1");
                Assert.Equal("SERIAL1", b.Tool.UniqueID);
                b.ClearTool();

                // a claims SERIAL1, which is then unplugged; the next scan leaves a with NullTool.
                a.TrySelectTool("SERIAL1");
                Attach("PK3:SERIAL2", "PIC16F84A");
                ToolCache.Scan();
                Pump(() => a.Tool is NullTool);
                Assert.Equal("(no tool)", a.Text);
                Attach("PK3:SERIAL2,PK2:SERIAL1", "PIC16F84A");
                ToolCache.Scan();
                // Plugging SERIAL1 back makes the AutoReacquire picker take it again without being
                // asked.
                Pump(() => a.Tool is PKTool);
                Assert.Equal("SERIAL1", a.Tool.UniqueID);

                // Reacquired once: a later choice survives the next scans.
                a.TrySelectTool("SERIAL2");
                ToolCache.Scan();
                // The condition never holds, so this waits the full time, long enough for any scan
                // callback to run. a staying on SERIAL2 shows reacquiring happens only once.
                Pump(() => false, 300);
                Assert.Equal("SERIAL2", a.Tool.UniqueID);
            });

        [Fact]
        public void PartPickerCompletesTypedNamesKeepsRecentPartsAndDetectsTheAttachedPart()
            => OnThisThread(() =>
            {
                var config = new WatchConfig();
                var picker = Show(new TargetDevicePicker { Width = 300 });
                // Appended before the lists are built, so the recently used family already holds
                // it.
                GUIApp.ChipMRU.Append("PIC16F716");
                picker.PopulatePartsLists(DevFile.SupportedParts);
                // Binds the picker to config, so picking a part writes config.SelectedChip and
                // updates the recent list.
                picker.AttachTo(config);
                var combo = Field<SergeUtils.EasyCompletionComboBox>(picker, "cmbPart");

                combo.Focus();
                combo.Text = "675";
                // Assigning Text does not raise TextUpdate, which only typing does, so the
                // completion handler is called directly to filter on the typed digits.
                typeof(ComboBox).GetMethod("OnTextUpdate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(combo, new object[] { EventArgs.Empty });
                // Enter comes as the key messages a press sends (down, char, up).
                foreach (var msg in new[] { 0x100, 0x102, 0x101 })
                    Send(combo, msg, (IntPtr)Keys.Enter);
                Assert.Equal("PIC12F675", picker.TargetDevice?.name);
                Assert.Equal(SystemColors.Window, combo.BackColor);
                Assert.Equal(Chip("PIC12F675"), config.SelectedChip);
                Assert.Equal("PIC12F675", GUIApp.ChipMRU.First());

                // The "..." popup, with its search box: "(recently used)" holds the remembered
                // parts; a double-click picks one.
                Exception fault = null;
                // Exceptions thrown by UI handlers go to Application.ThreadException, not to the
                // test, so they are captured here and asserted null.
                ThreadExceptionEventHandler onFault = (s, e) => fault = e.Exception;
                Application.ThreadException += onFault;
                Field<Button>(picker, "btnDevicePopup").PerformClick();
                Pump(() => false, 200);
                Application.ThreadException -= onFault;
                Assert.Null(fault);
                var list = Field<DevSelectControl>(picker, "devSelectControl");
                var families = Field<ListBox>(list, "lstFamilies");
                var chips = Field<ListBox>(list, "lstChips");
                // Syncing the popup to the current part before switching families.
                list.SelectedPart = picker.TargetDevice;
                families.SelectedIndex = 0;
                Assert.Equal("(recently used)", families.GetItemText(families.SelectedItem));
                // The recent list puts the newest part first, ahead of the one appended at setup.
                Assert.Equal(new[] { "PIC12F675", "PIC16F716" }, chips.Items.Cast<object>().Select(chips.GetItemText));
                // The last family holds a single part, which the double-click below picks.
                families.SelectedIndex = families.Items.Count - 1;
                Assert.Equal(new[] { "PIC18F25J10" }, chips.Items.Cast<object>().Select(chips.GetItemText));
                chips.SelectedIndex = 0;
                // The double-click handler is private and is invoked by reflection as if the user
                // double-clicked the chosen item.
                typeof(DevSelectControl).GetMethod("lstChips_DoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { chips, EventArgs.Empty });
                Pump(() => Equals(config.SelectedChip, Chip("PIC18F25J10")), 1000);
                Assert.Equal(Chip("PIC18F25J10"), config.SelectedChip);
                // The part picked from the popup becomes newest; the one picked by typing moves to
                // second.
                Assert.Equal(new[] { "PIC18F25J10", "PIC12F675" }, GUIApp.ChipMRU.Take(2));

                // The wand lists only the parts found on the tool, as the application wires it.
                Attach("PK2:SERIAL1", "PIC16F1509");
                ToolCache.Scan();
                // Detection runs on a pool thread so the form keeps pumping while the simulated
                // tool is searched. Unchecking restores the full part list.
                picker.WandButtonCheckedChanged += async (s, e) =>
                {
                    var found = picker.WandButtonChecked
                        ? await Task.Run(() => new DetectionPK(log).SearchAllParts(Tool("SERIAL1").descriptor(PK.EToolDescriptorType.BySerial)))
                        : DevFile.SupportedParts.ToArray();
                    // With the wand on, the first found part is also selected, which is why
                    // TargetDevice follows.
                    picker.PopulatePartsLists(found, picker.WandButtonChecked ? found.FirstOrNULL() : null);
                };
                picker.WandButtonChecked = true;
                // Detection finishes asynchronously; the combo holding one part shows the found
                // list has been applied.
                Pump(() => combo.Items.Count == 1);
                Assert.Equal("PIC16F1509", picker.TargetDevice?.name);

                // Nothing attached: the wand lets go and says so, and the whole list is back.
                picker.WandButtonChecked = false;
                // Unchecking first restores the full list, and the part is then removed so the
                // next detection finds nothing.
                Attach("PK2:SERIAL1", null);
                var boxes = 0;
                using (var closer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    // The message box is modal, so nothing after the checked assignment runs until
                    // it closes. This form timer still ticks inside its loop and closes every form
                    // other than the test's, counting them.
                    closer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f != form).ToList().ForEach(f => { boxes++; f.Close(); });
                    closer.Start();
                    picker.WandButtonChecked = true;
                    Pump(() => boxes > 0 && !picker.WandButtonChecked);
                }
                // Exactly one window must have opened, and unchecking the wand itself brought the
                // full list back.
                Assert.Equal(1, boxes);
                Assert.False(picker.WandButtonChecked);
                Assert.Equal(DevFile.SupportedParts.Count(), combo.Items.Count);
            });

        [Fact]
        public void ProgrammingOptionsGreyWhatThePartLacksAndLockWhileWatching()
            => OnThisThread(() =>
            {
                var config = new WatchConfig();
                var options = Show(new ProgConfigControl { Width = 420, Height = 320 });
                options.devicePicker.PopulatePartsLists(DevFile.SupportedParts);
                options.AttachTo(config);
                // Checkboxes are private fields, fetched by name.
                RetroCheckbox Box(string name) => Field<RetroCheckbox>(options, name);

                // A part with none of the optional features; each feature box must become
                // inapplicable.
                config.SelectedChip = Chip("PIC16F716");
                // The boxes may update after the assignment, so the test waits for the first one.
                Pump(() => !Box("chkEEMem").Applicable);
                Assert.False(Box("chkEEMem").Applicable);
                Assert.False(Box("chkEEMem").Checked);
                // Unchecking EEPROM also clears its flag in config, keeping config in step with
                // the boxes.
                Assert.False(config.OPMemTypes.HasFlag(PK.EOpMemTypes.EEPROM));
                Assert.False(Box("chkHEF").Applicable);
                Assert.False(Box("chkTurbo").Applicable);
                Assert.False(Box("chkLeavePowerOn").Applicable);

                config.SelectedChip = Chip("PIC16F1509");
                var hef = Field<HEFSAFCombo>(options, "cmbHEF");
                // The HEF sizes fill in once the HEF-capable part is applied.
                Pump(() => hef.Items.Count > 0);
                Assert.True(Box("chkHEF").Applicable);
                Assert.True(Box("chkTurbo").Applicable);
                Assert.Equal(new[] { "32 words", "64 words", "96 words", "128 words" }, hef.Items.Cast<object>().Select(hef.GetItemText));

                Box("chkHEF").Checked = true;
                Box("chkPower").Checked = true;
                Box("chkSlowMode").Checked = true;
                // Index 1 is "64 words" in the list above, which config stores as HEFValue 64.
                hef.SelectedIndex = 1;
                // The HEF combo enables only while its box is checked, and leave-power-on becomes
                // applicable with power on.
                Pump(() => hef.Enabled && Box("chkLeavePowerOn").Applicable);
                Assert.True(hef.Enabled);
                Assert.True(Box("chkLeavePowerOn").Applicable);
                Assert.Equal((byte)64, config.HEFValue);
                var watcher = new AutoWatcher(log);
                watcher.Config.CopyFrom(config);
                // The same options come out of the watcher's command line; the HEF choice of 64
                // shows as -r64.
                Assert.Equal("-p PIC16F1509 -w -l --icsp-delay 32 -r64 -mpc", watcher.GenerateCommandline());

                // The ICSP delay and override-voltage boxes are as high as a text box, and take typed values.
                Box("chkPowerOverride").Checked = true;
                // A plain text box in the same font gives the minimum height each numeric box must
                // reach.
                var height = new TextBox { Font = options.Font }.PreferredHeight;
                void Type(string name, string typed)
                {
                    var box = Field<NumericUpDown>(options, name);
                    Pump(() => box.Enabled);
                    Assert.True(box.Height >= height, $"{name} is {box.Height} px high");
                    box.Focus();
                    var text = box.Controls.OfType<TextBox>().Single();
                    // Selecting all first makes the typed characters replace the current value.
                    text.SelectAll();
                    foreach (var c in typed)
                        Send(text, 0x102, (IntPtr)c);
                    // Moving focus away makes the numeric box commit its edited text to Value, and
                    // config follows from there.
                    Box("chkProgmem").Focus();
                }
                Type("udSlowValue", "20");
                Pump(() => config.SlowModeValue == 20);
                Assert.Equal(20, config.SlowModeValue);
                Type("udPowerOverride", "4.5");
                Pump(() => config.PowerOverrideValue == 4.5m);
                Assert.Equal(4.5m, config.PowerOverrideValue);

                // Watching locks the part and power options but leaves the memory choices
                // editable.
                options.Status = AutoWatcher.EStatus.Watching;
                Assert.False(options.devicePicker.Enabled);
                Assert.False(Box("chkPower").Enabled);
                Assert.True(Box("chkProgmem").Enabled);
            });

        AutoWatcher Watcher(string hexfile)
        {
            // Scanning first lets Tool find SERIAL1 in the cache.
            ToolCache.Scan();
            // Three tries 100 ms apart give a locked file about 300 ms to be released before the
            // run fails.
            var watcher = new AutoWatcher(log) { MaxFileLockTries = 3, FileLockRetryInterval = TimeSpan.FromMilliseconds(100) };
            // The private file timer polls every 50 ms, so a changed write time is noticed
            // quickly.
            Field<FileWatchTimer>(watcher, "tmrFileWatch").Interval = 50;
            watcher.Config.HexFile = hexfile;
            watcher.Config.SelectedChip = Chip("PIC16F84A");
            watcher.Config.Power = true;
            watcher.Tool = Tool("SERIAL1");
            return watcher;
        }

        [Fact]
        public void AutoWatcherProgramsTheToolWhenTheWatchedFileChanges()
            => OnThisThread(() =>
            {
                var hexfile = Path.Combine(dir, "watched.hex");
                File.WriteAllText(hexfile, Hex);
                var watcher = Watcher(hexfile);
                AutoWatcher.RunStoppedEventArgs stopped = null;
                watcher.RunStopped += (s, e) => stopped = e;

                // The tool serial, the part, the hex path and power all appear in the command
                // line.
                Assert.Equal($"-2 -n SERIAL1 -p PIC16F84A -f {hexfile} -w -mpec", watcher.GenerateCommandline());
                watcher.SetWatch(true);
                Assert.Equal(AutoWatcher.EStatus.Watching, watcher.Status);
                // Waiting lets the timer record the file's current write time, so the change below
                // counts as a change.
                Pump(() => false, 200);
                // Moving the write time two seconds ahead differs from any recorded time without
                // rewriting the file.
                File.SetLastWriteTime(hexfile, DateTime.Now.AddSeconds(2));
                Pump(() => stopped != null, 20000);

                Assert.Equal(EExitCode.Success, stopped?.exitcode);
                // A file change starts an Implicit run, whereas RunAsync below is called with
                // Explicit.
                Assert.Equal(AutoWatcher.ERunTrigger.Implicit, stopped.trigger);
                Assert.Contains("Connected to PICkit 2 <SERIAL1>", logText.ToString());
                Assert.Contains("Writing program memory", logText.ToString());
                // After a successful run the watcher returns to Watching rather than stopping.
                Assert.Equal(AutoWatcher.EStatus.Watching, watcher.Status);
                Assert.Equal(AutoWatcher.ERunResult.Success, watcher.RunResult);
                watcher.SetWatch(false);

                // A change that no one listens to is let pass.
                using (var timer = new FileWatchTimer { Interval = 50, Filename = hexfile })
                {
                    timer.Start();
                    Pump(() => false, 200);
                    File.SetLastWriteTime(hexfile, DateTime.Now.AddSeconds(4));
                    Pump(() => false, 200);
                }
            });

        [Fact]
        public void AutoWatcherRetriesALockedFileAndReportsLockedOrMissingOnes()
            => OnThisThread(() =>
            {
                var hexfile = Path.Combine(dir, "locked.hex");
                File.WriteAllText(hexfile, Hex);
                var watcher = Watcher(hexfile);
                EExitCode? code = null;
                watcher.RunStopped += (s, e) => code = e.exitcode;
                // Clears the last code, starts an explicit run and waits for the task; the code
                // comes from RunStopped.
                EExitCode? Run()
                {
                    code = null;
                    var run = watcher.RunAsync(hexfile, AutoWatcher.ERunTrigger.Explicit);
                    Pump(() => run.IsCompleted, 20000);
                    return code;
                }

                // Released within the tries: programmed.
                var writer = File.Open(hexfile, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                Task.Delay(150).ContinueWith(_ => writer.Dispose());
                Assert.Equal(EExitCode.Success, Run());

                // Here the lock is held for all three tries, so the run fails and reports the file
                // as not found, with a "cannot be opened" log line.
                using (File.Open(hexfile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    Assert.Equal(EExitCode.FileNotFoundError, Run());
                Assert.Contains("Error: Hexfile cannot be opened.", logText.ToString());
                Assert.Equal(AutoWatcher.ERunResult.Failure, watcher.RunResult);

                // A missing file yields the same exit code but a different log line.
                File.Delete(hexfile);
                Assert.Equal(EExitCode.FileNotFoundError, Run());
                Assert.Contains("Error: Hexfile does not exist.", logText.ToString());
                string error = null;
                watcher.Error += (s, e) => error = e.message;
                // Starting to watch a missing file raises Error, logs the message and leaves the
                // watcher Idle.
                watcher.SetWatch(true);
                Assert.Equal("Hex file does not exist", error);
                Assert.Contains("Hex file does not exist" + Environment.NewLine, logText.ToString());
                Assert.Equal(AutoWatcher.EStatus.Idle, watcher.Status);
            });

        [Fact]
        public void PowerHelpersSwitchTargetPowerAndReportIt()
            => OnThisThread(() =>
            {
                ToolCache.Scan();
                var tool = Tool("SERIAL1");
                var part = DevFile.SupportedParts.Single(p => p.PartName == "PIC16F84A");

                // Power-on returns success together with the voltage that was set.
                Assert.Equal((true, 3.3m), GUICore.Helpers.SetToolPowerOn(tool, log, part, 3.3m));
                var status = GUICore.Helpers.CheckToolStatusAndPower(tool, log);
                Assert.True(status?.detectedDevice);
                Assert.True(status?.isProvidingPower);
                // The measured supply only has to lie near the 3.3 V requested.
                Assert.InRange(status.Value.vdd, 3.2m, 3.4m);

                // Switching power off returns false, both the first time and again when power is
                // already off.
                Assert.False(GUICore.Helpers.SetToolPowerOff(tool, log));
                Assert.False(GUICore.Helpers.CheckToolStatusAndPower(tool, log)?.isProvidingPower);
                Assert.False(GUICore.Helpers.SetToolPowerOff(tool, log));

                // A new PKTool that no scan has found gives no status at all.
                Assert.Null(GUICore.Helpers.CheckToolStatusAndPower(new PKTool(), log));
            });
    }
}
