/*
 * Lets the user pick a chip from DataSource using two lists. The family list starts with a
 * "(recently used)" entry, followed by one entry per distinct familyName in alphabetical order.
 * The chip list is filtered either by the search text or by the selected family. Setting
 * DataSource rebuilds the families and then the chips. While the search text is non-empty the
 * family list is disabled, and its SelectedIndexChanged handler ignores changes while disabled.
 * Double-clicking a selected chip raises PartSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Design;
using System.Windows.Forms;
using PKCore;
using static PKCore.Common;
using PKCommand;
using infinity.helpers;

namespace GUICore
{
	public partial class DevSelectControl : UserControl
	{
		private class Family
		{
			public string FamilyName { get; set; }
			/// <summary>
			/// Decides which chips belong to this entry when it is the selected family and the
			/// search text is empty.
			/// </summary>
			internal Func<IChipRef, bool> Predicate;
		}

		IEnumerable<IChipRef> dataSource;

		public event EventHandler PartSelected;

		public DevSelectControl()
		{
			InitializeComponent();
		}
		
		private void PopulateFamilies()
		{
			// Every Family is a new instance, so Union (reference equality) drops nothing.
			// OfType<object> only makes the sequence type match the object array.
			lstFamilies.DataSource = new object[] { new Family { FamilyName = "(recently used)", Predicate = part=>MRU.Contains(part.name)} }
				.Union(dataSource
					.GroupBy(p => p.familyName)
					.Select(g => new Family
					             {
					             	FamilyName = g.Key,
					             	Predicate = part => part.familyName == g.Key,
					             })
					.OrderBy(f => f.FamilyName)
					.OfType<object>())
				.ToList();
			// The list always holds at least the recently-used entry, so index 0 exists.
			lstFamilies.SelectedIndex = 0;
		}
		
		private void PopulateChips()
		{
			var prev = SelectedPart;
			// A non-empty filter ignores the family and matches a case-insensitive substring, so
			// "ab" matches "XABY". With no family selected, every chip is shown.
			lstChips.DataSource = dataSource
				.Where(p => txtFilter.Text != ""
				       	? p.name.ToLower().Contains(txtFilter.Text.ToLower())
				       	: (lstFamilies.SelectedItem as Family) == null || (lstFamilies.SelectedItem as Family).Predicate(p))
				.OrderBy(p => p.name)
				.ToList();
			if (lstChips.Enabled)
				lstChips.SelectedItem = prev;
		}
		
		private void EnableControls()
		{
			lstFamilies.Enabled = txtFilter.Text == "";
			lstChips.Enabled = true;
		}
		
		public IEnumerable<IChipRef> DataSource {
			get { return dataSource; }
			set {
				dataSource = value;
				PopulateFamilies();
				PopulateChips();
			}
		}
		
		public IChipRef SelectedPart {
			get { return (IChipRef)lstChips.SelectedItem; }
			set {
				// Returning early keeps the current family selection when nothing changes.
				if (SelectedPart == value)
					return;
				lstFamilies.ClearSelected();
				// Disabling first makes lstFamilies_SelectedIndexChanged ignore ClearSelected, so
				// the chip list is not rebuilt underneath the new selection.
				lstFamilies.Enabled = false;
				lstChips.SelectedItem = value;
				if (lstFamilies.Enabled)
					lstFamilies.SelectedItem = value != null
					                           	? lstFamilies.Items.OfType<Family>().Where(f => f.Predicate(value)).SingleOrDefault()
					                           	: null;
				// Re-enables the family list only if the search text is empty.
				EnableControls();
			}
		}
		
		public ChipMRU MRU { get; internal set; }
		
		#region events

		void lstFamilies_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (lstFamilies.Enabled) {
				PopulateChips();
				EnableControls();
			}
		}

		void txtFilter_TextChanged(object sender, EventArgs e)
		{
			EnableControls();
			// Clearing the family selection makes the chip list show every chip once the search is
			// emptied.
			if (txtFilter.Text == "")
				lstFamilies.SelectedItem = null;
			PopulateChips();
		}

		void lstChips_DoubleClick(object sender, EventArgs e)
		{
			if (SelectedPart != null)
				PartSelected.Raise(this);
		}

		#endregion
	}
}
