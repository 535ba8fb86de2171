/*
 * Presents a drop-down button whose context menu lists the tools in ToolCache and sets Tool to the
 * entry clicked. Pickers with TakeOwnership share a static set of claimed tools. The Tool setter
 * adds and removes entries in that set, and the static ToolsInUseChanged event makes every owning
 * picker rebuild its menu, so tools claimed elsewhere show as disabled. The menu is also rebuilt
 * on handle creation, on ToolCache scans, on supported-tool changes and on alias-lookup changes,
 * and ownership is released when the handle is destroyed or the control is disposed.
 */
using PKCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using infinity.helpers;

namespace GUICore
{
    public class ToolPickerButton : Button
    {
        ITool tool;
        private System.ComponentModel.IContainer components;
        private ContextMenuStrip mnuPKSelector;
        /// <summary>
        /// Each of these three setters rebuilds the menu at once, so a change made at run time
        /// shows without waiting for a scan.
        /// </summary>
        [Browsable(true)]
        public bool IncludeBlankMenuEntry { get { return includeBlankMenuEntry; } set { includeBlankMenuEntry = value; UpdateMenu(); } }
        private bool includeBlankMenuEntry;
        [Browsable(true)]
        public bool AllowSelectBlockedTools { get { return allowSelectBlockedTools; } set { allowSelectBlockedTools = value; UpdateMenu(); } }
        private bool allowSelectBlockedTools;
        [Browsable(true)]
        public bool TakeOwnership { get { return takeOwnership; } set { takeOwnership = value; UpdateMenu(); } }
        private bool takeOwnership;
        /// <summary>
        /// Shared by every picker in the process; holds only tools claimed by pickers with
        /// TakeOwnership set.
        /// </summary>
        private static readonly HashSet<ITool> toolsInUse = new HashSet<ITool>();
        public static bool AllowBlockedToolsGlobally { get; set; }

        public static IEnumerable<ITool> ToolsInUse { get { return toolsInUse; } }

        public ToolPickerButton()
        {
            InitializeComponent();
            // After the background scan finishes, PerformClick reopens the menu so the refreshed
            // list is shown straight away.
            mnuRefreshTools.Click += async (s, e) => { await RefreshToolList(); PerformClick();};
            mnuNoTool.Click += (s, e) => { Tool = null;};
            // Releases the claim when the window handle goes away and notifies the other pickers,
            // whose menus then re-enable the entry.
            HandleDestroyed += (s, e) => { if (TakeOwnership) { toolsInUse.Remove(tool); ToolsInUseChanged.Raise(this);} };
            EventHandler onToolsInUseChanged = (s, e) => { if (TakeOwnership) { UpdateMenu(); } };
            ToolsInUseChanged += onToolsInUseChanged;
            Disposed += (s, e) => { Tool = null; };

            var scanned = Helpers.BlindObservableFromEvent(typeof(ToolCache), "Scanned").ObserveOnCurrent().Subscribe(UpdateMenu);
            var supportedToolsChanged = Helpers.BlindObservableFromEvent(typeof(ToolCache), "SupportedToolsChanged").ObserveOnCurrent().Subscribe(() =>
            {
                // A selected MChipPoBTool is dropped before the rebuild whenever the supported set
                // changes.
                if (Tool is MChipPoBTool) { ClearTool(); }
                UpdateMenu();
            });

            EventHandler onAliasLookupChanged = (s, e) => { UpdateMenu(); };
            PKTool.ToolAliasLookupCallbackChanged += onAliasLookupChanged;
            // The static sources would keep a disposed picker alive and rebuilding its menu.
            Disposed += (s, e) => { ToolsInUseChanged -= onToolsInUseChanged; scanned.Dispose(); supportedToolsChanged.Dispose(); PKTool.ToolAliasLookupCallbackChanged -= onAliasLookupChanged; };
        }

        public void Clear()
        {
            ToolCache.Clear();
            UpdateMenu();
            Tool = null;
        }
        public async Task RefreshToolList()
        {
            // The scan runs on a worker thread and the returned task completes when it ends; the
            // menu is not rebuilt here.
            await TaskEx.Run(new Action(() => ToolCache.Scan()));
        }

        readonly ToolStripMenuItem mnuRefreshTools = new ToolStripMenuItem("Refresh", Properties.Resources.refresh);
        readonly ToolStripMenuItem mnuNoTool = new ToolStripMenuItem("[No tool]");
        readonly ToolStripMenuItem mnuNoToolsFound = new ToolStripMenuItem("No tools found") { Enabled = false };

        enum EPKAvailability { Available, InUse, Blocked }

        private static EPKAvailability AvailabilityOf(ITool dev)
        {
            if (!toolsInUse.Contains(dev)) { return EPKAvailability.Available; }
            return EPKAvailability.InUse;
        }

        private bool Available(ITool dev)
        {
            switch (AvailabilityOf(dev))
            {
                case EPKAvailability.Available: return true;
                case EPKAvailability.Blocked: return AllowSelectBlockedTools || AllowBlockedToolsGlobally;
                // An owning picker disables tools claimed anywhere, including the one it holds
                // itself, while non-owning pickers may all pick the same tool.
                case EPKAvailability.InUse: return !TakeOwnership;
                default: return false;
            }
        }

        internal static Image ImageOf(ITool dev)
        {
            switch (AvailabilityOf(dev))
            {
                case EPKAvailability.Blocked: return Properties.Resources.no;
                default:
                    if (dev is PKTool) { return Properties.Resources.PK; }
                    if (dev is MChipPoBTool) { return Properties.Resources.download; }
                    return Properties.Resources.question;
            }
        }

        void UpdateMenu()
        {
            // The menu is rebuilt from scratch each time: the three fixed items are reused and the
            // tool entries are new objects.
            mnuPKSelector.Items.Clear();
            // With no tools the menu is "No tools found", separator, Refresh; with two tools and
            // IncludeBlankMenuEntry it is "[No tool]", both tools, separator, Refresh.
            if (IncludeBlankMenuEntry || ToolCache.Tools.Count() == 0)
            {
                mnuPKSelector.Items.Add(ToolCache.Tools.Count() == 0 ? mnuNoToolsFound : mnuNoTool);
            }
            if (ToolCache.Tools.Count() > 0)
            {
                mnuPKSelector.Items.AddRange(ToolCache.Tools.ToArray().Select(
                    t => new ToolStripMenuItem(t.Summary(false), ImageOf(t), ((s,e) => Tool = t)) {
                        Enabled = Available(t),
                        ToolTipText = AvailabilityOf(t) == EPKAvailability.Blocked ? "This tool is not compatible" : null
                    }
                ).ToArray());
            }
            
            mnuPKSelector.Items.Add(new ToolStripSeparator());
            mnuPKSelector.Items.Add(mnuRefreshTools);
        }

        public void SelectFirstTool()
        {
            Tool = ToolCache.Tools.FirstOrDefault();
        }

        public class ToolChangedEventArgs : EventArgs
        {
            public readonly ITool tool;
            public ToolChangedEventArgs(ITool tool){ this.tool = tool;}
        }
        public event EventHandler<ToolChangedEventArgs> ToolChanged;

        /// <summary>
        /// The getter never returns null, because an empty selection reads as NullTool.Instance.
        /// The setter releases the old claim, refuses a tool that another owner holds, stores the
        /// value and raises ToolChanged, then claims the new tool and notifies all pickers.
        /// Assigning the current tool does nothing.
        /// </summary>
        public ITool Tool { get { return tool ?? NullTool.Instance; } set { if (value == tool) { return; } if (TakeOwnership && tool != null) { toolsInUse.Remove(tool); } if (TakeOwnership && toolsInUse.Contains(value)) { throw new infinity.helpers.ExitException(infinity.helpers.EExitCode.NotPossible, "Tool already in use"); } tool = value; ToolChanged.Raise(this, new ToolChangedEventArgs(tool)); if (TakeOwnership && tool != null) { toolsInUse.Add(tool); } ToolsInUseChanged.Raise(this); } }
        private static event EventHandler ToolsInUseChanged;

        private void ToolPickerButton_Click(object sender, EventArgs e)
        {
            // Anchored at the bottom-right corner and opening below-left, the menu lines up with
            // the button's right edge.
            mnuPKSelector.Show(this, new Point(Width, Height), ToolStripDropDownDirection.BelowLeft);
        }

        private void ToolPickerButton_HandleCreated(object sender, EventArgs e)
        {
            UpdateMenu();
        }
        
        public void TrySelectTool(string toolSerial)
        {
            // SingleOrDefault yields null when no tool has this serial and throws if more than one
            // does.
            var newTool = ToolCache.Tools.Where(t => t.UniqueID == toolSerial).SingleOrDefault();

            // The field is compared here, so an empty selection and an unknown serial count as
            // unchanged.
            if (tool == newTool) { return; }

            // A tool claimed by another picker becomes an empty selection, so this method clears
            // the picker instead of throwing "Tool already in use".
            if (TakeOwnership && toolsInUse.Contains(newTool)) { newTool = null; }

            try
            {
                this.Tool = newTool;
            }
            catch (infinity.helpers.ToolUSBCommunicationException ex)
            {
                // On a USB communication failure the selection is cleared before the error is
                // shown.
                ClearTool();
                GUIApp.HandleException(ex, false, this.TopLevelControl);
            }
        }

        public void ClearTool()
        {
            Tool = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mnuPKSelector = new ContextMenuStrip(this.components);
            this.SuspendLayout();
            this.mnuPKSelector.Name = "mnuPKSelector";
            this.mnuPKSelector.Size = new Size(61, 4);
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Image = Properties.Resources.down2;
            this.Click += new EventHandler(this.ToolPickerButton_Click);
            this.HandleCreated += new EventHandler(this.ToolPickerButton_HandleCreated);
            this.ResumeLayout(false);
        }
    }
}
