namespace GUICore {
	partial class ReflashPK3Dlg {
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReflashPK3Dlg));
			this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
			this.pkLogTextbox1 = new GUICore.Controls.PKLogTextbox();
			this.lblCaption = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.tblFlashing = new System.Windows.Forms.TableLayoutPanel();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.label2 = new System.Windows.Forms.Label();
			this.tblButtons = new System.Windows.Forms.TableLayoutPanel();
			this.btnGo = new System.Windows.Forms.Button();
			this.btnDoNothing = new System.Windows.Forms.Button();
			this.tblComplete = new System.Windows.Forms.TableLayoutPanel();
			this.lblComplete2 = new System.Windows.Forms.Label();
			this.lblComplete1 = new System.Windows.Forms.Label();
			this.btnClose = new System.Windows.Forms.Button();
			this.tableLayoutPanel4.SuspendLayout();
			this.tblFlashing.SuspendLayout();
			this.tblButtons.SuspendLayout();
			this.tblComplete.SuspendLayout();
			this.SuspendLayout();
			//
			// tableLayoutPanel4
			//
			this.tableLayoutPanel4.ColumnCount = 1;
			this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel4.Controls.Add(this.pkLogTextbox1, 0, 2);
			this.tableLayoutPanel4.Controls.Add(this.lblCaption, 0, 0);
			this.tableLayoutPanel4.Controls.Add(this.label1, 0, 1);
			this.tableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel4.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel4.Name = "tableLayoutPanel4";
			this.tableLayoutPanel4.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.tableLayoutPanel4.RowCount = 3;
			this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel4.Size = new System.Drawing.Size(382, 164);
			this.tableLayoutPanel4.TabIndex = 4;
			//
			// pkLogTextbox1
			//
			this.pkLogTextbox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pkLogTextbox1.Location = new System.Drawing.Point(7, 76);
			this.pkLogTextbox1.Multiline = true;
			this.pkLogTextbox1.Name = "pkLogTextbox1";
			this.pkLogTextbox1.ReadOnly = true;
			this.pkLogTextbox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.pkLogTextbox1.Size = new System.Drawing.Size(368, 94);
			this.pkLogTextbox1.TabIndex = 6;
			//
			// lblCaption
			//
			this.lblCaption.AutoSize = true;
			this.tableLayoutPanel4.SetColumnSpan(this.lblCaption, 2);
			this.lblCaption.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblCaption.Location = new System.Drawing.Point(14, 10);
			this.lblCaption.Margin = new System.Windows.Forms.Padding(10);
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Padding = new System.Windows.Forms.Padding(0, 10, 0, 10);
			this.lblCaption.Size = new System.Drawing.Size(354, 40);
			this.lblCaption.TabIndex = 5;
			this.lblCaption.Text = "Reflash Pickit into legacy mode";
			this.lblCaption.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			// label1
			//
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(7, 60);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(28, 13);
			this.label1.TabIndex = 7;
			this.label1.Text = "Log:";
			//
			// tblFlashing
			//
			this.tblFlashing.AutoSize = true;
			this.tblFlashing.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tblFlashing.ColumnCount = 2;
			this.tblFlashing.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tblFlashing.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tblFlashing.Controls.Add(this.progressBar1, 1, 0);
			this.tblFlashing.Controls.Add(this.label2, 0, 0);
			this.tblFlashing.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.tblFlashing.Location = new System.Drawing.Point(0, 164);
			this.tblFlashing.Name = "tblFlashing";
			this.tblFlashing.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.tblFlashing.RowCount = 1;
			this.tblFlashing.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tblFlashing.Size = new System.Drawing.Size(382, 20);
			this.tblFlashing.TabIndex = 6;
			this.tblFlashing.Visible = false;
			//
			// progressBar1
			//
			this.progressBar1.Dock = System.Windows.Forms.DockStyle.Top;
			this.progressBar1.Location = new System.Drawing.Point(62, 3);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(313, 14);
			this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.progressBar1.TabIndex = 10;
			//
			// label2
			//
			this.label2.AutoSize = true;
			this.label2.Dock = System.Windows.Forms.DockStyle.Left;
			this.label2.Location = new System.Drawing.Point(4, 0);
			this.label2.Margin = new System.Windows.Forms.Padding(0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(55, 20);
			this.label2.TabIndex = 11;
			this.label2.Text = "Flashing...";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			// tblButtons
			//
			this.tblButtons.AutoSize = true;
			this.tblButtons.ColumnCount = 2;
			this.tblButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33332F));
			this.tblButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
			this.tblButtons.Controls.Add(this.btnGo, 0, 0);
			this.tblButtons.Controls.Add(this.btnDoNothing, 1, 0);
			this.tblButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.tblButtons.Location = new System.Drawing.Point(0, 184);
			this.tblButtons.Name = "tblButtons";
			this.tblButtons.RowCount = 1;
			this.tblButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tblButtons.Size = new System.Drawing.Size(382, 39);
			this.tblButtons.TabIndex = 5;
			//
			// btnGo
			//
			this.btnGo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.btnGo.AutoSize = true;
			this.btnGo.Location = new System.Drawing.Point(6, 6);
			this.btnGo.Margin = new System.Windows.Forms.Padding(6);
			this.btnGo.Name = "btnGo";
			this.btnGo.Padding = new System.Windows.Forms.Padding(4, 2, 4, 2);
			this.btnGo.Size = new System.Drawing.Size(178, 27);
			this.btnGo.TabIndex = 0;
			this.btnGo.Text = "&Flash Now";
			this.btnGo.UseVisualStyleBackColor = true;
			this.btnGo.Click += new System.EventHandler(this.btnGo_Click);
			//
			// btnDoNothing
			//
			this.btnDoNothing.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDoNothing.AutoSize = true;
			this.btnDoNothing.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnDoNothing.Location = new System.Drawing.Point(196, 6);
			this.btnDoNothing.Margin = new System.Windows.Forms.Padding(6);
			this.btnDoNothing.Name = "btnDoNothing";
			this.btnDoNothing.Padding = new System.Windows.Forms.Padding(4, 2, 4, 2);
			this.btnDoNothing.Size = new System.Drawing.Size(180, 27);
			this.btnDoNothing.TabIndex = 2;
			this.btnDoNothing.Text = "Do &Nothing";
			this.btnDoNothing.UseVisualStyleBackColor = true;
			//
			// tblComplete
			//
			this.tblComplete.AutoSize = true;
			this.tblComplete.ColumnCount = 1;
			this.tblComplete.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tblComplete.Controls.Add(this.lblComplete2, 0, 1);
			this.tblComplete.Controls.Add(this.lblComplete1, 0, 0);
			this.tblComplete.Controls.Add(this.btnClose, 0, 2);
			this.tblComplete.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.tblComplete.Location = new System.Drawing.Point(0, 223);
			this.tblComplete.Name = "tblComplete";
			this.tblComplete.RowCount = 3;
			this.tblComplete.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tblComplete.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tblComplete.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tblComplete.Size = new System.Drawing.Size(382, 82);
			this.tblComplete.TabIndex = 7;
			this.tblComplete.Visible = false;
			//
			// lblComplete2
			//
			this.lblComplete2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.lblComplete2.AutoSize = true;
			this.lblComplete2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblComplete2.Location = new System.Drawing.Point(3, 23);
			this.lblComplete2.Name = "lblComplete2";
			this.lblComplete2.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
			this.lblComplete2.Size = new System.Drawing.Size(376, 20);
			this.lblComplete2.TabIndex = 13;
			this.lblComplete2.Text = "You may need to replug your PK3.";
			this.lblComplete2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			// lblComplete1
			//
			this.lblComplete1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.lblComplete1.AutoSize = true;
			this.lblComplete1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblComplete1.Location = new System.Drawing.Point(3, 0);
			this.lblComplete1.Name = "lblComplete1";
			this.lblComplete1.Padding = new System.Windows.Forms.Padding(0, 3, 0, 3);
			this.lblComplete1.Size = new System.Drawing.Size(376, 23);
			this.lblComplete1.TabIndex = 12;
			this.lblComplete1.Text = "Flashing complete!\r\n";
			this.lblComplete1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			// btnClose
			//
			this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.btnClose.AutoSize = true;
			this.btnClose.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnClose.Location = new System.Drawing.Point(153, 49);
			this.btnClose.Margin = new System.Windows.Forms.Padding(6);
			this.btnClose.Name = "btnClose";
			this.btnClose.Padding = new System.Windows.Forms.Padding(16, 2, 16, 2);
			this.btnClose.Size = new System.Drawing.Size(75, 27);
			this.btnClose.TabIndex = 3;
			this.btnClose.Text = "&Close";
			this.btnClose.UseVisualStyleBackColor = true;
			//
			// ReflashPK3Dlg
			//
			this.AcceptButton = this.btnGo;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnDoNothing;
			this.ClientSize = new System.Drawing.Size(382, 305);
			this.Controls.Add(this.tableLayoutPanel4);
			this.Controls.Add(this.tblFlashing);
			this.Controls.Add(this.tblButtons);
			this.Controls.Add(this.tblComplete);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ReflashPK3Dlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Reflash PK3";
			this.tableLayoutPanel4.ResumeLayout(false);
			this.tableLayoutPanel4.PerformLayout();
			this.tblFlashing.ResumeLayout(false);
			this.tblFlashing.PerformLayout();
			this.tblButtons.ResumeLayout(false);
			this.tblButtons.PerformLayout();
			this.tblComplete.ResumeLayout(false);
			this.tblComplete.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
		private System.Windows.Forms.Label lblCaption;
		private System.Windows.Forms.TableLayoutPanel tblFlashing;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TableLayoutPanel tblButtons;
		private System.Windows.Forms.Button btnGo;
		private System.Windows.Forms.Button btnDoNothing;
		private System.Windows.Forms.TableLayoutPanel tblComplete;
		private System.Windows.Forms.Label lblComplete1;
		private System.Windows.Forms.Button btnClose;
		private GUICore.Controls.PKLogTextbox pkLogTextbox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblComplete2;
	}
}
