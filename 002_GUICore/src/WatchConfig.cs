/*
 * A typed settings record stored in DataStoreBase under Key values. Each property reads and writes
 * its key through Get and Set, the constructor seeds some defaults, and CopyFrom imports every key
 * from another instance. Each Key member carries a KeyImpact attribute naming the areas a change
 * to it affects, and WatchConfigExtensions.Impacts reads these from change events.
 */
using System;

using static PKCore.PK;
using static PKCore.Common;

using infinity.helpers;

namespace GUICore
{
	using static Extensions;

	[Serializable]
	public class WatchConfig : DataStoreBase<WatchConfig.Key>
	{
		public EOpMemTypes opMemTypes { get => Get<EOpMemTypes>(Key.OPMemTypes); }

        /// <summary>
        /// Only these three keys get values here.
        /// </summary>
        public WatchConfig()
        {
            OPMemTypes = (EOpMemTypes)7;
            SlowModeValue = 32;
            Turbo = true;
        }

        public void CopyFrom(WatchConfig other)
		{
			// Walks every Key value, so a newly added key is copied without changing this method.
			foreach( var k in infinity.helpers.Helpers.EnumerateEnum<Key>() )
				Import(other, k);
		}

		public EOpMemTypes OPMemTypes
		{
			get => Get<EOpMemTypes>(Key.OPMemTypes);
			set => Set(Key.OPMemTypes, value);
		}

		public string HexFile
		{
			get => Get<string>(Key.HexFile);
			set => Set(Key.HexFile, value);
		}

		public bool Quiet
		{
			get => Get<bool>(Key.Quiet);
			set => Set(Key.Quiet, value);
		}

		public bool LeavePowerOn
		{
			get => Get<bool>(Key.LeavePowerOn);
			set => Set(Key.LeavePowerOn, value);
		}

		public bool LeaveMCLROn
		{
			get => Get<bool>(Key.LeaveMCLROn);
			set => Set(Key.LeaveMCLROn, value);
		}

		public bool Power
		{
			get => Get<bool>(Key.Power);
			set => Set(Key.Power, value);
		}

		public bool PowerOverride
		{
			get => Get<bool>(Key.PowerOverride);
			set => Set(Key.PowerOverride, value);
		}

		public decimal? PowerOverrideValue
		{
			get
			{
				var value = Get<decimal?>(Key.PowerOverrideValue);
				// Values at or below 2.5, and null, read back as 2.5, because the lifted
				// comparison is false for null. A stored 1.8 gives 2.5, and a stored 3.3 gives
				// 3.3.
				return value > 2.5m ? value : 2.5m;
			}
			set => Set(Key.PowerOverrideValue, value);
		}

		public byte? HEFValue
		{
			get => Get<byte?>(Key.HEFValue);
			set => Set(Key.HEFValue, value);
		}

		public bool HEF
		{
			get => Get<bool>(Key.HEF);
			set => Set(Key.HEF, value);
		}

		public IChipRef SelectedChip
		{
			get => Get<IChipRef>(Key.SelectedChip);
			set => Set(Key.SelectedChip, value);
		}

		public bool SlowMode
		{
			get => Get<bool>(Key.SlowMode);
			set => Set(Key.SlowMode, value);
		}

		public int SlowModeValue
		{
			get => Get<int>(Key.SlowModeValue);
			set => Set(Key.SlowModeValue, value);
		}

		public bool AlreadyProvidingPower
		{
			get => Get<bool>(Key.AlreadyProvidingPower);
			set => Set(Key.AlreadyProvidingPower, value);
		}

		public bool Turbo
		{
			get => Get<bool>(Key.Turbo);
			set => Set(Key.Turbo, value);
		}

		#region Derived properties

		/// <summary>
		/// False when no chip is selected or it is not a PICChipRef; otherwise true only if the
		/// part has HEF/SAF flash words.
		/// </summary>
		public bool SelectedPartHasHEF => this.Get<IChipRef>(Key.SelectedChip) is PICChipRef partRef ? partRef.part.HEFSAFFlashWords > 0 : false;
		public bool ComputedLeavePowerOn => LeavePowerOn || AlreadyProvidingPower;

		#endregion

		#region Utility (convenience) methods

		/// <summary>
		/// Reads OPMemTypes, applies WithFlagIf with type and select, and stores the result under
		/// the same key.
		/// </summary>
		public void SetOpMemTypeSelection(EOpMemTypes type, bool select) => Set(Key.OPMemTypes, Get<EOpMemTypes>(Key.OPMemTypes).WithFlagIf(type, select));

		#endregion

		#region Keys

		public enum Key
		{
			[KeyImpact(KeyImpacts.CommandLine)]
			OPMemTypes,
			[KeyImpact(KeyImpacts.CommandLine)]
			HexFile,
			[KeyImpact(KeyImpacts.CommandLine)]
			Quiet,
			[KeyImpact(KeyImpacts.CommandLine)]
			LeavePowerOn,
			[KeyImpact(KeyImpacts.CommandLine)]
			LeaveMCLROn,
			[KeyImpact(KeyImpacts.CommandLine)]
			Power,
			[KeyImpact(KeyImpacts.CommandLine)]
			PowerOverride,
			[KeyImpact(KeyImpacts.CommandLine)]
			PowerOverrideValue,
			[KeyImpact(KeyImpacts.CommandLine)]
			HEFValue,
			[KeyImpact(KeyImpacts.CommandLine)]
			HEF,
			/// <summary>
			/// SelectedChip is the only key that also carries ChosenPart, so its changes report
			/// both impacts.
			/// </summary>
			[KeyImpact(KeyImpacts.CommandLine | KeyImpacts.ChosenPart)]
			SelectedChip,
			[KeyImpact(KeyImpacts.CommandLine)]
			SlowMode,
			[KeyImpact(KeyImpacts.CommandLine)]
			SlowModeValue,
			[KeyImpact(KeyImpacts.CommandLine)]
			AlreadyProvidingPower,
			[KeyImpact(KeyImpacts.CommandLine)]
			Turbo
		}

		#endregion

		#region Impact annotation

		/// <summary>
		/// These are flags, so the impacts of several keys can be combined into one value.
		/// </summary>
		[Flags]
		public enum KeyImpacts
		{
			CommandLine	= 1,
			ChosenPart	= 2
		}


		/// <summary>
		/// Applied to Key members and read back through GetAttr in WatchConfigExtensions.
		/// </summary>
		[AttributeUsage(AttributeTargets.Field)]
		public class KeyImpactAttribute : Attribute
		{
			public readonly KeyImpacts impacts;

			public KeyImpactAttribute(KeyImpacts impacts) => this.impacts = impacts;
		}

		#endregion
	}
}
