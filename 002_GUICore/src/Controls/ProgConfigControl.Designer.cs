namespace GUICore.Controls
{
	partial class ProgConfigControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose ( bool disposing )
		{
			if ( disposing && ( components != null ) )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent ()
		{
			this.components = new System.ComponentModel.Container();
			GUICore.Controls.Painters.RetroCheckboxPainter_Retro retroCheckboxPainter_Retro1 = new GUICore.Controls.Painters.RetroCheckboxPainter_Retro();
			GUICore.Controls.Painters.RetroCheckboxPainter_Retro retroCheckboxPainter_Retro2 = new GUICore.Controls.Painters.RetroCheckboxPainter_Retro();
			GUICore.Controls.Painters.RetroCheckboxPainter_Retro retroCheckboxPainter_Retro3 = new GUICore.Controls.Painters.RetroCheckboxPainter_Retro();
			GUICore.Controls.Painters.RetroCheckboxPainter_Retro retroCheckboxPainter_Retro4 = new GUICore.Controls.Painters.RetroCheckboxPainter_Retro();
			GUICore.Controls.Painters.RetroCheckboxPainter_Retro retroCheckboxPainter_Retro5 = new GUICore.Controls.Painters.RetroCheckboxPainter_Retro();
			GUICore.Controls.Painters.RetroCheckboxPainter_Retro retroCheckboxPainter_Retro6 = new GUICore.Controls.Painters.RetroCheckboxPainter_Retro();
			GUICore.Controls.Painters.RetroCheckboxPainter_Retro retroCheckboxPainter_Retro7 = new GUICore.Controls.Painters.RetroCheckboxPainter_Retro();
			GUICore.Controls.Painters.RetroCheckboxPainter_Retro retroCheckboxPainter_Retro8 = new GUICore.Controls.Painters.RetroCheckboxPainter_Retro();
			GUICore.Controls.Painters.RetroCheckboxPainter_Retro retroCheckboxPainter_Retro9 = new GUICore.Controls.Painters.RetroCheckboxPainter_Retro();
			GUICore.Controls.Painters.RetroCheckboxPainter_Retro retroCheckboxPainter_Retro10 = new GUICore.Controls.Painters.RetroCheckboxPainter_Retro();
			GUICore.Controls.Painters.RetroCheckboxPainter_Retro retroCheckboxPainter_Retro11 = new GUICore.Controls.Painters.RetroCheckboxPainter_Retro();
			this.grpConfig4 = new System.Windows.Forms.GroupBox();
			this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
			this.chkProgmem = new GUICore.Controls.RetroCheckbox();
			this.chkEEMem = new GUICore.Controls.RetroCheckbox();
			this.chkCfgMem = new GUICore.Controls.RetroCheckbox();
			this.chkUserIDs = new GUICore.Controls.RetroCheckbox();
			this.tblConfig3 = new System.Windows.Forms.TableLayoutPanel();
			this.chkTurbo = new GUICore.Controls.RetroCheckbox();
			this.cmbHEF = new GUICore.Controls.HEFSAFCombo();
			this.chkHEF = new GUICore.Controls.RetroCheckbox();
			this.label2 = new System.Windows.Forms.Label();
			this.udSlowValue = new System.Windows.Forms.NumericUpDown();
			this.chkSlowMode = new GUICore.Controls.RetroCheckbox();
			this.LeaveMCLROnCheckbox = new GUICore.Controls.RetroCheckbox();
			this.chkLeavePowerOn = new GUICore.Controls.RetroCheckbox();
			this.chkPower = new GUICore.Controls.RetroCheckbox();
			this.udPowerOverride = new GUICore.Controls.NumericUpDownControl();
			this.lblVolts = new System.Windows.Forms.Label();
			this.chkPowerOverride = new GUICore.Controls.RetroCheckbox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.localisationProvider1 = new GUICore.Controls.LocalisationProvider(this.components);
			this.miniToolStrip = new System.Windows.Forms.ToolStrip();
			this.devicePicker = new GUICore.Controls.TargetDevicePicker();
			this.grpConfig4.SuspendLayout();
			this.tableLayoutPanel3.SuspendLayout();
			this.tblConfig3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.udSlowValue)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.udPowerOverride)).BeginInit();
			this.SuspendLayout();
			// 
			// grpConfig4
			// 
			this.grpConfig4.AutoSize = true;
			this.grpConfig4.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.grpConfig4.Controls.Add(this.tableLayoutPanel3);
			this.grpConfig4.Dock = System.Windows.Forms.DockStyle.Top;
			this.localisationProvider1.SetLocalisationID(this.grpConfig4, (ushort)511);
			this.grpConfig4.Location = new System.Drawing.Point(0, 183);
			this.grpConfig4.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
			this.grpConfig4.Name = "grpConfig4";
			this.grpConfig4.Padding = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this.grpConfig4.Size = new System.Drawing.Size(240, 71);
			this.grpConfig4.TabIndex = 3;
			this.grpConfig4.TabStop = false;
			this.grpConfig4.Text = "Write Memory Areas";
			// 
			// tableLayoutPanel3
			// 
			this.tableLayoutPanel3.AutoSize = true;
			this.tableLayoutPanel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel3.ColumnCount = 3;
			this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel3.Controls.Add(this.chkProgmem, 0, 0);
			this.tableLayoutPanel3.Controls.Add(this.chkEEMem, 1, 0);
			this.tableLayoutPanel3.Controls.Add(this.chkCfgMem, 2, 0);
			this.tableLayoutPanel3.Controls.Add(this.chkUserIDs, 2, 1);
			this.localisationProvider1.SetLocalisationID(this.tableLayoutPanel3, (ushort)0);
			this.tableLayoutPanel3.Location = new System.Drawing.Point(3, 19);
			this.tableLayoutPanel3.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutPanel3.Name = "tableLayoutPanel3";
			this.tableLayoutPanel3.RowCount = 2;
			this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 19F));
			this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 19F));
			this.tableLayoutPanel3.Size = new System.Drawing.Size(231, 39);
			this.tableLayoutPanel3.TabIndex = 0;
			// 
			// chkProgmem
			// 
			this.chkProgmem.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.chkProgmem.AutoSize = true;
			this.chkProgmem.Checked = true;
			this.chkProgmem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.localisationProvider1.SetLocalisationID(this.chkProgmem, (ushort)512);
			this.chkProgmem.Location = new System.Drawing.Point(7, 2);
			this.chkProgmem.Margin = new System.Windows.Forms.Padding(7, 2, 3, 0);
			this.chkProgmem.Name = "chkProgmem";
			this.chkProgmem.Painter = retroCheckboxPainter_Retro1;
			this.chkProgmem.Size = new System.Drawing.Size(65, 17);
			this.chkProgmem.TabIndex = 0;
			this.chkProgmem.Text = "&Program";
			this.chkProgmem.UseVisualStyleBackColor = true;
			// 
			// chkEEMem
			// 
			this.chkEEMem.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.chkEEMem.AutoSize = true;
			this.chkEEMem.Checked = true;
			this.chkEEMem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.localisationProvider1.SetLocalisationID(this.chkEEMem, (ushort)513);
			this.chkEEMem.Location = new System.Drawing.Point(82, 2);
			this.chkEEMem.Margin = new System.Windows.Forms.Padding(7, 2, 3, 0);
			this.chkEEMem.Name = "chkEEMem";
			this.chkEEMem.Painter = retroCheckboxPainter_Retro2;
			this.chkEEMem.Size = new System.Drawing.Size(72, 17);
			this.chkEEMem.TabIndex = 1;
			this.chkEEMem.Text = "&EEPROM";
			this.chkEEMem.UseVisualStyleBackColor = true;
			// 
			// chkCfgMem
			// 
			this.chkCfgMem.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.chkCfgMem.AutoSize = true;
			this.chkCfgMem.Checked = true;
			this.chkCfgMem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.localisationProvider1.SetLocalisationID(this.chkCfgMem, (ushort)514);
			this.chkCfgMem.Location = new System.Drawing.Point(164, 2);
			this.chkCfgMem.Margin = new System.Windows.Forms.Padding(7, 2, 3, 0);
			this.chkCfgMem.Name = "chkCfgMem";
			this.chkCfgMem.Painter = retroCheckboxPainter_Retro3;
			this.chkCfgMem.Size = new System.Drawing.Size(56, 17);
			this.chkCfgMem.TabIndex = 2;
			this.chkCfgMem.Text = "&Config";
			this.chkCfgMem.UseVisualStyleBackColor = true;
			// 
			// chkUserIDs
			// 
			this.chkUserIDs.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.chkUserIDs.AutoSize = true;
			this.chkUserIDs.Checked = true;
			this.chkUserIDs.CheckState = System.Windows.Forms.CheckState.Checked;
			this.localisationProvider1.SetLocalisationID(this.chkUserIDs, (ushort)0);
			this.chkUserIDs.Location = new System.Drawing.Point(164, 21);
			this.chkUserIDs.Margin = new System.Windows.Forms.Padding(7, 2, 3, 0);
			this.chkUserIDs.Name = "chkUserIDs";
			this.chkUserIDs.Painter = retroCheckboxPainter_Retro4;
			this.chkUserIDs.Size = new System.Drawing.Size(64, 17);
			this.chkUserIDs.TabIndex = 3;
			this.chkUserIDs.Text = "&UserIDs";
			this.chkUserIDs.UseVisualStyleBackColor = true;
			// 
			// tblConfig3
			// 
			this.tblConfig3.AutoSize = true;
			this.tblConfig3.ColumnCount = 3;
			this.tblConfig3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tblConfig3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tblConfig3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tblConfig3.Controls.Add(this.chkTurbo, 0, 8);
			this.tblConfig3.Controls.Add(this.cmbHEF, 1, 7);
			this.tblConfig3.Controls.Add(this.chkHEF, 0, 7);
			this.tblConfig3.Controls.Add(this.label2, 2, 6);
			this.tblConfig3.Controls.Add(this.udSlowValue, 1, 6);
			this.tblConfig3.Controls.Add(this.chkSlowMode, 0, 6);
			this.tblConfig3.Controls.Add(this.LeaveMCLROnCheckbox, 0, 5);
			this.tblConfig3.Controls.Add(this.chkLeavePowerOn, 0, 3);
			this.tblConfig3.Controls.Add(this.chkPower, 0, 1);
			this.tblConfig3.Controls.Add(this.udPowerOverride, 1, 2);
			this.tblConfig3.Controls.Add(this.lblVolts, 2, 2);
			this.tblConfig3.Controls.Add(this.chkPowerOverride, 0, 2);
			this.tblConfig3.Dock = System.Windows.Forms.DockStyle.Top;
			this.localisationProvider1.SetLocalisationID(this.tblConfig3, (ushort)0);
			this.tblConfig3.Location = new System.Drawing.Point(0, 23);
			this.tblConfig3.Margin = new System.Windows.Forms.Padding(0);
			this.tblConfig3.Name = "tblConfig3";
			this.tblConfig3.Padding = new System.Windows.Forms.Padding(0, 0, 0, 4);
			this.tblConfig3.RowCount = 9;
			this.tblConfig3.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tblConfig3.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tblConfig3.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tblConfig3.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tblConfig3.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tblConfig3.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tblConfig3.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tblConfig3.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tblConfig3.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tblConfig3.Size = new System.Drawing.Size(240, 160);
			this.tblConfig3.TabIndex = 1;
			// 
			// chkTurbo
			// 
			this.chkTurbo.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.chkTurbo.AutoSize = true;
			this.tblConfig3.SetColumnSpan(this.chkTurbo, 3);
			this.localisationProvider1.SetLocalisationID(this.chkTurbo, (ushort)0);
			this.chkTurbo.Location = new System.Drawing.Point(3, 137);
			this.chkTurbo.Margin = new System.Windows.Forms.Padding(3, 4, 0, 2);
			this.chkTurbo.Name = "chkTurbo";
			this.chkTurbo.Painter = retroCheckboxPainter_Retro5;
			this.chkTurbo.Size = new System.Drawing.Size(119, 17);
			this.chkTurbo.TabIndex = 11;
			this.chkTurbo.Text = "Enable &Turbo mode";
			this.chkTurbo.UseVisualStyleBackColor = true;
			// 
			// cmbHEF
			// 
			this.cmbHEF.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.tblConfig3.SetColumnSpan(this.cmbHEF, 2);
			this.cmbHEF.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbHEF.FormattingEnabled = true;
			this.localisationProvider1.SetLocalisationID(this.cmbHEF, (ushort)0);
			this.cmbHEF.Location = new System.Drawing.Point(123, 110);
			this.cmbHEF.Margin = new System.Windows.Forms.Padding(3, 3, 2, 2);
			this.cmbHEF.Name = "cmbHEF";
			this.cmbHEF.Size = new System.Drawing.Size(116, 21);
			this.cmbHEF.TabIndex = 10;
			// 
			// chkHEF
			// 
			this.chkHEF.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.chkHEF.AutoSize = true;
			this.localisationProvider1.SetLocalisationID(this.chkHEF, (ushort)510);
			this.chkHEF.Location = new System.Drawing.Point(3, 112);
			this.chkHEF.Margin = new System.Windows.Forms.Padding(3, 4, 0, 2);
			this.chkHEF.Name = "chkHEF";
			this.chkHEF.Painter = retroCheckboxPainter_Retro6;
			this.chkHEF.Size = new System.Drawing.Size(117, 17);
			this.chkHEF.TabIndex = 9;
			this.chkHEF.Text = "Preserve &HEF/SAF";
			this.chkHEF.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			this.label2.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.label2.AutoSize = true;
			this.label2.Enabled = false;
			this.localisationProvider1.SetLocalisationID(this.label2, (ushort)508);
			this.label2.Location = new System.Drawing.Point(186, 90);
			this.label2.Margin = new System.Windows.Forms.Padding(0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(18, 13);
			this.label2.TabIndex = 8;
			this.label2.Text = "µs";
			// 
			// udSlowValue
			// 
			this.udSlowValue.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.udSlowValue.AutoSize = true;
			this.udSlowValue.CausesValidation = false;
			this.udSlowValue.Enabled = false;
			this.localisationProvider1.SetLocalisationID(this.udSlowValue, (ushort)0);
			this.udSlowValue.Location = new System.Drawing.Point(123, 87);
			this.udSlowValue.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
			this.udSlowValue.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
			this.udSlowValue.MinimumSize = new System.Drawing.Size(60, 0);
			this.udSlowValue.Name = "udSlowValue";
			this.udSlowValue.Size = new System.Drawing.Size(60, 20);
			this.udSlowValue.TabIndex = 7;
			this.udSlowValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.udSlowValue.Value = new decimal(new int[] {
            32,
            0,
            0,
            0});
			// 
			// chkSlowMode
			// 
			this.chkSlowMode.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.chkSlowMode.AutoSize = true;
			this.chkSlowMode.Enabled = false;
			this.localisationProvider1.SetLocalisationID(this.chkSlowMode, (ushort)507);
			this.chkSlowMode.Location = new System.Drawing.Point(3, 89);
			this.chkSlowMode.Margin = new System.Windows.Forms.Padding(3, 2, 0, 0);
			this.chkSlowMode.Name = "chkSlowMode";
			this.chkSlowMode.Painter = retroCheckboxPainter_Retro7;
			this.chkSlowMode.Size = new System.Drawing.Size(80, 17);
			this.chkSlowMode.TabIndex = 6;
			this.chkSlowMode.Text = "ICSP Delay";
			this.chkSlowMode.UseVisualStyleBackColor = true;
			// 
			// LeaveMCLROnCheckbox
			// 
			this.LeaveMCLROnCheckbox.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.LeaveMCLROnCheckbox.AutoSize = true;
			this.tblConfig3.SetColumnSpan(this.LeaveMCLROnCheckbox, 2);
			this.localisationProvider1.SetLocalisationID(this.LeaveMCLROnCheckbox, (ushort)506);
			this.LeaveMCLROnCheckbox.Location = new System.Drawing.Point(3, 68);
			this.LeaveMCLROnCheckbox.Margin = new System.Windows.Forms.Padding(3, 4, 3, 2);
			this.LeaveMCLROnCheckbox.Name = "LeaveMCLROnCheckbox";
			this.LeaveMCLROnCheckbox.Painter = retroCheckboxPainter_Retro8;
			this.LeaveMCLROnCheckbox.Size = new System.Drawing.Size(156, 17);
			this.LeaveMCLROnCheckbox.TabIndex = 5;
			this.LeaveMCLROnCheckbox.Text = "Leave &MCLR on afterwards";
			this.LeaveMCLROnCheckbox.UseVisualStyleBackColor = true;
			// 
			// chkLeavePowerOn
			// 
			this.chkLeavePowerOn.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.chkLeavePowerOn.AutoSize = true;
			this.tblConfig3.SetColumnSpan(this.chkLeavePowerOn, 2);
			this.localisationProvider1.SetLocalisationID(this.chkLeavePowerOn, (ushort)505);
			this.chkLeavePowerOn.Location = new System.Drawing.Point(13, 44);
			this.chkLeavePowerOn.Margin = new System.Windows.Forms.Padding(13, 1, 3, 3);
			this.chkLeavePowerOn.Name = "chkLeavePowerOn";
			this.chkLeavePowerOn.Painter = retroCheckboxPainter_Retro9;
			this.chkLeavePowerOn.Size = new System.Drawing.Size(155, 17);
			this.chkLeavePowerOn.TabIndex = 4;
			this.chkLeavePowerOn.Text = "&Leave power on afterwards";
			this.chkLeavePowerOn.UseVisualStyleBackColor = true;
			// 
			// chkPower
			// 
			this.chkPower.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.chkPower.AutoSize = true;
			this.tblConfig3.SetColumnSpan(this.chkPower, 3);
			this.localisationProvider1.SetLocalisationID(this.chkPower, (ushort)502);
			this.chkPower.Location = new System.Drawing.Point(3, 4);
			this.chkPower.Margin = new System.Windows.Forms.Padding(3, 4, 3, 2);
			this.chkPower.Name = "chkPower";
			this.chkPower.Painter = retroCheckboxPainter_Retro10;
			this.chkPower.Size = new System.Drawing.Size(190, 17);
			this.chkPower.TabIndex = 0;
			this.chkPower.Text = "Provide Po&wer during programming";
			this.chkPower.UseVisualStyleBackColor = true;
			// 
			// udPowerOverride
			// 
			this.udPowerOverride.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.udPowerOverride.AutoSize = true;
			this.udPowerOverride.CausesValidation = false;
			this.udPowerOverride.DecimalPlaces = 1;
			this.udPowerOverride.Enabled = false;
			this.udPowerOverride.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.localisationProvider1.SetLocalisationID(this.udPowerOverride, (ushort)0);
			this.udPowerOverride.Location = new System.Drawing.Point(123, 23);
			this.udPowerOverride.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
			this.udPowerOverride.Minimum = new decimal(new int[] {
            25,
            0,
            0,
            65536});
			this.udPowerOverride.MinimumSize = new System.Drawing.Size(60, 0);
			this.udPowerOverride.Name = "udPowerOverride";
			this.udPowerOverride.Size = new System.Drawing.Size(60, 20);
			this.udPowerOverride.TabIndex = 2;
			this.udPowerOverride.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.udPowerOverride.Value = new decimal(new int[] {
            25,
            0,
            0,
            65536});
			// 
			// lblVolts
			// 
			this.lblVolts.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.lblVolts.AutoSize = true;
			this.lblVolts.Enabled = false;
			this.localisationProvider1.SetLocalisationID(this.lblVolts, (ushort)504);
			this.lblVolts.Location = new System.Drawing.Point(186, 26);
			this.lblVolts.Margin = new System.Windows.Forms.Padding(0);
			this.lblVolts.Name = "lblVolts";
			this.lblVolts.Size = new System.Drawing.Size(29, 13);
			this.lblVolts.TabIndex = 3;
			this.lblVolts.Text = "volts";
			// 
			// chkPowerOverride
			// 
			this.chkPowerOverride.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.chkPowerOverride.AutoSize = true;
			this.localisationProvider1.SetLocalisationID(this.chkPowerOverride, (ushort)503);
			this.chkPowerOverride.Location = new System.Drawing.Point(13, 24);
			this.chkPowerOverride.Margin = new System.Windows.Forms.Padding(13, 0, 0, 0);
			this.chkPowerOverride.Name = "chkPowerOverride";
			this.chkPowerOverride.Painter = retroCheckboxPainter_Retro11;
			this.chkPowerOverride.Size = new System.Drawing.Size(104, 17);
			this.chkPowerOverride.TabIndex = 1;
			this.chkPowerOverride.Text = "Override &voltage";
			this.chkPowerOverride.UseVisualStyleBackColor = true;
			// 
			// miniToolStrip
			// 
			this.miniToolStrip.AccessibleName = "New item selection";
			this.miniToolStrip.AccessibleRole = System.Windows.Forms.AccessibleRole.ButtonDropDown;
			this.miniToolStrip.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.miniToolStrip.AutoSize = false;
			this.miniToolStrip.CanOverflow = false;
			this.miniToolStrip.Dock = System.Windows.Forms.DockStyle.None;
			this.miniToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.localisationProvider1.SetLocalisationID(this.miniToolStrip, (ushort)0);
			this.miniToolStrip.Location = new System.Drawing.Point(44, 3);
			this.miniToolStrip.Name = "miniToolStrip";
			this.miniToolStrip.Size = new System.Drawing.Size(78, 25);
			this.miniToolStrip.TabIndex = 4;
			this.miniToolStrip.TabStop = true;
			this.miniToolStrip.Visible = false;
			// 
			// devicePicker
			// 
			this.devicePicker.AutoSize = true;
			this.devicePicker.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.devicePicker.Dock = System.Windows.Forms.DockStyle.Top;
			this.localisationProvider1.SetLocalisationID(this.devicePicker, (ushort)0);
			this.devicePicker.Location = new System.Drawing.Point(0, 0);
			this.devicePicker.MinimumSize = new System.Drawing.Size(200, 0);
			this.devicePicker.Name = "devicePicker";
			this.devicePicker.Size = new System.Drawing.Size(240, 23);
			this.devicePicker.TabIndex = 4;
			this.devicePicker.TargetDevice = null;
			// 
			// ProgConfigControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.grpConfig4);
			this.Controls.Add(this.tblConfig3);
			this.Controls.Add(this.devicePicker);
			this.localisationProvider1.SetLocalisationID(this, (ushort)0);
			this.MinimumSize = new System.Drawing.Size(240, 0);
			this.Name = "ProgConfigControl";
			this.Size = new System.Drawing.Size(240, 254);
			this.grpConfig4.ResumeLayout(false);
			this.grpConfig4.PerformLayout();
			this.tableLayoutPanel3.ResumeLayout(false);
			this.tableLayoutPanel3.PerformLayout();
			this.tblConfig3.ResumeLayout(false);
			this.tblConfig3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.udSlowValue)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.udPowerOverride)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.GroupBox grpConfig4;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
		private RetroCheckbox chkProgmem;
		private RetroCheckbox chkEEMem;
		private RetroCheckbox chkCfgMem;
		private System.Windows.Forms.TableLayoutPanel tblConfig3;
		private RetroCheckbox chkLeavePowerOn;
		private RetroCheckbox chkPower;
		private NumericUpDownControl udPowerOverride;
		private System.Windows.Forms.Label lblVolts;
		private RetroCheckbox chkPowerOverride;
		private RetroCheckbox chkHEF;
		private HEFSAFCombo cmbHEF;
		private RetroCheckbox LeaveMCLROnCheckbox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown udSlowValue;
		private RetroCheckbox chkSlowMode;
		private System.Windows.Forms.ToolTip toolTip1;
		private LocalisationProvider localisationProvider1;
		private RetroCheckbox chkTurbo;
		private RetroCheckbox chkUserIDs;
		private System.Windows.Forms.ToolStrip miniToolStrip;
		public TargetDevicePicker devicePicker;
	}
}
