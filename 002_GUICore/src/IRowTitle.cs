/*
 * Title bar for a row. It raises close, config, check, size and log-button events, and holds lock,
 * check and closability flags, width, text and font. It also exposes the row Control it titles.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GUICore{
	public interface IRowTitle {
		event EventHandler CloseClicked;
        event EventHandler ConfigClicked;
        event EventHandler CheckedChanged;
        event EventHandler SizeChanged;
		event EventHandler LogButtonClicked;
		
		bool Locked { get; set; }
		bool Checked { get; set; }
		int Width { get; set; }
		Size MinSize { get; }
		Control RowControl { get; }
		string Text { get; set; }
		bool CanBeClosed { get; set; }
		Font Font { get; }
		Color ApparentBackColour { get; }

		/// <summary>
		/// Asynchronous, so callers should await the returned Task before relying on the new
		/// colour.
		/// </summary>
		Task SetColour(Color colour);
	}
}
