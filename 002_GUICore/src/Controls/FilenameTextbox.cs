/*
 * A filename box whose browse button opens a file-open dialog with the configured title, filter
 * and file-exists check, then writes the chosen path back to the text box.
 */
using System.ComponentModel;
using System.IO;
using infinity.helpers;

namespace GUICore.Controls
{
	[ToolboxItem(true)]
	public class FilenameTextbox : FilenameTextboxBase
	{
		public FilenameTextbox()
		{
			// The dialog starts in the folder and file name of the current text, or in the working
			// directory with no file name when the text is empty.
			BrowseButton.Click += (_, _) =>
			{
				using System.Windows.Forms.OpenFileDialog dlg = new()
				{
					InitialDirectory = FilenameBox.Text.IsNotEmpty() ? Path.GetDirectoryName(FilenameBox.Text) : Directory.GetCurrentDirectory(),
					FileName = FilenameBox.Text.IsNotEmpty() ? Path.GetFileName(FilenameBox.Text) : null,
					CheckFileExists = CheckFileExists,
					Filter = Filter,
					FilterIndex = 0,
					Title = Title
				};

				if (dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
					FilenameBox.Text = dlg.FileName;
			};
		}

		public string Title { get; set; } = "Select a File...";
		public string Filter { get; set; } = "All files (*.*)|*.*";
		public bool CheckFileExists { get; set; } = true;
	}
}
