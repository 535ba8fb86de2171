namespace GUICore.Forms {
    partial class LocaleTemplateExportForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LocaleTemplateExportForm));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.CopyFromIcon = new GUICore.Controls.IconPreviewControl();
            this.LocalePickerButton = new System.Windows.Forms.Button();
            this.CopyFromTextbox = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.IconPreviewBox = new GUICore.Controls.IconPreviewControl();
            this.IconCheckbox = new GUICore.Controls.RetroCheckbox();
            this.DisplayNameTextbox = new System.Windows.Forms.TextBox();
            this.ShortNameLabel = new System.Windows.Forms.Label();
            this.DisplayNameLabel = new System.Windows.Forms.Label();
            this.CultureCheckbox = new GUICore.Controls.RetroCheckbox();
            this.ShortNameTextbox = new System.Windows.Forms.TextBox();
            this.IconBrowseButton = new System.Windows.Forms.Button();
            this.CultureCombobox = new System.Windows.Forms.ComboBox();
            this.IconTextbox = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.TheExportButton = new System.Windows.Forms.Button();
            this.TheCancelButton = new System.Windows.Forms.Button();
            this.localisationProvider1 = new GUICore.Controls.LocalisationProvider(this.components);
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            tableLayoutPanel1.SuspendLayout();
            tableLayoutPanel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.CopyFromIcon)).BeginInit();
            tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.IconPreviewBox)).BeginInit();
            tableLayoutPanel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 3;
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel1.Controls.Add(tableLayoutPanel4, 0, 0);
            tableLayoutPanel1.Controls.Add(this.LocalePickerButton, 2, 0);
            tableLayoutPanel1.Controls.Add(this.CopyFromTextbox, 1, 0);
            tableLayoutPanel1.Controls.Add(tableLayoutPanel2, 0, 4);
            tableLayoutPanel1.Controls.Add(this.DisplayNameTextbox, 1, 2);
            tableLayoutPanel1.Controls.Add(this.ShortNameLabel, 0, 1);
            tableLayoutPanel1.Controls.Add(this.DisplayNameLabel, 0, 2);
            tableLayoutPanel1.Controls.Add(this.CultureCheckbox, 0, 3);
            tableLayoutPanel1.Controls.Add(this.ShortNameTextbox, 1, 1);
            tableLayoutPanel1.Controls.Add(this.IconBrowseButton, 2, 4);
            tableLayoutPanel1.Controls.Add(this.CultureCombobox, 1, 3);
            tableLayoutPanel1.Controls.Add(this.IconTextbox, 1, 4);
            tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.localisationProvider1.SetLocalisationID(tableLayoutPanel1, (uint)(((uint)(0u))));
            tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.Padding = new System.Windows.Forms.Padding(1, 0, 0, 0);
            tableLayoutPanel1.RowCount = 6;
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            tableLayoutPanel1.Size = new System.Drawing.Size(324, 155);
            tableLayoutPanel1.TabIndex = 0;
            // 
            // tableLayoutPanel4
            // 
            tableLayoutPanel4.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            tableLayoutPanel4.AutoSize = true;
            tableLayoutPanel4.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tableLayoutPanel4.ColumnCount = 2;
            tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel4.Controls.Add(this.label1, 0, 0);
            tableLayoutPanel4.Controls.Add(this.CopyFromIcon, 1, 0);
            this.localisationProvider1.SetLocalisationID(tableLayoutPanel4, (uint)(((uint)(0u))));
            tableLayoutPanel4.Location = new System.Drawing.Point(1, 1);
            tableLayoutPanel4.Margin = new System.Windows.Forms.Padding(0);
            tableLayoutPanel4.Name = "tableLayoutPanel4";
            tableLayoutPanel4.RowCount = 1;
            tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            tableLayoutPanel4.Size = new System.Drawing.Size(122, 26);
            tableLayoutPanel4.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.localisationProvider1.SetLocalisationID(this.label1, (uint)(((uint)(802u))));
            this.label1.Location = new System.Drawing.Point(3, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(57, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "Copy from:";
            // 
            // CopyFromIcon
            // 
            this.CopyFromIcon.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.localisationProvider1.SetLocalisationID(this.CopyFromIcon, (uint)(((uint)(0u))));
            this.CopyFromIcon.Location = new System.Drawing.Point(99, 3);
            this.CopyFromIcon.Name = "CopyFromIcon";
            this.CopyFromIcon.Padding = new System.Windows.Forms.Padding(1);
            this.CopyFromIcon.Size = new System.Drawing.Size(20, 20);
            this.CopyFromIcon.TabIndex = 6;
            this.CopyFromIcon.TabStop = false;
            // 
            // LocalePickerButton
            // 
            this.LocalePickerButton.Dock = System.Windows.Forms.DockStyle.Left;
            this.LocalePickerButton.Image = global::GUICore.Properties.Resources.down2;
            this.localisationProvider1.SetLocalisationID(this.LocalePickerButton, (uint)(((uint)(0u))));
            this.LocalePickerButton.Location = new System.Drawing.Point(297, 3);
            this.LocalePickerButton.Name = "LocalePickerButton";
            this.LocalePickerButton.Size = new System.Drawing.Size(24, 22);
            this.LocalePickerButton.TabIndex = 2;
            this.LocalePickerButton.UseVisualStyleBackColor = true;
            this.LocalePickerButton.Click += new System.EventHandler(this.LocalePickerButton_Click);
            // 
            // CopyFromTextbox
            // 
            this.CopyFromTextbox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
            this.localisationProvider1.SetLocalisationID(this.CopyFromTextbox, (uint)(((uint)(0u))));
            this.CopyFromTextbox.Location = new System.Drawing.Point(123, 4);
            this.CopyFromTextbox.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.CopyFromTextbox.Name = "CopyFromTextbox";
            this.CopyFromTextbox.ReadOnly = true;
            this.CopyFromTextbox.Size = new System.Drawing.Size(171, 20);
            this.CopyFromTextbox.TabIndex = 1;
            // 
            // tableLayoutPanel2
            // 
            tableLayoutPanel2.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            tableLayoutPanel2.AutoSize = true;
            tableLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tableLayoutPanel2.ColumnCount = 2;
            tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel2.Controls.Add(this.IconPreviewBox, 1, 0);
            tableLayoutPanel2.Controls.Add(this.IconCheckbox, 0, 0);
            this.localisationProvider1.SetLocalisationID(tableLayoutPanel2, (uint)(((uint)(0u))));
            tableLayoutPanel2.Location = new System.Drawing.Point(1, 108);
            tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 1;
            tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            tableLayoutPanel2.Size = new System.Drawing.Size(122, 26);
            tableLayoutPanel2.TabIndex = 9;
            // 
            // IconPreviewBox
            // 
            this.IconPreviewBox.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.errorProvider1.SetIconAlignment(this.IconPreviewBox, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.localisationProvider1.SetLocalisationID(this.IconPreviewBox, (uint)(((uint)(0u))));
            this.IconPreviewBox.Location = new System.Drawing.Point(99, 3);
            this.IconPreviewBox.Name = "IconPreviewBox";
            this.IconPreviewBox.Padding = new System.Windows.Forms.Padding(1);
            this.IconPreviewBox.Size = new System.Drawing.Size(20, 20);
            this.IconPreviewBox.TabIndex = 6;
            this.IconPreviewBox.TabStop = false;
            // 
            // IconCheckbox
            // 
            this.IconCheckbox.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.IconCheckbox.AutoSize = true;
            this.localisationProvider1.SetLocalisationID(this.IconCheckbox, (uint)(((uint)(806u))));
            this.IconCheckbox.Location = new System.Drawing.Point(3, 4);
            this.IconCheckbox.Name = "IconCheckbox";
            this.IconCheckbox.Size = new System.Drawing.Size(50, 17);
            this.IconCheckbox.TabIndex = 0;
            this.IconCheckbox.Text = "Icon:";
            this.IconCheckbox.UseVisualStyleBackColor = true;
            this.IconCheckbox.CheckedChanged += new System.EventHandler(this.IconCheckbox_CheckedChanged);
            // 
            // DisplayNameTextbox
            // 
            this.DisplayNameTextbox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
            tableLayoutPanel1.SetColumnSpan(this.DisplayNameTextbox, 2);
            this.localisationProvider1.SetLocalisationID(this.DisplayNameTextbox, (uint)(((uint)(0u))));
            this.DisplayNameTextbox.Location = new System.Drawing.Point(123, 57);
            this.DisplayNameTextbox.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.DisplayNameTextbox.Name = "DisplayNameTextbox";
            this.DisplayNameTextbox.Size = new System.Drawing.Size(198, 20);
            this.DisplayNameTextbox.TabIndex = 6;
            this.DisplayNameTextbox.TextChanged += new System.EventHandler(this.DisplayName_TextChanged);
            // 
            // ShortNameLabel
            // 
            this.ShortNameLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.ShortNameLabel.AutoSize = true;
            this.localisationProvider1.SetLocalisationID(this.ShortNameLabel, (uint)(((uint)(803u))));
            this.ShortNameLabel.Location = new System.Drawing.Point(4, 34);
            this.ShortNameLabel.Name = "ShortNameLabel";
            this.ShortNameLabel.Size = new System.Drawing.Size(97, 13);
            this.ShortNameLabel.TabIndex = 3;
            this.ShortNameLabel.Text = "Locale short name:";
            // 
            // DisplayNameLabel
            // 
            this.DisplayNameLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.DisplayNameLabel.AutoSize = true;
            this.localisationProvider1.SetLocalisationID(this.DisplayNameLabel, (uint)(((uint)(804u))));
            this.DisplayNameLabel.Location = new System.Drawing.Point(4, 60);
            this.DisplayNameLabel.Name = "DisplayNameLabel";
            this.DisplayNameLabel.Size = new System.Drawing.Size(106, 13);
            this.DisplayNameLabel.TabIndex = 5;
            this.DisplayNameLabel.Text = "Locale display name:";
            // 
            // CultureCheckbox
            // 
            this.CultureCheckbox.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.CultureCheckbox.AutoSize = true;
            this.localisationProvider1.SetLocalisationID(this.CultureCheckbox, (uint)(((uint)(805u))));
            this.CultureCheckbox.Location = new System.Drawing.Point(4, 85);
            this.CultureCheckbox.Name = "CultureCheckbox";
            this.CultureCheckbox.Size = new System.Drawing.Size(116, 17);
            this.CultureCheckbox.TabIndex = 7;
            this.CultureCheckbox.Text = "Associated culture:";
            this.CultureCheckbox.UseVisualStyleBackColor = true;
            this.CultureCheckbox.CheckedChanged += new System.EventHandler(this.CultureCheckbox_CheckedChanged);
            // 
            // ShortNameTextbox
            // 
            this.ShortNameTextbox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
            tableLayoutPanel1.SetColumnSpan(this.ShortNameTextbox, 2);
            this.localisationProvider1.SetLocalisationID(this.ShortNameTextbox, (uint)(((uint)(0u))));
            this.ShortNameTextbox.Location = new System.Drawing.Point(123, 31);
            this.ShortNameTextbox.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.ShortNameTextbox.Name = "ShortNameTextbox";
            this.ShortNameTextbox.Size = new System.Drawing.Size(198, 20);
            this.ShortNameTextbox.TabIndex = 4;
            this.ShortNameTextbox.TextChanged += new System.EventHandler(this.ShortName_TextChanged);
            // 
            // IconBrowseButton
            // 
            this.IconBrowseButton.Dock = System.Windows.Forms.DockStyle.Left;
            this.IconBrowseButton.Image = global::GUICore.Properties.Resources.ellipses;
            this.localisationProvider1.SetLocalisationID(this.IconBrowseButton, (uint)(((uint)(0u))));
            this.IconBrowseButton.Location = new System.Drawing.Point(297, 110);
            this.IconBrowseButton.Name = "IconBrowseButton";
            this.IconBrowseButton.Size = new System.Drawing.Size(24, 22);
            this.IconBrowseButton.TabIndex = 11;
            this.IconBrowseButton.UseVisualStyleBackColor = true;
            this.IconBrowseButton.Click += new System.EventHandler(this.IconBrowseButton_Click);
            // 
            // CultureCombobox
            // 
            this.CultureCombobox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
            tableLayoutPanel1.SetColumnSpan(this.CultureCombobox, 2);
            this.CultureCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CultureCombobox.FormattingEnabled = true;
            this.localisationProvider1.SetLocalisationID(this.CultureCombobox, (uint)(((uint)(0u))));
            this.CultureCombobox.Location = new System.Drawing.Point(123, 83);
            this.CultureCombobox.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.CultureCombobox.Name = "CultureCombobox";
            this.CultureCombobox.Size = new System.Drawing.Size(198, 21);
            this.CultureCombobox.TabIndex = 8;
            this.CultureCombobox.SelectedIndexChanged += new System.EventHandler(this.CultureCombobox_SelectedIndexChanged);
            // 
            // IconTextbox
            // 
            this.IconTextbox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
            this.localisationProvider1.SetLocalisationID(this.IconTextbox, (uint)(((uint)(0u))));
            this.IconTextbox.Location = new System.Drawing.Point(123, 111);
            this.IconTextbox.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.IconTextbox.Name = "IconTextbox";
            this.IconTextbox.Size = new System.Drawing.Size(171, 20);
            this.IconTextbox.TabIndex = 10;
            // 
            // tableLayoutPanel3
            // 
            tableLayoutPanel3.AutoSize = true;
            tableLayoutPanel3.ColumnCount = 2;
            tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tableLayoutPanel3.Controls.Add(this.TheExportButton, 0, 0);
            tableLayoutPanel3.Controls.Add(this.TheCancelButton, 1, 0);
            tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.localisationProvider1.SetLocalisationID(tableLayoutPanel3, (uint)(((uint)(0u))));
            tableLayoutPanel3.Location = new System.Drawing.Point(0, 152);
            tableLayoutPanel3.Name = "tableLayoutPanel3";
            tableLayoutPanel3.RowCount = 1;
            tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tableLayoutPanel3.Size = new System.Drawing.Size(324, 29);
            tableLayoutPanel3.TabIndex = 1;
            // 
            // TheExportButton
            // 
            this.TheExportButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.localisationProvider1.SetLocalisationID(this.TheExportButton, (uint)(((uint)(807u))));
            this.TheExportButton.Location = new System.Drawing.Point(43, 3);
            this.TheExportButton.Name = "TheExportButton";
            this.TheExportButton.Size = new System.Drawing.Size(75, 23);
            this.TheExportButton.TabIndex = 0;
            this.TheExportButton.Text = "Export...";
            this.TheExportButton.UseVisualStyleBackColor = true;
            this.TheExportButton.Click += new System.EventHandler(this.TheExportButton_Click);
            // 
            // TheCancelButton
            // 
            this.TheCancelButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.TheCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.localisationProvider1.SetLocalisationID(this.TheCancelButton, (uint)(((uint)(808u))));
            this.TheCancelButton.Location = new System.Drawing.Point(205, 3);
            this.TheCancelButton.Name = "TheCancelButton";
            this.TheCancelButton.Size = new System.Drawing.Size(75, 23);
            this.TheCancelButton.TabIndex = 1;
            this.TheCancelButton.Text = "Cancel";
            this.TheCancelButton.UseVisualStyleBackColor = true;
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // LocaleTemplateExportForm
            // 
            this.AcceptButton = this.TheExportButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.CancelButton = this.TheCancelButton;
            this.ClientSize = new System.Drawing.Size(324, 181);
            this.Controls.Add(tableLayoutPanel3);
            this.Controls.Add(tableLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.localisationProvider1.SetLocalisationID(this, (uint)(((uint)(801u))));
            this.MinimumSize = new System.Drawing.Size(300, 220);
            this.Name = "LocaleTemplateExportForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Export Locale Template";
            this.Load += new System.EventHandler(this.LocaleTemplateExportForm_Load);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            tableLayoutPanel4.ResumeLayout(false);
            tableLayoutPanel4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.CopyFromIcon)).EndInit();
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.IconPreviewBox)).EndInit();
            tableLayoutPanel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private GUICore.Controls.LocalisationProvider localisationProvider1;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private Controls.IconPreviewControl CopyFromIcon;
        private System.Windows.Forms.TextBox CopyFromTextbox;
        private System.Windows.Forms.Label label1;
        private Controls.IconPreviewControl IconPreviewBox;
        private Controls.RetroCheckbox IconCheckbox;
        private System.Windows.Forms.TextBox DisplayNameTextbox;
        private System.Windows.Forms.Label ShortNameLabel;
        private System.Windows.Forms.Label DisplayNameLabel;
        private Controls.RetroCheckbox CultureCheckbox;
        private System.Windows.Forms.TextBox ShortNameTextbox;
        private System.Windows.Forms.Button IconBrowseButton;
        private System.Windows.Forms.ComboBox CultureCombobox;
        private System.Windows.Forms.TextBox IconTextbox;
        private System.Windows.Forms.Button TheExportButton;
        private System.Windows.Forms.Button TheCancelButton;
        private System.Windows.Forms.Button LocalePickerButton;
    }
}
