using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using GUICore;
using GUICore.Controls;
using infinity.helpers;

namespace GUIExample
{
	public class ExampleSettings : GUIFormSettings
	{
		[Clone] public string LastProject = null;
	}

	/// <summary>
	/// A programmer and target picker with a recent-projects menu; GUIApp.Main builds it through
	/// the (licensee, args) constructor.
	/// </summary>
	public class MainForm : GangedGUIFormBase<ExampleSettings>
	{
		readonly PKToolControl toolControl = new PKToolControl { Dock = DockStyle.Top };
		readonly ProgConfigControl configControl = new ProgConfigControl { Dock = DockStyle.Fill };
		readonly GUICore.ToolStrip statusStrip = new GUICore.ToolStrip { Dock = DockStyle.Bottom };

		public MainForm(string licensee, string[] args)
			: base(licensee, args, GUIApp.Logger)
		{
			var menu = new GUICore.MenuStrip();
			var file = new ToolStripMenuItem("&File");
			var mruPlaceholder = new ToolStripMenuItem { Visible = false };
			var mruSeparator = new ToolStripSeparator();
			file.DropDownItems.Add("&Open project...", null, (s, e) =>
			{
				if (ShowLoadOrSaveProjectDialog(DialogPurpose.Load, "pkx", Settings.LastProject, null) is string path)
					LoadProject(path);
			});
			file.DropDownItems.AddRange(new ToolStripItem[] { mruSeparator, mruPlaceholder, new ToolStripSeparator() });
			file.DropDownItems.Add("E&xit", null, (s, e) => Close());
			menu.Items.Add(file);
			InitMRUMenu(file, mruPlaceholder, mruSeparator);

			licenseLabel.Text = "Licensed to " + licensee;
			statusStrip.Items.Add(licenseLabel);
			Controls.AddRange(new Control[] { configControl, toolControl, statusStrip, menu });
			MainMenuStrip = menu;
			ClientSize = new System.Drawing.Size(360, 320);

			PKCore.Common.ReadDeviceFile(Log);
			configControl.devicePicker.WandButtonCheckedChanged += (s, e) => PopulatePartsListControl(toolControl, configControl, statusStrip);
			DuplicateSerialsFound += async (s, e) => await ShowToast("Two programmers share a serial number");
		}

		protected override async Task ApplySettingsAsync()
		{
			TopMost = Settings.AlwaysOnTop;
			MinimiseToTray = Settings.MinToTray;
			await PopulatePartsListControl(toolControl, configControl, statusStrip);
		}

		protected override void LoadProject(string path)
		{
			Settings.LastProject = path;
			Log.InfoLn("Project {0}", path);
		}
	}
}
