using System.Drawing;
using System.Windows.Forms;

namespace GUICore.Forms
{
	/// <summary>
	/// Asks for a new value of a run counter.
	/// </summary>
	public class EditCounterDialog : Form
	{
		private readonly NumericUpDown udCount;

		public EditCounterDialog()
		{
			udCount = new NumericUpDown { Minimum = 0, Maximum = int.MaxValue, Width = 120, Anchor = AnchorStyles.Left | AnchorStyles.Right };
			var lblCount = new Label { Text = "&Count:", AutoSize = true, Anchor = AnchorStyles.Left };
			var btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
			var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };

			var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill, Margin = new Padding(0) };
			buttons.Controls.AddRange(new Control[] { btnCancel, btnOK });

			var table = new TableLayoutPanel { ColumnCount = 2, RowCount = 2, Dock = DockStyle.Fill, Padding = new Padding(8), AutoSize = true };
			table.ColumnStyles.Add(new ColumnStyle());
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			table.Controls.Add(lblCount, 0, 0);
			table.Controls.Add(udCount, 1, 0);
			table.Controls.Add(buttons, 0, 1);
			table.SetColumnSpan(buttons, 2);

			Controls.Add(table);
			Text = "Edit Counter";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			ClientSize = new Size(240, 70);
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			Shown += (s, e) => { udCount.Select(0, udCount.Text.Length); udCount.Focus(); };
		}

		/// <summary>
		/// Shows the dialog with value filled in; count is the value entered, or value when
		/// cancelled.
		/// </summary>
		public (DialogResult Result, int count) ShowDialog(IWin32Window owner, int value)
		{
			udCount.Value = value;
			var result = base.ShowDialog(owner);
			return (result, result == DialogResult.OK ? (int)udCount.Value : value);
		}
	}
}
