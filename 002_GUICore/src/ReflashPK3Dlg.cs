/*
 * Shows a modal dialog that reflashes one PICkit tool's firmware and reports the outcome.
 * ShowDialog(owner, tool) sets the tool, tailors the caption for PK3 and PK2, and attaches the log
 * view on Load. A four-value state drives EnableControls, and btnGo_Click moves it from Ready
 * through Flashing to Flashed or Failed.
 */
using System;
using System.Windows.Forms;

using infinity.helpers.Logging;
using infinity.helpers;

using Microsoft.Runtime.CompilerServices;

using Threads = System.Threading.Tasks;

using PK = PKCore.PK;

namespace GUICore {
	public partial class ReflashPK3Dlg : Form {

		enum EState { Ready, Flashing, Flashed, Failed }
		EState state;

		PKCore.PKTool tool;
		readonly Logger log = new Logger();

		public ReflashPK3Dlg() {
			InitializeComponent();
		}

		public DialogResult ShowDialog(IWin32Window owner, PKCore.PKTool tool) {
			// An absent or invalid tool ends in ExitException before the dialog opens.
			if (tool == null || !tool.IsValid)
				throw new ExitException(EExitCode.ArgumentError, "");

			this.tool = tool;

			switch (tool.version) {
			case PK.PICkitVersions.PK3:
				lblCaption.Text = "Reflash " + tool.version.GetDescription() + " firmware";
				break;
			case PK.PICkitVersions.PK2:
				lblCaption.Text = "Reflash " + tool.version.GetDescription() + " into legacy mode";
				break;
			}

			Load += (s,e)=>{
				pkLogTextbox1.AttachTo(log, false, false, 0);
				EnableControls();
			};
			return ShowDialog(owner);
		}

		void EnableControls() {
			tblButtons.Enabled = state == EState.Ready;
			tblFlashing.Visible = state == EState.Flashing;
			// During flashing the buttons stay visible but disabled. A failure shows its message
			// and the Close button, like a success.
			tblButtons.Visible = state.IsAny(EState.Ready, EState.Flashing);
			tblComplete.Visible = state.IsAny(EState.Flashed, EState.Failed);

			AcceptButton = btnClose.Visible ? btnClose : btnGo;
			CancelButton = btnClose.Visible ? btnClose : btnDoNothing;
			// The dialog returns OK only after a successful flash; Close after any failure returns
			// No.
			btnClose.DialogResult = state == EState.Flashed ? DialogResult.OK : DialogResult.No;
		}

		async void btnGo_Click(object sender, EventArgs e) {
			state = EState.Flashing;
			EnableControls();

			var pk = new PK( log );
			var originalFirmware = tool.version;

			if (pk.OpenTool(tool).IsValid) {
				try {
					if (pk.Tool.version != tool.version)
						throw new ExitException(EExitCode.FirmwareError);
					// Flashing runs on a worker task so the dialog stays responsive while the
					// marquee shows.
					await Threads.TaskEx.Run(()=>pk.FlashPKFirmware( pk.Tool.version ));

				} catch (Exception x) {
					// State and labels are set before the finally block calls EnableControls, so
					// the failure panel shows; the return skips the re-open check.
					log.Exception( x );
					lblComplete1.Text = "Failed";
					lblComplete2.Text = x.MessageOrName();
					state = EState.Failed;
					return;

				} finally {
					pk.DisconnectTool();
					EnableControls();
				}

				tool = pk.OpenTool(tool);
				// A re-open that yields an invalid tool counts as success; otherwise the firmware
				// status must be ready.
				var success = !tool.IsValid || pk.CheckFirmware() == PK.PICkitStatus.ready;
				state = success ? EState.Flashed : EState.Failed;

				if (!success) {
					lblComplete1.Text = "Failed, try again";
					lblComplete2.Text = "Tool status is " + pk.Tool.status;

				} else {
					lblComplete1.Text = "Flashing complete!";
					lblComplete2.Text = "You may need to replug your " + originalFirmware.GetDescription() + ".";
				}

				pk.DisconnectTool();
				EnableControls();

			} else {
				lblComplete1.Text = "Failed";
				lblComplete2.Text = "Could not find tool";
				state = EState.Failed;
				EnableControls();
			}

		}
	}
}
