/*
 * A read-only log view that mirrors its text in a list of StringBuilder lines, so whole lines can
 * later be trimmed from the start. Appending updates the list and the text box together, and Clear
 * empties both.
 */
using infinity.helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace GUICore.Controls
{
    public class LogTextbox : UserControl
    {
        public bool AutoScrollWhenAppended { get; set; } = true;

        private readonly List<StringBuilder> lines = new();

        public LogTextbox()
        {
            InitializeComponent();
        }

        public void SetText(string text)
        {
            Clear();
            Append(text);
        }
        public void SetText(IEnumerable<string> text)
        {
            Clear();
            Append(text);
        }

        public void Clear()
        {
            lines.Clear();
            textBox1.Clear();
        }

        public void Append(string text)
        {
            if (text == null) return;
            // Empty pieces are dropped, so an empty string appends nothing, though the caret still
            // moves to the end.
            Append(text.SplitKeepingDelimiters(Environment.NewLine).Where(l => l.Length > 0));
        }

        public void Append(IEnumerable<string> strings)
        {
            if (strings == null) return;

            foreach (var str in strings)
            {
                lines.FirstOrAdd();
                // A piece ending in Environment.NewLine is followed by an empty entry, so the next
                // piece starts a new line: after "ab" and then "c" plus a newline, a following "d"
                // gets its own entry.
                if (lines.Last().ToString().EndsWith(Environment.NewLine)) lines.Add(new StringBuilder(str));
                else lines.Last().Append(str);

                if (str.EndsWith(Environment.NewLine)) lines.Add(new StringBuilder(""));

                textBox1.AppendText(str);
            }

            // The caret moves to the end after each append, so ScrollToCaret, when enabled, shows
            // the latest text.
            textBox1.SelectionStart = textBox1.TextLength;

            if (AutoScrollWhenAppended) textBox1.ScrollToCaret();
        }

        public void TrimStartLines(int count)
        {
            // count is in entries, which can include a partial or empty last line, and more than
            // the list holds makes RemoveRange throw; the text box is then rebuilt from the rest.
            lines.RemoveRange(0, count);

            textBox1.Text = lines.Select(l => l.ToString()).Join("");

        }

        private System.ComponentModel.IContainer components = null;
        private TextBox textBox1;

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
            textBox1 = new TextBox();
            SuspendLayout();
            // 
            // textBox1
            // 
            textBox1.Dock = DockStyle.Fill;
            textBox1.Location = new Point(0, 0);
            textBox1.Multiline = true;
            textBox1.Name = "textBox1";
            textBox1.ReadOnly = true;
            textBox1.ScrollBars = ScrollBars.Both;
            textBox1.Size = new Size(153, 127);
            textBox1.TabIndex = 0;
            // 
            // LogTextbox
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(textBox1);
            Name = "LogTextbox";
            Size = new Size(153, 127);
            ResumeLayout(false);
            PerformLayout();

        }
        #endregion
    }
}
