/*
 * Exercises the GUICore shell through xUnit tests: start-up refusal when unlicensed or already
 * running, settings persistence, the project file dialog, the settings dialog, parts-list filling,
 * tray and toast handling, and hotplug rescans. ShellForm and ShellSettingsForm subclass the
 * generic form bases and expose their protected members, so each test can call them directly.
 * Every test first calls Start, which makes sure GUIApp's static logger and chip MRU exist even
 * though GUIApp.Main has not run. Tests change process-wide state (the user's settings file,
 * locale files, PKSIM_* environment variables, static events) and put it back in finally blocks,
 * so later tests see the defaults. Dialogs and windows are driven by WinForms timers, by
 * reflection into Mono's Windows Forms internals, and by direct X11 calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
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
    /// The application shell of GUICore: GUIApp.Main's start checks, and the jobs of the main
    /// window bases behind the licence check. The forms are built directly, as GUIApp.Main would
    /// build them after the check.
    /// </summary>
    public class GUIShellTests
    {
        /// <summary>
        /// Reaches public, private, instance and static members alike; every reflection lookup in
        /// this class uses it.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>
        /// Empty subclass that gives the generic form bases a concrete settings type.
        /// </summary>
        public class ShellSettings : GUIFormSettings { }

        /// <summary>
        /// Wraps protected members of GangedGUIFormBase and GUIFormBase as public ones, so tests
        /// can call them without going through menus.
        /// </summary>
        public class ShellForm : GangedGUIFormBase<ShellSettings>
        {
            /// <summary>
            /// Counts constructor runs across the whole process; the licence test compares it
            /// before and after to show GUIApp.Main never built a form.
            /// </summary>
            public static int built;
            /// <summary>
            /// Every form is built with GUIApp's shared logger, so Start must have run first.
            /// </summary>
            public ShellForm(string licensee, string[] args) : base(licensee, args, GUIApp.Logger) { built++; ShowInTaskbar = false; }
            /// <summary>
            /// Tests build forms with a fixed licensee and an empty argument list.
            /// </summary>
            public ShellForm() : this("tester", new string[0]) { }
            public Task Parts(PKToolControl tool, ProgConfigControl config, GUICore.ToolStrip strip) => PopulatePartsListControl(tool, config, strip);
            public string Dialog(DialogPurpose purpose, string file, string path) => ShowLoadOrSaveProjectDialog(purpose, "pkx", file, path);
            public MRUMenuItemList Recent => mruList;
            /// <summary>
            /// Write-only, and set before Show so minimising already goes to the tray.
            /// </summary>
            public bool ToTray { set => MinimiseToTray = value; }
            public Task Toast(string message, bool persistent) => ShowToast(message, persistent);
            public Task Dismiss() => DismissToast();
            public HotplugWatcher Watcher => usbDevWatcher;
            public PowerControlGUIMgr PowerControl => powerControlGUIMgr;
        }

        /// <summary>
        /// Has one checkbox bound to ShowToasts, plus OK and Cancel buttons whose DialogResult ends
        /// the modal dialog with that result.
        /// </summary>
        public class ShellSettingsForm : SettingsFormBase<Form, ShellSettings>
        {
            public readonly CheckBox toasts = new CheckBox();
            public readonly Button ok = new Button { DialogResult = DialogResult.OK };
            public readonly Button cancel = new Button { DialogResult = DialogResult.Cancel };

            public ShellSettingsForm()
            {
                Controls.AddRange(new Control[] { toasts, ok, cancel });
                ShowInTaskbar = false;
                // Load fires inside ShowDialog, so the checkbox is bound only once the dialog
                // opens, not at construction.
                Load += (s, e) => binder.AddBinding(toasts, nameof(ShellSettings.ShowToasts));
            }
        }

        /// <summary>The console exe is the entry assembly; GUIApp's logger and chip list exist.</summary>
        static void Start()
        {
            _ = Cli.LicenceExitCode;
            // Each value is set only when missing, so repeated calls across tests keep the first
            // instance. The logger goes through the private field logger.
            if (GUIApp.Logger is null)
                typeof(GUIApp).GetField("logger", Any).SetValue(null, new Logger());
            if (GUIApp.ChipMRU is null)
                typeof(GUIApp).GetProperty(nameof(GUIApp.ChipMRU)).SetValue(null, new ChipMRU(10));
        }

        /// <summary>
        /// Depth-first flattening of a control tree that leaves out the root. For example, a form
        /// holding a panel that holds a combo gives [panel, combo].
        /// </summary>
        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        [Fact]
        public void UnlicensedStartShowsTheLicenceErrorAndASecondStartIsRefused()
        {
            Start();
            // Mono's private form behind MessageBox.Show; the tick handler finds open message
            // boxes by this exact type.
            var boxType = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic);
            var messages = new List<string>();
            // GUIApp.Main attaches a fatal ThreadException handler; it is taken off afterwards, so
            // later tests' exceptions do not end in message boxes.
            var threadException = typeof(Application).GetField("ThreadException", Any);
            // The ThreadException handler delegate as it stands now, written back in the finally
            // block below.
            var handlers = threadException.GetValue(null);
            void RunMain()
            {
                // GUIApp.Main runs on its own STA thread, as WinForms needs. The timer is made on
                // that thread, so its Tick runs inside Main's message loop while a message box is
                // modal.
                var thread = new Thread(() =>
                {
                    using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                    {
                        // Answers each message box as a user would.
                        timer.Tick += (s, e) =>
                        {
                            foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType() == boxType).ToList())
                            {
                                // The shown text is read from Mono's private msgbox_text field
                                // before the box is closed.
                                messages.Add((string)boxType.GetField("msgbox_text", Any).GetValue(box));
                                box.Close();
                            }
                        };
                        timer.Start();
                        GUIApp.Main<ShellForm>(new string[0]);
                    }
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                // A 20-second bound makes a hung Main fail the test instead of blocking the run.
                Assert.True(thread.Join(20000), "GUIApp.Main did not return");
            }

            // Snapshot taken before either run; the second assertion checks it is unchanged.
            var built = ShellForm.built;
            try
            {
                // The two runs come one after the other. The expected messages below show the
                // first reports the licence failure and the second is refused as a running
                // instance.
                RunMain();
                RunMain();
            }
            finally { threadException.SetValue(null, handlers); }

            Assert.Equal(new[] { "Product license could not be validated", Meta.AppTitle + " is already running" }, messages);
            Assert.Equal(built, ShellForm.built);
        }

        [Fact]
        public void SettingsFileKeepsWindowBoundsLanguageAndSounds()
        {
            Start();
            // The per-user settings file the form writes on close; the assertion after the first
            // form checks it now exists.
            var cfg = infinity.helpers.Helpers.MakeUserProfileRelativeFilename(Meta.AppName + ".cfg");
            // A made-up locale xx under Locale.LocaleDir, holding one entry, so the chosen
            // language can be checked after a restart.
            var localeDir = Path.Combine(Locale.LocaleDir, "xx");
            var localeFile = Path.Combine(localeDir, "xx.locale");
            Directory.CreateDirectory(localeDir);
            File.WriteAllText(localeFile, "8000,Available version:,Version disponible\n");
            // Rescans the locale directory so the new file is known before Load is given its path.
            Locale.FindLocaleFiles();
            // Removed so the first form starts from default settings.
            File.Delete(cfg);
            try
            {
                using (var form = new ShellForm())
                {
                    form.Show();
                    Application.DoEvents();
                    // Set after Show, so the bounds saved on close are these, not the initial
                    // ones.
                    form.Bounds = new Rectangle(40, 50, 320, 240);
                    // As a LocaleToolstripButton.LocaleSelected handler does.
                    GUIApp.Locale.Load(localeFile);
                    form.Settings.UseSuccessSound = true;
                    form.Settings.SuccessSoundFile = "done.wav";
                    // Closing saves bounds, the loaded locale and the sound settings to cfg.
                    form.Close();
                }
                Assert.True(File.Exists(cfg));

                // Resets the locale, so the next check proves the second form restores it from the
                // file.
                GUIApp.Locale.Load("");
                using (var form = new ShellForm())
                {
                    Assert.Equal(Path.GetFullPath(localeFile), Path.GetFullPath(GUIApp.Locale.CurrentLocaleFile.filename));
                    form.Show();
                    Application.DoEvents();
                    // Checked after Show, since the saved bounds are applied to a shown window.
                    Assert.Equal(new Rectangle(40, 50, 320, 240), form.Bounds);
                    Assert.True(form.Settings.UseSuccessSound);
                    Assert.Equal("done.wav", form.Settings.SuccessSoundFile);
                    form.Close();
                }

                // An unreadable file gives the defaults; the form still opens.
                File.WriteAllText(cfg, "<not settings");
                // The form is never shown; building it alone reads the unparseable file, and
                // FormBounds stays null.
                using (var form = new ShellForm())
                    Assert.Null(form.Settings.FormBounds);
            }
            finally
            {
                // Clean-up order matters: the locale directory is gone before the rescan, and the
                // default locale is reloaded last.
                File.Delete(cfg);
                Directory.Delete(localeDir, true);
                Locale.FindLocaleFiles();
                GUIApp.Locale.Load("");
            }
        }

        [Fact]
        public void ProjectDialogOffersTheCallersFileAndRemembersTheChosenOne()
        {
            Start();
            // A unique directory per run, so parallel or leftover runs cannot collide.
            var dir = Path.Combine(Path.GetTempPath(), "guishell-" + Guid.NewGuid().ToString("N"));
            // The recent file sits in a different folder from wanted, so the dialog showing
            // wanted.pkx proves it uses the caller's file rather than the MRU entry.
            var recent = Path.Combine(dir, "old", "recent.pkx");
            var wanted = Path.Combine(dir, "wanted.pkx");
            Directory.CreateDirectory(Path.GetDirectoryName(recent));
            File.WriteAllText(recent, "");
            File.WriteAllText(wanted, "");
            var offered = new List<string>();
            try
            {
                using (var form = new ShellForm())
                using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
                {
                    form.Show();
                    Application.DoEvents();
                    // Seeds the MRU with one entry, so the final order shows where the chosen file
                    // is put.
                    form.Recent.SetTo(new[] { recent });
                    // Reads what the open dialog offers, then presses its Open button.
                    timer.Tick += (s, e) =>
                    {
                        // The dialog is the one other visible open form that contains a ComboBox;
                        // it returns early until the modal dialog has appeared.
                        var dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible && All(f).OfType<ComboBox>().Any());
                        if (dlg is null) return;
                        // Stopped before accepting, so a later tick cannot act on another form.
                        timer.Stop();
                        offered.AddRange(All(dlg).OfType<ComboBox>().Select(c => c.Text));
                        dlg.AcceptButton.PerformClick();
                    };
                    timer.Start();
                    // Blocks modally; the timer keeps ticking inside the dialog's own loop and
                    // closes it.
                    var chosen = form.Dialog(GUIFormBase<ShellSettings>.DialogPurpose.Load, wanted, null);

                    Assert.Contains("wanted.pkx", offered);
                    Assert.Equal(wanted, chosen);
                    // The chosen file moves to the front of the MRU, ahead of the earlier entry.
                    Assert.Equal(new[] { wanted, recent }, form.Recent);
                    form.Close();
                }
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void SettingsDialogEditsACopyThatOKReturnsAndCancelDrops()
        {
            Start();
            // The caller's copy starts with ShowToasts false. The dialog must show that state and
            // must never change it.
            var settings = new ShellSettings { ShowToasts = false, SuccessSoundFile = "done.wav" };
            (DialogResult, ShellSettings) Edit(Func<ShellSettingsForm, Button> press)
            {
                using (var dlg = new ShellSettingsForm())
                {
                    // BeginInvoke defers the edit until Shown has returned and the modal loop
                    // runs, so the button click ends a fully opened dialog.
                    dlg.Shown += (s, e) => dlg.BeginInvoke((Action)(() =>
                    {
                        Assert.False(dlg.toasts.Checked);
                        dlg.toasts.Checked = true;
                        press(dlg).PerformClick();
                    }));
                    // Returns the dialog result together with the dialog's own Settings after it
                    // closes.
                    return (dlg.ShowDialog(null, settings), dlg.Settings);
                }
            }

            var (result, copy) = Edit(d => d.ok);
            Assert.Equal(DialogResult.OK, result);
            Assert.True(copy.ShowToasts);
            Assert.Equal("done.wav", copy.SuccessSoundFile);
            // The dialog returns a separate object, and the caller's settings keep ShowToasts
            // false.
            Assert.NotSame(settings, copy);
            Assert.False(settings.ShowToasts);

            // Cancel also edited the checkbox, yet the original stays unchanged.
            Assert.Equal(DialogResult.Cancel, Edit(d => d.cancel).Item1);
            Assert.False(settings.ShowToasts);
        }

        [Fact]
        public void PartsListIsFilledFromTheDeviceFileOrFromTheDetectedPart()
        {
            Start();
            // Loads the device file so DevFile.SupportedParts is filled before the first list is
            // compared.
            PKCore.Common.ReadDeviceFile(new Logger());
            // Read when the tools are scanned below; the test expects tool PARTS1 and part
            // PIC16F84A from these values.
            Environment.SetEnvironmentVariable("PKSIM_TOOLS", "PK2:PARTS1");
            Environment.SetEnvironmentVariable("PKSIM_PART", "PIC16F84A");
            try
            {
                Ui.With(() =>
                {
                    using (var form = new ShellForm())
                    {
                        var tool = new PKToolControl();
                        var config = new ProgConfigControl();
                        var strip = new GUICore.ToolStrip();
                        form.Controls.AddRange(new Control[] { tool, config, strip });
                        form.Show();
                        Application.DoEvents();
                        // Exactly one ComboBox inside the device picker; Single fails if that
                        // changes.
                        var combo = All(config.devicePicker).OfType<ComboBox>().Single();
                        string[] Listed() => combo.Items.Cast<PKCore.Common.IChipRef>().Select(p => p.name).ToArray();

                        var task = form.Parts(tool, config, strip);
                        Pump(() => task.IsCompleted);
                        // With the wand off, every supported part is listed, sorted by part name.
                        Assert.Equal(DevFile.SupportedParts.Select(p => p.PartName).OrderBy(n => n), Listed());

                        // With the wand on, only the part found on the selected tool is listed.
                        ToolCache.Scan();
                        tool.RefreshToolList();
                        tool.TrySelectTool("PARTS1");
                        Assert.IsType<PKTool>(tool.Tool);
                        config.devicePicker.WandButtonChecked = true;
                        task = form.Parts(tool, config, strip);
                        // Detection gets a longer 20-second limit than the plain list fill.
                        Pump(() => task.IsCompleted, 20000);
                        Assert.Null(task.Exception);
                        Assert.Equal(new[] { "PIC16F84A" }, Listed());
                        Assert.Equal("PIC16F84A", config.devicePicker.TargetDeviceName);
                        // The detected part is also put at the front of the shared chip MRU.
                        Assert.Equal("PIC16F84A", GUIApp.ChipMRU.First());

                        // A tool unplugged during detection fails the search, and power control
                        // comes back.
                        Environment.SetEnvironmentVariable("PKSIM_TOOLS", null);
                        task = form.Parts(tool, config, strip);
                        Pump(() => task.IsCompleted, 20000);
                        Assert.NotNull(task.Exception);
                        // After the failed search, power control is no longer suspended.
                        Assert.False(form.PowerControl.Suspend);
                        form.Close();
                    }
                });
            }
            finally
            {
                // Clears both variables and rescans, so ToolCache holds no test tools for later
                // tests.
                Environment.SetEnvironmentVariable("PKSIM_TOOLS", null);
                Environment.SetEnvironmentVariable("PKSIM_PART", null);
                ToolCache.Scan();
            }
        }

        /// <summary>
        /// Direct Xlib calls into the X server that Mono's Windows Forms driver talks to.
        /// </summary>
        [DllImport("libX11")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11")] static extern int XChangeProperty(IntPtr display, IntPtr window, IntPtr property, IntPtr type, int format, int mode, IntPtr[] data, int count);
        [DllImport("libX11")] static extern int XDeleteProperty(IntPtr display, IntPtr window, IntPtr property);
        [DllImport("libX11")] static extern int XFlush(IntPtr display);

        /// <summary>
        /// Xvfb runs no window manager; this does its part of (un)minimising a window: it sets or
        /// clears _NET_WM_STATE_HIDDEN, which Mono reads as the window state.
        /// </summary>
        static void WindowManagerHides(Form form, bool hidden)
        {
            var swf = typeof(Form).Assembly;
            // The X display connection Mono's X11 driver keeps in a private static field.
            var display = (IntPtr)swf.GetType("System.Windows.Forms.XplatUIX11").GetField("DisplayHandle", Any).GetValue(null);
            var hwnd = swf.GetType("System.Windows.Forms.Hwnd");
            // Maps the form handle to Mono's Hwnd object, whose WholeWindow is the X window id of
            // the top-level window.
            var window = (IntPtr)hwnd.GetProperty("WholeWindow", Any).GetValue(hwnd.GetMethod("ObjectFromHandle", Any).Invoke(null, new object[] { form.Handle }));
            var state = XInternAtom(display, "_NET_WM_STATE", false);
            if (hidden)
                XChangeProperty(display, window, state, (IntPtr)4 /* XA_ATOM */, 32, 0, new[] { XInternAtom(display, "_NET_WM_STATE_HIDDEN", false) }, 1);
            else
                XDeleteProperty(display, window, state);
            // Flushes so the X server has the change before the test pumps events.
            XFlush(display);
        }

        [Fact]
        public void MinimisedWindowGoesToTheTrayAndToastsShowAndGo()
        {
            Start();
            Ui.With(() =>
            {
                using (var form = new ShellForm())
                {
                    // Private fields of GUIFormBase, read to check the tray icon and click the
                    // restore menu item.
                    var tray = (NotifyIcon)typeof(GUIFormBase<ShellSettings>).GetField("notifyIcon1", Any).GetValue(form);
                    var restore = (ToolStripMenuItem)typeof(GUIFormBase<ShellSettings>).GetField("restoreToolStripMenuItem", Any).GetValue(form);
                    form.ToTray = true;
                    form.Show();
                    Application.DoEvents();

                    // Setting Minimized alone is not enough under Xvfb; the hidden state must also
                    // appear on the window for the form to hide and show the tray icon.
                    form.WindowState = FormWindowState.Minimized;
                    WindowManagerHides(form, true);
                    Pump(() => !form.Visible, 2000);
                    Assert.False(form.Visible);
                    Assert.True(tray.Visible);

                    // Mono's Show() raises Resize with the state it last read, so the window
                    // manager's restore is let through first.
                    WindowManagerHides(form, false);
                    Pump(() => false, 300);
                    // The tray menu's restore item shows the form again at Normal state and hides
                    // the tray icon.
                    restore.PerformClick();
                    Application.DoEvents();
                    Assert.True(form.Visible);
                    Assert.Equal(FormWindowState.Normal, form.WindowState);
                    Assert.False(tray.Visible);

                    // A persistent toast; the task completes once the popup is shown, leaving
                    // exactly one ToastPopup open.
                    var toast = form.Toast("Programming done", true);
                    Pump(() => toast.IsCompleted);
                    var popup = Application.OpenForms.OfType<ToastPopup>().Single();
                    Assert.True(popup.Visible);
                    Assert.Equal("Programming done", popup.Text);
                    // Dismissing closes the popup, so no ToastPopup remains open.
                    var dismiss = form.Dismiss();
                    Pump(() => dismiss.IsCompleted);
                    Assert.Empty(Application.OpenForms.OfType<ToastPopup>());
                    form.Close();
                }
            });
        }

        [Fact]
        public void ToolNoticeRescansTheToolsAndOtherDevicesDoNot()
        {
            Start();
            // HotplugWatcher's private notification struct, filled and marshalled below as the
            // message's lParam.
            var broadcast = typeof(HotplugWatcher).GetNestedType("DevBroadcastDeviceinterface", BindingFlags.NonPublic);
            var wndProc = typeof(HotplugWatcher).GetMethod("WndProc", Any);
            // The PK2 vendor and product IDs come from the attribute on PICkitVersions.PK2, so the
            // path below matches a real tool.
            var pk2 = typeof(PK.PICkitVersions).GetField("PK2").GetCustomAttribute<PK.PICkitUSBDevIDAttribute>();

            // What Windows sends a window registered with RegisterDeviceNotification.
            void Notice(HotplugWatcher watcher, bool arrival, string usbPath)
            {
                var dbcc = Activator.CreateInstance(broadcast);
                // The size field carries the struct's marshalled size, the same amount allocated
                // for lParam.
                broadcast.GetField("size", Any).SetValue(dbcc, Marshal.SizeOf(broadcast));
                broadcast.GetField("DeviceType", Any).SetValue(dbcc, Enum.ToObject(broadcast.GetField("DeviceType", Any).FieldType, 5));
                broadcast.GetField("dbcc_name", Any).SetValue(dbcc, usbPath);
                // Unmanaged memory for the struct, freed in finally after WndProc has read it.
                var lParam = Marshal.AllocHGlobal(Marshal.SizeOf(broadcast));
                try
                {
                    Marshal.StructureToPtr(dbcc, lParam, false);
                    // arrival picks between the two wParam values for an added and a removed
                    // device.
                    var msg = Message.Create(watcher.Handle, 0x0219, (IntPtr)(arrival ? 0x8000 : 0x8004), lParam);
                    // WndProc is invoked directly through reflection, so no real device or OS
                    // notification is involved.
                    wndProc.Invoke(watcher, new object[] { msg });
                }
                finally { Marshal.FreeHGlobal(lParam); }
            }
            // A device interface path with the IDs as four upper-case hex digits; vid 0x12 gives
            // VID_0012.
            string UsbPath(ushort vid, ushort pid, string serial) => $@"\\?\USB#VID_{vid:X4}&PID_{pid:X4}#{serial}#{{a5dcbf10-6530-11d2-901f-00c04fb951ed}}";

            var scans = 0;
            var others = 0;
            // Incremented with Interlocked, so a Scanned raise from another thread is counted
            // atomically.
            EventHandler counter = (s, e) => Interlocked.Increment(ref scans);
            EventHandler<HotplugWatcher.USBAddedOrRemovedEventArgs> other = (s, e) => others++;
            // Forms of earlier tests are closed but keep their rescan subscriptions (GUIFormBase
            // never drops them); only this test's form is to rescan.
            typeof(HotplugWatcher).GetField(nameof(HotplugWatcher.ToolAddedOrRemoved), Any).SetValue(null, null);
            ToolCache.Scanned += counter;
            HotplugWatcher.OtherDeviceAddedOrRemoved += other;
            try
            {
                using (var form = new ShellForm())
                {
                    form.Show();
                    Application.DoEvents();

                    Environment.SetEnvironmentVariable("PKSIM_TOOLS", "PK2:HOT1");
                    // Each notice resets the count first, so every wait sees only the scan it
                    // caused.
                    scans = 0;
                    Notice(form.Watcher, true, UsbPath(pk2.vendorID, pk2.productID, "HOT1"));
                    Pump(() => scans > 0);
                    // The arrival rescan picks up the tool named in PKSIM_TOOLS.
                    Assert.Contains(ToolCache.Tools, t => t.UniqueID == "HOT1");

                    Environment.SetEnvironmentVariable("PKSIM_TOOLS", null);
                    scans = 0;
                    // The variable is cleared first, so the removal rescan finds no tools.
                    Notice(form.Watcher, false, UsbPath(pk2.vendorID, pk2.productID, "HOT1"));
                    Pump(() => scans > 0);
                    Assert.Empty(ToolCache.Tools);

                    scans = 0;
                    // IDs that are not a PICkit's raise OtherDeviceAddedOrRemoved once and start
                    // no rescan.
                    Notice(form.Watcher, true, UsbPath(0x046D, 0xC52B, "MOUSE"));
                    Pump(() => false, 1000);
                    Assert.Equal(1, others);
                    Assert.Equal(0, scans);
                    form.Close();
                }
            }
            finally
            {
                // Removes both handlers so they do not count in later tests.
                ToolCache.Scanned -= counter;
                HotplugWatcher.OtherDeviceAddedOrRemoved -= other;
                Environment.SetEnvironmentVariable("PKSIM_TOOLS", null);
            }
        }
    }
}
