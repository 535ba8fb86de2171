/*
 * Collects the settings for exporting a locale template (source locale, short name, display name,
 * optional culture, optional icon of at most 16x16) and passes them to
 * GUIApp.Locale.ExportTemplate. Every input change goes through EnableControls, which recomputes
 * enabled states, whether export is allowed and the icon error. The icon path is not read on each
 * keystroke: a throttled subscription created in Load waits for typing to pause, loads the preview
 * image, then revalidates. Export asks for a folder first and sets an OK result only after
 * ExportTemplate returns.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reactive.Linq;
using System.Windows.Forms;
using GUICore.Controls;
using infinity.helpers;

namespace GUICore.Forms
{
    public partial class LocaleTemplateExportForm : Form
    {
        /// <summary>
        /// Source locale for the export; starts as the default and is replaced whenever a locale is
        /// picked from the menu.
        /// </summary>
        Locale.LocaleFile copyFromLocale = Locale.LocaleFile.DefaultLocale;

        /// <summary>
        /// Built once and reused on every picker click; its LocaleSelected handler is wired in the
        /// constructor.
        /// </summary>
        readonly LocalesMenu menu = new LocalesMenu { ShowExportOption = false };

        public LocaleTemplateExportForm()
        {
            InitializeComponent();

            localisationProvider1.AttachLayout(this);
            localisationProvider1.ApplyLocale(GUIApp.Locale);

            menu.LocaleSelected += (s, e) =>
            {
                copyFromLocale = e.localeFile;
                EnableControls();
            };

            errorProvider1.SetIconPadding(IconPreviewBox, 2);
        }

        void EnableControls()
        {

            // Validation reads the preview image, not IconTextbox, so it lags a typed path until
            // the throttled loader has run.
            Image icon = IconPreviewBox.Image;

            CopyFromTextbox.Text = copyFromLocale.description;
            CopyFromIcon.Image = copyFromLocale.icon;

            CultureCombobox.Enabled = CultureCheckbox.Checked;
            IconTextbox.Enabled = IconCheckbox.Checked;
            IconBrowseButton.Enabled = IconCheckbox.Checked;

            // Export needs a non-empty short name free of colon, quote, slashes, space and dot, a
            // culture when its box is checked, and an image no larger than 16x16 when the icon box
            // is checked. For example "en-GB" passes, while "en GB" or "en.GB" disables the
            // button; the display name is not checked.
            TheExportButton.Enabled =
                ShortNameTextbox.Text.IsNotEmpty() &&
                !ShortNameTextbox.Text.ContainsAny(StringComparison.InvariantCulture, ":", "\"", "/", "\\", " ", ".") &&
                (!CultureCheckbox.Checked || CultureCombobox.Text.IsNotEmpty()) &&
                (!IconCheckbox.Checked || icon != null && icon.Width <= 16 && icon.Height <= 16);

            // The error shows only with the icon box checked: no image gives one message, a 32x16
            // image the too-large one, and null clears it.
            errorProvider1.SetError(IconPreviewBox, !IconCheckbox.Checked ? null :
                icon == null ? Locale.AwkwardStrings.IconMustBeSpecified.GetLocalised() :
                icon.Width > 16 || icon.Height > 16 ? Locale.AwkwardStrings.IconTooLarge.GetLocalised() :
                null);

        }

        private void LocaleTemplateExportForm_Load(object sender, EventArgs e)
        {

            // SelectedItem is therefore a CultureInfo, which the export click casts it back to.
            CultureCombobox.DataSource = System.Globalization.CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures);
            CultureCombobox.DisplayMember = "Name";

            // Throttle emits only after the text has stayed unchanged for one second, so typing a
            // path loads the file once rather than per keystroke.
            Observable.FromEventPattern(IconTextbox, "TextChanged").Throttle(TimeSpan.FromSeconds(1)).ObserveOnCurrent().Subscribe(_ =>
                {
                    IconPreviewBox.Image = TryLoadImage(IconTextbox.Text);
                    EnableControls();
                });

            // Sets the initial enabled states and button state before any input arrives.
            EnableControls();

        }

        Image TryLoadImage(string filename)
        {
            try
            {
                // An empty or missing path, or any exception while loading, gives null, which
                // EnableControls treats as no icon.
                if (filename.IsNotEmpty() && File.Exists(filename))
                {
                    return Image.FromFile(filename);
                }
            }
            catch { }
            return null;
        }

        private void TheExportButton_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog
            {
                ShowNewFolderButton = true,
                Description = "Export where?",
                SelectedPath = Locale.LocaleDir
            })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                // The culture and the icon are passed as null when their checkboxes are clear.
                GUIApp.Locale.ExportTemplate(Owner, dialog.SelectedPath, copyFromLocale, ShortNameTextbox.Text, DisplayNameTextbox.Text, CultureCheckbox.Checked ? (CultureInfo)CultureCombobox.SelectedItem : null, IconCheckbox.Checked ? IconPreviewBox.Image : null);

                // Reached only after the export call returns; cancelling the folder picker leaves
                // the form open.
                DialogResult = DialogResult.OK;
            }
        }

        private void ShortName_TextChanged(object sender, EventArgs e)
        {
            EnableControls();
        }

        private void DisplayName_TextChanged(object sender, EventArgs e)
        {
            EnableControls();
        }

        private void CultureCombobox_SelectedIndexChanged(object sender, EventArgs e)
        {
            EnableControls();
        }

        private void IconCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            EnableControls();
        }

        private void CultureCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            EnableControls();
        }

        private void LocalePickerButton_Click(object sender, EventArgs e)
        {
            // Drops the menu below-left from the button's bottom-right corner.
            menu.Show(LocalePickerButton, new Point(LocalePickerButton.Width, LocalePickerButton.Height), ToolStripDropDownDirection.BelowLeft);
        }

        private void IconBrowseButton_Click(object sender, EventArgs e)
        {
            using(OpenFileDialog dialog = new OpenFileDialog
            {
                FileName = IconTextbox.Text,
                CheckFileExists = true,
                Filter = "PNG images (*.png)|*.png|All files (*.*)|*.*",
                FilterIndex = 1,
                Title = "Locate a suitable 16x16 png..."
            })
            {
                if(dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // This raises TextChanged, so the preview loads through the throttled
                    // subscription about a second later.
                    IconTextbox.Text = dialog.FileName;
                }
            }
        }
    }
}
