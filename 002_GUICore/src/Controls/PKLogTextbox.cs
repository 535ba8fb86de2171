using infinity.helpers.Logging;
using infinity.helpers;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace GUICore.Controls
{
    public class PKLogTextbox : TextBox
    {
        private IDisposable attachedLogItem;

        private System.ComponentModel.IContainer components = null;

        public PKLogTextbox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any earlier attachment is disposed first, so calling this again does not send each
        /// message twice.
        /// </summary>
        public void AttachTo(Logger log, bool autoCleanLog, bool clearLogOnRun, int maxLogLines)
        {
            attachedLogItem?.Dispose();
            var runEnded = false;

            attachedLogItem = log.AttachOutput((s, l) =>
            {
                // Output that arrives before the window handle exists is dropped, because Invoke
                // needs a handle.
                if (IsHandleCreated)
                {
                    // Invoke blocks the logging thread until the text is appended on the UI
                    // thread.
                    this.Invoke(() =>
                   {
                       if (autoCleanLog)
                       {
                           // With 100 as the limit, the last 99 lines split on "\n" (and the
                           // empty piece after the final one) are kept before the new text is
                           // appended.
                           if (maxLogLines > 0)
                               Text = Text.Split("\n").TakeLast(maxLogLines).Join("\n");
                           // With clearLogOnRun, a run's separator is not shown itself; the
                           // log keeps that run's output until the next run writes to it.
                           if (clearLogOnRun && l == ELogLevel.Separator)
                           {
                               runEnded = true;
                               return;
                           }
                           else if (runEnded)
                           {
                               runEnded = false;
                               Clear();
                           }
                       }

                       AppendText(s);
                   });
                }
            }, ELogLevel.Important, ELogLevel.Error, ELogLevel.Warn,
            ELogLevel.Content, ELogLevel.Info, ELogLevel.Separator);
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
            SuspendLayout();
            // 
            // PKLogTextbox
            // 
            Dock = DockStyle.Fill;
            Multiline = true;
            ReadOnly = true;
            ScrollBars = ScrollBars.Vertical;
            ResumeLayout(false);

        }
        #endregion
    }
}
