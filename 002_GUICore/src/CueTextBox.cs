using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using infinity.helpers;

namespace GUICore
{
	class CueTextBox : TextBox
	{
		#region PInvoke declarations

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, IntPtr wp, string lp);
		#endregion

		private string mCue;
		[Localizable(true)]
		public string Cue
		{
			get
			{
				return this.mCue;
			}
			set
			{
				this.mCue = value;
				this.updateCue();
			}
		}

		private void updateCue()
		{
			// Sent only once a native handle exists. A cue set earlier is kept and sent from
			// OnHandleCreated, which also runs again when the handle is recreated. The cue banner
			// is a Windows edit control feature; elsewhere user32 is not there.
			if (this.IsHandleCreated && this.mCue != null && Meta.Platform == Meta.EPlatform.Windows)
				SendMessage(this.Handle, 0x1501, (IntPtr)1, this.mCue);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			this.updateCue();
		}
	}
}
