/*
 * Shows an About dialog. Each constructor first builds the localised layout through
 * InitializeComponent and then calls Prepare, which overwrites the placeholder labels with the
 * application version, build date, device file version and license text. The firmware row is shown
 * only when Prepare receives a PK instance. The PKTool constructor opens its own connection for
 * that and closes it in a finally block, while the PK constructor uses the caller's instance as it
 * is. Clicking the link label starts a browser and reports any failure in a message box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using infinity.helpers;
using PKCore;

namespace GUICore
{
    public class DialogAbout : Form
    {
        /// <summary>
        /// Template for the read-only text box. Prepare replaces both double-brace tokens, filling
        /// the year token with the local year at the time the dialog is built.
        /// </summary>
        private const string CONTENT = "Copyright © 2005-2012, Microchip Technology Inc. All rights reserved.\r\n"
            + "Copyright © 2018-{{CURRENT_YEAR}}, Alex Sample. All rights reserved.\r\n\r\n" +
            "PICkit Plus is a comprehensive suite of applications to support the programming of Microchip 8-bit microcontrollers.\r\n\r\n"
            + "{{DESCRIPTION}}\r\n\r\n" +
            "In compliance with the Microchip license, this Software has the original Microchip copyright and disclaimer notice prominently shown in this About Box. " +
            "To the maximum extent permitted by law, this Software is distributed \"AS IS\" and WITHOUT ANY WARRANTY INCLUDING BUT NOT LIMITED " +
            "TO ANY IMPLIED WARRANTY OF MERCHANTABILITY, FITNESS FOR PARTICULAR PURPOSE, or NON-INFRINGEMENT." +
            "IN NO EVENT WILL MICROCHIP, LICENSORS OR ANY SOFTWARE DEVELOPER BE LIABLE FOR ANY INCIDENTAL, SPECIAL, INDIRECT OR CONSEQUENTIAL DAMAGES OF ANY KIND " +
            "ARISING FROM OR RELATED TO THE USE, MODIFICATION OR DISTRIBUTION OF THIS SOFTWARE OR ITS DERIVATIVES. You may use this software with Microchip products only.\r\n\r\nEnjoy.";

        /// <summary>
        /// Holds the localisation provider, so Dispose releases it together with the form.
        /// </summary>
        private IContainer components;
        private Label label3;
        private Label displayAppVer;
        private TextBox textBox1;
        private LinkLabel linkLabel1;
        private Button buttonOK;
        private Label displayCompilationDate;
        private TableLayoutPanel tableLayoutPanel1;
        private PictureBox pictureBox1;
        private Label lblProductSuperscript;
        private TableLayoutPanel tableLayoutPanel3;
        private TableLayoutPanel tableLayoutPanel2;
        private Label label2;
        private Label lblDevFileVer;
        private Label lblFWVer;
        private Label label4;
        private GUICore.Controls.LocalisationProvider localisationProvider1;

        public DialogAbout()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// The tool is opened only to read its firmware version and is disconnected again before
        /// the constructor returns or throws. A null tool hides the firmware row.
        /// </summary>
        public DialogAbout(PKTool tool, string buildDate, string productSuperscript)
        {
            InitializeComponent();
            if (tool != null)
            {
                var pk = new PK(GUIApp.Logger);
                pk.OpenTool(tool);
                try
                {
                    // Prepare reads pk.FirmwareVersion, so CheckFirmware has to run before it
                    // while the tool is still open.
                    pk.CheckFirmware();
                    Prepare(pk, buildDate, productSuperscript);
                }
                finally
                {
                    pk.DisconnectTool();
                }
            }
            else
            {
                Prepare(null, buildDate, productSuperscript);
            }
        }

        /// <summary>
        /// Uses a PK that the caller supplies without connecting or disconnecting it, so the caller
        /// keeps ownership of the connection. A null pk here hides the firmware row, just as the
        /// other null paths do.
        /// </summary>
        public DialogAbout(PK pk, string buildDate, string productSuperscript)
        {
            InitializeComponent();
            Prepare(pk, buildDate, productSuperscript);
        }

        public DialogAbout(string buildDate, string productSuperscript)
        {
            InitializeComponent();
            Prepare(null, buildDate, productSuperscript);
        }

        private void Prepare(PK pk, string buildDate, string productSuperscript)
        {
            displayAppVer.Text = PKCommand.Meta.AppVersion.ToShortString();
            displayCompilationDate.Text = buildDate;

            // Hides both the value label and its caption label4 when there is no PK, so no "?"
            // placeholder stays visible. With a null pk the value text also becomes null.
            lblFWVer.Visible = pk != null;
            label4.Visible = pk != null;
            lblFWVer.Text = pk?.FirmwareVersion;

            lblDevFileVer.Text = DevFile.Info.Version.toString(); 

            lblProductSuperscript.Text = productSuperscript;

            // The two tokens don't overlap, so the order of the Replace calls doesn't change the
            // result.
            textBox1.Text = CONTENT.Replace("{{DESCRIPTION}}", infinity.helpers.Meta.AppDescription).Replace("{{CURRENT_YEAR}}", DateTime.Now.Year.ToString());
            // Puts the caret at the start with nothing selected, so the license text isn't shown
            // fully highlighted when the box gets focus.
            textBox1.Select(0, 0);
        }
        

        /// <summary>
        /// Any exception from starting the browser is caught here and shown as a message instead of
        /// escaping the click handler.
        /// </summary>
        private void SiteLink_click(object sender, LinkLabelLinkClickedEventArgs e)
        { // show link in default browser
            try
            {
                VisitSite();
            }
            catch
            {
                MessageBox.Show("Unable to open link that was clicked.");
            }
        }

        private void VisitSite()
        {
            // Set before the process starts, so the link stays marked as visited even if the
            // launch throws.
            linkLabel1.LinkVisited = true;
            System.Diagnostics.Process.Start("http://tools.example/pickit");
        }

        /// <summary>
        /// Releases the container's components only when disposing explicitly. The base call
        /// disposes the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This builds the layout with "?" placeholders, which Prepare later overwrites, and
        /// applies the current locale before that. Every constructor must call this first.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(DialogAbout));
            this.label3 = new Label();
            this.displayAppVer = new Label();
            this.textBox1 = new TextBox();
            this.linkLabel1 = new LinkLabel();
            this.buttonOK = new Button();
            this.displayCompilationDate = new Label();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.pictureBox1 = new PictureBox();
            this.lblProductSuperscript = new Label();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.lblFWVer = new Label();
            this.label4 = new Label();
            this.label2 = new Label();
            this.lblDevFileVer = new Label();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.localisationProvider1 = new GUICore.Controls.LocalisationProvider(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.localisationProvider1.SetLocalisationID(this.label3, 730u);
            this.label3.Location = new Point(3, 1);
            this.label3.Margin = new Padding(3, 1, 10, 1);
            this.label3.Name = "label3";
            this.label3.Size = new Size(99, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Application version:";
            // 
            // displayAppVer
            // 
            this.displayAppVer.AutoSize = true;
            this.localisationProvider1.SetLocalisationID(this.displayAppVer, 0u);
            this.displayAppVer.Location = new Point(116, 0);
            this.displayAppVer.Name = "displayAppVer";
            this.displayAppVer.Size = new Size(13, 13);
            this.displayAppVer.TabIndex = 5;
            this.displayAppVer.Text = "?";
            this.displayAppVer.TextAlign = ContentAlignment.TopRight;
            // 
            // textBox1
            // 
            this.textBox1.BackColor = SystemColors.Window;
            this.tableLayoutPanel3.SetColumnSpan(this.textBox1, 2);
            this.textBox1.Cursor = Cursors.IBeam;
            this.textBox1.Dock = DockStyle.Fill;
            this.localisationProvider1.SetLocalisationID(this.textBox1, 0u);
            this.textBox1.Location = new Point(3, 56);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new Size(426, 341);
            this.textBox1.TabIndex = 8;
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.localisationProvider1.SetLocalisationID(this.linkLabel1, 0u);
            this.linkLabel1.Location = new Point(0, 34);
            this.linkLabel1.Margin = new Padding(0, 3, 0, 0);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new Size(88, 13);
            this.linkLabel1.TabIndex = 9;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "PICkitPlus Online";
            this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.SiteLink_click);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.None;
            this.tableLayoutPanel3.SetColumnSpan(this.buttonOK, 2);
            this.buttonOK.DialogResult = DialogResult.Cancel;
            this.localisationProvider1.SetLocalisationID(this.buttonOK, 733u);
            this.buttonOK.Location = new Point(176, 410);
            this.buttonOK.Margin = new Padding(10);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(79, 22);
            this.buttonOK.TabIndex = 10;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // displayCompilationDate
            // 
            this.displayCompilationDate.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.displayCompilationDate.AutoSize = true;
            this.displayCompilationDate.Font = new Font("Microsoft Sans Serif", 6F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.localisationProvider1.SetLocalisationID(this.displayCompilationDate, 734u);
            this.displayCompilationDate.Location = new Point(380, 417);
            this.displayCompilationDate.Margin = new Padding(3);
            this.displayCompilationDate.Name = "displayCompilationDate";
            this.displayCompilationDate.Size = new Size(25, 9);
            this.displayCompilationDate.TabIndex = 2;
            this.displayCompilationDate.Text = "Date: ";
            this.displayCompilationDate.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.pictureBox1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblProductSuperscript, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.linkLabel1, 0, 1);
            this.localisationProvider1.SetLocalisationID(this.tableLayoutPanel1, 0u);
            this.tableLayoutPanel1.Location = new Point(3, 3);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.Size = new Size(133, 47);
            this.tableLayoutPanel1.TabIndex = 11;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            this.localisationProvider1.SetLocalisationID(this.pictureBox1, 0u);
            this.pictureBox1.Location = new Point(3, 0);
            this.pictureBox1.Margin = new Padding(3, 0, 0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(103, 31);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 24;
            this.pictureBox1.TabStop = false;
            // 
            // lblProductSuperscript
            // 
            this.lblProductSuperscript.AutoSize = true;
            this.lblProductSuperscript.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblProductSuperscript.ForeColor = Color.DimGray;
            this.localisationProvider1.SetLocalisationID(this.lblProductSuperscript, 0u);
            this.lblProductSuperscript.Location = new Point(106, 1);
            this.lblProductSuperscript.Margin = new Padding(0, 1, 0, 0);
            this.lblProductSuperscript.Name = "lblProductSuperscript";
            this.lblProductSuperscript.Size = new Size(27, 13);
            this.lblProductSuperscript.TabIndex = 25;
            this.lblProductSuperscript.Text = "AW";
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.tableLayoutPanel2.AutoSize = true;
            this.tableLayoutPanel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.lblFWVer, 1, 2);
            this.tableLayoutPanel2.Controls.Add(this.label4, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.label2, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.lblDevFileVer, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.label3, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.displayAppVer, 1, 0);
            this.localisationProvider1.SetLocalisationID(this.tableLayoutPanel2, 0u);
            this.tableLayoutPanel2.Location = new Point(297, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 3;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 15F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 15F));
            this.tableLayoutPanel2.Size = new Size(132, 47);
            this.tableLayoutPanel2.TabIndex = 12;
            // 
            // lblFWVer
            // 
            this.lblFWVer.AutoSize = true;
            this.localisationProvider1.SetLocalisationID(this.lblFWVer, 0u);
            this.lblFWVer.Location = new Point(116, 30);
            this.lblFWVer.Name = "lblFWVer";
            this.lblFWVer.Size = new Size(13, 13);
            this.lblFWVer.TabIndex = 9;
            this.lblFWVer.Text = "?";
            this.lblFWVer.TextAlign = ContentAlignment.TopRight;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.localisationProvider1.SetLocalisationID(this.label4, 732u);
            this.label4.Location = new Point(3, 31);
            this.label4.Margin = new Padding(3, 1, 10, 1);
            this.label4.Name = "label4";
            this.label4.Size = new Size(89, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Firmware version:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.localisationProvider1.SetLocalisationID(this.label2, 731u);
            this.label2.Location = new Point(3, 16);
            this.label2.Margin = new Padding(3, 1, 10, 1);
            this.label2.Name = "label2";
            this.label2.Size = new Size(100, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Device File version:";
            // 
            // lblDevFileVer
            // 
            this.lblDevFileVer.AutoSize = true;
            this.localisationProvider1.SetLocalisationID(this.lblDevFileVer, 0u);
            this.lblDevFileVer.Location = new Point(116, 15);
            this.lblDevFileVer.Name = "lblDevFileVer";
            this.lblDevFileVer.Size = new Size(13, 13);
            this.lblDevFileVer.TabIndex = 7;
            this.lblDevFileVer.Text = "?";
            this.lblDevFileVer.TextAlign = ContentAlignment.TopRight;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel3.Controls.Add(this.buttonOK, 0, 2);
            this.tableLayoutPanel3.Controls.Add(this.textBox1, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel2, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel1, 0, 0);
            this.tableLayoutPanel3.Dock = DockStyle.Fill;
            this.localisationProvider1.SetLocalisationID(this.tableLayoutPanel3, 0u);
            this.tableLayoutPanel3.Location = new Point(0, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 3;
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 53F));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel3.Size = new Size(432, 442);
            this.tableLayoutPanel3.TabIndex = 13;
            // 
            // DialogAbout
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.CancelButton = this.buttonOK;
            this.ClientSize = new Size(432, 442);
            this.Controls.Add(this.displayCompilationDate);
            this.Controls.Add(this.tableLayoutPanel3);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.localisationProvider1.SetLocalisationID(this, 9u);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DialogAbout";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "  About";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
            this.localisationProvider1.AttachLayout(this);
            this.localisationProvider1.ApplyLocale(GUIApp.Locale);
        }
    }
}
