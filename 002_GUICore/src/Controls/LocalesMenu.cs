/*
 * Drop-down menu listing the default locale, then the locale files found, sorted by description,
 * then an optional export entry. Clicking a locale raises LocaleSelected with its LocaleFile.
 * Clicking export opens the template export form as a dialog owned by the window that last showed
 * the menu, then rebuilds the list.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using infinity.helpers;
using System;
using GUICore.Forms;
using static infinity.helpers.Helpers;
using static infinity.helpers.Extensions;
using static GUICore.Locale;

namespace GUICore.Controls
{
	public class LocalesMenu : ToolStripDropDownMenu
	{
		private bool showExportOption = false;
		public bool ShowExportOption {
			get => showExportOption;
			set {
				showExportOption = value;
				// Both items exist from construction, so this only flips visibility and does not
				// rebuild the menu.
				ExportMenuItem.Visible = value;
				ExportSeparator.Visible = value;
			}
		}

		private readonly ToolStripMenuItem ExportMenuItem;
		private readonly ToolStripSeparator ExportSeparator;
		/// <summary>
		/// Set by the Show overloads to the caller's top-level control; it stays null if the menu
		/// is shown some other way.
		/// </summary>
		private IWin32Window owner;

		public event EventHandler<LocaleSelectedEventArgs> LocaleSelected;
		public class LocaleSelectedEventArgs: EventArgs
		{
			public readonly LocaleFile localeFile;
			public LocaleSelectedEventArgs(LocaleFile localeFile) => this.localeFile = localeFile;
		}

		public LocalesMenu() {
			ExportSeparator = new ToolStripSeparator() { Visible = showExportOption };
			ExportMenuItem = new ToolStripMenuItem(AwkwardStrings.ExportLocaleTemplate.GetLocalised(), null, (s, e) => {
				using (var f = new LocaleTemplateExportForm()) {
					f.ShowDialog(this.owner);
					Populate();
				}
			}) { Visible = showExportOption };
			// At design time the menu stays empty, because Populate only runs at run time.
			if (!infinity.helpers.Helpers.IsDesignTime)
				Populate();
		}

		#region Shows
		public new void Show(Control control, Point position) {
			owner = control.TopLevelControl;
			base.Show(control, position);
		}

		public new void Show(Control control, Point position, ToolStripDropDownDirection direction) {
			owner = control.TopLevelControl;
			base.Show(control, position, direction);
		}
		#endregion

		private void Populate() {
			string localeFolder = infinity.helpers.Helpers.MakeExeRelativeFilename("locales");
			Items.Clear();
			Items.Add(new ToolStripMenuItem(LocaleFile.DefaultLocale.description, LocaleFile.DefaultLocale.icon, (s, e) => {
				LocaleSelected.Raise(new LocaleSelectedEventArgs(LocaleFile.DefaultLocale));
			}) { ImageScaling = ToolStripItemImageScaling.None });
			var locales = Locale.FindLocaleFiles().Select(localeFile => new ToolStripMenuItem(localeFile.description, localeFile.icon, (s, e) => {
				LocaleSelected.Raise(new LocaleSelectedEventArgs(localeFile));
			}) { ImageScaling = ToolStripItemImageScaling.None }).OrderBy(i => i.Text).ToArray();
			// The separator is added only when at least one locale file was found.
			if (locales.IsNotEmpty())
				Items.Add(new ToolStripSeparator());
			Items.AddRange(locales);
			Items.Add(ExportSeparator);
			Items.Add(ExportMenuItem);
		}
	}
}
