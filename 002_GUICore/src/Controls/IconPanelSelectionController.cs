/*
 * Drag selection for a panel: the first item touched in a press flips its state, and every item
 * dragged over gets that same state until release.
 */
using System;

namespace GUICore.Controls
{
    public class IconPanelSelectionController<TObject>
    {
        public IconPanelSelectionController(IconPanelController<TObject> panelController, Func<TObject, bool> getSelected, Action<TObject, bool> setSelected)
        {
            bool? selecting = null;

            void setItemSelection(TObject o)
            {
                // A press raises both LeftMouseDown and ItemSelected for one item; since selecting
                // is set once, the second call repeats the state rather than flipping it back.
                if (selecting == null) selecting = !getSelected(o);

                setSelected(o, selecting.Value);
                panelController.Control.Invalidate();
            }

            panelController.ItemSelected += (s, e) => setItemSelection(e.Value);

            panelController.LeftMouseDown += (s, e) =>
            {
                if (e.Value.HasValue) setItemSelection(e.Value.Value);
            };

            panelController.LeftMouseUp += (s, e) => selecting = null;
        }
    }
}
