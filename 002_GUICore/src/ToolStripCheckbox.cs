/*
 * A tool strip button that shows its check state as one of three resource images. The image is set
 * at construction and again on each CheckStateChanged. Image has a private setter and is hidden
 * from designer serialisation, so neither outside code nor saved designer state can replace it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace GUICore
{
    [ToolboxItem(true)]
    public class ToolStripCheckbox : ToolStripButton
    {
        private IContainer components;

        public ToolStripCheckbox()
        {
            InitializeComponent();
            UpdateImage();
        }
        public ToolStripCheckbox(IContainer container)
        {
            // A null container throws here, before any image is set.
            container.Add(this);

            InitializeComponent();
            UpdateImage();
        }
        void UpdateImage()
        {
            // Every CheckState value has a case, so the image always matches the state.
            switch (CheckState)
            {
                case CheckState.Checked:
                    this.Image = Properties.Resources.retro_checked;
                    break;
                case CheckState.Unchecked:
                    this.Image = Properties.Resources.retro_unchecked;
                    break;
                case CheckState.Indeterminate:
                    this.Image = Properties.Resources.Indeterminate;
                    break;
            }
        }
        private void ToolStripCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            UpdateImage();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new System.Drawing.Image Image { get => base.Image; private set => base.Image = value; }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.CheckStateChanged += new EventHandler(this.ToolStripCheckbox_CheckedChanged);
        }
    }
}
