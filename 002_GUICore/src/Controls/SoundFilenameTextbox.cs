/*
 * User control pairing a filename box with a browse button that opens a file dialog and a play
 * button for wav files. Text reads and writes the inner box. Each edit rechecks Play and raises
 * this control's own TextChanged, and the control's height follows the box's size.
 */
using System;
using System.IO;
using System.Windows.Forms;
using infinity.helpers;
using static infinity.helpers.Extensions;

namespace GUICore.Controls
{
	public partial class SoundFilenameTextbox : UserControl
	{
		public string Title { get; set; } = "Select a File...";
		public string Filter { get; set; } = "All files (*.*)|*.*";
		public bool CheckFileExists { get; set; } = true;
		
		/// <summary>
		/// Triggers when the text in the filename box changes.
		/// </summary>
		public event EventHandler TextChanged;

		public SoundFilenameTextbox() {
			InitializeComponent();
			FilenameBox.SizeChanged += (s, e) => SizeSelf();
			FilenameBox.TextChanged += (s, e) => {
				EnableControls();
				TextChanged.Raise(this);
			};
			Load += (s, e) => EnableControls();
		}

		private void SizeSelf() {
			// The height is the box's bounds grown by its margin, plus this control's vertical
			// padding.
			Height = FilenameBox.Bounds.Inflate(FilenameBox.Margin).Height + Padding.Vertical;
			BrowseButton.Height = FilenameBox.Height;
		}

		private void EnableControls() {
			// Play is enabled only for a non-empty path that ends in .wav, in any case, and exists
			// on disk.
			PlayButton.Enabled = Text.IsNotEmpty() && Text.EndsWith(".wav", StringComparison.OrdinalIgnoreCase) && File.Exists(Text);
		}
		
		private void BrowseButton_Click(object sender, EventArgs e) {
			using (var d = new OpenFileDialog()) {
				// The dialog opens in the current file's folder, or in the working directory when
				// the box is empty.
				d.InitialDirectory = FilenameBox.Text.IsNotEmpty() ? Path.GetDirectoryName(FilenameBox.Text) : Directory.GetCurrentDirectory();
				d.FileName = FilenameBox.Text.IsNotEmpty() ? Path.GetFileName(FilenameBox.Text) : null;
				d.CheckFileExists = CheckFileExists;
				d.Filter = Filter;
				d.FilterIndex = 0;
				d.Title = Title;
				if (d.ShowDialog(this) == DialogResult.OK)
					FilenameBox.Text = d.FileName;
			}
		}

		private void PlayButton_Click(object sender, System.EventArgs e) => Helpers.PlaySound(Text);


		public new string Text {
			get => FilenameBox.Text;
			set => FilenameBox.Text = value;
		}
	}
}
