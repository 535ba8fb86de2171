/*
 * Polls a file's last-write time on a Windows Forms timer and raises FileChanged when that time
 * moves forward. The first tick that finds the file only records a baseline, so an event needs a
 * later, newer write. Ticks run on the thread that runs the message loop.
 */
using System;
using System.Windows.Forms;

namespace GUICore
{
    public partial class FileWatchTimer : System.ComponentModel.Component
    {
        private readonly Timer timer = new Timer();
        private DateTime? lastWriteTime = null;
        public string Filename = null;

        public class FileChangedEventArgs : EventArgs
        {
            private readonly string filename;
            public FileChangedEventArgs(string filename) => this.filename = filename;
            public string Filename => this.filename;
        }
        
        public event EventHandler<FileChangedEventArgs> FileChanged;

        public FileWatchTimer()
        {
            InitializeComponent();
            // Disposing the component disposes the timer, which stops its ticks.
            components.Add(timer);

            timer.Tick += (sender, e) =>
            {
                // A missing file is skipped without touching the baseline, so a file that is
                // deleted and then recreated is compared with the old time.
                if (!System.IO.File.Exists(Filename)) return;
                
                var curWriteTime = System.IO.File.GetLastWriteTime(Filename);
                if (!lastWriteTime.HasValue)
                {
                    lastWriteTime = curWriteTime;
                    return;
                }

                // A time that is equal or earlier is ignored: with a baseline of 10:00:00, a tick
                // reading 10:00:05 raises the event and stores the new time, and a second tick
                // reading 10:00:05 does nothing.
                if (lastWriteTime.GetValueOrDefault() >= curWriteTime)
                    return;

                lastWriteTime = curWriteTime;
                
                FileChanged?.Invoke(this, new FileChangedEventArgs(Filename));
            };
        }

        public void Start() => timer.Start();

        public void Stop() => timer.Stop();

        public bool Enabled
        {
            get => timer.Enabled;
            set => timer.Enabled = value;
        }

        public int Interval
        {
            get => timer.Interval;
            set => timer.Interval = value;
        }
    }
}
