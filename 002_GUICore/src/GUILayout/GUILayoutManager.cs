/*
 * Keeps a list of registered controls and re-runs the subclass's DoLayout over a control and its
 * same-type siblings whenever one is added, removed, moved to a new parent, or reports a change
 * through the subclass's handler. AddControl and RemoveControl attach and detach the handle,
 * parent and change handlers as a pair. When a handle is destroyed, the control is removed and
 * then waits for its next handle creation to be registered again. Subclasses supply the layout
 * itself and choose which control event counts as a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace GUICore.GUILayout
{
    public abstract class GUILayoutManager
    {
        /// <summary>
        /// Registered controls; AddControl checks it so a control already present is not subscribed
        /// twice.
        /// </summary>
        protected readonly List<Control> controls = new List<Control>();

        public abstract void DoLayout(IEnumerable<Control> controls);
        protected abstract void AddControlChangeHandler(Control control, EventHandler handler);
        protected abstract void RemoveControlChangeHandler(Control control, EventHandler handler);

        public void AddControl(Control control)
        {
            // A control is registered once, however often its handle is created.
            if (controls.Contains(control))
                return;
            controls.Add(control);
            control.HandleCreated += OnHandleCreated;
            control.HandleDestroyed += OnHandleDestroyed;
            control.ParentChanged += OnControlLayoutChanged;
            AddControlChangeHandler(control, OnControlLayoutChanged);
            // A control with no parent has no siblings yet, so its layout waits for the
            // ParentChanged handler.
            if (control.Parent != null)
                DoLayout(AllSiblings(control, true));
        }
        public void RemoveControl(Control control)
        {
            // The sibling set leaves out the control itself, so the layout after removal covers
            // only the same-type controls still under its parent.
            var siblings = control.Parent != null ? AllSiblings(control, false) : Enumerable.Empty<Control>();
            controls.Remove(control);
            control.HandleCreated -= OnHandleCreated;
            control.HandleDestroyed -= OnHandleDestroyed;
            control.ParentChanged -= OnControlLayoutChanged;
            RemoveControlChangeHandler(control, OnControlLayoutChanged);
            // If no same-type sibling remains, DoLayout is not called.
            if (siblings.Count() > 0)
                DoLayout(siblings);
        }

        private void OnHandleCreated(object sender, EventArgs e)
        {
            ((Control)sender).HandleCreated -= OnHandleCreated;
            // The handler unsubscribes itself first because AddControl subscribes it again, which
            // leaves exactly one HandleCreated handler attached.
            AddControl((Control)sender);
        }

        /// <summary>
        /// Only a destroyed handle leaves the control waiting for a new one; RemoveControl called
        /// directly ends its registration.
        /// </summary>
        private void OnHandleDestroyed(object sender, EventArgs e)
        {
            RemoveControl((Control)sender);
            ((Control)sender).HandleCreated += OnHandleCreated;
        }

        protected void OnControlLayoutChanged(object sender, EventArgs e)
        {
            DoLayout(AllSiblings((Control)sender, true));
        }

        /// <summary>
        /// Yields the control first, when asked for and not disposed, then each undisposed control
        /// under the same parent whose runtime type matches exactly, so subclasses do not count.
        /// For example, with two Buttons and a Label on one panel, either Button yields both
        /// Buttons.
        /// </summary>
        private IEnumerable<Control> AllSiblings(Control control, bool includeSelf)
        {
            if (includeSelf && !control.IsDisposed)
                yield return control;
            var type = control.GetType();
            if (control.Parent != null)
                foreach (var c in control.Parent.Controls.OfType<Control>())
                    if (c != control && !c.IsDisposed && (c.GetType() == type))
                        yield return c;
        }
    }
}
