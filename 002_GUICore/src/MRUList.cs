using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using infinity.helpers;
using Microsoft.Win32;

namespace GUICore
{
	/// <summary>
	/// Represents a "most recently used" list of strings.
	/// </summary>
	public abstract class MRUList<TDerived> : IEnumerable<string>
	{
		/// <summary>
		/// Index 0 is the most recent entry.
		/// </summary>
		protected readonly List<string> innerList = new();
		public event EventHandler? Changed;
		/// <summary>
		/// Only the constructor sets this; a value of 0 keeps the list always empty.
		/// </summary>
		public int MaxLength { get; private set; } = 0;

		/// <summary>
		/// Initializes a new instance with a specific initial length.
		/// </summary>
		/// <param name="maxLength">Maximum length of the list.</param>
		public MRUList(int maxLength)
		{
			this.MaxLength = maxLength;
		}

		/// <summary>
		/// Initializes a new instance with a specific initial length and values.
		/// </summary>
		/// <param name="maxLength">Maximum length of the list.</param>
		/// <param name="initialValues">Values to populate the list with.</param>
		public MRUList(int maxLength, IEnumerable<string> initialValues) : this(maxLength)
		{
			SetTo(initialValues);
		}

		public void TryLoadFromRegistry(RegistryKey registrykey, string path, string name)
		{
			TryLoadFromRegistry(new Registry(registrykey, path), name);
		}

		public void TryLoadFromRegistry(Registry registry, string name)
		{
			// TDerived selects the registry serialiser; a missing value leaves the list unchanged.
			if (registry.GetValue<TDerived>(name) is IEnumerable<string> regValue)
				this.SetTo(regValue);
		}

		/// <summary>
		/// Sets the items in the list to the given item(s).
		/// </summary>
		/// <param name="values">Strings to set the list to.</param>
		public void SetTo(IEnumerable<string> values)
		{
			innerList.Clear();
			// Truncates first, then appends in reverse so the first value ends on top: [a,b,c]
			// with max 2 appends b, then a, giving [a,b]. Changed fires per Append and once more.
			foreach (var value in values.Take(this.MaxLength).Reverse())
				Append(value);
			this.Changed.Raise(this);
		}

		/// <summary>
		/// Appends a value to the top of the list.
		/// </summary>
		/// <param name="value">The value to append.</param>
		public void Append(string value)
		{
			// Re-adding the current top entry changes nothing and raises no event.
			if (innerList.FirstOrDefault() == value)
				return;

			// An existing entry moves to the top instead of being duplicated.
			innerList.Remove(value);
			innerList.Insert(0, value);

			while (innerList.Count > MaxLength)
				innerList.RemoveAt(innerList.Count - 1);
			this.Changed.Raise(this);
		}

		/// <summary>
		/// Remove an item from the list.
		/// </summary>
		public void Remove(string value)
		{
			if (!innerList.Contains(value))
				return;

			innerList.Remove(value);
			this.Changed.Raise(this);
		}

		public IEnumerator<string> GetEnumerator() => innerList.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => innerList.GetEnumerator();
	}

	/// <summary>
	/// Represents an ordered list of most recently used items, which can change over time.
	/// </summary>
	/// <remarks>
	/// This class mostly exists to safely update the menu items, and to propagate the MRU list.
	/// </remarks>
	public class MRUMenuItemList : MRUList<MRUMenuItemList>
	{
		public event EventHandler<MenuItemClickedEventArgs>? MenuItemClicked;
		private ToolStripMenuItem[] mruMenuItems = new ToolStripMenuItem[0];

		/// <summary>
		/// Initializes a new instance with a specific initial length.
		/// </summary>
		/// <param name="maxLength">Maximum length of the list.</param>
		public MRUMenuItemList(int maxLength) : base(maxLength) { }

		/// <summary>
		/// Initializes a new instance with a specific initial length and values.
		/// </summary>
		/// <param name="maxLength">Maximum length of the list.</param>
		/// <param name="initialValues">Values to populate the list with.</param>
		public MRUMenuItemList(int maxLength, IEnumerable<string> initialValues) : base(maxLength, initialValues) { }

		public void UpdateMRUMenuItems(ToolStripMenuItem parentItem, ToolStripMenuItem placeholderItem, ToolStripSeparator followingSeparator)
		{
			// Previous items are removed first so repeated calls do not stack entries.
			foreach (var item in mruMenuItems)
				parentItem.DropDownItems.Remove(item);
			// Numbers below 10 get an access key, e.g. "&3. file"; higher ones show the bare text.
			mruMenuItems = this.Indexed(1).Select(v => new ToolStripMenuItem(v.Item2 < 10 ? $"&{v.Item2}. {v.Item1}" : v.Item1, null, (s, e) => MenuItemClicked.Raise(this, new MenuItemClickedEventArgs(v.Item1)))).ToArray();
			followingSeparator.Visible = mruMenuItems.Count() > 0;
			foreach (var item in mruMenuItems)
				parentItem.DropDownItems.Insert(parentItem.DropDownItems.IndexOf(placeholderItem), item);
		}

		public class MenuItemClickedEventArgs : EventArgs
		{
			public readonly string item;
			public MenuItemClickedEventArgs(string item) => this.item = item;
		}
	}

	public class ChipMRU : MRUList<ChipMRU>
	{
		private readonly Registry registry = new(Microsoft.Win32.Registry.CurrentUser, $"Software\\{Meta.AppName}");
		/// <summary>
		/// Loads from HKCU\Software\&lt;AppName&gt;, truncated to this instance's MaxLength; the
		/// two-argument constructor reads nothing, so deserialising does not recurse.
		/// </summary>
		public ChipMRU(int maxLength) : base(maxLength) => TryLoadFromRegistry(registry, nameof(ChipMRU));
		public ChipMRU(int maxLength, IEnumerable<string> initialValues) : base(maxLength, initialValues) { }
		public void Save() => registry.SetValue(nameof(ChipMRU), this);
	}
}
