/*
 * A user control that shows programming options for a WatchConfig store and keeps its controls in
 * step with it. AttachTo hooks up the device picker, binds each checkbox, number box and combo to
 * a config key through a new WatchConfigBinder, pulls values, and then listens to the store's
 * Changed event, throttled to 100 ms and observed on the current context. Each config change, and
 * each set of Status or EnablePowerOptions, reruns UpdateControlStates through EnableControls.
 * Until AttachTo has run, Config is null and those updates do nothing.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Forms;
using GUICore;
using GUICore.Controls;
using infinity.helpers;
using PKCore;
using static PKCore.Common;
using static PKCore.PK;
using AutoWatcher = GUICore.AutoWatcher;

namespace GUICore.Controls
{
	public partial class ProgConfigControl : UserControl
	{
		/// <summary>
		/// Config reads its store from here, and each AttachTo replaces it after clearing the
		/// previous one.
		/// </summary>
		private WatchConfigBinder binder;
		private AutoWatcher.EStatus status_;
		/// <summary>
		/// Starts true and feeds the Applicable state of the power and voltage-override checkboxes.
		/// </summary>
		private bool enablePowerOptions = true;

		public ProgConfigControl ()
		{
			InitializeComponent();
			// Mono's NumericUpDown prefers a 4 px height, so there both boxes keep their designed size.
			if (Meta.Platform != Meta.EPlatform.Windows)
				udSlowValue.AutoSize = udPowerOverride.AutoSize = false;
			localisationProvider1.AttachLayout( this );
			localisationProvider1.ApplyLocale( GUIApp.Locale );
		}

		/// <summary>
		/// Wraps UpdateControlStates in WithSuspendLayoutAndUpdate, so the controls are updated
		/// together in one layout pass.
		/// </summary>
		private void EnableControls ()
		{
			// NPE - this method can be called when the control is being set up, 
			// in which case it isn't ready to be enabled and will throw an NPE.
			if (Config == null || IsDisposed)
				return;

			this.WithSuspendLayoutAndUpdate( UpdateControlStates );
		}

		public void AttachTo ( WatchConfig watchConfig )
		{
			devicePicker.AttachTo( watchConfig );

			// When the config changes (presumably because we have a new programmer selected)...
			Observable
				.FromEventPattern<DataStoreBase<WatchConfig.Key>.ChangedEventArgs>( watchConfig, "Changed" )
				.Throttle( TimeSpan.FromMilliseconds( 100 ) )
				.ObserveOnCurrent()
				.Subscribe( e2 => {
					// enable/disable our controls.
					EnableControls();
				} );


			binder?.Clear();
			binder = GUIBinder.Create( watchConfig );

			binder.AddOpMemBinding( chkProgmem, watchConfig, EOpMemTypes.Program );
			binder.AddOpMemBinding( chkEEMem, watchConfig, EOpMemTypes.EEPROM );
			binder.AddOpMemBinding( chkCfgMem, watchConfig, EOpMemTypes.ConfigWords );
			binder.AddOpMemBinding( chkUserIDs, watchConfig, EOpMemTypes.UserIDs );

			binder.AddBinding( chkSlowMode, nameof( WatchConfig.SlowMode ) );
			binder.AddBinding( chkLeavePowerOn, nameof( WatchConfig.LeavePowerOn ) );
			binder.AddBinding( LeaveMCLROnCheckbox, nameof( WatchConfig.LeaveMCLROn ) );
			binder.AddBinding( chkPower, "Power" );
			binder.AddBinding( chkPowerOverride, "PowerOverride" );
			binder.AddBinding( udPowerOverride, nameof( WatchConfig.PowerOverrideValue ) );
			binder.AddBinding( chkHEF, "HEF" );
			binder.AddBinding( chkTurbo, "Turbo" );
			cmbHEF.AttachTo( binder );
			binder.AddBinding<Int32>( udSlowValue, nameof( WatchConfig.SlowModeValue ) );

			// Pull runs only after every binding is added, and EnableControls follows it, so
			// enabled states are worked out from the values just bound.
			binder.Pull();

			EnableControls();
		}

		public AutoWatcher.EStatus Status
		{
			get => status_;
			set
			{
				status_ = value;
				EnableControls();
			}
		}

		public bool EnablePowerOptions
		{
			get => enablePowerOptions;
			internal set
			{
				enablePowerOptions = value;
				EnableControls();
			}
		}

		public Boolean AllowUserIDs
		{
			get => chkUserIDs.Visible;
			set
			{
				this.chkUserIDs.Visible = value;
				// Hiding the box also unticks it. Showing it leaves the tick as it was, because
				// true &= Checked keeps Checked unchanged.
				this.chkUserIDs.Checked &= value;
			}
		}

		#region Private properties
		private WatchConfig Config => binder?.BackingStore;
		#endregion

		#region Private methods

		/// <summary>
		/// Needs a non-null Config, which EnableControls checks first. Most inputs are enabled only
		/// while Status is Idle.
		/// </summary>
		private void UpdateControlStates ()
		{
			PICChipRef part = Config.SelectedChip as PICChipRef;
			chkTurbo.Applicable = ( part?.part.SupportsTurboMode ?? false );
			devicePicker.Enabled = Status == AutoWatcher.EStatus.Idle;
			chkPower.Applicable = enablePowerOptions;
			chkPower.Enabled = Status == AutoWatcher.EStatus.Idle;
			chkPowerOverride.Applicable = enablePowerOptions;
			chkPowerOverride.Enabled = chkPower.Checked && Status == AutoWatcher.EStatus.Idle;
			chkSlowMode.Enabled = Status == AutoWatcher.EStatus.Idle;
			chkLeavePowerOn.Applicable = enablePowerOptions && chkPower.Checked && Status == AutoWatcher.EStatus.Idle;
			LeaveMCLROnCheckbox.Enabled = Status == AutoWatcher.EStatus.Idle;
			// Needs all four conditions. For example, with enablePowerOptions false the box stays
			// disabled even when both power boxes are ticked.
			udPowerOverride.Enabled = chkPower.Checked && chkPowerOverride.Applicable && chkPowerOverride.Checked && Status == AutoWatcher.EStatus.Idle;
			udSlowValue.Enabled = chkSlowMode.Checked && Status == AutoWatcher.EStatus.Idle;
			chkHEF.Applicable = Config.SelectedPartHasHEF;
			cmbHEF.Enabled = chkHEF.Checked && Config.SelectedPartHasHEF;
			lblVolts.Enabled = chkPower.Checked;
			// With no chip selected, EEPROM stays applicable. A PIC part whose EEMem is 0 also
			// gets unticked, but nothing here ever ticks it.
			chkEEMem.Applicable = ( Config.SelectedChip == null ) || Config.SelectedChip.HasEEPROM;
			if ( part is not null )
				chkEEMem.Checked &= ( part.part.EEMem > 0 );
			// When tblConfig3 is hidden, the picker gets the 4 px bottom padding that table would
			// have supplied.
			devicePicker.Padding = tblConfig3.Visible ? new Padding( 0 ) : new Padding( 0, 0, 0, 4 );
		}

		#endregion
	}
}
