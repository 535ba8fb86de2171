/*
 * A dialog that lists one serial editor row for each PKTool in ToolCache. Loading the form and
 * pressing Refresh both start a ToolCache scan on a pool thread. The rows are rebuilt from the
 * Scanned notification, and the form stays disabled from the start of a serial change until that
 * notification arrives. The logger given to the form is handed to each row.
 */
using infinity.helpers;
using infinity.helpers.Logging;
using Microsoft.Runtime.CompilerServices;
using PKCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Forms;
using static infinity.helpers.Extensions;

namespace GUICore
{
    public class ToolSerialEditForm : Form
    {
        private readonly Logger log;
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private Button CloseButton;
        private RichListControl SerialListControl1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private ToolStripButton RefreshButton;
        private GUICore.Controls.LocalisationProvider localisationProvider1;

        /// <summary>
        /// Builds and localises the layout only. The ChangingSerial and Scanned subscriptions are
        /// made by the Logger overload, which chains here.
        /// </summary>
        public ToolSerialEditForm()
        {
            InitializeComponent();
            localisationProvider1.AttachLayout(this);
            localisationProvider1.ApplyLocale(GUIApp.Locale);
        }

        public ToolSerialEditForm(Logger log) : this()
        {
            this.log = log;
            // Disables the whole form as soon as any serial change starts. Only the next ToolCache
            // "Scanned" notification enables it again. A disposed form stops listening.
            EventHandler onChangingSerial = (s, e) =>
            {
                Enabled = false;
            };
            ToolSerialEditControl.ChangingSerial += onChangingSerial;
            Disposed += (s, e) => ToolSerialEditControl.ChangingSerial -= onChangingSerial;
            // The list is rebuilt only here, on each Scanned notification, not when Rescan
            // returns. Scan runs on a pool thread. The subscription ends when the form is
            // disposed, so a closed form opens no tools on later scans.
            Helpers.ObserveEventPatternOnCurrent<EventArgs>(typeof(ToolCache), "Scanned", this, _ =>
                {
                    PopulateList();
                    Enabled = true;
                });
        }

        private async Task Rescan()
        {
            // Exceptions thrown by Scan surface at this await, in the click or load handler.
            await TaskEx.Run(() => ToolCache.Scan());
        }

        private void PopulateList()
        {
            this.WithSuspendLayoutAndUpdate(() =>
            {
                // Each row keeps its tool open until its handle is destroyed, so the old rows are
                // disposed rather than only removed.
                foreach (var row in SerialListControl1.Controls.OfType<Control>().ToArray())
                    row.Dispose();
                SerialListControl1.Clear();
                // Tools that are not PKTool are left out. Each row gets the form's logger, which
                // is null when the parameterless constructor was used.
                SerialListControl1.Add(from t in ToolCache.Tools.OfType<PKTool>()
                                       select new ToolSerialEditControl(log) { Tool = t });
            });
        }

        /// <summary>
        /// async void matches the EventHandler signature. Nothing here waits for the Scanned
        /// notification, which is what refreshes the list.
        /// </summary>
        private async void RefreshButton_Click(object sender, EventArgs e)
        {
            await Rescan();
        }

        private async void ToolSerialEditForm_Load(object sender, EventArgs e)
        {
            await Rescan();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// CloseButton has DialogResult.Cancel and is also the form's CancelButton, so both Escape
        /// and Close end a modal ShowDialog with Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ToolSerialEditForm));
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.CloseButton = new Button();
            this.SerialListControl1 = new RichListControl();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.RefreshButton = new ToolStripButton();
            this.localisationProvider1 = new GUICore.Controls.LocalisationProvider(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();

            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.CloseButton, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Bottom;
            this.localisationProvider1.SetLocalisationID(this.tableLayoutPanel1, 0u);
            this.tableLayoutPanel1.Location = new Point(0, 327);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new Size(350, 39);
            this.tableLayoutPanel1.TabIndex = 0;

            this.CloseButton.Anchor = AnchorStyles.None;
            this.CloseButton.AutoSize = true;
            this.CloseButton.DialogResult = DialogResult.Cancel;
            this.localisationProvider1.SetLocalisationID(this.CloseButton, 736u);
            this.CloseButton.Location = new Point(125, 6);
            this.CloseButton.Margin = new Padding(6);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Padding = new Padding(4, 2, 4, 2);
            this.CloseButton.Size = new Size(100, 27);
            this.CloseButton.TabIndex = 2;
            this.CloseButton.Text = "Close";
            this.CloseButton.UseVisualStyleBackColor = true;

            this.SerialListControl1.AutoScroll = true;
            this.SerialListControl1.Dock = DockStyle.Fill;
            this.localisationProvider1.SetLocalisationID(this.SerialListControl1, 0u);
            this.SerialListControl1.Location = new Point(0, 25);
            this.SerialListControl1.Name = "SerialListControl1";
            this.SerialListControl1.Size = new Size(350, 302);
            this.SerialListControl1.TabIndex = 1;

            this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new ToolStripItem[] { this.RefreshButton });
            this.localisationProvider1.SetLocalisationID(this.toolStrip1, 0u);
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(350, 25);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";

            this.RefreshButton.Image = Properties.Resources.refresh;
            this.RefreshButton.ImageTransparentColor = Color.Magenta;
            this.localisationProvider1.SetLocalisationID(this.RefreshButton, 737u);
            this.RefreshButton.Name = "RefreshButton";
            this.RefreshButton.Size = new Size(66, 22);
            this.RefreshButton.Text = "Refresh";
            this.RefreshButton.Click += new EventHandler(this.RefreshButton_Click);

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.CloseButton;
            this.ClientSize = new Size(350, 366);
            this.Controls.Add(this.SerialListControl1);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.toolStrip1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.localisationProvider1.SetLocalisationID(this, 735u);
            this.Name = "ToolSerialEditForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Edit Tool Serials";
            this.Load += new EventHandler(this.ToolSerialEditForm_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
