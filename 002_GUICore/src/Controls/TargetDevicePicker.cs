/*
 * Lets the user choose a target chip by typing in an auto-completing combo box, by picking from a
 * list in a popup, or by toggling a wand button whose async handler is expected to select a part.
 * Text edits raise TargetDeviceNameChanging. Selection changes, leaving the box and pressing Enter
 * raise TargetDeviceNameChanged, which records the name in GUIApp.ChipMRU. After AttachTo, Changed
 * also writes the matching chip back to the config, and config changes update the box. Names
 * resolve to chips only among items loaded by PopulatePartsLists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Drawing;

using System.ComponentModel;
using static PKCore.DevFile;
using static PKCore.Common;
using infinity.helpers;

namespace GUICore.Controls
{
	public partial class TargetDevicePicker : UserControl
	{
		public event Func<object, EventArgs, Task> WandButtonCheckedChanged;

		// fires whenever the text of cmbPart changes
		public event EventHandler TargetDeviceNameChanging;
		/// <summary>
		/// Can fire several times for one edit, since a selection change, Leave and Enter each
		/// raise it.
		/// </summary>
		public event EventHandler TargetDeviceNameChanged;

		readonly DevSelectControl devSelectControl = new DevSelectControl() { Dock = DockStyle.Fill };
		readonly ResizablePopup devSelectPopup; 

		public TargetDevicePicker()
		{
			this.InitializeComponent();
			{
				this.devSelectPopup = new ResizablePopup(this.devSelectControl) {
					BackColor = Color.WhiteSmoke,
				};

				// Picking in the popup selects the same part in the combo, records it in the MRU
				// list and closes the popup.
				this.devSelectControl.PartSelected += delegate {
					this.cmbPart.SelectedItem = this.devSelectControl.SelectedPart;
					if (this.devSelectControl.SelectedPart != null) GUIApp.ChipMRU.Append(this.devSelectControl.SelectedPart.name);
					this.devSelectPopup.Close();
				};
				this.devSelectControl.MRU = GUIApp.ChipMRU;

				// Moccasin marks typed text that is not empty yet matches no list item.
				this.cmbPart.TextChanged += delegate { this.cmbPart.BackColor = this.cmbPart.Text.IsEmpty() || this.cmbPart.SelectedItem is PKCore.Common.IChipRef ? SystemColors.Window : Color.Moccasin; };
				this.cmbPart.TextChanged += delegate { TargetDeviceNameChanging.Raise(this); };

				this.btnDevicePopup.Click += delegate {
					this.btnWand.Checked = false;

					//change popup size/position
					if (this.cmbPart.SelectedItem is IChipRef curSelPart) this.devSelectControl.SelectedPart = curSelPart;
					// The popup opens at 420 by 320 just below the table, overlapping its last 2
					// pixels.
					this.devSelectPopup.DoPopup(this, new System.Drawing.Point(0, this.tblConfig1.Height - 2), new System.Drawing.Size(420, 320), Extensions.ERectangleCorner.TopLeft);
				};
				this.btnWand.CheckedChanged += async delegate {
					// With no subscriber it returns before EnableControls, so the margin is not
					// updated either.
					if (this.WandButtonCheckedChanged == null) return;

					// The flag stays set across the awaited handler and the reset below, so the
					// unchecking happens while it is on.
					this.btnWand.SuppressEvents = true;
					{
						this.EnableControls();
						await this.WandButtonCheckedChanged(this, new EventArgs());

						//needs to be able to be set from caller's event handler
						if (this.btnWand.Checked && this.cmbPart.SelectedItem == null) {
							this.btnWand.Checked = false;
							MessageBox.Show(this, "Did not find a connected part", Meta.AppTitle, MessageBoxButtons.OK);
						}
					}
					this.btnWand.SuppressEvents = false;
				};

				//Fires when the target device name is changed (either internally or by the user)
				this.cmbPart.SelectedIndexChanged += delegate { TargetDeviceNameChanged.Raise(this); };
				// The text is replaced by the supported part's own spelling when a
				// case-insensitive match exists, otherwise by the null result; Changed is raised
				// either way.
				this.cmbPart.Leave += delegate { this.cmbPart.Text = PKCore.DevFile.SupportedParts.Where(p => string.Equals(p.PartName, this.cmbPart.Text, StringComparison.OrdinalIgnoreCase)).FirstOrNULL()?.PartName; TargetDeviceNameChanged.Raise(this); };
				this.TargetDeviceNameChanged += delegate { if (this.cmbPart.Text.IsNotEmpty()) GUIApp.ChipMRU.Append(this.cmbPart.Text); };
				//need to do this or won't fire when user hits Enter for a name typed in manually and then does a wand scan
				this.cmbPart.KeyDown += delegate(object s, KeyEventArgs e) { if (e.KeyCode == Keys.Return) TargetDeviceNameChanged.Raise(this); };
				this.cmbPart.Resize += delegate { this.cmbPart.SelectionLength = 0; };
			}
		}

		void EnableControls()
		{
			// A checked wand sits one pixel lower (top 3, bottom 1, against 2 and 2).
			this.btnWand.Margin = this.btnWand.Checked ? new Padding(1, 3, 1, 1) : new Padding(1, 2, 1, 2);
		}

		public void PopulatePartsLists(IEnumerable<DevicePartParams> parts, DevicePartParams? selectedPart = null) =>
			this.PopulatePartsLists(parts.Select(p => new PICChipRef(p)), selectedPart is DevicePartParams sp ? new PICChipRef(sp) : null);

		public void PopulatePartsLists(IEnumerable<IChipRef> parts, IChipRef selectedPart = null)
		{
			// Assigning DataSource can change the text, so the text is saved first and restored
			// unless selectedPart names a part; the popup gets the unsorted sequence.
			var curSelText = this.cmbPart.Text;
			this.cmbPart.DataSource = parts.OrderBy(p => p.name).ToList();
			this.cmbPart.SelectionLength = 0;
			this.cmbPart.Text = selectedPart?.name ?? curSelText;

			this.devSelectControl.DataSource = parts;
		}

		public void AttachTo(WatchConfig config)
		{
			// Bursts of config changes within 100 ms collapse into one update, and the name is
			// left alone while the user is typing in the box.
			Observable.FromEventPattern<DataStoreBase<WatchConfig.Key>.ChangedEventArgs>(config, "Changed").Throttle(TimeSpan.FromMilliseconds(100)).ObserveOnCurrent().Subscribe((e2) => {
				if (!this.cmbPart.Focused) this.TargetDeviceName = config.SelectedChip?.name;
				this.EnableControls();
			});

			// This sync happens before the handler below is added, so the first assignment is not
			// written back to the config.
			this.TargetDeviceName = config.SelectedChip?.name;
			this.TargetDeviceNameChanged += delegate { config.SelectedChip = this.cmbPart.Items.OfType<IChipRef>().Where(cr => string.Equals(cr.name, this.cmbPart.Text, StringComparison.OrdinalIgnoreCase)).SingleOrDefault(); };
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool WandButtonChecked { get { return this.btnWand.Checked; } set { this.btnWand.Checked = value; } }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool WandButtonEnabled { get { return this.btnWand.Enabled; } set { this.btnWand.Enabled = value; } }

		[DefaultValue(true)]
		public bool WandButtonVisible { get { return this.btnWand.Visible; } set { this.btnWand.Visible = value; } }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string TargetDeviceName { get { return this.cmbPart.Text; } set { this.cmbPart.Text = value; } }

		public PKCore.Common.IChipRef TargetDevice { get { return this.cmbPart.SelectedItem as PKCore.Common.IChipRef; } set { this.cmbPart.SelectedItem = value; } }

		[DefaultValue(true)]
		public bool CaptionVisible { get { return this.label1.Visible; } set { this.label1.Visible = value; } }
	}
}
