/*
 * Row control with a settable Selected flag and events for selection and deselection.
 */
using System;

namespace GUICore{
	public interface ISelectableRowControl{
		event EventHandler RowSelected;
		event EventHandler RowDeselected;
		bool Selected { get; set; }
	}
}
