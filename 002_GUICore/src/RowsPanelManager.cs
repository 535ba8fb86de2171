/*
 * Keeps an ordered list of row controls of one type inside a rows panel, laying them out as a
 * vertical stack, painting their borders and selection highlight, and reporting adds, deletes,
 * moves and selection changes through events. The manager installs itself as the panel's layout
 * engine and subscribes to the container's add-button, empty-space and paint events in its
 * constructor, so the container must exist first. The entries list is the single order shared by
 * layout, tab order, numbering, colouring, export and the panel's child order. Rows are turned
 * into export definitions and back through each row's Definition property.
 */
using infinity.helpers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace GUICore
{
	public abstract class RowsPanelManager<TRowControl, TRowExportDefinition> : RowsPanelManager
		where TRowControl : Control, IRowControl, new()
		where TRowExportDefinition : IRowExportDefinition
	{
		private const int RAISED_BORDER_SIZE = 2;
		private const int VERTICAL_SPACING = 3;
		private const int SELECTION_BORDER_SIZE = 2;

		protected readonly ScrollableRowsContainer rowsContainer;
		protected readonly RowsPanel rowsPanel;

		protected readonly List<TRowControl> entries = new List<TRowControl>();

		private TRowControl selectedRow;

		public event EventHandler RowsChanged;
		public event EventHandler<RowsChangedEventArgs> RowsAdded;
		public event EventHandler<RowsChangedEventArgs> RowsDeleted;
		public event EventHandler<EventArgs<TRowControl>> RowChanged;
		public event EventHandler<EventArgs<TRowControl>> RowConfigClicked;
		public event EventHandler<EventArgs<TRowControl>> LogButtonClicked;
		public event EventHandler<EventArgs<TRowControl>> SelectedRowChanged;

		protected RowsPanelManager(ScrollableRowsContainer rowsContainer)
		{
			this.rowsContainer = rowsContainer;
			rowsPanel = rowsContainer.rowsPanel;
			// From here on the panel calls Layout below to place its child rows.
			rowsPanel.SetLayoutEngine(this);

			// Handlers added here run before any added later by outside code, so a RowsAdded
			// listener sees the view already scrolled and the panel already invalidated.
			rowsContainer.EmptySpaceClicked += delegate { SelectedRow = null; };
			rowsContainer.AddButtonClicked += delegate { AddRow(); };

			// Scroll the new row into view
			RowsAdded += delegate { rowsContainer.ScrollToAddRow(); };
			rowsContainer.PaintRows += (s, e) => OnPaintRows(e.Value.Item1, e.Value.Item2);
			RowsChanged += delegate { rowsPanel.Invalidate(); };
		}

		/// <summary>
		/// Stacks visible rows top to bottom at full panel width, keeping each row's height; for
		/// example, with Margin (2,2,2,5) and a row 30 high, the next row starts 37 pixels lower.
		/// Hidden rows take no space but still get a tab index.
		/// </summary>
		public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
		{
			var rowPanelRect = rowsPanel.DisplayRectangle;
			var count = 0;

			// Colours and numbers are refreshed on every layout pass, so moves and deletions
			// renumber the rows without extra calls.
			UpdateAllRowSpecifics();

			foreach (var (control, n) in entries.Indexed())
			{
				control.TabIndex = n;

				if (control.Visible)
				{
					control.SetBounds(rowsPanel.Padding.Left + control.Margin.Left,
						rowPanelRect.Y + control.Margin.Top,
						rowsPanel.ClientSize.Width - rowsPanel.Padding.Horizontal - control.Margin.Horizontal, control.Height);
					count++;
					rowPanelRect.Y += control.Height + control.Margin.Vertical;
				}
			}

			return true;
		}

		protected virtual void UpdateAllRowSpecifics()
		{
			foreach (var (control, n) in entries.Indexed(1))
			{
				UpdateRowSpecifics(control, n);
			}
		}

		/// <summary>
		/// Colours cycle through the shared palette by row number; with four colours, row 5 gets
		/// colours[1].
		/// </summary>
		protected virtual void UpdateRowSpecifics(TRowControl item, int rowNumber)
		{
			if (item is IColouredRowControl ac)
				ac.SetColour(RowsPanelManager.colours[rowNumber % RowsPanelManager.colours.Count()]);
			if (item is INumberedRowControl an)
				an.Number = rowNumber;
		}


		protected void RaiseRowChanged(TRowControl control)
		{
			RowChanged.Raise(this, control);
		}

		protected void RaiseRowConfigClicked(TRowControl control)
		{
			RowConfigClicked.Raise(this, control);
		}

		protected void RaiseLogButtonClicked(TRowControl control)
		{
			LogButtonClicked.Raise(this, control);
		}

		protected int? PositionOf(TRowControl control) => entries.IndexOf(control) is int index && index >= 0 ? index : (int?)null;

		/// <summary>
		/// Raises RowsChanged first, which invalidates the panel, then RowsAdded, which scrolls the
		/// add button into view.
		/// </summary>
		public TRowControl AddRow(TRowControl control = null, int? position = null)
		{
			var row = AddRowInternal(control, position);
			this.RowsChanged.Raise(this);
			RowsAdded.Raise(this, new RowsChangedEventArgs(row));
			return row;
		}

		/// <summary>
		/// Raises no events, so ImportRows can add many rows and report them once. A null position
		/// appends the row, and a position past the end makes List.Insert throw.
		/// </summary>
		protected virtual TRowControl AddRowInternal(TRowControl control = null, int? position = null)
		{
			if (control == null)
				control = new TRowControl();

			// Overrides any margin the caller set; the gaps leave room for the borders drawn in
			// OnPaintRows.
			control.Margin = new Padding(2, 2, 2, 5 );

			if (position is int p)
				entries.Insert(p, control);
			else
				entries.Add(control);

			ConfigureRowEvents(control, true);
			rowsPanel.Controls.Add(control);

			return control;
		}

		protected virtual void ConfigureRowEvents(TRowControl control, bool add)
		{
			if (add)
			{
				if (control is ISelectableRowControl s)
				{
					s.RowSelected += OnRowSelected;
					s.RowDeselected += OnRowDeselected;
				}
			}
			else
			{
				if (control is ISelectableRowControl s)
				{
					s.RowSelected -= OnRowSelected;
					s.RowDeselected -= OnRowDeselected;
				}
			}
		}

		/// <summary>
		/// An empty sequence returns false and leaves the current rows in place; otherwise every
		/// row is replaced by one new row per definition.
		/// </summary>
		public virtual bool ImportRows(IEnumerable<IRowExportDefinition> rowDefinitions)
		{
			if (rowDefinitions.IsNotEmpty())
			{
				// Cleared before disposal so the selection never points at a disposed row.
				SelectedRow = null;
				rowsPanel.WithSuspendLayoutAndUpdate(() =>
				{
					foreach (var control in entries)
					{
						rowsPanel.Controls.Remove(control);
						control.Dispose();
					}

					// The event arguments copy the list, so clearing it afterwards does not empty
					// what listeners receive.
					RowsDeleted.Raise(this, new RowsChangedEventArgs(entries));
					entries.Clear();

					rowsContainer.WithSuspendLayoutAndUpdate(() =>
					{
						foreach (var definition in rowDefinitions)
						{
							AddRowInternal().Definition = definition;
						}
					});
				});
			}
			else
			{
				return false;
			}

			rowsPanel.PerformLayout();
			RowsAdded.Raise(this, new RowsChangedEventArgs(entries));
			RowsChanged.Raise(this);
			return true;
		}

		public bool ImportRows(string filename)
		{
			// The concrete definition type is passed along so the deserialiser can rebuild the
			// interface-typed list.
			var rows = Helpers.ImportProject<List<IRowExportDefinition>>(rowsPanel, filename, s => Helpers.DataContractDeserialiser<List<IRowExportDefinition>>(s, typeof(TRowExportDefinition)));
			return ImportRows(rows);
		}

		public void DeleteAllRows()
		{
			// Snapshot taken before clearing so RowsDeleted can still report the removed rows.
			TRowControl[] entriesToDelete = entries.ToArray();
			SelectedRow = null;

			rowsPanel.WithSuspendLayoutAndUpdate(() =>
			{
				rowsPanel.Controls.Clear();

				foreach (var c in entriesToDelete)
				{
					c.Dispose();
				}

				entries.Clear();
			});

			RowsChanged.Raise(this);
			RowsDeleted.Raise(this, new RowsChangedEventArgs(entriesToDelete));
		}

		/// <summary>
		/// An index out of range throws at the first line, before anything changes. Selection is
		/// cleared and the row's events are unhooked before it is disposed.
		/// </summary>
		public void DeleteRow(int index)
		{
			var deletedControl = entries[index];
			if (deletedControl == selectedRow)
				SelectedRow = null;
			ConfigureRowEvents(deletedControl, false);

			rowsPanel.WithSuspendLayoutAndUpdate(() =>
			{
				rowsPanel.Controls.Remove(entries[index]);
				entries[index].Dispose();
				entries.RemoveAt(index);
			});

			RowsChanged.Raise(this);
			RowsDeleted.Raise(this, new RowsChangedEventArgs(deletedControl));
		}

		public void DeleteRow(TRowControl row)
		{
			if (PositionOf(row) is int at)
			{
				DeleteRow(at);
			}
			else
			{
				throw new SanityException("Attempted to delete a nonexistent row");
			}
		}

		public void ExportRows(Stream stream)
		{
			var selected = entries.Select(e => e.Definition).ToList();
			Helpers.ExportProject(stream, selected);
		}

		/// <summary>
		/// File.Create overwrites any existing file.
		/// </summary>
		public void ExportRows(string filename)
		{
			using (FileStream stream = File.Create(filename))
			{
				ExportRows(stream);
				stream.Close();
			}
		}

		/// <summary>
		/// Does nothing for the first row or for a row that is not in the list; MoveRowDown does
		/// the same for the last row.
		/// </summary>
		public void MoveRowUp(TRowControl row)
		{
			if (PositionOf(row) is int position && position > 0)
			{
				MoveRow(row, position - 1);
			}
		}

		public void MoveRowDown(TRowControl row)
		{
			if (PositionOf(row) is int position && position < entries.Count() - 1)
			{
				MoveRow(row, position + 1);
			}
		}

		/// <summary>
		/// Because the row is removed before it is inserted, newPosition counts positions in the
		/// list without it. The panel's child order is kept in step with entries.
		/// </summary>
		public void MoveRow(TRowControl row, int newPosition)
		{
			entries.Remove(row);
			entries.Insert(newPosition, row);
			rowsPanel.Controls.SetChildIndex(row, newPosition);
			RowsChanged.Raise(this);
		}

		private void OnPaintRows(Control sender, PaintEventArgs e)
		{
			e.Graphics.Clear(sender.BackColor);
			foreach (var row in entries)
			{
				// Draws a raised frame just outside each row's bounds.
				ControlPaint.DrawBorder3D(e.Graphics, row.Bounds.Inflate(RAISED_BORDER_SIZE), Border3DStyle.Raised);

				if (row == SelectedRow)
				{
					// The outset pen places the highlight outside the raised frame instead of over
					// it.
					using (var pen = new Pen(SystemColors.MenuHighlight, SELECTION_BORDER_SIZE) { Alignment = PenAlignment.Outset })
						e.Graphics.DrawRectangle(pen, row.Bounds.Inflate(RAISED_BORDER_SIZE + 1));
				}
			}
		}

		public IEnumerable<TRowControl> Rows => entries;

		/// <summary>
		/// The equality check ends the loop if setting Selected raises RowSelected back into this
		/// setter; the new row is recorded before the old one is deselected, so its RowDeselected
		/// is a late one. Null clears the selection.
		/// </summary>
		public TRowControl SelectedRow
		{
			get => selectedRow;
			set
			{
				if (selectedRow == value) return;

				var previous = selectedRow;
				selectedRow = value;
				if (previous is ISelectableRowControl r) r.Selected = false;
				if (selectedRow is ISelectableRowControl r2) r2.Selected = true;
				rowsPanel.Invalidate();
				SelectedRowChanged.Raise(this, selectedRow);
			}
		}

		/// <summary>
		/// Raised by a row that was selected, so it becomes the current selection.
		/// </summary>
		private void OnRowSelected(object sender, EventArgs e)
		{
			SelectedRow = (TRowControl)sender;
		}

		/// <summary>
		/// Only the currently selected row may clear the selection; a late RowDeselected from the
		/// previous row is ignored.
		/// </summary>
		private void OnRowDeselected(object sender, EventArgs e)
		{
			if (selectedRow == sender)
			{
				SelectedRow = null;
			}
		}

		/// <summary>
		/// Always carries an array, holding a single row or a copy of a whole set of rows.
		/// </summary>
		public class RowsChangedEventArgs : EventArgs
		{
			public readonly TRowControl[] controls;

			public RowsChangedEventArgs(TRowControl control)
			{
				controls = new[] { control };
			}

			public RowsChangedEventArgs(IEnumerable<TRowControl> controls)
			{
				this.controls = controls.ToArray();
			}
		}
	}
}
