/*
 * A scrollable panel that stacks its child controls top to bottom, stretching each one to the
 * working width while keeping its own height. Add and Remove change the children and rerun the
 * layout, and the layout also reruns whenever the panel or any added child changes size.
 * ControlsAdded and ControlsRemoved let listeners follow the children.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using infinity.helpers;

namespace GUICore
{
	public class RichListControl : ScrollableControl
	{
		public event EventHandler<ControlsAddedEventArgs>? ControlsAdded;
		public event EventHandler<ControlsRemovedEventArgs>? ControlsRemoved;

		public RichListControl()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScroll = true;
            this.SizeChanged += RichListControl_SizeChanged;
			this.ResumeLayout(false);
		}

		public void Clear()
		{
			// Size handlers are detached before the children go, so later size changes of removed
			// controls do not lay out this panel again.
			foreach (var ctrl in this.Controls.OfType<Control>())
				ctrl.SizeChanged -= OnControlSizeChanged;
			// Raised while the controls are still children; the args copy them, so the list
			// outlives the Clear.
			this.ControlsRemoved.Raise(this, new ControlsRemovedEventArgs(this.Controls.OfType<Control>()));
			this.Controls.Clear();
		}

		public void Add(Control control) => Add(new[] { control });

		public void Add(System.Collections.Generic.IEnumerable<Control> controls)
		{
			this.WithSuspendLayoutAndUpdate(() =>
			{
				var added = controls.ToArray();
				this.Controls.AddRange(added);

				// Only the new controls are hooked, and each is laid out after the ones before it.
				foreach (var ctrl in added)
				{
					ctrl.SizeChanged += OnControlSizeChanged;
					ctrl.SendToBack();
				}

				// The event receives every child, not only the ones just added.
				this.ControlsAdded.Raise(this, new ControlsAddedEventArgs(this.Controls.OfType<Control>()));
				DoLayout();
			});
		}

		public void Remove(Control control)
		{
			this.WithSuspendLayoutAndUpdate(() =>
			{
				this.Controls.Remove(control);
				DoLayout();
			});
		}

		private void DoLayout()
		{
			// Worked example: with workingSpace at top 4 and 192 wide, a child 20 pixels high with
			// margins of 3 sits at top 7 and is 186 wide, and the next child starts at 4+20+6+3 =
			// 33.
			var workingSpace = ClientRectangle.Deflate(Padding);

			int curTop = workingSpace.Top;
			// Stacking order is the order of the Controls collection.
			foreach (var ctrl in this.Controls
				.OfType<Control>())
			{
				ctrl.SetBounds(workingSpace.Left + ctrl.Margin.Left
							 , curTop + ctrl.Margin.Top
							 , workingSpace.Width - ctrl.Margin.Horizontal
							 , ctrl.Height
							 );
				curTop += ctrl.Height + ctrl.Margin.Vertical;
			}
		}

		/// <summary>
		/// Laying out again on child resizes moves every later child when one child's height
		/// changes.
		/// </summary>
		private void OnControlSizeChanged(object? sender, EventArgs e) => DoLayout();
        /// <summary>
        /// Laying out again on panel resizes keeps each child's width matched to the panel.
        /// </summary>
        private void RichListControl_SizeChanged(object sender, EventArgs e) => DoLayout();

		public class ControlsAddedEventArgs : EventArgs
		{
			public readonly System.Collections.Generic.IEnumerable<Control> controls;
			public ControlsAddedEventArgs(System.Collections.Generic.IEnumerable<Control> controls)
			{
				// Copied so that later changes to Controls do not alter what listeners see.
				this.controls = controls.ToArray();
			}
		}

		public class ControlsRemovedEventArgs : EventArgs
		{
			public readonly System.Collections.Generic.IEnumerable<Control> controls;
			public ControlsRemovedEventArgs(System.Collections.Generic.IEnumerable<Control> controls)
			{
				this.controls = controls.ToArray();
			}
		}

	}
}
