/*
 * Shows one tool as a row: a label with its version description, a text box holding its serial and
 * an Apply button that writes a new serial. Every instance registers with one static layout
 * manager, which gives all rows the widest summary-label width so their text boxes line up. A
 * label resize raises SummaryLabelWidthChanged, the manager pushes SummaryLabelSpace back, and
 * that setter re-runs DoLayout. Setting Tool opens the tool through the row's own PK and refreshes
 * the row.
 */
using PKCore;
using static PKCore.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using infinity.helpers;

namespace GUICore
{
    public class ToolSerialEditControl : UserControl
    {
        readonly PK pk;
        /// <summary>
        /// Because this is static, rows on every form share one alignment group.
        /// </summary>
        static readonly GUILayout.GUILayoutManager layoutManager = new LayoutManager();
        int? summaryLabelSpace__;
        private System.ComponentModel.IContainer components;
        private Label SummaryLabel;
        private TextBox SerialTextbox;
        private Button ApplyButton;

        class LayoutManager : GUILayout.GUILayoutManager
        {
            protected override void AddControlChangeHandler(Control control, EventHandler handler)
            {
                ((ToolSerialEditControl)control).SummaryLabelWidthChanged += handler;
            }

            protected override void RemoveControlChangeHandler(Control control, EventHandler handler)
            {
                ((ToolSerialEditControl)control).SummaryLabelWidthChanged -= handler;
            }

            public override void DoLayout(IEnumerable<Control> controls)
            {
                // Labels 80, 120 and 95 wide give every row a SummaryLabelSpace of 120.
                var labelWidth = controls.OfType<ToolSerialEditControl>().Select(c => c.SummaryLabelWidth).Max();
                foreach (var c in controls.OfType<ToolSerialEditControl>())
                {
                    c.SummaryLabelSpace = labelWidth;
                }
            }
        }
        
        public ToolSerialEditControl()
        {
            InitializeComponent();

            layoutManager.AddControl(this);
            // Disconnects the row's tool when the window goes away; a row built without a logger
            // has no PK to disconnect.
            HandleDestroyed += (s, e) => { if (pk != null) { pk.DisconnectTool(); } };
        }

        public ToolSerialEditControl(infinity.helpers.Logging.Logger log) : this()
        {
            pk = new PK(log);
        }

        void UpdateSelf()
        {
            SummaryLabel.Text = Tool.version.GetDescription();
            SerialTextbox.Text = Tool.serial;
            EnableControls();
        }

        public PKTool Tool
        {
            get
            {
                return pk.Tool;
            }
            set
            {
                pk.OpenTool(value);
                UpdateSelf();
            }
        }

        void EnableControls()
        {
            // Apply is enabled only for 1 to 15 characters that differ from the current serial, so
            // an unchanged "ABC" or a 16-character entry keeps it disabled.
            ApplyButton.Enabled = SerialTextbox.Text.Length > 0 && SerialTextbox.Text.Length <= 15 && SerialTextbox.Text != pk.Tool.serial;
        }

        void DoLayout()
        {
            // Row height follows the text box: a 20-pixel box with vertical padding 1+1 and
            // margins 3+3 gives a height of 28.
            Height = SerialTextbox.Height + Padding.Vertical + SerialTextbox.Margin.Vertical;

            var rc = ClientRectangle.Deflate(Padding);

            SummaryLabel.Location = new Point(rc.Left + SummaryLabel.Margin.Left, rc.Centre().Y - SummaryLabel.Height / 2);

            // Reserving the shared SummaryLabelSpace rather than this label's own width makes
            // every row's text box start at the same x.
            rc = rc.Deflate(SummaryLabelSpace + SummaryLabel.Margin.Horizontal, 0, 0, 0);

            ApplyButton.Location = new Point(rc.Right - ApplyButton.Width - ApplyButton.Margin.Right, rc.Deflate(ApplyButton.Margin).Centre().Y - ApplyButton.Height / 2);
            // The button is placed at the right edge first, and then its width and margins are cut
            // off, so the text box fills exactly the space that is left.
            rc = rc.Deflate(0, 0, ApplyButton.Width + ApplyButton.Margin.Horizontal, 0);

            rc = rc.Deflate(SerialTextbox.Margin);
            SerialTextbox.Bounds = new Rectangle(rc.Left, rc.Centre().Y - SerialTextbox.Height / 2, rc.Width, SerialTextbox.Height);
        }

        public static event System.EventHandler ChangingSerial;
        
        private void SerialTextbox_TextChanged(object sender, EventArgs e)
        {
            EnableControls();
        }

        private async void ApplyButton_Click(object sender, EventArgs e)
        {
            // Listeners are told of the change before the serial is written and the tool is reset.
            ChangingSerial.Raise(this);
            pk.SetSerial(SerialTextbox.Text);
            pk.ResetTool();
            // The rescan runs one second after the reset, and the handler returns to the message
            // loop while it waits.
            await TaskEx.Delay(1000);
            ToolCache.Scan();
        }

        private void ToolSerialEditControl_SizeChanged(object sender, EventArgs e)
        {
            DoLayout();
        }

        internal event EventHandler SummaryLabelWidthChanged;
        public int SummaryLabelWidth { get { return SummaryLabel.Width; } }
        /// <summary>
        /// Until the layout manager assigns a value, the row uses its own label width.
        /// </summary>
        public int SummaryLabelSpace { get { return summaryLabelSpace__ ?? SummaryLabel.Width; } set { summaryLabelSpace__ = value; DoLayout(); } }

        private void SummaryLabel_SizeChanged(object sender, EventArgs e)
        {
            SummaryLabelWidthChanged.Raise(this);
            DoLayout();
        }


        private void ToolSerialEditControl_Load(object sender, EventArgs e)
        {
            DoLayout();
        }

        private void ApplyButton_SizeChanged(object sender, EventArgs e)
        {
            DoLayout();
        }

        private void SerialTextbox_SizeChanged(object sender, EventArgs e)
        {
            DoLayout();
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
            this.SummaryLabel = new Label();
            this.SerialTextbox = new TextBox();
            this.ApplyButton = new Button();
            this.SuspendLayout();
            // 
            // SummaryLabel
            // 
            this.SummaryLabel.AutoSize = true;
            this.SummaryLabel.Location = new Point(3, 9);
            this.SummaryLabel.Margin = new Padding(3, 0, 3, 1);
            this.SummaryLabel.Name = "SummaryLabel";
            this.SummaryLabel.Size = new Size(35, 13);
            this.SummaryLabel.TabIndex = 0;
            this.SummaryLabel.Text = "label1";
            this.SummaryLabel.SizeChanged += new EventHandler(this.SummaryLabel_SizeChanged);
            // 
            // SerialTextbox
            // 
            this.SerialTextbox.Location = new Point(44, 8);
            this.SerialTextbox.Name = "SerialTextbox";
            this.SerialTextbox.Size = new Size(160, 20);
            this.SerialTextbox.TabIndex = 1;
            this.SerialTextbox.SizeChanged += new EventHandler(this.SerialTextbox_SizeChanged);
            this.SerialTextbox.TextChanged += new EventHandler(this.SerialTextbox_TextChanged);
            // 
            // ApplyButton
            // 
            this.ApplyButton.AutoSize = true;
            this.ApplyButton.Location = new Point(207, 9);
            this.ApplyButton.Name = "ApplyButton";
            this.ApplyButton.Size = new Size(52, 23);
            this.ApplyButton.TabIndex = 2;
            this.ApplyButton.Text = "Apply";
            this.ApplyButton.UseVisualStyleBackColor = true;
            this.ApplyButton.SizeChanged += new EventHandler(this.ApplyButton_SizeChanged);
            this.ApplyButton.Click += new EventHandler(this.ApplyButton_Click);
            // 
            // ToolSerialEditControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            // DoLayout sizes the row itself; with AutoSize on as well, Mono lays the list out
            // over and over for seconds whenever rows are added.
            this.AutoSize = false;
            this.Controls.Add(this.ApplyButton);
            this.Controls.Add(this.SummaryLabel);
            this.Controls.Add(this.SerialTextbox);
            this.Margin = new Padding(2);
            this.Name = "ToolSerialEditControl";
            this.Padding = new Padding(0, 1, 0, 1);
            this.Size = new Size(262, 49);
            this.Load += new EventHandler(this.ToolSerialEditControl_Load);
            this.SizeChanged += new EventHandler(this.ToolSerialEditControl_SizeChanged);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
