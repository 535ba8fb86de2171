namespace GUICore
{
	partial class ScrollableRowsContainer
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
			this.outerPanel = new System.Windows.Forms.Panel();
			this.innerPanel = new System.Windows.Forms.Panel();
			this.addRowButtonPanel = new System.Windows.Forms.Panel();
			this.AddRowButton = new GUICore.Controls.AddRowControl();
			this.GangRowsPanel1 = new GUICore.RowsPanel();
			this.outerPanel.SuspendLayout();
			this.innerPanel.SuspendLayout();
			this.addRowButtonPanel.SuspendLayout();
			this.SuspendLayout();
			//
			// outerPanel
			//
			this.outerPanel.AutoScroll = true;
			this.outerPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(210)))), ((int)(((byte)(210)))));
			this.outerPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.outerPanel.Controls.Add(this.innerPanel);
			this.outerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.outerPanel.Location = new System.Drawing.Point(0, 0);
			this.outerPanel.Name = "outerPanel";
			this.outerPanel.Size = new System.Drawing.Size(440, 150);
			this.outerPanel.TabIndex = 4;
			//
			// innerPanel
			//
			this.innerPanel.AutoSize = true;
			this.innerPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.innerPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(210)))), ((int)(((byte)(210)))));
			this.innerPanel.Controls.Add(this.addRowButtonPanel);
			this.innerPanel.Controls.Add(this.GangRowsPanel1);
			this.innerPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.innerPanel.Location = new System.Drawing.Point(0, 0);
			this.innerPanel.Margin = new System.Windows.Forms.Padding(0);
			this.innerPanel.Name = "innerPanel";
			this.innerPanel.Size = new System.Drawing.Size(436, 17);
			this.innerPanel.TabIndex = 2;
			//
			// addRowButtonPanel
			//
			this.addRowButtonPanel.AutoSize = true;
			this.addRowButtonPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.addRowButtonPanel.Controls.Add(this.AddRowButton);
			this.addRowButtonPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.addRowButtonPanel.Location = new System.Drawing.Point(0, 2);
			this.addRowButtonPanel.Name = "addRowButtonPanel";
			this.addRowButtonPanel.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.addRowButtonPanel.Size = new System.Drawing.Size(436, 15);
			this.addRowButtonPanel.TabIndex = 0;
			//
			// AddRowButton
			//
			this.AddRowButton.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.AddRowButton.Dock = System.Windows.Forms.DockStyle.Top;
			this.AddRowButton.Image = null;
			this.AddRowButton.Location = new System.Drawing.Point(4, 0);
			this.AddRowButton.Margin = new System.Windows.Forms.Padding(3, 3, 3, 2);
			this.AddRowButton.Name = "AddRowButton";
			this.AddRowButton.Padding = new System.Windows.Forms.Padding(2);
			this.AddRowButton.Size = new System.Drawing.Size(428, 15);
			this.AddRowButton.TabIndex = 2;
			this.AddRowButton.TabStop = false;
			//
			// GangRowsPanel1
			//
			this.GangRowsPanel1.AutoSize = true;
			this.GangRowsPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.GangRowsPanel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.GangRowsPanel1.Location = new System.Drawing.Point(0, 0);
			this.GangRowsPanel1.Margin = new System.Windows.Forms.Padding(0);
			this.GangRowsPanel1.Name = "GangRowsPanel1";
			this.GangRowsPanel1.Padding = new System.Windows.Forms.Padding(2);
			this.GangRowsPanel1.Size = new System.Drawing.Size(436, 2);
			this.GangRowsPanel1.TabIndex = 1;
			//
			// ScrollableRowsContainer
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.outerPanel);
			this.Name = "ScrollableRowsContainer";
			this.Size = new System.Drawing.Size(440, 150);
			this.outerPanel.ResumeLayout(false);
			this.outerPanel.PerformLayout();
			this.innerPanel.ResumeLayout(false);
			this.innerPanel.PerformLayout();
			this.addRowButtonPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Panel innerPanel;
		private Controls.AddRowControl AddRowButton;
		private RowsPanel GangRowsPanel1;
		protected internal System.Windows.Forms.Panel outerPanel;
		private System.Windows.Forms.Panel addRowButtonPanel;
	}
}
