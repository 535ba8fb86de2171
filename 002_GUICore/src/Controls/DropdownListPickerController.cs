/*
 * Drives a dropdown picker over a list of objects. It fills a context menu with a none or empty
 * entry, one item per object, a separator and Refresh, and keeps the chosen object in the base
 * controller's selection. With TakeOwnership on, a selection is claimed in a set shared by every
 * picker of the same TObject. Owning pickers disable claimed objects in their menus. A claim is
 * released when the selection changes or the control's handle is destroyed.
 */
#nullable enable

using System;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using GUICore.Properties;
using infinity.helpers;

namespace GUICore.Controls
{
	public class DropdownListPickerController<TObject> : DropdownPickerController<TObject>
	{
		/// <summary>
		/// Each object is shown by its ToString with no image. The same sequence is enumerated
		/// again on every Populate, so a live collection's changes appear after Refresh.
		/// </summary>
		public DropdownListPickerController(DropdownPickerControl pickerControl, IEnumerable<TObject> objects, string noObjectString = "(none)", string noObjectsFoundString = "(empty)", Action? onRefreshClicked = null)
			: this(pickerControl, () => objects, o => (o.ToString(), null), noObjectString, noObjectsFoundString, onRefreshClicked)
		{}

		/// <summary>
		/// The text getter passed to the base shows noObjectString when nothing is selected,
		/// otherwise the interpreter's text.
		/// </summary>
		public DropdownListPickerController(DropdownPickerControl pickerControl, Func<IEnumerable<TObject>> objectsFinder, ObjectInterpreter objectInterpreter, string noObjectString, string noObjectsFoundString, Action? onRefreshClicked = null) : base(pickerControl, o => o == null ? noObjectString : objectInterpreter(o).Item1)
		{
			this.objectsFinder = objectsFinder;
			this.objectInterpreter = objectInterpreter;

			mnuRefresh = new ToolStripMenuItem("Refresh", Resources.refresh);
			mnuNoObject = new ToolStripMenuItem(noObjectString);
			mnuNoObjectsFound = new ToolStripMenuItem(noObjectsFoundString) {Enabled = false};

			mnuRefresh.Click += (s, e) =>
			{
				if (onRefreshClicked != null)
					onRefreshClicked();
				else
					Populate();

				// After refreshing, the stored menu is shown again so the refreshed list is
				// visible.
				ShowMenu(control.DropdownMenu!.Value.Item1, control.DropdownMenu!.Value.Item2);
			};

			mnuNoObject.Click += (s, e) => SelectedObject = default;

			// The event is static, so every list picker for the same TObject rebuilds its menu
			// when any of them takes or releases an object, until its control is disposed.
			EventHandler onObjectsInUseChanged = (s, e) =>
			{
				if (TakeOwnership)
					UpdateMenu();
			};
			ObjectsInUseChanged += onObjectsInUseChanged;
			pickerControl.Disposed += (s, e) => ObjectsInUseChanged -= onObjectsInUseChanged;

			// The list is loaded at once, but the text is only set once a handle exists, deferring
			// to HandleCreated if needed.
			Populate();

			if (pickerControl.IsHandleCreated)
				RefreshDisplay();
			else
				pickerControl.HandleCreated += (s, e) => RefreshDisplay();
		}

		public bool TakeOwnership { get; set; } = true;

		private enum EAvailability
		{
			Available,
			InUse
		}

		public enum EShowNullItem
		{
			Never,
			Always,
			Contextual
		}

		public EShowNullItem ShowNullItem { get; set; } = EShowNullItem.Contextual;

		/// <summary>
		/// Static in a generic class, so each TObject has its own set, and pickers of different
		/// object types never see each other's claims.
		/// </summary>
		private static readonly HashSet<TObject> objectsInUse = new();

		private static EAvailability GetAvailability(TObject obj) => objectsInUse.Contains(obj) ? EAvailability.InUse : EAvailability.Available;

		private bool CanSelect(TObject obj)
		{
			switch (GetAvailability(obj))
			{
				case EAvailability.Available:
					return true;

				case EAvailability.InUse:
					// An object claimed by any picker stays selectable only in pickers that do not
					// take ownership.
					return !TakeOwnership;

				default: throw new CaseElseException();
			}
		}

		protected override void OnControlDestroyed()
		{
			if (TakeOwnership)
			{
				objectsInUse.Remove(SelectedObject);
				ObjectsInUseChanged.Raise(this);
			}

			base.OnControlDestroyed();
		}

		private readonly List<TObject> objects = new();

		private readonly ToolStripMenuItem mnuRefresh;
		private readonly ToolStripMenuItem mnuNoObject;
		private readonly ToolStripMenuItem mnuNoObjectsFound;

		public void Populate()
		{
			objects.Clear();
			// objectsFinder is called afresh each time. A selection missing from the new list is
			// then cleared through the setter, which also releases its claim.
			objects.AddRange(objectsFinder());

			UpdateMenu();

			if (SelectedObject is not null && !objects.Contains(SelectedObject))
				SelectedObject = default;
		}

		private static event EventHandler? ObjectsInUseChanged;

		private void UpdateMenu()
		{
			// The menu is rebuilt from scratch in a fixed order: the optional null or empty entry,
			// the objects, a separator, then Refresh.
			control.DropdownMenu?.Item1.Items.Clear();

			bool showEmpty;
			switch (ShowNullItem)
			{
				case EShowNullItem.Never: showEmpty = false; break;
				case EShowNullItem.Always: showEmpty = true; break;
				// Contextual shows the none item only while something is selected, so there is
				// something to clear. An empty list shows the disabled empty entry instead,
				// whatever the setting.
				case EShowNullItem.Contextual: showEmpty = SelectedObject is not null; break;
				default: throw new CaseElseException();
			}
			if (showEmpty || objects.IsEmpty())
				control.DropdownMenu?.Item1.Items.Add(objects.IsEmpty() ? mnuNoObjectsFound : mnuNoObject);

			if (objects.IsNotEmpty())
				control.DropdownMenu?.Item1.Items.AddRange(objects.Select(o =>
				{
					var (str, img) = objectInterpreter(o);

					// Each item's enabled state is fixed when it is built, which is why a change
					// in claims triggers a full rebuild.
					return new ToolStripMenuItem(str, img, (s, e) => SelectedObject = o) {Enabled = CanSelect(o)};
				}).ToArray());

			control.DropdownMenu?.Item1.Items.Add(new ToolStripSeparator {Margin = new Padding(0, 0, 0, 1)});

			control.DropdownMenu?.Item1.Items.Add(mnuRefresh);

			SizeMenu();

			if (control.IsHandleCreated)
				RefreshDisplay();
		}

		public override void ShowMenu(ContextMenuStrip menu, ToolStripDropDownDirection direction)
		{
			SizeMenu();
			menu.Show(control, ToolStripDropDownDirection.BelowRight);
		}

		private void SizeMenu()
		{
			if (control.DropdownMenu?.Item1 is { } menu)
			{
				// Turning AutoSize on and then off lets the menu take its natural size once and
				// then keep a width that can be raised to at least the picker's width. The items
				// are then stretched to the menu's client width minus one.
				menu.AutoSize = true;
				menu.AutoSize = false;
				menu.Width = Math.Max(menu.Width, control.Width);
				foreach (ToolStripMenuItem item in menu.Items.OfType<ToolStripMenuItem>())
				{
					item.AutoSize = false;
					item.Width = menu.ClientSize.Width - 1;
				}
			}
		}

		public void SelectFirstObject() => SelectedObject = objects.FirstOrDefault();

		public delegate (string, Image?) ObjectInterpreter(TObject o);

		private readonly Func<IEnumerable<TObject>> objectsFinder;
		private readonly ObjectInterpreter objectInterpreter;

		public bool IsObjectInUse(TObject o) => objectsInUse.Contains(o);

		public override TObject SelectedObject
		{
			get => base.SelectedObject;
			set
			{
				// Assigning the current object again returns here, so it neither throws on its own
				// claim nor raises events.
				if (Equals(value, base.SelectedObject))
					return;

				// A value that is not in the loaded list is ignored without an error.
				if (value is not null && !objects.Contains(value))
					return;

				// An object claimed by another owning picker throws instead of being shared.
				if (TakeOwnership && objectsInUse.Contains(value))
					throw new ExitException(EExitCode.NotPossible, "Object already in use");

				// The current object is released only once the new value is accepted, so an ignored
				// or refused value leaves it claimed.
				if (TakeOwnership)
					objectsInUse.Remove(base.SelectedObject);

				// The base setter refreshes the text and raises SelectedObjectChanged before the
				// new value is claimed and the menu is rebuilt.
				base.SelectedObject = value;

				if (TakeOwnership)
				{
					// No selection claims nothing, or the next owning picker to clear would throw.
					if (value is not null) objectsInUse.Add(value);
					ObjectsInUseChanged.Raise(this);
				}

				UpdateMenu();

				control.Invalidate();
			}
		}
	}
}
