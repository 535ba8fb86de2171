/*
 * Drop-down button that shows the current locale's icon. The icon updates when the user picks from
 * its LocalesMenu, which is forwarded as LocaleSelected, and on every app locale load.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using infinity.helpers;
using static infinity.helpers.Extensions;
using static infinity.helpers.Helpers;

namespace GUICore.Controls
{
	public class LocaleToolstripButton : ToolStripDropDownButton
	{
		/// <summary>
		/// Hides the base Image: values set here are stored but never displayed, since the
		/// constructor writes base.Image.
		/// </summary>
		public new Image Image { get; set; }

		#region Events
		public event EventHandler<LocalesMenu.LocaleSelectedEventArgs> LocaleSelected;
		#endregion
		
		public LocaleToolstripButton() {
			ShowDropDownArrow = false;
			var dd = new LocalesMenu() { ShowExportOption = true };
			base.DropDown = dd;
			dd.LocaleSelected += (s, e) => {
				base.Image = e.localeFile.icon;
				LocaleSelected.Raise(e);
			};
			GUIApp.Locale.LocaleLoaded += (s, e) => base.Image = e.localeFile.icon;
			base.Image = GUIApp.Locale.CurrentLocaleFile.icon;
		}
	}
}
