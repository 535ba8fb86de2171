/*
 * Checks GUICore's own controls on real, shown forms. Small subclasses expose protected event
 * raisers (OnClick, OnKeyDown, OnTextUpdate), so a test can act like a user without a mouse or
 * keyboard. ShowForm places the controls on a visible form and pumps messages once, so handles and
 * layout exist before any assertion. The painter test records what the checkbox asks to draw while
 * still drawing it. The last test drives the command-line controller through its exit codes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using GUICore;
using GUICore.Controls;
using GUICore.Controls.Painters;
using infinity.helpers;
using infinity.helpers.Logging;
using PKCore;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules of GUICore's own controls, run under Mono with Xvfb (xvfb-run -a dotnet test).
    /// </summary>
    public class GUICoreTests
    {
        /// <summary>
        /// Makes the protected OnClick reachable, so a click runs the button's own click handling
        /// without a mouse.
        /// </summary>
        class ClickableHoverButton : HoverButton
        {
            public void PerformClick() => OnClick(EventArgs.Empty);
        }

        /// <summary>Records what the checkbox asks its painter to draw, then draws it.</summary>
        class RecordingPainter : RetroCheckboxPainter_Retro, IRetroCheckboxPainter
        {
            public readonly List<(CheckboxStates states, bool applicable)> boxes = new List<(CheckboxStates, bool)>();
            public readonly List<string> texts = new List<string>();

            /// <summary>
            /// Explicit re-implementation: the checkbox's calls through the interface land here.
            /// The unqualified call below resolves to the inherited public method, not back into
            /// this one, so there is no recursion.
            /// </summary>
            void IRetroCheckboxPainter.DrawCheckbox(RetroCheckbox checkbox, Graphics graphics, Rectangle checkboxBounds, CheckboxStates states)
            {
                // Applicable is read during the paint, so each entry shows the state the checkbox
                // had at that moment.
                boxes.Add((states, checkbox.Applicable));
                DrawCheckbox(checkbox, graphics, checkboxBounds, states);
            }

            void IRetroCheckboxPainter.DrawText(RetroCheckbox checkbox, Graphics graphics, Rectangle textBounds, CheckboxStates states)
            {
                texts.Add(checkbox.Text);
                DrawText(checkbox, graphics, textBounds, states);
            }
        }

        class TypingCombo : SergeUtils.EasyCompletionComboBox
        {
            public void Type(string text)
            {
                // Setting Text from code does not raise TextUpdate in Windows Forms, so the event
                // the completion listens to is raised by hand.
                Text = text;
                OnTextUpdate(EventArgs.Empty);
            }

            public void Press(Keys key) => OnKeyDown(new KeyEventArgs(key));
        }

        static Form ShowForm(params Control[] controls)
        {
            var form = new Form { ShowInTaskbar = false, ClientSize = new Size(300, 200) };
            form.Controls.AddRange(controls);
            form.Show();
            // One pump lets the shown form create its handles and lay out before the test goes on.
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void ClickOnHoverButtonWithDropdownMenuOpensIt()
        {
            var button = new ClickableHoverButton { Text = "Pick", Bounds = new Rectangle(10, 10, 80, 22) };
            var menu = new ContextMenuStrip();
            menu.Items.Add("first");
            menu.Items.Add("second");
            // The tuple pairs the menu with the direction it drops open in.
            button.DropdownMenu = (menu, ToolStripDropDownDirection.BelowRight);
            var opened = 0;
            menu.Opened += (s, e) => opened++;

            using (var form = ShowForm(button))
            {
                button.PerformClick();
                // Pumped once so any work posted by the click has run before the menu is checked.
                Application.DoEvents();

                Assert.Equal(1, opened);
                Assert.True(menu.Visible);
                menu.Close();
            }
        }

        [Fact]
        public void ClickOnHoverButtonWithoutDropdownMenuOnlyClicks()
        {
            var button = new ClickableHoverButton { Image = new Bitmap(16, 16), Bounds = new Rectangle(10, 10, 24, 24) };
            var clicks = 0;
            button.Click += (s, e) => clicks++;

            using (var form = ShowForm(button))
            {
                button.PerformClick();
                Application.DoEvents();

                Assert.Equal(1, clicks);
                Assert.Null(button.DropdownMenu);
            }
        }

        [Fact]
        public void CheckHoverButtonTogglesOnClick()
        {
            // No form is needed here. Each click toggles Checked and raises CheckedChanged once,
            // so two clicks give two changes and end unchecked.
            var button = new CheckHoverButtonProbe();
            var changes = 0;
            button.CheckedChanged += (s, e) => changes++;

            button.PerformClick();
            Assert.True(button.Checked);
            button.PerformClick();
            Assert.False(button.Checked);
            Assert.Equal(2, changes);
        }

        class CheckHoverButtonProbe : CheckHoverButton
        {
            public void PerformClick() => OnClick(EventArgs.Empty);
        }

        [Fact]
        public void RetroCheckboxDrawsCheckedUncheckedAndNotApplicableStates()
        {
            var painter = new RecordingPainter();
            var box = new RetroCheckbox { Text = "&Program", Painter = painter, AutoSize = false, Size = new Size(120, 20) };

            using (var form = ShowForm(box))
            using (var bitmap = new Bitmap(box.Width, box.Height))
            {
                // Clears the record first, so Last() below always refers to this paint and not to
                // one made while showing the form.
                void Draw()
                {
                    painter.boxes.Clear();
                    box.DrawToBitmap(bitmap, new Rectangle(Point.Empty, box.Size));
                }

                box.Checked = false;
                Draw();
                Assert.False(painter.boxes.Last().states.HasFlag(CheckboxStates.Checked));
                Assert.True(painter.boxes.Last().applicable);

                box.Checked = true;
                Draw();
                Assert.True(painter.boxes.Last().states.HasFlag(CheckboxStates.Checked));
                Assert.True(painter.boxes.Last().applicable);

                // Not applicable is kept apart from Checked: the check flag stays set and only the
                // recorded applicable value changes.
                box.Applicable = false;
                Draw();
                Assert.True(painter.boxes.Last().states.HasFlag(CheckboxStates.Checked));
                Assert.False(painter.boxes.Last().applicable);

                box.Enabled = false;
                Draw();
                Assert.True(painter.boxes.Last().states.HasFlag(CheckboxStates.Disabled));

                // The text reaches the painter with its ampersand as set; mnemonic handling
                // happens inside the painter.
                Assert.Contains("&Program", painter.texts);
            }
        }

        [Fact]
        public void EasyCompletionComboBoxCompletesTypedText()
        {
            var combo = new TypingCombo { Bounds = new Rectangle(10, 10, 150, 21) };
            combo.Items.AddRange(new object[] { "PIC16F84A", "PIC16F628A", "PIC18F4550", "XPIC16" });

            using (var form = ShowForm(combo))
            {
                combo.Focus();

                // Matching accepts the text anywhere in an item: "628" is found in the middle of
                // "PIC16F628A". Below, "pic16" shows case is ignored and matches "XPIC16" by its
                // end.
                combo.Type("628");
                Assert.Equal(new object[] { "PIC16F628A" }, combo.Matches);
                combo.Press(Keys.Enter);
                Assert.Equal("PIC16F628A", combo.Text);
                Assert.Equal("PIC16F628A", combo.SelectedItem);

                // Items starting with the text come before those that only contain it.
                combo.Type("pic16");
                Assert.Equal(new object[] { "PIC16F84A", "PIC16F628A", "XPIC16" }, combo.Matches);
                // Down moves the highlight from the first match to the second, so Enter takes
                // "PIC16F628A" rather than the first-listed "PIC16F84A".
                combo.Press(Keys.Down);
                Assert.Equal("PIC16F628A", combo.HighlightedMatch);
                combo.Press(Keys.Enter);
                Assert.Equal("PIC16F628A", combo.Text);

                combo.Type("nothing like it");
                Assert.Empty(combo.Matches);
                // With no match, Enter keeps the typed text instead of clearing it or picking an
                // item.
                combo.Press(Keys.Enter);
                Assert.Equal("nothing like it", combo.Text);
            }
        }

        [Fact]
        public void ImagesAndFormResourcesLoad()
        {
            var picker = new DropdownPickerControl { Text = "(none)" };
            using (var form = ShowForm(picker, new GUICore.Controls.SoundFilenameTextbox { Top = 40 }))
            {
                // The image comes from the control itself, not from the test, so a null here means
                // it failed to load.
                Assert.NotNull(picker.Image);
                Assert.Equal(ContentAlignment.MiddleRight, picker.ImageAlign);
                using (var bitmap = new Bitmap(picker.Width, picker.Height))
                    picker.DrawToBitmap(bitmap, new Rectangle(Point.Empty, picker.Size));

                // With no text getter, an object shows its ToString and no object no text.
                var controller = new DropdownPickerController<string>(picker, null) { SelectedObject = "x" };
                Assert.Equal("x", picker.Text);
                controller.SelectedObject = null;
                Assert.Equal("", picker.Text);
            }
        }

        [Fact]
        public void FilenameTextboxTextIsItsBoxAndRaisesTextChanged()
        {
            var box = new FilenameTextbox();
            var changes = 0;
            box.TextChanged += (s, e) => changes++;

            box.Text = "a.hex";

            Assert.Equal("a.hex", box.Text);
            Assert.Equal(1, changes);
            // Checked by reflection: the type must expose a public TextChanged event.
            Assert.NotNull(typeof(FilenameTextbox).GetEvent("TextChanged"));
        }

        [Fact]
        public async Task ControlExtensionsFetchAValueFromTheUIThreadAndTellSuspendedLayout()
        {
            using (var form = ShowForm())
            {
                // The delegate runs only when the form's thread handles its messages, so the test
                // pumps until the task completes before awaiting its 42.
                var value = GUICore.Extensions.BeginInvoke(form, () => 42);
                Assert.True(Ui.Pump(() => value.IsCompleted));
                Assert.Equal(42, await value);

                Assert.False(form.IsLayoutSuspended());
                // Layout counts as suspended only while the action runs; the check before shows it
                // starts resumed.
                form.WithSuspendLayout(() => Assert.True(form.IsLayoutSuspended()));
            }
        }

        [Fact]
        public async Task PKCMDControllerReturnsTheExitCodeOfTheCommandLineItRan()
        {
            // Read only for what evaluating it sets up, as the dialog tests do before GUI code
            // runs; the value is discarded.
            _ = Cli.LicenceExitCode;
            var controller = new PKCMDController(new Logger());
            var options = new PKCMDController.Options { LeaveMCLROn = false, LeavePowerOn = false };

            // A null descriptor runs the command line without connecting to a particular tool
            // first; the exit code is the first item of the result.
            Assert.Equal(EExitCode.Success, (await controller.Run(null, "-h", options)).Item1);
            Assert.Equal(EExitCode.ArgumentError, (await controller.Run(null, "--no-such-option", options)).Item1);
            // The arguments parse, but no programmer is found, so the command's own exit code
            // comes back.
            Assert.Equal(EExitCode.ToolNotFound, (await controller.Run(null, "-p PIC16F84A", options)).Item1);

            // With a tool's descriptor it connects to that tool first, which is not there.
            var descriptor = new PKToolDescriptor("NOSUCHTOOL", PK.PICkitVersions.PK3, 0, PK.EToolDescriptorType.BySerial);
            var result = await controller.Run(descriptor, "-p PIC16F84A -mp", options);
            Assert.Equal(EExitCode.ToolNotFound, result.errcode);
            // The failure also comes back as the ExitException itself, next to its code.
            Assert.IsType<ExitException>(result.exception);
        }
    }
}
