/*
 * Base controller that ties a picker control to one selected object. It registers itself with the
 * control and gives it a context menu, border, arrow image and autosize. Setting SelectedObject
 * stores it, refreshes the shown text once a handle exists, and raises SelectedObjectChanged.
 * Destroying the handle resets the selection to default through the virtual OnControlDestroyed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GUICore.Properties;
using infinity.helpers;

namespace GUICore.Controls
{
	public class DropdownPickerController<TObject> : HoverButtonController<DropdownPickerControl>
	{
		public DropdownPickerController(DropdownPickerControl pickerControl, Func<TObject, string> textGetter) : base(pickerControl)
		{
			pickerControl.SetController(this);

			// Without a text getter, the selected object's ToString is shown, and no text for no
			// selection.
			this.textGetter = textGetter ?? (o => o?.ToString());

			pickerControl.DropdownMenu = (new ContextMenuStrip(), ToolStripDropDownDirection.BelowRight);

			pickerControl.BorderStyle = BorderStyle.FixedSingle;
			pickerControl.Image = Resources.down2;
			pickerControl.AutoSize = true;
			pickerControl.Padding = new Padding(1, 2, 2, 2);

			pickerControl.HandleDestroyed += (s, e) => OnControlDestroyed();

			// Each wheel movement over the menu sends a Down or Up key press, so the wheel steps
			// through the items.
			pickerControl.DropdownMenu.Value.Item1.MouseWheel += (ob, ev) => SendKeys.SendWait(ev.Delta < 0 ? "{DOWN}" : "{UP}");
		}

		protected void RaiseSelectedObjectChanged() => SelectedObjectChanged.Raise(this, selectedObject);

		public event EventHandler<EventArgs<TObject>> SelectedObjectChanged;
		private readonly Func<TObject, string> textGetter;

		private TObject selectedObject;

		public virtual void RefreshDisplay() => control.Text = textGetter(selectedObject);

		protected virtual void OnControlDestroyed() => SelectedObject = default;

		public virtual TObject SelectedObject
		{
			get => selectedObject;
			set
			{
				if (Equals(value, selectedObject))
					return;

				selectedObject = value;

				if (control.IsHandleCreated)
					RefreshDisplay();

				SelectedObjectChanged.Raise(this, selectedObject);
			}
		}
	}
}
