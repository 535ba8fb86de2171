/*
 * Generic base for settings dialogs. ShowDialog stores the owner and a clone of the given
 * settings. OnLoad then binds that clone to the form's controls through a GUIBinder and re-runs
 * EnableControls whenever values are pulled or pushed.
 */
using System;
using System.Windows.Forms;


namespace GUICore
{
	using infinity.helpers;
	using static Extensions;
	using static infinity.helpers.CloneAttribute;

	public partial class SettingsFormBase<TForm, TSettings> : Form
		where TForm : Form
		where TSettings : new()
	{
		public SettingsFormBase() => InitializeComponent();

		public TSettings Settings => settings__;

		public event EventHandler Loaded;

		public DialogResult ShowDialog(TForm owner, TSettings settings)
		{
			Text = Meta.AppTitle + " Settings";
			owner_ = owner;
			// The dialog edits a copy, so callers read the result back from Settings.
			settings__ = Clone(settings);
			return base.ShowDialog(owner);
		}

		protected virtual void EnableControls() { }

		protected override void OnLoad(EventArgs e)
		{
			binder = GUIBinder.Create(settings__);
			binder.Pulled += (_s, _e) => EnableControls();
			binder.Pushed += (_s, _e) => EnableControls();
			base.OnLoad(e);
			binder.Pull();
			Loaded.Raise(this);
		}

		public TForm Owner => owner_;
		#region Private members

		private TForm owner_;
		protected TSettings settings__;
		protected GUIBinder<TSettings> binder;

		#endregion
	}
}
