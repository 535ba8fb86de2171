/*
 * A generic WinForms base window that keeps a settings object of type TSettings as XML in the user
 * profile and restores the window's bounds and locale from it. It also keeps that object bound to
 * controls through a GUIBinder. The constructor reads the file first, then picks a locale, then
 * builds the binder, so the binder sees the loaded object; assigning Settings later rebinds it. On
 * close, the position goes to a current-user registry key and the whole settings object is written
 * back to the file. Minimising can hide the form behind a tray icon. USB hotplug events are
 * throttled before they trigger a tool cache scan.
 */
using GUICore.Controls;
using infinity.helpers;
using infinity.helpers.Logging;
using PKCore;
using static PKCore.DevFile;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using Task = System.Threading.Tasks.Task;

namespace GUICore
{
    public partial class GUIFormBase<TSettings> : Form
        where TSettings : class, new()
    {
        /// <summary>
        /// Only the bare name; SettingsFilename resolves it against the user profile each time it
        /// is read.
        /// </summary>
        private static readonly string SETTINGS_FILE_NAME = Meta.AppName + ".cfg";

        /// <summary>
        /// Read only by the Resize handler; it stays false unless a derived form sets it, so
        /// minimising then leaves the window on the taskbar.
        /// </summary>
        public bool MinimiseToTray { get; protected set; }

        /// <summary>
        /// Suspended for the whole of PopulatePartsListControl and resumed in its finally block.
        /// </summary>
        protected readonly PowerControlGUIMgr powerControlGUIMgr = new PowerControlGUIMgr();
        protected readonly HotplugWatcher usbDevWatcher = new HotplugWatcher();
        protected string SettingsFilename { get => infinity.helpers.Helpers.MakeUserProfileRelativeFilename(SETTINGS_FILE_NAME); }

        private TSettings settings = new TSettings();
        /// <summary>
        /// The setter dereferences settingsBinder, which is why the constructor writes the field
        /// directly before the binder exists.
        /// </summary>
        public TSettings Settings { get => settings; 
            set
            {
                settings = value;
                settingsBinder.RebindTo(settings);
            }
        }

        protected readonly GUIBinder<TSettings> settingsBinder;
        protected readonly Logger Log;
        protected readonly string licensee_name;
        /// <summary>
        /// Holds only "WindowPos", written on close and read in the Load handler.
        /// </summary>
        protected readonly Registry registry = new Registry(Microsoft.Win32.Registry.CurrentUser, @"Software\" + Meta.CompanyName + @"\" + Meta.AppName);

        /// <summary>
        /// Computed in the constructor from saved settings and held until the Load handler applies
        /// it.
        /// </summary>
        private Rectangle? StartingBounds = null;
        private ToastPopup toast = null;

        /// <summary>
        /// Builds the designer controls only; Log, licensee_name and settingsBinder stay null on
        /// this path.
        /// </summary>
        public GUIFormBase()
        {
            this.InitializeComponent();
        }

        public GUIFormBase(string licensee_name, Logger log)
            : this()
        {
            this.Log = log;
            this.licensee_name = licensee_name;




            // Set when the locale named in the settings file is applied; otherwise a fallback
            // locale is chosen below.
            bool locale_loaded = false;

            // retreive settings from the config file
            {
                TSettings loaded_settings = LoadSettings();
                // LoadSettings gives null only when the file is absent; a file that fails to parse
                // yields a fresh default object, which is used here with no bounds or locale.
                if (loaded_settings != null)
                {
                    settings = loaded_settings;

                    // actually restore window bounds
                    if (loaded_settings is IGUIFormSettings gfs)
                    {
                        if (gfs.FormBounds is Rect bounds)
                        {
                            this.StartPosition = FormStartPosition.Manual;
                            var disp_rect = (Rectangle)bounds;
                            // The size is first passed through ConstrainTo against the working
                            // area of the screen holding the saved rectangle. The rectangle is
                            // then constrained against that area after Inflate2 with half the
                            // window's width and height, for example 400 and 300 for an 800x600
                            // window.
                            disp_rect.Size = disp_rect.Size.ConstrainTo(Screen.GetWorkingArea((Rectangle)bounds).Size);
                            this.StartingBounds = disp_rect.ConstrainTo(Screen.GetWorkingArea((Rectangle)bounds).Inflate2(disp_rect.Width / 2, disp_rect.Height / 2));
                        }

                        // A null LocaleFile means no locale was saved; locales must be discovered
                        // before one can be loaded by name.
                        if (gfs.LocaleFile is string locale_name)
                        {
                            Locale.EnsureLocalesFound();
                            GUIApp.Locale.Load(locale_name);
                            locale_loaded = true;
                        }
                    }
                }
            }

            if (!locale_loaded)
            {
                GUIApp.Locale.LoadAppropriateLocale();
            }

            // Created after loading, so it binds the loaded object rather than the initial
            // default.
            settingsBinder = new GUIBinder<TSettings>(Settings);

            // The handler captures this particular object, so later locale changes keep being
            // written to it even if Settings is replaced afterwards.
            if (Settings is IGUIFormSettings gfs2)
            {
                // bind current locale to settings
                gfs2.LocaleFile = GUIApp.Locale.CurrentLocaleFile.filename;
                GUIApp.Locale.LocaleLoaded += (s, e) =>
                {
                    gfs2.LocaleFile = e.localeFile.filename;
                };
            }

            // Keeps the tray tooltip in step with the title.
            this.TextChanged += (s, e) =>
            {
                this.notifyIcon1.Text = this.Text;
            };

            // Setting the title here fires TextChanged and so updates the tray text.
            Load += (s, e) =>
            {
                this.Text = Meta.AppTitle; /* to trigger the Text changed event */

                // Only a stored non-null Point is applied.
                if (registry.GetValue<Point?>("WindowPos") is Point location)
                {
                    this.Location = location;
                }
                // Seeds the state that RestoreFromTrayIcon returns to.
                this.lastWindowState = this.WindowState;

                // Applied after the registry location, so saved settings bounds win when both
                // exist.
                if (this.StartingBounds is Rectangle bounds)
                {
                    this.Bounds = bounds;
                }

                this.notifyIcon1.Text = this.Text;
                this.notifyIcon1.Icon = this.Icon;

                // ensure it's created
                usbDevWatcher.CreateControl();
            };

            // Hides the window only when minimised with MinimiseToTray set; any other state hides
            // the icon and records the state, so a later tray restore returns to Normal or
            // Maximized.
            this.Resize += (s, e) =>
            {
                if (this.WindowState == FormWindowState.Minimized)
                {
                    if (MinimiseToTray)
                    {
                        this.notifyIcon1.Visible = true;
                        this.Hide();
                    }
                }
                else
                {
                    this.notifyIcon1.Visible = false;
                    this.lastWindowState = this.WindowState;
                }
            };

            // The event is looked up on the HotplugWatcher type, not on the usbDevWatcher
            // instance. Throttle turns a burst of add/remove events into one scan 500 ms after the
            // last one, delivered on an Rx scheduler thread rather than the UI thread. The
            // subscription is never disposed.
            Helpers.BlindObservableFromEvent(typeof(HotplugWatcher), nameof(usbDevWatcher.ToolAddedOrRemoved))
                .Throttle(TimeSpan.FromMilliseconds(500))
                .Subscribe(PKCore.ToolCache.Scan);
        }

        /// <summary>
        /// Show must come before the state change so the hidden window reappears; then it is
        /// restored to its pre-minimise state.
        /// </summary>
        protected void RestoreFromTrayIcon()
        {
            this.Show();
            this.WindowState = this.lastWindowState;
            this.notifyIcon1.Visible = false;
            this.BringToFront();
            this.Focus();
        }

        /// <summary>
        /// An existing toast is reused while Available is true; otherwise a new one is made.
        /// Persistent only turns off auto-dismiss, and the returned task completes when Show does.
        /// </summary>
        protected async Task ShowToast(string message, bool Persistent = false)
        {
            if (toast?.Available != true)
            {
                toast = new ToastPopup();
            }
            toast.AutoDismiss = !Persistent;
            toast.Text = message;
            await toast.Show();
        }

        /// <summary>
        /// Does nothing if no toast was ever created.
        /// </summary>
        protected async Task DismissToast()
        {
            if (toast != null)
            {
                await toast.Dismiss();
            }
        }

        /// <summary>
        /// Three outcomes: the deserialised object, null when the file does not exist, or a new
        /// default after any read or parse error, which is logged.
        /// </summary>
        private TSettings LoadSettings()
        {
            try
            {
                if (File.Exists(SettingsFilename))
                {
                    var ser = new XmlSerializer(typeof(TSettings));
                    using (FileStream fs = File.OpenRead(SettingsFilename))
                    {
                        return (TSettings)ser.Deserialize(fs);
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                GUIApp.Logger.ErrorLn($"Failed to load settings file \"{SettingsFilename}\"");
                GUIApp.Logger.Exception(ex);
            }

            // Reached only through the catch block.
            return new TSettings();
        }

        /// <summary>
        /// File.Create truncates any existing file. Errors are logged and swallowed, so the
        /// FormClosing handler continues even when saving fails.
        /// </summary>
        protected void SaveSettings(TSettings settings)
        {
            try
            {
                var ser = new XmlSerializer(typeof(TSettings));
                // Creates any missing folders on the settings path before the file is opened.
                infinity.helpers.Helpers.EnsureDirectoriesExist(SettingsFilename);
                using (FileStream fs = File.Create(SettingsFilename))
                {
                    ser.Serialize(fs, settings);
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                GUIApp.Logger.ErrorLn($"Failed to save settings file \"{SettingsFilename}\"");
                GUIApp.Logger.Exception(ex);
            }
        }

        /// <summary>
        /// Fills the device picker in one of three ways. With the wand button off, it shows every
        /// supported part with nothing selected. With the wand on but no valid tool, it shows an
        /// empty list. With a valid tool, it runs part detection off the UI thread and lists the
        /// matches.
        /// </summary>
        protected async Task PopulatePartsListControl(PKToolControl toolControl, ProgConfigControl configControl, ToolStrip widgetToolstrip)
        {
            powerControlGUIMgr.Suspend = true;
            async Task update_device_list()
            {
                if (configControl.devicePicker.WandButtonChecked)
                {
                    if (toolControl.Tool is PKTool t && t.IsValid)
                    {
                        var pk = new DetectionPK(Log);

                        // reenable a wait cursor
                        TopLevelControl.Cursor = Cursors.WaitCursor;
                        // Pumps pending messages so the wait cursor shows before detection starts.
                        Application.DoEvents();
                        configControl.Enabled = false;

                        try
                        {
                            // The search runs on the thread pool; awaiting it resumes on the UI
                            // context, where the picker can be updated.
                            var valid_params = await Task.Factory.StartNew(() => pk.SearchAllParts(t.descriptor(PK.EToolDescriptorType.BySerial)));
                            // Only a single unambiguous match is added to the MRU list. The first
                            // match, if any, is preselected either way.
                            if (valid_params.Length == 1)
                            {
                                // add the found device name to the MRU
                                GUIApp.ChipMRU.Append(valid_params[0].PartName);
                            }
                            configControl.devicePicker.PopulatePartsLists(valid_params, valid_params.FirstOrNULL());
                        }
                        finally
                        {
                            // Runs even if detection throws, so the cursor and the config control
                            // are always restored.
                            TopLevelControl.Cursor = Cursors.Default;
                            configControl.Enabled = true;
                        }
                    }
                    else
                    {
                        configControl.devicePicker.PopulatePartsLists(Enumerable.Empty<DevicePartParams>(), null);
                    }
                }
                else
                {
                    configControl.devicePicker.PopulatePartsLists(DevFile.SupportedParts, null);
                }
            }

            try
            {
                // Layout of the toolstrip is suspended while the lists are rebuilt.
                await widgetToolstrip.WithSuspendLayoutAndUpdateAsync(update_device_list);
            }
            finally
            {
                powerControlGUIMgr.Suspend = false;
            }
        }

        /// <summary>
        /// Plays only when Settings is the concrete GUIFormSettings and not muted. Only Success and
        /// Failure have cases, so any other result is silent even when a warning sound is
        /// configured.
        /// </summary>
        protected void PlaySound(AutoWatcher.ERunResult sound)
        {
            if (this.Settings is GUIFormSettings settings && !settings.SoundsMuted)
            {
                switch (sound)
                {
                    case AutoWatcher.ERunResult.Success:
                        if (settings.UseSuccessSound && settings.SuccessSoundFile.IsNotEmpty())
                        {
                            Helpers.PlaySound(settings.SuccessSoundFile);
                        }
                        break;
                    case AutoWatcher.ERunResult.Failure:
                        if (settings.UseErrorSound && settings.ErrorSoundFile.IsNotEmpty())
                        {
                            Helpers.PlaySound(settings.ErrorSoundFile);
                        }
                        break;
                }
            }
        }


        public enum DialogPurpose { Load, Save }

        /// <summary>
        /// Returns the chosen full path, or null when the user cancels.
        /// </summary>
        protected virtual string? ShowLoadOrSaveProjectDialog(DialogPurpose purpose, string extension, string? defaultFile, string? defaultPath)
        {
            // The start folder falls back in order: defaultPath, then the folder of defaultFile,
            // then the user's Documents folder.
            var path = defaultPath                                      // the passed path
                    ?? Helpers.TryGetDirectoryName(defaultFile)         // if none was passed, go from the default file
                    ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal);  // if still none was found, pick a default path    

            // With extension "proj" this yields "<title> Projects (*.proj)|*.proj|All files
            // (*.*)|*.*".
            string dlg_filter = $"{Meta.AppTitle} Projects (*.{extension})|*.{extension}|All files (*.*)|*.*";

            FileDialog dlg;

            switch (purpose)
            {
                case DialogPurpose.Load:
                    dlg = new OpenFileDialog
                    {
                        // properties of FileDialog
                        InitialDirectory = path,
                        FileName = Helpers.TryGetFileName(defaultFile),

                        // properties of OpenFileDialog
                        CheckFileExists = true,

                        // properties on CommonDialog
                        Filter = dlg_filter,
                        FilterIndex = 0,
                        Title = $"Load {Meta.AppTitle} Project",
                    };
                    break;

                case DialogPurpose.Save:
                    dlg = new SaveFileDialog
                    {
                        // properties of FileDialog
                        InitialDirectory = path,
                        FileName = Helpers.TryGetFileName(defaultFile),

                        // properties of SaveFileDialog
                        CheckPathExists = true,
                        OverwritePrompt = true,

                        // properties on CommonDialog
                        Filter = dlg_filter,
                        FilterIndex = 0,
                        AddExtension = true,
                        Title = $"Export {Meta.AppTitle} Project",
                    };
                    break;
                default:
                    // Guards against values outside DialogPurpose, such as cast integers.
                    throw new CaseElseException();
            }

            // Both dialog kinds are disposed after use, whether or not the user picked a file.
            using (dlg)
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    return dlg.FileName;
                }
                else
                {
                    return null;
                }
            }
        }

        #region Form event handlers
        private void ExitToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void RestoreToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RestoreFromTrayIcon();
        }

        private void NotifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            // Only the left button restores; the tray icon's context menu covers right clicks.
            if (e.Button == MouseButtons.Left) RestoreFromTrayIcon();
        }

        private void NotifyIcon1_DoubleClick(object sender, EventArgs e)
        {
            RestoreFromTrayIcon();
        }

        /// <summary>
        /// Never updated while minimised by the Resize handler.
        /// </summary>
        private FormWindowState lastWindowState;

        private void GUIFormBase_LocationChanged(object sender, EventArgs e)
        {
            // Bounds are saved only in the Normal state, so maximised or minimised geometry never
            // overwrites the rectangle restored at next start.
            if (this.Settings is IGUIFormSettings settings && this.WindowState == FormWindowState.Normal)
            {
                settings.FormBounds = (Rect)this.Bounds;
            }
        }

        private void GUIFormBase_SizeChanged(object sender, EventArgs e)
        {
            if (this.Settings is IGUIFormSettings settings && this.WindowState == FormWindowState.Normal)
            {
                // Same rule as LocationChanged; both events keep FormBounds current.
                settings.FormBounds = (Rect)this.Bounds;
            }
        }

        /// <summary>
        /// Runs on every close request, including Exit from the tray menu.
        /// </summary>
        private void GUIFormBase_FormClosing(object sender, FormClosingEventArgs e)
        {
            // save last form position
            registry.SetValue("WindowPos", this.Location);

            // save settings
            SaveSettings(Settings);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.TrayMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.restoreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.TrayMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // TrayMenu
            // 
            this.TrayMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.restoreToolStripMenuItem,
            this.toolStripSeparator2,
            this.exitToolStripMenuItem1});
            this.TrayMenu.Name = "TrayMenu";
            this.TrayMenu.Size = new System.Drawing.Size(119, 54);
            // 
            // restoreToolStripMenuItem
            // 
            this.restoreToolStripMenuItem.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.restoreToolStripMenuItem.Name = "restoreToolStripMenuItem";
            this.restoreToolStripMenuItem.Size = new System.Drawing.Size(118, 22);
            this.restoreToolStripMenuItem.Text = "&Restore";
            this.restoreToolStripMenuItem.Click += new System.EventHandler(this.RestoreToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(115, 6);
            // 
            // exitToolStripMenuItem1
            // 
            this.exitToolStripMenuItem1.Name = "exitToolStripMenuItem1";
            this.exitToolStripMenuItem1.Size = new System.Drawing.Size(118, 22);
            this.exitToolStripMenuItem1.Text = "E&xit";
            this.exitToolStripMenuItem1.Click += new System.EventHandler(this.ExitToolStripMenuItem1_Click);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.TrayMenu;
            this.notifyIcon1.Text = "notifyIcon1";
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.NotifyIcon1_DoubleClick);
            this.notifyIcon1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.NotifyIcon1_MouseClick);
            // 
            // GUIFormBase
            // 
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "GUIFormBase";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.GUIFormBase_FormClosing);
            this.LocationChanged += new System.EventHandler(this.GUIFormBase_LocationChanged);
            this.SizeChanged += new System.EventHandler(this.GUIFormBase_SizeChanged);
            this.TrayMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private IContainer components;
        private ContextMenuStrip TrayMenu;
        private ToolStripMenuItem restoreToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem exitToolStripMenuItem1;
        /// <summary>
        /// Visible only while the form is hidden to the tray.
        /// </summary>
        private NotifyIcon notifyIcon1;

        #endregion
    }

    /// <summary>
    /// XmlSerializer writes and reads the public fields and settable properties below. The Clone
    /// attributes mark which members take part in cloning.
    /// </summary>
    public class GUIFormSettings : IGUIFormSettings
    {
        [Clone(CloneAttribute.ECloneHow.Default)] public bool AlwaysOnTop = false;
        [Clone(CloneAttribute.ECloneHow.Default)] public bool ShowToasts = false;
        [Clone(CloneAttribute.ECloneHow.Default)] public bool MinToTray = false;
        [Clone(CloneAttribute.ECloneHow.Default)] public bool SupportMChipPoB = false;
        [Clone(CloneAttribute.ECloneHow.Default)] public bool SupportAVR = false;
        [Clone(CloneAttribute.ECloneHow.Default)] public bool SoundsMuted = false;
        [Clone(CloneAttribute.ECloneHow.Default)] public bool UseSuccessSound = false;
        [Clone(CloneAttribute.ECloneHow.Default)] public string? SuccessSoundFile = null;
        [Clone(CloneAttribute.ECloneHow.Default)] public bool UseWarningSound = false;
        [Clone(CloneAttribute.ECloneHow.Default)] public string? WarningSoundFile = null;
        [Clone(CloneAttribute.ECloneHow.Default)] public bool UseErrorSound = false;
        [Clone(CloneAttribute.ECloneHow.Default)] public string? ErrorSoundFile = null;

        /// <summary>
        /// Stays null until the window is first moved or resized in the Normal state.
        /// </summary>
        [Clone(CloneAttribute.ECloneHow.Default)] public Rect? FormBounds { get; set; } = null;
        /// <summary>
        /// True when at least one sound is both enabled and has a file. For example, UseErrorSound
        /// with an empty ErrorSoundFile counts as off. It is read-only, so XmlSerializer does not
        /// store it.
        /// </summary>
        public bool AnySoundsEnabledAndConfigured { get => (UseSuccessSound && SuccessSoundFile.IsNotEmpty()) || (UseWarningSound && WarningSoundFile.IsNotEmpty()) || (UseErrorSound && ErrorSoundFile.IsNotEmpty()); }
        [Clone(CloneAttribute.ECloneHow.Default)] public string? LocaleFile { get; set; } = null;
    }
}
