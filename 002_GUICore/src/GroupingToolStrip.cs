/*
 * ToolStrip that, as an extender provider, gives its items Group and CheckOnMouseDown properties,
 * stored per item in a dictionary. Each button added is hooked to two handlers. Checking a button
 * unchecks every other button with the same non-null group, giving radio-style behaviour. With
 * CheckOnMouseDown, pressing a button checks it. Removing a button unhooks both handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace GUICore
{
	[ProvideProperty("Group", typeof (ToolStripItem))]
	[ProvideProperty("CheckOnMouseDown", typeof(ToolStripItem))]
	public class GroupingToolStrip : ToolStrip, IExtenderProvider
	{
		private class Properties
		{
			public string Group;
			public bool CheckOnMouseDown;
		}

		private readonly Dictionary<object, Properties> properties = new Dictionary<object, Properties>();

		public bool CanExtend(object extendee)
		{
			// Only items whose current parent is this strip are offered the extra properties.
			return extendee is ToolStripItem && (extendee as ToolStripItem).GetCurrentParent() == this;
		}

		public string GetGroup(ToolStripItem p)
		{
			return EnsurePropertiesExists(p).Group;
		}

		public void SetGroup(ToolStripItem p, string value)
		{
			EnsurePropertiesExists(p).Group = value;
		}

		[DefaultValue(false)]
		public bool GetCheckOnMouseDown(ToolStripItem p)
		{
			return EnsurePropertiesExists(p).CheckOnMouseDown;
		}

		public void SetCheckOnMouseDown(ToolStripItem p, bool value)
		{
			EnsurePropertiesExists(p).CheckOnMouseDown = value;
		}

		protected override void OnItemAdded(ToolStripItemEventArgs e)
		{
			base.OnItemAdded(e);
			if (e.Item as ToolStripButton != null) {
				(e.Item as ToolStripButton).CheckedChanged += OnItemCheckChanged;
				(e.Item as ToolStripButton).MouseDown += OnItemMouseDown;
			}
		}

		protected override void OnItemRemoved(ToolStripItemEventArgs e)
		{
			base.OnItemRemoved(e);
			if (e.Item as ToolStripButton != null) {
				(e.Item as ToolStripButton).CheckedChanged -= OnItemCheckChanged;
				(e.Item as ToolStripButton).MouseDown -= OnItemMouseDown;
			}
		}

		/// <summary>
		/// Creates an entry on first access, so even the getters add one. Unset items read as a
		/// null Group and false.
		/// </summary>
		private Properties EnsurePropertiesExists(object key)
		{
			Properties p;
			if (!properties.TryGetValue(key, out p)) {
				p = new Properties();
				properties[key] = p;
			}
			return p;
		}

		private void OnItemMouseDown(object sender, MouseEventArgs e)
		{
			var item = sender as ToolStripButton;
			// Sets Checked only to true, and only when it is not already set, so the group logic
			// in OnItemCheckChanged runs just once.
			if (item != null && !item.Checked && GetCheckOnMouseDown(item))
				item.Checked = true;
		}

		private void OnItemCheckChanged(object sender, EventArgs e)
		{
			var item = sender as ToolStripButton;
			if (item != null && item.Checked) {
				var group = GetGroup(item);
				// A null group means ungrouped, but an empty string still forms a group.
				if (group != null) {
					foreach (var b in Items.OfType<ToolStripButton>()) {
						// Strings compare by value. Unchecking b re-enters this handler, which
						// then exits because b is unchecked.
						if (b != sender && GetGroup(b) == group)
							b.Checked = false;
					}
				}
			}
		}
	}
}
