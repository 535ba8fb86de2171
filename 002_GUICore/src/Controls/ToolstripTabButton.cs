/*
 * Toolstrip button with an ActiveColour setting that raises BecameChecked each time it turns
 * checked, but not when it turns unchecked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using infinity.helpers;
using static infinity.helpers.Extensions;

namespace GUICore.Controls
{
	public class ToolstripTabButton : ToolStripButton
	{
		[Browsable(true)]
		public Color ActiveColour { get; set; } = Color.Transparent;

		public event EventHandler BecameChecked;

		protected override void OnCheckedChanged(EventArgs e) {
			base.OnCheckedChanged(e);
			// Raised when the button becomes checked, after the base handlers.
			if (Checked)
				BecameChecked.Raise(this);
		}
	}
}
