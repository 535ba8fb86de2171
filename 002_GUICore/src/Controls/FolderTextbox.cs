/*
 * A folder box whose browse button opens a folder dialog at the current text, or at the working
 * directory when the text is empty, and writes the chosen path back.
 */
using System.ComponentModel;
using System.IO;
using infinity.helpers;

namespace GUICore.Controls
{
	[ToolboxItem(true)]
	public class FolderTextbox : FilenameTextboxBase
	{
		public FolderTextbox()
		{
			BrowseButton.Click += (_, _) =>
			{
				using System.Windows.Forms.FolderBrowserDialog dlg = new()
				{
					SelectedPath = FilenameBox.Text.IsNotEmpty() ? FilenameBox.Text : Directory.GetCurrentDirectory(),
					ShowNewFolderButton = true
				};

				if (dlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
					FilenameBox.Text = dlg.SelectedPath;
			};
		}

		public string Title { get; set; } = "Select a Folder...";
	}
}
