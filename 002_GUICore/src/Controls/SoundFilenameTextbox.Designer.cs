namespace GUICore.Controls
{
	partial class SoundFilenameTextbox
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SoundFilenameTextbox));
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.FilenameBox = new System.Windows.Forms.TextBox();
			this.BrowseButton = new GUICore.Controls.HoverButton();
			this.PlayButton = new GUICore.Controls.HoverButton();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.PlayButton, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.FilenameBox, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.BrowseButton, 2, 0);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 1;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(334, 20);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// FilenameBox
			// 
			this.FilenameBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.FilenameBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
			this.FilenameBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystem;
			this.FilenameBox.Location = new System.Drawing.Point(0, 0);
			this.FilenameBox.Margin = new System.Windows.Forms.Padding(0);
			this.FilenameBox.Name = "FilenameBox";
			this.FilenameBox.Size = new System.Drawing.Size(282, 20);
			this.FilenameBox.TabIndex = 0;
			// 
			// BrowseButton
			// 
			this.BrowseButton.Dock = System.Windows.Forms.DockStyle.Fill;
			this.BrowseButton.Image = global::GUICore.Properties.Resources.ellipses;
			this.BrowseButton.Location = new System.Drawing.Point(310, 0);
			this.BrowseButton.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.BrowseButton.Name = "BrowseButton";
			this.BrowseButton.Size = new System.Drawing.Size(24, 20);
			this.BrowseButton.Style = GUICore.Controls.HoverButtonController.EStyle.Raised;
			this.BrowseButton.TabIndex = 1;
			this.BrowseButton.TabStop = false;
			this.BrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
			// 
			// PlayButton
			// 
			this.PlayButton.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PlayButton.Image = ((System.Drawing.Image)(resources.GetObject("PlayButton.Image")));
			this.PlayButton.Location = new System.Drawing.Point(284, 0);
			this.PlayButton.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.PlayButton.Name = "PlayButton";
			this.PlayButton.Size = new System.Drawing.Size(24, 20);
			this.PlayButton.Style = GUICore.Controls.HoverButtonController.EStyle.Raised;
			this.PlayButton.TabIndex = 2;
			this.PlayButton.TabStop = false;
			this.PlayButton.Click += new System.EventHandler(this.PlayButton_Click);
			// 
			// SoundFilenameTextbox
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "SoundFilenameTextbox";
			this.Size = new System.Drawing.Size(334, 39);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.TextBox FilenameBox;
		private HoverButton BrowseButton;
		private HoverButton PlayButton;
	}
}
