/*
 * Opens GUICore's dialogs against simulated tools named in PKSIM_TOOLS and drives them as a user
 * would, through private buttons, labels and textboxes read by name. Attach prepares each test: it
 * installs one shared pumped synchronization context, sets the tool list and supplies the logger
 * GUIApp expects. With that context, the dialogs' posted work runs only when the test pumps.
 * Dispose resets the context setting and the tool list after every test. Modal dialogs are driven
 * by Windows Forms timers, which tick inside the modal loop. The locale tests write a test locale
 * to disk and delete the locale folder afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GUICore;
using GUICore.Controls;
using GUICore.Forms;
using infinity.helpers;
using infinity.helpers.Logging;
using PKCore;
using Xunit;
using static Tests.Ui;

namespace Tests
{
    /// <summary>
    /// GUICore's dialogs on the simulated tools, under Mono with Xvfb: About, rename programmers,
    /// reflash firmware, switch language and export a locale template.
    /// </summary>
    public class GUIDialogTests : IDisposable
    {
        /// <summary>The dialogs' posts (Rx ObserveOn, await), run when the test pumps; one for all tests.</summary>
        static readonly PumpedContext context = new PumpedContext();

        /// <summary>
        /// xUnit makes one instance per test and disposes it afterwards, so this runs after each
        /// test and restores defaults for whatever runs next.
        /// </summary>
        public void Dispose()
        {
            WindowsFormsSynchronizationContext.AutoInstall = true;
            Environment.SetEnvironmentVariable("PKSIM_TOOLS", null);
        }

        /// <summary>The state GUIApp.Main leaves behind its licence check: the entry assembly and the log.</summary>
        static void Attach(string tools)
        {
            // With AutoInstall off, creating the first control does not replace the context set on
            // the next line, so posted work still waits for the test's pumping.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            SynchronizationContext.SetSynchronizationContext(context);
            _ = Cli.LicenceExitCode;
            // Each entry names a version and a serial, as in "PK2:OLD1,PK3:OLD2".
            Environment.SetEnvironmentVariable("PKSIM_TOOLS", tools);
            // The logger is set only when missing, through its private static field, so a logger
            // made earlier is kept.
            if (GUIApp.Logger == null)
                typeof(GUIApp).GetField("logger", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new Logger());
        }

        /// <summary>
        /// A fresh PK and a full detection on every call, so each call sees the tools as they are
        /// now, a renamed serial for example.
        /// </summary>
        static PKTool[] Tools() => new PK(new Logger()).DetectAll().ToArray();

        /// <summary>
        /// Depth first: each control comes before its own children, and they before its next
        /// sibling.
        /// </summary>
        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));

        /// <summary>Answers OK to the modal dialogs (folder browser, message box) that open while it runs.</summary>
        static System.Windows.Forms.Timer AnswerOK()
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The modal forms are copied to an array first, since clicking OK closes a form
                // and changes the open-forms list during the loop.
                foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                    All(f).OfType<Button>().FirstOrDefault(b => b.Text == "OK")?.PerformClick();
            };
            timer.Start();
            // The caller disposes the returned timer, which stops the answering once its action is
            // done.
            return timer;
        }

        [Fact]
        public void AboutBoxShowsProgramDeviceFileAndToolFirmwareVersions()
        {
            Attach("PK2:ABOUT1");
            // The device file must be read before the About box can show its version.
            Common.ReadDeviceFile(new Logger(), null);

            // One About box for the single simulated tool and one with no tool, shown together to
            // compare the firmware row.
            using (var about = new DialogAbout(Tools().Single(), "2026-01-01", "AW"))
            using (var noTool = new DialogAbout((PKTool)null, "2026-01-01", "AW"))
            {
                about.Show();
                noTool.Show();
                Application.DoEvents();

                Assert.Equal(PKCommand.Meta.AppVersion.ToShortString(), Field<Label>(about, "displayAppVer").Text);
                Assert.Equal(DevFile.Info.Version.toString(), Field<Label>(about, "lblDevFileVer").Text);
                // The firmware version the simulated PICkit 2 reports.
                Assert.Equal("2.32.00", Field<Label>(about, "lblFWVer").Text);
                Assert.True(Field<Label>(about, "lblFWVer").Visible);
                Assert.StartsWith("Copyright", Field<TextBox>(about, "textBox1").Text);
                Assert.DoesNotContain("{{", Field<TextBox>(about, "textBox1").Text);
                // Without a tool the firmware row is hidden.
                Assert.False(Field<Label>(noTool, "lblFWVer").Visible);
            }
        }

        static string[] Serials(ToolSerialEditForm form) =>
            Field<RichListControl>(form, "SerialListControl1").Controls.OfType<ToolSerialEditControl>()
                .Select(r => ((Common.USBDev)r.Tool).serial).OrderBy(s => s).ToArray();

        [Fact]
        public void RenameProgrammerWritesTheSerialAndMinusJListsIt()
        {
            Attach("PK2:OLD1,PK3:OLD2");
            using (var form = new ToolSerialEditForm(new Logger()))
            {
                form.Show();
                // Rows come from an asynchronous scan, so the test pumps for up to ten seconds
                // until both appear.
                Pump(() => Serials(form).Length == 2, 10000);
                Assert.Equal(new[] { "OLD1", "OLD2" }, Serials(form));
                // Listed top to bottom in the order the tools were found.
                Assert.Equal(ToolCache.Tools.OfType<PKTool>().Select(t => ((Common.USBDev)t).serial), Field<RichListControl>(form, "SerialListControl1")
                    .Controls.OfType<ToolSerialEditControl>().OrderBy(r => r.Top).Select(r => ((Common.USBDev)r.Tool).serial));

                var row = Field<RichListControl>(form, "SerialListControl1").Controls.OfType<ToolSerialEditControl>()
                    .Single(r => ((Common.USBDev)r.Tool).serial == "OLD1");
                var box = Field<TextBox>(row, "SerialTextbox");
                var apply = Field<Button>(row, "ApplyButton");
                // Apply takes 1 to 15 characters that differ from the current serial.
                foreach (var refused in new[] { "", "SIXTEEN_CHARS_16", "OLD1" })
                {
                    // Each refused text in turn: empty, sixteen characters and the unchanged
                    // serial. The text doubles as the assertion message, so a failure names which
                    // one.
                    box.Text = refused;
                    Assert.False(apply.Enabled, refused);
                }
                box.Text = "FIFTEEN_CHARS15";
                Assert.True(apply.Enabled);

                // The write runs in the background: the form is disabled at once and enabled again
                // when it completes.
                apply.PerformClick();
                Assert.False(form.Enabled);
                Pump(() => form.Enabled, 10000);
                Assert.Equal(new[] { "FIFTEEN_CHARS15", "OLD2" }, Serials(form));
            }

            // The command line sees the new serial too, so it was written to the tool and not only
            // shown in the row.
            var (code, output, _) = Cli.Run("-j");
            Assert.Equal(infinity.helpers.EExitCode.Success, code);
            Assert.Contains("Found PK2 \"FIFTEEN_CHARS15\"", output);
            Assert.Contains("Found PK3 \"OLD2\"", output);
            Assert.DoesNotContain("OLD1", output);
        }

        [Fact]
        public void RenameFormReleasesItsToolsOnRefreshAndAfterClosing()
        {
            // The stand-in has 64 handles, 2 per open tool: rows that never close their tool use
            // them up within 16 lists of two tools.
            Attach("PK2:KEEP1,PK2:KEEP2");
            // Counts the handlers on the rows' static ChangingSerial event before any row exists.
            // The check after the form closes then shows every row unsubscribed.
            var listening = Handlers(typeof(ToolSerialEditControl), "ChangingSerial");
            using (var form = new ToolSerialEditForm(new Logger()))
            {
                form.Show();
                Pump(() => Serials(form).Length == 2, 10000);
                var refresh = Field<ToolStripButton>(form, "RefreshButton");
                // Twenty refreshes exceed the sixteen two-tool lists the comment above counts, so
                // rows that kept their tools open would fail here.
                for (int i = 0; i < 20; i++)
                {
                    // The next scan may start only after the form rebuilt its rows from this one:
                    // the old rows are disposed by the rebuild.
                    var row = Field<RichListControl>(form, "SerialListControl1").Controls.OfType<ToolSerialEditControl>().First();
                    refresh.PerformClick();
                    Pump(() => row.IsDisposed, 10000);
                }
                Assert.Equal(new[] { "KEEP1", "KEEP2" }, Serials(form));

                // The rows share one label column: each row is in it once, and a row that goes
                // takes its label out of it, as does one taken out of the layout for good.
                var layout = (GUICore.GUILayout.GUILayoutManager)typeof(ToolSerialEditControl).GetField("layoutManager", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                var laidOut = Field<List<Control>>(layout, "controls");
                var rows = Field<RichListControl>(form, "SerialListControl1").Controls.OfType<ToolSerialEditControl>().ToArray();
                Assert.Single(laidOut, c => c == rows[1]);
                Field<Label>(rows[0], "SummaryLabel").Text = "A label wider than the others";
                // The widest label sets the space every row gets: once rows[0]'s label grows,
                // rows[1] is given rows[0]'s width.
                Assert.Equal(rows[0].SummaryLabelWidth, rows[1].SummaryLabelSpace);
                rows[0].Dispose();
                // Disposing rows[0] drops its label from the column, so the space falls back to
                // rows[1]'s own width.
                Assert.Equal(rows[1].SummaryLabelWidth, rows[1].SummaryLabelSpace);
                layout.RemoveControl(rows[1]);
                // A recreated handle must not add the removed row back to the layout.
                Call(rows[1], "RecreateHandle");
                Assert.DoesNotContain(rows[1], laidOut);
            }
            Assert.Equal(listening, Handlers(typeof(ToolSerialEditControl), "ChangingSerial"));
            // A closed form builds no rows on later scans (a main window rescans on hot-plug).
            for (int i = 0; i < 20; i++)
            {
                // Each scan is what a live form would answer by building rows; the pump gives any
                // such handler its chance to run.
                ToolCache.Scan();
                Application.DoEvents();
            }
            // Both tools still answer the command line, so nothing kept them held after the form
            // closed.
            Assert.Contains("Found 2 device(s).", Cli.Run("-j").output);
        }

        /// <summary>
        /// Runs the reflash dialog modally for one tool and presses its buttons from a timer that
        /// ticks inside the modal loop. It presses Go while Go is usable, then Close once the
        /// result shows, and after thirty seconds closes the dialog outright so the test cannot
        /// hang. The dialog is returned undisposed so its labels can be checked; the caller
        /// disposes it.
        /// </summary>
        static (DialogResult result, ReflashPK3Dlg dlg) Reflash(PKTool tool)
        {
            var dlg = new ReflashPK3Dlg();
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                var go = Field<Button>(dlg, "btnGo");
                var close = Field<Button>(dlg, "btnClose");
                var deadline = DateTime.Now.AddSeconds(30);
                timer.Tick += (s, e) =>
                {
                    // The dialog's posted work runs only when the shared context is run, so each
                    // tick drains it first.
                    context.Run();
                    // Go is tried first; Close is pressed only once Go is no longer usable, which
                    // is how the dialog presents its result.
                    if (go.Visible && go.Enabled && go.CanFocus)
                        go.PerformClick();
                    else if (close.Visible)
                        close.PerformClick();
                    else if (DateTime.Now > deadline)
                        dlg.Close();
                };
                timer.Start();
                return (dlg.ShowDialog(null, tool), dlg);
            }
        }

        /// <summary>
        /// Builds one Intel HEX data record: count, address high and low bytes, type 0, the data,
        /// then a checksum that brings the byte sum to zero modulo 256. For bytes 0..15 at 0x2000,
        /// the bytes before the checksum sum to 0x10 + 0x20 + 0x78 = 0xA8, so the checksum is 0x58.
        /// Only the low sixteen bits of the address are written.
        /// </summary>
        static string HexRecord(int address, IEnumerable<byte> data)
        {
            var bytes = new List<byte> { (byte)data.Count(), (byte)(address >> 8), (byte)address, 0 };
            bytes.AddRange(data);
            return ":" + string.Concat(bytes.Select(b => b.ToString("X2"))) + ((byte)-bytes.Sum(b => b)).ToString("X2");
        }

        [Fact]
        public void ReflashFlashesAPK2AndReportsAFailureWithItsMessageAndClose()
        {
            Attach("PK2:FLASH1,PK3:FLASH2");
            var dir = Path.Combine(Path.GetTempPath(), "reflash-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            // Two sixteen-byte records at 0x2000 and 0x2010, then the standard end-of-file record.
            File.WriteAllLines(Path.Combine(dir, "PK2V023200.hex"), new[] {
                HexRecord(0x2000, Enumerable.Range(0, 16).Select(i => (byte)i)),
                HexRecord(0x2010, Enumerable.Range(16, 16).Select(i => (byte)i)),
                ":00000001FF" });
            // The flasher reads the image from the current folder, so the temporary one is made
            // current, and the old one is restored in finally even when an assertion fails.
            var cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            try
            {
                var (result, dlg) = Reflash(Tools().Single(t => t.version == PK.PICkitVersions.PK2));
                using (dlg)
                {
                    // OK means the flash ran to its end.
                    Assert.Equal(DialogResult.OK, result);
                    Assert.Equal("Flashing complete!", Field<Label>(dlg, "lblComplete1").Text);
                    var log = Field<PKLogTextbox>(dlg, "pkLogTextbox1").Text;
                    Assert.Contains("Downloading PICkit 2 Operating System", log);
                    Assert.Contains("Verifying PICkit 2 Operating System", log);
                }

                // No flashing code for a PK3: the message is shown with Close, which answers No.
                (result, dlg) = Reflash(Tools().Single(t => t.version == PK.PICkitVersions.PK3));
                using (dlg)
                {
                    Assert.Equal(DialogResult.No, result);
                    Assert.Equal("Failed", Field<Label>(dlg, "lblComplete1").Text);
                    Assert.Equal("Flashing the firmware of a PICkit 3 is not implemented", Field<Label>(dlg, "lblComplete2").Text);
                }
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                Directory.Delete(dir, true);
            }
        }

        /// <summary>A test locale "tl" with two entries: the About box's title and first caption.</summary>
        static void WithTestLocale(Action body)
        {
            Attach("");
            var dir = Path.Combine(Locale.LocaleDir, "tl");
            Directory.CreateDirectory(dir);
            // Each entry is a number, the English text and its translation; a line starting with
            // ";" is a comment. "About" keeps its two leading spaces, as the About box's own title
            // does.
            File.WriteAllText(Path.Combine(dir, "tl.locale"), "; test locale\n0009,  About,Info\n730,Application version:,Programmversion:\n");
            File.WriteAllText(Path.Combine(dir, "description.txt"), "Testland");
            try { body(); }
            finally
            {
                // The list is rescanned and a load made before the whole locale folder is deleted,
                // along with any locale a test exported into it.
                Locale.FindLocaleFiles();
                GUIApp.Locale.Load("");
                Directory.Delete(Locale.LocaleDir, true);
            }
        }

        [Fact]
        public void ChoosingALanguageTranslatesOpenAndLaterForms()
        {
            WithTestLocale(() =>
            {
                // A culture.txt saved with a line break still picks its locale for that culture.
                File.WriteAllText(Path.Combine(Locale.LocaleDir, "tl", "culture.txt"), "de-DE\r\n");
                // Rescanned so the new culture.txt is seen.
                Locale.FindLocaleFiles();
                var culture = Thread.CurrentThread.CurrentCulture;
                // The culture is changed only around the choice and restored in finally, so later
                // tests keep theirs.
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                try { Assert.Equal("Testland", GUIApp.Locale.ChooseAppropriateLocale().description); }
                finally { Thread.CurrentThread.CurrentCulture = culture; }

                var button = new LocaleToolstripButton();
                // What an application does with the choice.
                button.LocaleSelected += (s, e) => GUIApp.Locale.Load(e.localeFile);
                var strip = new System.Windows.Forms.ToolStrip();
                strip.Items.Add(button);
                // Counts the handlers on this Locale instance's LocaleLoaded event before the
                // forms exist, to compare once they are disposed.
                var listening = Handlers(typeof(Locale), "LocaleLoaded", GUIApp.Locale);
                using (var main = new Form())
                using (var about = new DialogAbout("today", "AW"))
                {
                    main.Controls.Add(strip);
                    main.Show();
                    about.Show();
                    Application.DoEvents();
                    var items = button.DropDown.Items.Cast<ToolStripItem>();

                    var testland = items.Single(i => i.Text == "Testland");
                    testland.PerformClick();
                    // The open About box follows the load at once: its title and the label for
                    // entry 730 take the translations.
                    Assert.Equal("Info", about.Text);
                    Assert.Equal("Programmversion:", Field<Label>(about, "label3").Text);
                    // The button takes on the chosen item's image.
                    Assert.Same(testland.Image, ((ToolStripItem)button).Image);

                    // A form opened while the locale is loaded comes up translated.
                    using (var later = new DialogAbout("today", "AW"))
                        Assert.Equal("Programmversion:", Field<Label>(later, "label3").Text);

                    // The first item is English (United Kingdom), which brings back the texts the
                    // forms were built with.
                    items.First().PerformClick();
                    Assert.Equal("English (United Kingdom)", GUIApp.Locale.CurrentLocaleFile.description);
                    Assert.Equal("  About", about.Text);
                    Assert.Equal("Application version:", Field<Label>(about, "label3").Text);
                }
                // Closed forms' texts are no longer translated.
                Assert.Equal(listening, Handlers(typeof(Locale), "LocaleLoaded", GUIApp.Locale));
            });
        }

        [Fact]
        public void ExportedTemplateListsRecordedTextsAndEnumsAndLoadsOnceTranslated()
        {
            WithTestLocale(() =>
            {
                using (new DialogAbout("today", "AW"))
                using (var form = new LocaleTemplateExportForm())
                {
                    form.Show();
                    Application.DoEvents();
                    // The test locale is chosen as the one to copy from.
                    Field<LocalesMenu>(form, "menu").Items.Cast<ToolStripItem>().Single(i => i.Text == "Testland").PerformClick();
                    Field<TextBox>(form, "ShortNameTextbox").Text = "tx";
                    Field<TextBox>(form, "DisplayNameTextbox").Text = "Exported";
                    // An icon loaded and then unticked is not exported.
                    var iconfile = Path.Combine(Locale.LocaleDir, "icon16.png");
                    using (var bitmap = new System.Drawing.Bitmap(16, 16))
                        bitmap.Save(iconfile, System.Drawing.Imaging.ImageFormat.Png);
                    Field<CheckBox>(form, "IconCheckbox").Checked = true;
                    Field<TextBox>(form, "IconTextbox").Text = iconfile;
                    // The preview loads asynchronously, so the test pumps until an image shows
                    // before unticking.
                    Pump(() => Field<PictureBox>(form, "IconPreviewBox").Image != null);
                    Field<CheckBox>(form, "IconCheckbox").Checked = false;
                    var export = Field<Button>(form, "TheExportButton");
                    Assert.True(export.Enabled);

                    // The export asks for a folder and then shows a message; both modal dialogs
                    // are answered OK while the click runs.
                    using (AnswerOK())
                        export.PerformClick();
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                }

                var dir = Path.Combine(Locale.LocaleDir, "tx");
                Assert.Equal("Exported", File.ReadAllText(Path.Combine(dir, "description.txt")));
                Assert.False(File.Exists(Path.Combine(dir, "icon.png")));
                var lines = File.ReadAllLines(Path.Combine(dir, "tx.locale"));
                Assert.Contains("0009,  About,Info", lines);           // the copied locale's text
                Assert.Contains("0731,Device File version:,", lines);
                Assert.Contains("0802,Copy from:,", lines);             // the export form's own
                Assert.Contains("8009,Export template...,", lines);     // a [Localised] enum
                // An entry used by two enums is written only once.
                Assert.Single(lines, l => l.StartsWith("5002,"));      // shared by two enums

                // Translated in full, it loads.
                File.WriteAllLines(Path.Combine(dir, "tx.locale"), lines.Select(l => l + "X"));
                Locale.FindLocaleFiles();
                Assert.True(GUIApp.Locale.Load(Path.Combine(dir, "tx.locale")));
                Assert.Equal("Exported", GUIApp.Locale.CurrentLocaleFile.description);
            });
        }
    }
}
