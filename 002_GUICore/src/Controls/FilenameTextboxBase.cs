using System.ComponentModel;
using System.Windows.Forms;
using GUICore.Properties;

namespace GUICore.Controls
{
	/// <summary>
	/// A text box with a browse button beside it. Text is the box's text, and TextChanged is raised
	/// whenever it changes. Derived classes handle BrowseButton.Click.
	/// </summary>
	[ToolboxItem(false)]
	public class FilenameTextboxBase : UserControl
	{
		protected readonly TextBox FilenameBox;
		protected readonly HoverButton BrowseButton;
		private readonly TableLayoutPanel table;

		public FilenameTextboxBase()
		{
			FilenameBox = new TextBox
			{
				Anchor = AnchorStyles.Left | AnchorStyles.Right,
				AutoCompleteMode = AutoCompleteMode.SuggestAppend,
				AutoCompleteSource = AutoCompleteSource.FileSystem,
				Margin = new Padding(0),
				TabIndex = 0
			};
			BrowseButton = new HoverButton
			{
				Dock = DockStyle.Fill,
				Image = Resources.ellipses,
				Margin = new Padding(2, 0, 0, 0),
				Size = new System.Drawing.Size(24, 20),
				Style = HoverButtonController.EStyle.Raised,
				TabStop = false
			};
			table = new TableLayoutPanel
			{
				AutoSize = true,
				ColumnCount = 2,
				RowCount = 1,
				Dock = DockStyle.Top
			};
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			table.ColumnStyles.Add(new ColumnStyle());
			table.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			table.Controls.Add(FilenameBox, 0, 0);
			table.Controls.Add(BrowseButton, 1, 0);
			Controls.Add(table);

			FilenameBox.SizeChanged += (s, e) => SizeSelf();
			FilenameBox.TextChanged += (s, e) => OnTextChanged(e);
			SizeSelf();
		}

		private void SizeSelf()
		{
			// The height follows the text box, and the button matches it.
			Height = FilenameBox.Bounds.Inflate(FilenameBox.Margin).Height + Padding.Vertical;
			BrowseButton.Height = FilenameBox.Height;
		}

		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public override string Text
		{
			get => FilenameBox.Text;
			set => FilenameBox.Text = value;
		}
	}
}
