using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Forms;
using infinity.helpers;
using PKCore;
using static infinity.helpers.Extensions;
using static infinity.helpers.Helpers;

namespace GUICore.Controls
{
	public class PKToolControl : DropdownPickerControl
	{
		public event EventHandler<EventArgs<ITool>> ToolChanged;

		public PKToolControl() {
			// The interpreter yields the label and icon for each entry. A null tool shows "(none)"
			// and the fallback question icon.
			picker = new DropdownListPickerController<ITool>(this,
				objectsFinder: () => ToolCache.Tools,
				objectInterpreter: (t) => (t.IsNull() ? "(none)" : t.Summary(true), GetIcon(t)),
				noObjectString: "(no tool)", noObjectsFoundString: "No tools found",
				onRefreshClicked: () => ToolCache.Scan()
			);
			InitializeComponent();
			EventHandler onAliasLookupChanged = (s, e) => picker.RefreshDisplay();
			PKTool.ToolAliasLookupCallbackChanged += onAliasLookupChanged;
			// After every scan, a selected real tool that has gone is remembered by descriptor and
			// deselected before the list is rebuilt. With AutoReacquire on, a tool matching that
			// descriptor is then reselected, unless the picker takes ownership and the tool is in
			// use; once reselected it is forgotten, so later scans leave the user's choice alone.
			var scanned = Helpers.BlindObservableFromEvent(typeof(ToolCache), nameof(ToolCache.Scanned)).ObserveOnCurrent().Subscribe(() => {
				if (Tool is IRealTool && !ToolCache.Tools.Contains(this.Tool)) {
					lostToolDescriptor = picker.SelectedObject.Descriptor;
					picker.SelectedObject = null;
				}
				picker.Populate();
				if (AutoReacquire && lostToolDescriptor is var desc && desc != null && ToolCache.Tools.FindByDescriptor(desc) is var t && t != null && (!picker.TakeOwnership || !picker.IsObjectInUse(t))) {
					picker.SelectedObject = t;
					lostToolDescriptor = null;
				}
			});
			// Both static sources would keep a disposed control alive and calling into it.
			Disposed += (s, e) => { PKTool.ToolAliasLookupCallbackChanged -= onAliasLookupChanged; scanned.Dispose(); };
			// Listeners get Tool, so "no selection" arrives as NullTool.Instance rather than null.
			picker.SelectedObjectChanged += (s, e) => ToolChanged.Raise(this, Tool);
			HandleCreated += (s, e) => BorderStyle = BorderStyle.FixedSingle;
		}

		#region Colours and Icons
		private enum EPKAvailability { Available, InUse, Blocked }
		#endregion

		public void SelectFirstTool() => picker.SelectFirstObject();
		public void RefreshToolList() => picker.Populate();
		public void ClearTool() => picker.SelectedObject = null;
		
		static private Image GetIcon(ITool dev) => dev switch {
			PKTool _ => Properties.Resources.PK,
			MChipPoBTool _ => Properties.Resources.download,
			_ => Properties.Resources.question
		};
		
		/// <summary>
		/// Try to select a tool by its serial number.  This should be called after the tool cache is scanned and populated.
		/// If no tool with that serial number is in the cache (maybe it's not connected), the selection is cleared.
		/// </summary>
		/// <param name="toolSerial"></param>
		public void TrySelectTool(string toolSerial) {
			// SingleOrDefault throws if two cached tools share the serial. No match clears the
			// selection.
			var tool = ToolCache.Tools.Where(t => t.UniqueID == toolSerial).SingleOrDefault();
			picker.SelectedObject = tool;
		}
		
		/// <summary>
		/// Try to select a tool given a tool descriptor.  If a matching tool cannot be found in the cache, the selection is cleared.
		/// This should be called after the tool cache is scanned and populated.
		/// </summary>
		public void TrySelectTool(IToolDescriptor descriptor) {
			// A null descriptor matches nothing, so the selection is cleared. With several
			// matches, the first wins.
			var tool = ToolCache.Tools.Where(t => descriptor?.Match(t) == true).FirstOrDefault(); 
			picker.SelectedObject = tool;
		}

		#region Properties
		/// <summary>
		/// Never null: NullTool.Instance stands for no selection.
		/// </summary>
		public ITool Tool => picker.SelectedObject ?? NullTool.Instance;
		public bool AutoReacquire { get; set; } = false;
		#endregion
		
		#region Member Variables
		#region Mapping Container
		private IToolDescriptor lostToolDescriptor = null;
		private readonly DropdownListPickerController<ITool> picker;
		#endregion
		#endregion

		#region Destructor
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}
		#endregion
		
		#region Designer-Generated
		private IContainer components = null;

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();			
		}
		#endregion
	}
}
