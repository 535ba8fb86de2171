/*
 * Shows GUICore's row lists, title strips, status bar items, log views, file pickers, tabs,
 * splitter and icon panel on real forms. It drives them through their protected event handlers,
 * called by name with Call, and reads their private fields with Field. TestRow and TestDef are a
 * minimal row and its serialisable definition; RowsPanelManager numbers, colours, selects and lays
 * out these rows and round-trips them through a project file. Snap paints a control or tool strip
 * item to a bitmap, both to make it lay itself out and to check pixels. Timers ticking inside
 * modal loops answer the dialogs a click opens, and Pump waits on background work within a time
 * limit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using GUICore;
using GUICore.Controls;
using GUICore.Forms;
using infinity.helpers;
using infinity.helpers.Logging;
using Xunit;
using static Tests.Ui;

namespace Tests
{
    /// <summary>
    /// GUICore's rows, status bar, logs, file pickers, tabs and widget kit, each shown under Xvfb.
    /// </summary>
    public class GUIKitTests
    {
        // A row and its definition as a GUI program would write them.
        [DataContract]
        public class TestDef : IRowExportDefinition
        {
            /// <summary>
            /// The only member written to the project file, so a row's title text is what survives
            /// an export and import.
            /// </summary>
            [DataMember] public string Name { get; set; }
        }

        /// <summary>
        /// A definition of another kind, used to show that a project file of foreign rows is
        /// refused.
        /// </summary>
        [DataContract]
        public class OtherDef : IRowExportDefinition { }

        public class TestRow : UserControl, IRowControl, IColouredRowControl, INumberedRowControl, ISelectableRowControl
        {
            /// <summary>
            /// Docked left inside the row; a mouse press on it is how the row gets selected.
            /// </summary>
            public readonly ProgRowTitle title = new ProgRowTitle { Dock = DockStyle.Left };
            public int number;
            bool selected;
            public event EventHandler RowSelected, RowDeselected;

            public TestRow()
            {
                Height = 60;
                Controls.Add(title);
                // Selection starts from a press on the title, which raises RowSelected for the
                // manager to act on.
                title.MouseDown += (s, e) => RowSelected?.Invoke(this, e);
            }

            public IRowExportDefinition Definition
            {
                // Builds a new definition from the title on every read, so a definition taken for
                // export does not change with the row afterwards.
                get => new TestDef { Name = title.Text };
                set => title.Text = ((TestDef)value).Name;
            }

            public void SetColour(Color colour) => title.SetColour(colour);
            /// <summary>
            /// Write-only: the manager gives each row its position, kept in number for the test to
            /// read.
            /// </summary>
            public int Number { set => number = value; }
            public bool Selected
            {
                get => selected;
                set
                {
                    // Raises an event only on a real change, so setting the same value twice
                    // reports once.
                    if (selected == value) return;
                    selected = value;
                    (value ? RowSelected : RowDeselected)?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Binds the generic manager to these row and definition types.
        /// </summary>
        class TestRows : RowsPanelManager<TestRow, TestDef>
        {
            public TestRows(ScrollableRowsContainer container) : base(container) { }
        }

        static Form ShowForm(params Control[] controls)
        {
            var form = new Form { ShowInTaskbar = false, ClientSize = new Size(400, 300) };
            form.Controls.AddRange(controls);
            form.Show();
            Application.DoEvents();
            return form;
        }

        static void Click(Control c, Point p)
        {
            // A press and a release at the same point, through the protected handlers, make a left
            // click.
            Call(c, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
            Call(c, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
        }

        /// <summary>A tool strip item's own painting, on a bitmap of its size.</summary>
        static Bitmap Snap(ToolStripItem item)
        {
            var bmp = new Bitmap(item.Width, item.Height);
            using (var g = Graphics.FromImage(bmp))
                Call(item, "OnPaint", new PaintEventArgs(g, new Rectangle(Point.Empty, item.Size)));
            return bmp;
        }

        /// <summary>
        /// Painting also lays a control out, which is why some tests snap and dispose at once.
        /// </summary>
        static Bitmap Snap(Control c)
        {
            var bmp = new Bitmap(c.Width, c.Height);
            c.DrawToBitmap(bmp, new Rectangle(Point.Empty, c.Size));
            return bmp;
        }

        [Fact]
        public void GangedRowsAddMoveDeleteSelectAndRoundTripThroughAProjectFile()
        {
            var container = new ScrollableRowsContainer { Dock = DockStyle.Fill };
            var rows = new TestRows(container);
            int added = 0, deleted = 0;
            // Counts rows, not events, since one event can carry several rows.
            rows.RowsAdded += (s, e) => added += e.controls.Length;
            rows.RowsDeleted += (s, e) => deleted += e.controls.Length;

            using (var form = ShowForm(container))
            {
                foreach (var name in new[] { "A", "B", "C" })
                    rows.AddRow().Definition = new TestDef { Name = name };
                Application.DoEvents();
                string Names() => string.Join("", rows.Rows.Select(r => r.title.Text));

                Assert.Equal(3, added);
                var r = rows.Rows.ToArray();
                // Rows are numbered from 1 in the order they were added.
                Assert.Equal(new[] { 1, 2, 3 }, r.Select(x => x.number));
                Assert.True(r[0].Top < r[1].Top && r[1].Top < r[2].Top);
                // Consecutive rows are 2 + 5 = 7 pixels apart: a row ending at 65 is followed by
                // one starting at 72.
                Assert.Equal(r[0].Bottom + 2 + 5, r[1].Top);
                // The panel ends the same 7 pixels below its last row.
                Assert.Equal(r[2].Bottom + 5 + 2, container.rowsPanel.Height);   // the panel grows to its rows
                // The second row, numbered 2, takes entry 2 of the colour list.
                Assert.Equal(RowsPanelManager.colours[2], r[1].title.Colour);

                // Inserting at a position reports that row, not the last one.
                TestRow inserted = null;
                rows.RowsAdded += (s, e) => inserted = e.controls[0];
                // Inserted at the top, shifting the others; it is deleted again at once, so later
                // assertions see only A, B and C.
                var x0 = rows.AddRow(position: 0);
                Assert.Same(x0, inserted);
                rows.DeleteRow(x0);

                // Moving C up swaps it with B in both order and numbering, so C becomes number 2.
                rows.MoveRowUp(r[2]);
                Application.DoEvents();
                Assert.Equal("ACB", Names());
                Assert.True(r[2].Top < r[1].Top);
                Assert.Equal(2, r[2].number);
                // Moves past either end are ignored without error.
                rows.MoveRowDown(r[1]);   // already last
                rows.MoveRowUp(r[0]);     // already first
                Assert.Equal("ACB", Names());

                // An unchecked title greys its background.
                r[1].title.Checked = false;
                Assert.Equal(Color.LightGray, r[1].title.BackColor);

                // Selecting a row, another, then clicking empty space.
                var selections = new List<TestRow>();
                rows.SelectedRowChanged += (s, e) => selections.Add(e.Value);
                // A press on a title selects its row; y 30 lies within the 60-high row.
                Call(r[0].title, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 30, 0));
                Call(r[1].title, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 30, 0));
                Assert.Same(r[1], rows.SelectedRow);
                Assert.True(r[1].Selected);
                // A press on the empty panel clears the selection and reports null.
                Call(container.rowsPanel, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
                Assert.Null(rows.SelectedRow);
                Assert.False(r[1].Selected);
                // Each change is reported once: r0, then r1, then null when cleared.
                Assert.Equal(new[] { r[0], r[1], null }, selections);

                var file = Path.GetTempFileName();
                try
                {
                    // Exported while the order is A, C, B, so the import can be checked against
                    // it.
                    rows.ExportRows(file);
                    Call(r[0].title, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 30, 0));
                    // r[0] is selected again first, so deleting it reports r0 and then null.
                    rows.DeleteRow(r[0]);   // the selection goes with its row
                    Assert.Null(rows.SelectedRow);
                    Assert.Equal(new[] { r[0], r[1], null, r[0], null }, selections);
                    Assert.Equal("CB", Names());
                    rows.DeleteAllRows();
                    Assert.Empty(rows.Rows);
                    // One for the inserted row, one for A and two for the rest.
                    Assert.Equal(1 + 1 + 2, deleted);

                    // Import adds the rows back in the exported order, renumbered from 1.
                    Assert.True(rows.ImportRows(file));
                    Application.DoEvents();
                    Assert.Equal("ACB", Names());
                    Assert.Equal(new[] { 1, 2, 3 }, rows.Rows.Select(x => x.number));
                    // An empty list is rejected and leaves the current rows as they are.
                    Assert.False(rows.ImportRows(new IRowExportDefinition[0]));
                    Assert.Equal(3, rows.Rows.Count());

                    // Rows past the bottom: the list scrolls the add row into view.
                    form.ClientSize = new Size(400, 150);
                    rows.AddRow();
                    var outer = Field<Panel>(container, "outerPanel");
                    var addRow = Field<Panel>(container, "addRowButtonPanel");
                    // Both rectangles are compared in the outer panel's coordinates, mapped
                    // through the screen.
                    Assert.True(outer.ClientRectangle.Contains(outer.RectangleToClient(addRow.RectangleToScreen(addRow.ClientRectangle))));

                    // A file holding rows of another kind is not read as these rows' project.
                    using (var stream = new MemoryStream())
                    {
                        GUICore.Helpers.ExportProject(stream, new List<IRowExportDefinition> { new OtherDef() });
                        stream.Position = 0;
                        // TestDef is the only known type given, so the OtherDef in the stream
                        // cannot be read and the deserialiser throws.
                        Assert.Throws<SerializationException>(() => GUICore.Helpers.DataContractDeserialiser<List<IRowExportDefinition>>(stream, typeof(TestDef)));
                    }
                }
                finally { File.Delete(file); }
            }
        }

        [Fact]
        public void ProgRowTitleButtonsLockAndStatusColours()
        {
            var title = new ProgRowTitle { Text = "1", Height = 120 };
            int closed = 0, config = 0, log = 0, changed = 0;
            title.CloseClicked += delegate { closed++; };
            title.ConfigClicked += delegate { config++; };
            title.LogButtonClicked += delegate { log++; };
            title.CheckedChanged += delegate { changed++; };

            using (var form = ShowForm(title))
            {
                Snap(title).Dispose();   // paint lays out the items
                // Centre of an item's private Bounds, in the title's coordinates.
                Point At(ProgRowTitle.PRTKey k)
                {
                    var b = (Rectangle)typeof(ProgRowTitle.TitleItem).GetProperty("Bounds", Private).GetValue(title[k]);
                    return new Point(b.X + b.Width / 2, b.Y + b.Height / 2);
                }
                // Moves over the item before clicking, as a real mouse would, so any hover state
                // is set first.
                void Press(ProgRowTitle.PRTKey k)
                {
                    Call(title, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, At(k).X, At(k).Y, 0));
                    Click(title, At(k));
                }

                Press(ProgRowTitle.PRTKey.Close);
                Press(ProgRowTitle.PRTKey.Config);
                Press(ProgRowTitle.PRTKey.Log);
                // Toggles the checkbox once; Checked then ends false, so the title starts checked.
                Press(ProgRowTitle.PRTKey.Checkbox);
                // Pressed on the title, released over a button: no click.
                var close = At(ProgRowTitle.PRTKey.Close);
                // Pressed halfway between Close and Log, on the title itself.
                Call(title, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, close.X, (close.Y + At(ProgRowTitle.PRTKey.Log).Y) / 2, 0));
                Call(title, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, close.X, close.Y, 0));
                Call(title, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, close.X, close.Y, 0));
                // Each button counted once; the drag onto Close added nothing.
                Assert.Equal((1, 1, 1, 1), (closed, config, log, changed));
                Assert.False(title.Checked);
                Assert.Equal(Color.LightGray, title.BackColor);

                title.Locked = true;
                Assert.False(title[ProgRowTitle.PRTKey.Close].Visible);
                Assert.True(title[ProgRowTitle.PRTKey.Lock].Visible);
                title.Locked = false;   // closable by default: the close button returns
                Assert.True(title[ProgRowTitle.PRTKey.Close].Visible);
            }

            // The older title strip: move buttons and the log button each raise their own event.
            var title0 = new ProgRowTitle0 { Text = "2", ShowUpDownButtons = true };
            var raised = new List<string>();
            // Subscribes to all five events by name, so the list also shows Add and Close were not
            // raised by the three buttons clicked.
            foreach (var ev in new[] { "MoveUpClicked", "MoveDownClicked", "LogButtonClicked", "AddClicked", "CloseClicked" })
                typeof(ProgRowTitle0).GetEvent(ev).AddEventHandler(title0, new EventHandler((s, e) => raised.Add(ev)));
            var drags = 0;
            title0.DragStarted += delegate { drags++; };
            using (var form = ShowForm(title0))
            {
                foreach (var button in new[] { "MoveUpButton", "MoveDownButton", "btnLog" })
                    Call(Field<object>(title0, button), "OnClick", EventArgs.Empty);
                title0.Locked = true;   // the padlock takes no close click
                Assert.False(Field<HoverButton>(title0, "btnClose").Enabled);
                title0.Locked = false;
                // One drag, however far the mouse moves while held.
                foreach (var (handler, x) in new[] { ("MouseDown", 0), ("MouseMove", 20), ("MouseMove", 30) })
                    Call(title0, "TableLayoutPanel1_" + handler, title0, new MouseEventArgs(MouseButtons.Left, 1, x, 0, 0));
                Assert.Equal(1, drags);
            }
            Assert.Equal(new[] { "MoveUpClicked", "MoveDownClicked", "LogButtonClicked" }, raised);

            // Each operation status maps to a colour, a dot style and a localised name.
            Assert.Equal(Color.Red, EProgOpStatus.Failed.GetColour());
            Assert.Equal(Color.DarkGreen, EProgOpStatus.Running.GetColour());
            Assert.Equal(Color.FromArgb(unchecked((int)0xFF5AD75A)), EProgOpStatus.Success.GetDotStyle().colour);
            Assert.True(EProgOpStatus.Ready.GetDotStyle().filled);
            Assert.False(EProgOpStatus.Disabled.GetDotStyle().filled);
            Assert.Equal("Not Ready", EProgOpStatus.NotReady.GetLocalised());
        }

        [Fact]
        public void ColourFaderFadesAndACancelStopsTheFade()
        {
            var label = new FadingToolStripStatusLabel { Text = "Ready", ForeColor = Color.Black };
            var strip = new StatusStrip();
            strip.Items.Add(label);
            using (var form = ShowForm(strip))
            {
                SynchronizationContext.SetSynchronizationContext(new PumpedContext());
                // Awaited by pumping, since the fade's steps are posted to the pumped context set
                // above.
                var fade = label.FadeColourAsync(Color.FromArgb(255, 200, 0, 0), 0, 4, 200);
                Assert.True(Pump(() => fade.IsCompleted, 3000));
                Assert.Equal(Color.FromArgb(255, 200, 0, 0), label.ForeColor);

                // A long fade is started, then a direct colour is set while it runs.
                fade = label.FadeColourAsync(Color.Blue, 100, 10, 2000);
                var set = label.SetColourAsync(Color.Green);
                Assert.True(Pump(() => set.IsCompleted && fade.IsCompleted, 1000));
                // Pumps 200 ms more, so any fade step still pending would have its chance to
                // overwrite the green.
                Pump(() => false, 200);
                Assert.Equal(Color.Green, label.ForeColor);
            }

            // A row title without a handle yet takes each new colour at once.
            var title = new ProgRowTitle();
            // Waiting is enough here because a title without a handle takes each colour at once.
            title.SetColour(Color.Red).Wait();
            title.SetColour(Color.Blue).Wait();
            Assert.Equal(Color.Blue, title.BackColor);
        }
            [Fact]
        public void StatusBarProgressShowsValuePendingAndBusyAndItsThreadsOutliveNoStrip()
        {
            var bar = new ColouredToolstripProgressBar { AutoSize = false, Size = new Size(200, 16), ForeColor = Color.Blue, BackColor = Color.White };
            var spinner = new ToolStripSpinner { AutoSize = false, Width = 20 };
            var strip = new UiThreadStrip { BackColor = Color.White };
            strip.Items.AddRange(new ToolStripItem[] { bar, spinner });
            var faults = new List<object>();
            // Faults on the bar's background threads would go unseen in the test, so they are
            // collected and checked at the end.
            UnhandledExceptionEventHandler onFault = (s, e) => faults.Add(e.ExceptionObject);
            AppDomain.CurrentDomain.UnhandledException += onFault;
            using (var form = ShowForm(strip))
            {
                bar.Value = 25;
                bar.PendingValue = 75;
                Application.DoEvents();
                // Pixels are sampled along the bar's middle row.
                var y = bar.Height / 2;
                using (var bmp = Snap(bar))
                {
                    // Value 25 fills about the first 50 of 200 pixels and pending 75 reaches about
                    // 150, so x 10 is filled, 60 to 139 is hatched and 190 is bare background.
                    Assert.True(bmp.GetPixel(10, y).B > 150 && bmp.GetPixel(10, y).R < 150);   // filled
                    var pending = Enumerable.Range(60, 80).Select(x => bmp.GetPixel(x, y)).ToArray();
                    Assert.Contains(pending, c => c.R < 100);       // hatch
                    Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(190, y).ToArgb());
                }
                bar.Value = 30;
                // Setting a value clears the pending one.
                Assert.Null(bar.PendingValue);

                bar.Value = 100;
                Assert.False(bar.AnimateBusy);
                // AnimateBusy is written out by the designer when true, so true is not its
                // default.
                Assert.True(System.ComponentModel.TypeDescriptor.GetProperties(typeof(ColouredToolstripProgressBar))["AnimateBusy"].ShouldSerializeValue(new ColouredToolstripProgressBar { AnimateBusy = true }));
                using (var still = Snap(bar))
                {
                    bar.AnimateBusy = true;
                    // Compares new frames with the still one until a pixel differs, within eight
                    // seconds.
                    Assert.True(Pump(() => { using (var bmp = Snap(bar)) return Enumerable.Range(0, 200).Any(x => bmp.GetPixel(x, y) != still.GetPixel(x, y)); }, 8000), "busy");
                }

                // Waits for the spinner's private rotation to change, which shows it animates by
                // itself.
                var r0 = Field<int>(spinner, "rotation");
                Assert.True(Pump(() => Field<int>(spinner, "rotation") != r0, 3000), "spin");

                // Taken off its strip, or its strip closed, the bar's threads end without a fault.
                strip.Items.Remove(bar);
                // Time for the bar's threads to notice the removal before it is added back.
                Pump(() => false, 300);
                strip.Items.Add(bar);
                Pump(() => false, 300);
            }
            Pump(() => false, 300);
            AppDomain.CurrentDomain.UnhandledException -= onFault;
            Assert.Empty(faults);
            // Every repaint of the strip must have been requested on the thread that created it.
            Assert.Equal(0, strip.offThreadInvalidations);
        }

        /// <summary>Counts the repaints asked of it from other threads than the one that made it.</summary>
        class UiThreadStrip : StatusStrip
        {
            readonly Thread uiThread = Thread.CurrentThread;
            public int offThreadInvalidations;
            protected override void OnInvalidated(InvalidateEventArgs e)
            {
                // Interlocked, since the count is raised from other threads.
                if (Thread.CurrentThread != uiThread) Interlocked.Increment(ref offThreadInvalidations);
                base.OnInvalidated(e);
            }
        }

        [Fact]
        public void RunCounterClickEditsTheCountInItsDialog()
        {
            var counter = new RunCounterToolStripItem { Value = 7 };
            var strip = new StatusStrip();
            strip.Items.AddRange(new ToolStripItem[] { new ToolStripStatusLabel("Runs:"), counter });
            using (var form = ShowForm(strip))
            {
                // 32 pixels for value 7 and, below, 41 for 1234: the expected width grows by 9 per
                // digit past three.
                Assert.Equal(3 * 9 - 1 + 6, counter.Width);
                // The click opens a modal dialog and blocks. This timer ticks inside that loop,
                // stops itself once the dialog is visible, sets the count and closes with OK.
                var timer = new System.Windows.Forms.Timer { Interval = 50, Enabled = true };
                timer.Tick += delegate
                {
                    if (Application.OpenForms.OfType<EditCounterDialog>().FirstOrDefault() is EditCounterDialog dlg && dlg.Visible)
                    {
                        timer.Stop();
                        var ud = All(dlg).OfType<NumericUpDown>().Single();
                        Assert.Equal(7, ud.Value);
                        ud.Value = 1234;
                        dlg.DialogResult = DialogResult.OK;
                    }
                };
                counter.PerformClick();
                timer.Dispose();
                Assert.Equal(1234, counter.Value);
                Assert.Equal(4 * 9 - 1 + 6, counter.Width);

                // Painted where its strip puts it: every digit inside its own bounds.
                using (var bmp = new Bitmap(100, counter.Height))
                using (var g = Graphics.FromImage(bmp))
                {
                    // Shifts the origin 50 pixels right, as a strip does for an item away from its
                    // left edge; no pixel in the first 50 columns may be painted.
                    g.TranslateTransform(50, 0);
                    Call(counter, "OnPaint", new PaintEventArgs(g, new Rectangle(Point.Empty, counter.Size)));
                    Assert.All(Enumerable.Range(0, 50), x => Assert.Equal(0, bmp.GetPixel(x, counter.Height / 2).A));
                }
            }
        }

        /// <summary>
        /// Depth first: each control comes before its own children.
        /// </summary>
        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        [Fact]
        public void PKLogTextboxFollowsItsLoggerWithLineLimitAndClearOnRun()
        {
            var log = new Logger();
            var limited = new PKLogTextbox();
            var cleared = new PKLogTextbox();
            var both = new PKLogTextbox();
            // Attached before the form exists with a three-line limit and clearing off, so the
            // line written next arrives before its handle does.
            limited.AttachTo(log, true, false, 3);
            log.InfoLn("before the handle");
            using (var form = ShowForm(limited, cleared, both))
            {
                both.AttachTo(log, true, true, 3);
                cleared.AttachTo(log, true, true, 0);
                // Attaching the same logger again must not add a second subscription.
                cleared.AttachTo(log, true, true, 0);   // again: no doubled lines
                for (int i = 1; i <= 5; i++) log.InfoLn("line {0}", i);
                string[] Lines(TextBox t) => t.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                // Only the last three lines are kept, so "before the handle" and the first two are
                // gone.
                Assert.Equal(new[] { "line 3", "line 4", "line 5" }, Lines(limited));
                // A limit of zero keeps all five lines.
                Assert.Equal(5, Lines(cleared).Length);

                log.SeparatorLn("---");
                // A separator marks a new run but clears nothing until the next line is written.
                Assert.Equal(5, Lines(cleared).Length);   // the last run stays until the next writes
                log.InfoLn("run 2");
                Assert.Equal(new[] { "run 2" }, Lines(cleared));
                Assert.Equal(new[] { "run 2" }, Lines(both));   // a line limit keeps clear-on-run
                log.ProgressLn("not shown");
                // Progress lines are not shown in the textbox.
                Assert.DoesNotContain("not shown", cleared.Text);
            }
        }

        [Fact]
        public void LogTextboxTrimsWholeLinesAndLogStringCollectionCapsItsLines()
        {
            var box = new LogTextbox();
            using (var form = ShowForm(box))
            {
                var nl = Environment.NewLine;
                box.Append("one" + nl + "two" + nl);
                box.Append("thr");
                box.Append("ee" + nl + "four" + nl);
                // Lines are counted after the pieces join: "thr" and "ee" make one line, so
                // removing two leaves "three" and "four".
                box.TrimStartLines(2);
                // The text is held by the control's first child textbox.
                var text = (TextBox)box.Controls[0];
                Assert.Equal("three" + nl + "four" + nl, text.Text);
                box.SetText("only");
                Assert.Equal("only", text.Text);
            }

            var lines = new LogStringCollection();
            int trimmed = 0, appended = 0;
            lines.ContentTrimmed += (s, e) => trimmed += e.lineCount;
            lines.ContentAppended += (s, e) => appended++;
            var n = Environment.NewLine;
            lines.Append("a" + n + "b" + n + "c");
            // The leading newline ends "c", so four whole lines are held, each with its line
            // break.
            lines.Append(n + "d" + n);
            Assert.Equal(new[] { "a" + n, "b" + n, "c" + n, "d" + n }, lines.Content);
            // Lowering the limit trims the oldest lines at once; two are removed.
            lines.MaxLines = 2;
            Assert.Equal(new[] { "c" + n, "d" + n }, lines.Content);
            // Two appends and two trimmed lines.
            Assert.Equal((2, 2), (trimmed, appended));
        }
            public class PickerSettings
        {
            /// <summary>
            /// Empty defaults, so the bindings never start from null.
            /// </summary>
            public string HexFile { get; set; } = "";
            public string Folder { get; set; } = "";
            public string Sound { get; set; } = "";
        }

        /// <summary>Closes the next modal dialog of type T the way a user would, after act.</summary>
        static System.Windows.Forms.Timer OnDialog<T>(Action<T> act) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50, Enabled = true };
            timer.Tick += delegate
            {
                // Only a visible modal form counts; the timer stops before acting, so it acts
                // once.
                if (Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f.Modal) is T dlg) { timer.Stop(); act(dlg); }
            };
            return timer;
        }

        [Fact]
        public void FilePickersBrowseAndBindTheirTextThroughGUIBinder()
        {
            var file = new FilenameTextbox { Top = 0, Width = 300 };
            var folder = new FolderTextbox { Top = 40, Width = 300 };
            var sound = new SoundFilenameTextbox { Top = 80, Width = 300 };
            var settings = new PickerSettings { HexFile = "/tmp/a.hex" };
            var binder = GUIBinder.Create(settings);
            binder.AddBinding(file, nameof(PickerSettings.HexFile));
            binder.AddBinding(folder, nameof(PickerSettings.Folder));
            // The sound picker is bound by naming its change event, the property it reads and the
            // settings property.
            binder.AddBinding<string, string>(sound, "TextChanged", "Text", nameof(PickerSettings.Sound));
            var wav = Path.Combine(Path.GetTempPath(), "gui-kit-test.wav");
            File.WriteAllBytes(wav, new byte[44]);
            try
            {
                using (var form = ShowForm(file, folder, sound))
                {
                    // Pull copies the settings into the controls.
                    binder.Pull();
                    Assert.Equal("/tmp/a.hex", file.Text);
                    file.Text = "/tmp/b.hex";
                    folder.Text = "/tmp";
                    sound.Text = wav;
                    // Each edit is written back to the settings at once.
                    Assert.Equal(("/tmp/b.hex", "/tmp", wav), (settings.HexFile, settings.Folder, settings.Sound));
                    // The 44-byte file exists, so both browse and play are enabled; a missing file
                    // leaves only one.
                    Assert.True(All(sound).OfType<HoverButton>().Count(b => b.Enabled) == 2);   // browse and play
                    sound.Text = "/tmp/none.wav";
                    Assert.Single(All(sound).OfType<HoverButton>(), b => b.Enabled);

                    // Browse: a cancelled dialog leaves the box as it was.
                    var browse = All(file).OfType<HoverButton>().Single();
                    // Any modal form counts, so whatever browse dialog opens is cancelled.
                    using (OnDialog<Form>(d => d.DialogResult = DialogResult.Cancel))
                        Call(browse, "OnClick", EventArgs.Empty);
                    Assert.Equal("/tmp/b.hex", file.Text);
                }
            }
            finally { File.Delete(wav); }
        }

        class MnemonicTabs : MnemonicTabControl
        {
            /// <summary>
            /// Exposes the protected mnemonic handling, which returns whether a page took the key.
            /// </summary>
            public bool Press(char c) => ProcessMnemonic(c);
        }

        [Fact]
        public void TabsSelectByClickMnemonicAndCheckedButton()
        {
            var bar = new TabBarControl { Width = 300, Height = 30 };
            bar.AddTabs("One", "Two", "Three");
            var changes = 0;
            bar.SelectedIndexChanged += delegate { changes++; };
            var tabs = new MnemonicTabs { Top = 40, Size = new Size(300, 100) };
            tabs.TabPages.Add("&Alpha");
            tabs.TabPages.Add("&Beta");
            tabs.TabPages[1].Enabled = false;

            using (var form = ShowForm(bar, tabs))
            {
                // Painting lays out the tabs, so their bounds exist before the clicks.
                Snap(bar).Dispose();
                Snap(tabs).Dispose();
                // The second tab's bounds come from the bar's private list.
                var second = Field<Rectangle>(Field<System.Collections.IList>(bar, "tabs")[1], "bounds");
                Click(bar, new Point(second.X + 2, second.Y + 2));
                Assert.Equal(1, bar.SelectedIndex);
                // The expected result of a click right of the tabs is the first tab.
                Click(bar, new Point(bar.Width - 2, 2));
                Assert.Equal(0, bar.SelectedIndex);
                Assert.Equal(2, changes);
                // An out-of-range index is clamped to the last tab, 2.
                bar.SelectedIndex = 9;
                Assert.Equal(2, bar.SelectedIndex);

                // 'b' selects the &Beta page even though it is disabled; 'z' matches no page.
                Assert.True(tabs.Press('b'));
                Assert.Equal(1, tabs.SelectedIndex);
                Assert.False(tabs.Press('z'));
            }

            var button = new ToolstripTabButton { CheckOnClick = true, ActiveColour = Color.Gold };
            var strip = new GUICore.ToolStrip { Renderer = new TabControlToolstripRenderer() };
            strip.Items.Add(button);
            var became = 0;
            button.BecameChecked += delegate { became++; };
            using (var form = ShowForm(strip))
            {
                // Two clicks check and then uncheck; BecameChecked is raised only for the first.
                button.PerformClick();
                button.PerformClick();
                Snap(strip).Dispose();
                Assert.Equal(1, became);
            }
        }

        class Splitter : CollapsableSplitter
        {
            public void ClickAt(Point p)
            {
                // The pointer moves in first so the splitter knows where it is, then comes the
                // full press, release and click sequence.
                var press = new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
                OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0));
                OnMouseDown(press);
                OnMouseUp(press);
                OnClick(EventArgs.Empty);
            }
        }

        class LetterPainter : IconPanelController<string>.IIconPanelPainter
        {
            public void PaintObjects(PaintEventArgs pe, Control control, (string Object, Rectangle Bounds)[] objects)
            {
                foreach (var o in objects) pe.Graphics.DrawString(o.Object, control.Font, Brushes.Black, o.Bounds);
            }
            /// <summary>
            /// Every icon measures 20 by 20, which the drag below relies on.
            /// </summary>
            public IEnumerable<Size> MeasureObjects(PaintEventArgs e, Control control, IEnumerable<string> objects) => objects.Select(o => new Size(20, 20));
            public string GetTooltip(string item) => item;
            public void PaintPanel(Graphics g, Control control) => g.Clear(Color.White);
        }

        [Fact]
        public void SplitterIconPanelAndToolStripCheckboxWork()
        {
            var target = new Panel { Dock = DockStyle.Top, Height = 80 };
            var splitter = new Splitter { Dock = DockStyle.Top, Height = 6, Target = target };
            var panel = new IconPanel { Dock = DockStyle.Bottom, Height = 50 };
            var icons = new IconPanelController<string>(panel)
            {
                Objects = new[] { "a", "b", "c", "d" },
                Painter = new LetterPainter(),
                Layout = new IconPanelFlowLayout<string>(new IconPanelFlowLayout<string>.FlowBehaviour { direction = FlowDirection.LeftToRight }),
            };
            var selected = new HashSet<string>();
            // The selection controller reads and writes the selection through the set.
            new IconPanelSelectionController<string>(icons, selected.Contains, (o, on) => { if (on) selected.Add(o); else selected.Remove(o); });
            var box = new ToolStripCheckbox { CheckOnClick = true };
            var strip = new GUICore.ToolStrip();
            strip.Items.Add(box);

            using (var form = ShowForm(splitter, target, panel, strip))
            {
                // A click at x 200, the middle of the 400-wide form, collapses the target. A click
                // at x 5 lies outside the toggle area and changes nothing. Clicking the middle
                // again restores the target at its former height of 80.
                splitter.ClickAt(new Point(200, 3));
                Assert.False(target.Visible);
                splitter.ClickAt(new Point(5, 3));   // outside the toggle area, mid-width
                Assert.False(target.Visible);
                splitter.ClickAt(new Point(200, 3));
                Assert.True(target.Visible);
                Assert.Equal(80, target.Height);

                // Painting lays the icons out, so the mouse coordinates hit them.
                Snap(panel).Dispose();
                MouseEventArgs At(int x) => new MouseEventArgs(MouseButtons.Left, 1, x, 12, 0);
                // A drag along y 12 from x 12 to x 34 crosses the first two icons, selecting "a"
                // and "b".
                Call(panel, "OnMouseMove", At(12));
                Call(panel, "OnMouseDown", At(12));
                Call(panel, "OnMouseMove", At(34));
                Call(panel, "OnMouseUp", At(34));
                Assert.Equal(new[] { "a", "b" }, selected.OrderBy(x => x));

                // Top-down, an item taller than the panel still starts the first column.
                var tall = new IconPanelFlowLayout<string>(new IconPanelFlowLayout<string>.FlowBehaviour { direction = FlowDirection.TopDown })
                    .LayoutObjects(icons, panel, new[] { ("a", new Size(20, 80)) });
                // Laid out top down, a 20-by-80 item in a 50-high panel still goes in the first
                // column, at x 1.
                Assert.Equal(1, tall.items[0].Bounds.X);
                // A mouse move before any layout is set points at nothing.
                var bare = new IconPanel { Dock = DockStyle.Bottom, Height = 20 };
                form.Controls.Add(bare);
                new IconPanelController<string>(bare);
                // A move over a panel with no layout must not throw.
                Call(bare, "OnMouseMove", At(5));
                // BorderStyle is written out when FixedSingle, so FixedSingle is not its default.
                Assert.True(System.ComponentModel.TypeDescriptor.GetProperties(typeof(IconPanel))["BorderStyle"].ShouldSerializeValue(new IconPanel { BorderStyle = BorderStyle.FixedSingle }));

                // Each check state shows its own image.
                var unchecked_ = box.Image;
                box.PerformClick();
                var checked_ = box.Image;
                Assert.NotSame(unchecked_, checked_);
                box.CheckState = CheckState.Indeterminate;
                Assert.NotSame(checked_, box.Image);
            }
        }

        [Fact]
        public void ToastPopupShowsAndDismissesItself()
        {
            _ = Cli.LicenceExitCode;
            var toast = new ToastPopup { Text = "Programmed", TimeoutSeconds = 1 };
            // The toast's work is posted to this context, so Pump runs it.
            SynchronizationContext.SetSynchronizationContext(new PumpedContext());
            var shown = toast.Show();
            // Showing completes asynchronously.
            Assert.True(Pump(() => shown.IsCompleted, 3000));
            Assert.True(toast.Visible && toast.Available);
            // Fully opaque, to one decimal place.
            Assert.Equal(1.0, toast.Opacity, 1);
            // With a one-second timeout, it closes and disposes itself within four seconds.
            Assert.True(Pump(() => toast.IsDisposed, 4000));
        }
    }
}
