/*
 * Hosts a rows panel and an add-row button inside an auto-scrolling outer panel, and passes
 * clicks, paints and background mouse presses on as its own events for a rows manager to handle.
 * The add button's visibility is kept in a field and applied both on Load and whenever the
 * property changes.
 */
using infinity.helpers;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace GUICore
{
	public partial class ScrollableRowsContainer : UserControl
	{
		private bool addButtonVisible = true;

		public ScrollableRowsContainer()
		{
			InitializeComponent();

			AddRowButton.Click += delegate { AddButtonClicked.Raise(this); };

			// Passes the rows panel along with the paint arguments, so a handler can use its
			// background colour.
			GangRowsPanel1.Paint += delegate (object s, PaintEventArgs e) { PaintRows.Raise(this, (GangRowsPanel1, e)); };

			Load += delegate { EnableControls(); };

			// Presses on row controls go to those controls, so only presses on the bare panels
			// count as empty space.
			rowsPanel.MouseDown += delegate { EmptySpaceClicked.Raise(this); };
			innerPanel.MouseDown += delegate { EmptySpaceClicked.Raise(this); };
			outerPanel.MouseDown += delegate { EmptySpaceClicked.Raise(this); };
		}
		public event EventHandler AddButtonClicked;
		public event EventHandler EmptySpaceClicked;
		public event EventHandler<EventArgs<(Control sender, PaintEventArgs e)>> PaintRows;

		/// <summary>
		/// According to the designer layout the add-button panel sits below the rows, so scrolling
		/// to it shows the bottom of the list, where new rows are appended.
		/// </summary>
		public void ScrollToAddRow() => outerPanel.ScrollControlIntoView(addRowButtonPanel);

		public void ScrollTo(Control c) => outerPanel.ScrollControlIntoView(c);

		private void EnableControls()
		{
			addRowButtonPanel.Visible = addButtonVisible;
		}

		public RowsPanel rowsPanel => GangRowsPanel1;

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool AddButtonVisible
		{
			get => addButtonVisible;
			set
			{
				addButtonVisible = value;
				EnableControls();
			}
		}

		public bool AddButtonEnabled
		{
			get => AddRowButton.Enabled;
			set => AddRowButton.Enabled = value;
		}
	}
}
