namespace GUICore.Controls
{
	partial class TargetDevicePicker
	{
		private System.ComponentModel.IContainer components = null;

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TargetDevicePicker));
			this.tblConfig1 = new System.Windows.Forms.TableLayoutPanel();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
			this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
			this.btnWand = new CheckedImageButton();
			this.cmbPart = new SergeUtils.EasyCompletionComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btnDevicePopup = new System.Windows.Forms.Button();
			this.tblConfig1.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.btnWand)).BeginInit();
			this.SuspendLayout();
			// 
			// tblConfig1
			// 
			this.tblConfig1.AutoSize = true;
			this.tblConfig1.ColumnCount = 5;
			this.tblConfig1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tblConfig1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tblConfig1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tblConfig1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tblConfig1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tblConfig1.Controls.Add(this.toolStrip1, 4, 0);
			this.tblConfig1.Controls.Add(this.btnWand, 3, 0);
			this.tblConfig1.Controls.Add(this.cmbPart, 1, 0);
			this.tblConfig1.Controls.Add(this.label1, 0, 0);
			this.tblConfig1.Controls.Add(this.btnDevicePopup, 2, 0);
			this.tblConfig1.Dock = System.Windows.Forms.DockStyle.Top;
			this.tblConfig1.Location = new System.Drawing.Point(0, 0);
			this.tblConfig1.Margin = new System.Windows.Forms.Padding(0);
			this.tblConfig1.Name = "tblConfig1";
			this.tblConfig1.RowCount = 2;
			this.tblConfig1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tblConfig1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tblConfig1.Size = new System.Drawing.Size(200, 23);
			this.tblConfig1.TabIndex = 1;
			// 
			// toolStrip1
			// 
			this.toolStrip1.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
			this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripDropDownButton1,
			this.toolStripButton1});
			this.toolStrip1.Location = new System.Drawing.Point(160, 1);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(78, 25);
			this.toolStrip1.TabIndex = 4;
			this.toolStrip1.TabStop = true;
			this.toolStrip1.Text = "toolStrip1";
			this.toolStrip1.Visible = false;
			// 
			// toolStripDropDownButton1
			// 
			this.toolStripDropDownButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripDropDownButton1.Image = global::GUICore.Properties.Resources.down2;
			this.toolStripDropDownButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
			this.toolStripDropDownButton1.ShowDropDownArrow = false;
			this.toolStripDropDownButton1.Size = new System.Drawing.Size(20, 22);
			this.toolStripDropDownButton1.Text = "toolStripDropDownButton1";
			// 
			// toolStripButton1
			// 
			this.toolStripButton1.CheckOnClick = true;
			this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton1.Image")));
			this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButton1.Name = "toolStripButton1";
			this.toolStripButton1.Padding = new System.Windows.Forms.Padding(4, 0, 0, 0);
			this.toolStripButton1.Size = new System.Drawing.Size(24, 22);
			this.toolStripButton1.Text = "toolStripButton1";
			// 
			// btnWand
			// 
			this.btnWand.Checked = false;
			this.btnWand.CheckedImage = null;
			this.btnWand.Image = global::GUICore.Properties.Resources.wand;
			this.btnWand.ImageSize = null;
			this.btnWand.ImageTranslucentWhenDisabled = true;
			this.btnWand.Location = new System.Drawing.Point(176, 0);
			this.btnWand.Margin = new System.Windows.Forms.Padding(1, 0, 0, 0);
			this.btnWand.Name = "btnWand";
			this.btnWand.Padding = new System.Windows.Forms.Padding(1, 0, 1, 1);
			this.btnWand.SelectedBackColour = System.Drawing.Color.Orange;
			this.btnWand.SharedHover = false;
			this.btnWand.Size = new System.Drawing.Size(24, 23);
			this.btnWand.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.btnWand.TabIndex = 3;
			this.btnWand.TabStop = false;
			// 
			// cmbPart
			// 
			this.cmbPart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.cmbPart.DisplayMember = "Name";
			this.cmbPart.FormattingEnabled = true;
			this.cmbPart.Location = new System.Drawing.Point(56, 1);
			this.cmbPart.Margin = new System.Windows.Forms.Padding(0);
			this.cmbPart.Name = "cmbPart";
			this.cmbPart.ShowBoldMatches = false;
			this.cmbPart.Size = new System.Drawing.Size(95, 21);
			this.cmbPart.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(1, 5);
			this.label1.Margin = new System.Windows.Forms.Padding(1, 0, 4, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(51, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "&Device:";
			// 
			// btnDevicePopup
			// 
			this.btnDevicePopup.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.btnDevicePopup.AutoSize = true;
			this.btnDevicePopup.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnDevicePopup.Image = global::GUICore.Properties.Resources.down2;
			this.btnDevicePopup.Location = new System.Drawing.Point(153, 0);
			this.btnDevicePopup.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.btnDevicePopup.Name = "btnDevicePopup";
			this.btnDevicePopup.Padding = new System.Windows.Forms.Padding(0, 0, 0, 1);
			this.btnDevicePopup.Size = new System.Drawing.Size(22, 23);
			this.btnDevicePopup.TabIndex = 2;
			this.btnDevicePopup.UseVisualStyleBackColor = true;
			// 
			// TargetDevicePicker
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.tblConfig1);
			this.MinimumSize = new System.Drawing.Size(200, 0);
			this.Name = "TargetDevicePicker";
			this.Size = new System.Drawing.Size(200, 23);
			this.tblConfig1.ResumeLayout(false);
			this.tblConfig1.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.btnWand)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.TableLayoutPanel tblConfig1;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton1;
		private System.Windows.Forms.ToolStripButton toolStripButton1;
		private CheckedImageButton btnWand;
		private SergeUtils.EasyCompletionComboBox cmbPart;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnDevicePopup;
	}
}
