/*
 * Offers the HEF/SAF flash sizes a chosen PIC part allows, each a whole number of pages, and keeps
 * the selected entry bound both ways to the configuration's HEFValue. AttachTo wires both
 * directions: part changes in the backing store trigger Populate, and the binder pushes or pulls
 * the selected entry's word count.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Forms;
using infinity.helpers;
using static PKCore.Common;
using System.ComponentModel;

namespace GUICore.Controls
{
    public class HEFSAFCombo : ComboBox
    {
        private struct HEFSAFEntry
        {
            public string Caption { get; set; }
            public byte Words { get; set; }
        }

        private System.ComponentModel.IContainer components = null;

        public HEFSAFCombo()
        {
            InitializeComponent();
        }

        public void Populate(WatchConfig config)
        {
            // Only PIC parts with a non-zero page size get entries, which also keeps the division
            // below from dividing by zero; any other chip empties the list.
            if (config.SelectedChip is PICChipRef pcr && pcr.part.HEFSAFPageSizeWords > 0)
            {
                // One entry per whole page: with 128 flash words and 32-word pages, n runs 1 to 4,
                // giving 32, 64, 96 and 128 words, and integer division drops a partial last page.
                DataSource =
                    Enumerable.Range(1, pcr.part.HEFSAFFlashWords / pcr.part.HEFSAFPageSizeWords )
                    .Select(n => (byte)(n * pcr.part.HEFSAFPageSizeWords))
                    .Select(b => new HEFSAFEntry { Caption = $"{b} words", Words = b })
                    .ToList();
                DisplayMember = nameof(HEFSAFEntry.Caption);
                ValueMember = nameof(HEFSAFEntry.Words);
                SelectedIndex = 0;

            }
            else DataSource = null;
        }

        public void AttachTo(WatchConfigBinder binder)
        {
            // Throttle waits until 100 ms pass without another part change, so a burst of changes
            // repopulates only once.
            Observable.FromEventPattern<DataStoreBase<WatchConfig.Key>.ChangedEventArgs>(binder.BackingStore, nameof(binder.BackingStore.Changed))
                .Where(e => e.EventArgs.Impacts().HasFlag(WatchConfig.KeyImpacts.ChosenPart))
                .Throttle(TimeSpan.FromMilliseconds(100)).ObserveOnCurrent()
                .Subscribe(_ => Populate(binder.BackingStore));

            // The pull side looks up the entry whose Words equals HEFValue; with no match,
            // FirstOrDefault yields a default entry with Words 0 and no caption.
            binder.AddBinding(
                this, nameof(SelectedIndexChanged), nameof(SelectedItem),
                () => Items.OfType<HEFSAFEntry>().Where(i => i.Words == binder.BackingStore.HEFValue).FirstOrDefault(),
                v => binder.BackingStore.HEFValue = v.Words,
                GUIBinder.EAccessibility.Pushable | GUIBinder.EAccessibility.Pullable);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
