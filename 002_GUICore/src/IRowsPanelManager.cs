/*
 * Panel manager holding row controls that can add a row and raises RowCheckedChanged with the
 * affected row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using infinity.helpers;

namespace GUICore{
	public interface IRowsPanelManager{
		event EventHandler<EventArgs<IRowControl>> RowCheckedChanged;
		
		void AddRow();
		IEnumerable<IRowControl> Rows { get; }
	}
}
