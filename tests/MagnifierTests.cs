/*
 * Tests the magnifier end to end on an X display by driving a TestForm through its own event
 * handlers. The X pointer is moved, keys are sent with xdotool and the clipboard is read with
 * xclip. Each test gets a new hidden form and sets Central.MainForm to it, so the mouse hook's
 * callbacks reach that form. Tests run one at a time because they share the pointer, the
 * clipboard, the hot key and the static Central fields. WaitFor pumps the message loop, so hook
 * callbacks, BeginInvoke calls and X events are handled while a test waits.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SuperMag.Forms;
using SuperMag.Win;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SuperMag.Tests
{
    /// <summary>
    /// MagnifierTests: what the magnifier does, under the Windows API stand-in on X
    /// </summary>
    public class MagnifierTests : IDisposable
    {
        /// <summary>
        /// The colour of the test backdrop. CopiesTheColourUnderTheCrossHair expects its RGB
        /// components 33, 66 and 99 in hexadecimal as the copied text.
        /// </summary>
        private static readonly Color Colour = Color.FromArgb(0x33, 0x66, 0x99);
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a new form.
        /// </summary>
        private TestForm form = new TestForm();

        public MagnifierTests()
        {
            // Tests that call Central.Start overwrite this static field, so it is set here and
            // again in Dispose.
            Central.MainForm = this.form;
            // Each test starts with the pointer at (300, 250). That point lies inside the backdrop
            // that ColourScreen places from (100, 100) to (500, 400).
            MovePointer(new Point(300, 250));
        }
        public void Dispose()
        {
            // Central.MainForm is pointed back at this form before it closes, so a late hook
            // callback does not reach a form made by Central.Start.
            Central.MainForm = this.form;
            this.form.Close();
            this.form.Dispose();
        }
        /// <summary>
        /// warp the X pointer; reading it back waits until the X server has moved it
        /// </summary>
        private static void MovePointer(Point point)
        {
            Cursor.Position = point;
            Assert.Equal(point, Cursor.Position);
        }
        /// <summary>
        /// Polls every 10 ms and pumps messages between polls. It then returns the condition once
        /// more, so a condition that turns true at the deadline still counts. With a condition that
        /// is always false it is just a timed pump, as in WaitFor(() =&gt; false, 500).
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int milliseconds = 3000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return condition();
        }
        /// <summary>
        /// a form of one colour around the pointer, on the X screen
        /// </summary>
        private static Form ColourScreen()
        {
            Form screen = new Form();
            screen.FormBorderStyle = FormBorderStyle.None;
            screen.BackColor = Colour;
            screen.StartPosition = FormStartPosition.Manual;
            screen.Bounds = new Rectangle(100, 100, 400, 300);
            screen.Show();
            // The pump gives the X server time to map and paint the form before the screen is
            // captured.
            WaitFor(() => false, 500);
            return screen;
        }
        private static bool HasRed(Bitmap bitmap, int x, int fromY, int toY)
        {
            // Scans column x from fromY up to but not including toY for a pixel that is pure red.
            // Comparing ToArgb values ignores whether the colour is named.
            return Enumerable.Range(fromY, toY - fromY).Any(y => bitmap.GetPixel(x, y).ToArgb() == Color.Red.ToArgb());
        }
        private void AssertZoom(int zoom, string item)
        {
            // Exactly one item of the Zoom menu may be checked, and it must be the expected one.
            Assert.Equal(new[] { item }, this.form.Item("Zoom").MenuItems.Cast<MenuItem>().Where(i => i.Checked).Select(i => i.Text));
            // A remainder of zoom modulo twice the zoom means the size is an odd multiple of the
            // zoom. For example, at zoom 4 a width of 196 gives 196 % 8 = 4.
            Assert.Equal(zoom, this.form.Width % (2 * zoom));
            Assert.Equal(zoom, this.form.Height % (2 * zoom));
        }

        [Fact]
        public void StartWithHideStaysHiddenWithTheHotKeyElseShows()
        {
            // Central.Start also registers the hot key on this form's handle, which the xdotool
            // key press below needs.
            MainForm hidden = Central.Start(new[] { "/hide" });
            try
            {
                // Setting Visible to true must leave a form started with /hide hidden.
                hidden.Visible = true;                          // as Application.Run does
                Assert.False(hidden.Visible);
                // The key press goes through the X server, so the form shows only after WaitFor
                // has pumped the hot-key message.
                Process.Start("xdotool", "key ctrl+alt+m").WaitForExit();
                Assert.True(WaitFor(() => hidden.Visible));
            }
            finally
            {
                hidden.Close();
            }
            MainForm shown = Central.Start(new string[0]);
            try
            {
                Assert.True(shown.Visible);
            }
            finally
            {
                shown.Close();
            }
        }

        [Fact]
        public void MagnifiesTheScreenUnderThePointer()
        {
            using (ColourScreen())
            {
                this.form.ShowAndHide();
                using (Bitmap painted = this.form.Painted())
                {
                    // Two top corners and the centre must show the backdrop colour, while the top
                    // of the centre column must be green.
                    Assert.Equal(Colour.ToArgb(), painted.GetPixel(2, 2).ToArgb());
                    Assert.Equal(Colour.ToArgb(), painted.GetPixel(this.form.Width - 3, 2).ToArgb());
                    Assert.Equal(Colour.ToArgb(), painted.GetPixel(this.form.Centre.X, this.form.Centre.Y).ToArgb());
                    Assert.Equal(Color.Green.ToArgb(), painted.GetPixel(this.form.Centre.X, 2).ToArgb());
                }
                // the capture deleted every DC it made: the stand-in holds none after it
                Assert.Equal(0, Enumerable.Range(2, 8).Count(h => GDI32.DeleteDC(h) != 0));
            }
        }

        [Fact]
        public void FollowsThePointer()
        {
            this.form.ShowAndHide();
            MovePointer(new Point(200, 150));
            // The form is expected to be centred on the pointer: its location is the pointer minus
            // half its size.
            Assert.True(WaitFor(() => this.form.Location == new Point(200 - this.form.Width / 2, 150 - this.form.Height / 2)));
        }

        [Fact]
        public void EscapeRightClickShowAndHotKeyToggleTheMagnifier()
        {
            this.form.ShowAndHide();
            Assert.True(this.form.Visible);
            this.form.Escape();
            Assert.False(this.form.Visible);
            this.form.Item("Show").PerformClick();
            Assert.True(this.form.Visible);
            this.form.Press(MouseButtons.Right);
            Assert.False(this.form.Visible);
            Point hiddenAt = this.form.Location;
            MovePointer(new Point(200, 150));
            // This pumps for 300 ms so that any hook callback queued by the move would run before
            // the location is compared.
            WaitFor(() => false, 300);
            Assert.Equal(hiddenAt, this.form.Location);          // the hook is stopped
            // This calls WndProc directly with WM_HOTKEY, so the hot key does not have to be
            // registered for this form.
            this.form.HotKeyMessage();
            Assert.True(this.form.Visible);
        }

        [Fact]
        public void ZoomFromMenuKeysAndWheel()
        {
            this.form.ShowAndHide();
            this.form.Item("Zoom", "off").PerformClick();
            AssertZoom(1, "off");
            this.form.Item("Zoom", "2x").PerformClick();
            AssertZoom(2, "2x");
            this.form.Item("Zoom", "8x").PerformClick();
            AssertZoom(8, "8x");
            this.form.Item("Zoom", "4x").PerformClick();
            AssertZoom(4, "4x");
            // The digit keys map to the zoom items in order: D1 is off, D2 is 2x, D3 is 4x and D4
            // is 8x.
            this.form.Key(Keys.D1);
            AssertZoom(1, "off");
            this.form.Key(Keys.D2);
            AssertZoom(2, "2x");
            this.form.Key(Keys.D4);
            AssertZoom(8, "8x");
            this.form.Key(Keys.D3);
            AssertZoom(4, "4x");
            // Each positive wheel notch zooms in by one step, and the step stops at 8x. So two
            // notches from 4x end at 8x, not beyond.
            this.form.Wheel(120);
            this.form.Wheel(120);
            AssertZoom(8, "8x");
            this.form.Wheel(-120);
            AssertZoom(4, "4x");
            this.form.Key(Keys.D1);
            // A negative notch at off stays at off, which is the lower bound.
            this.form.Wheel(-120);
            AssertZoom(1, "off");
        }

        [Fact]
        public void OpacityFromMenuKeysAndControlWheelWithinItsBounds()
        {
            // The items and opacities are paired by index. "none" gives 0.999, and each further
            // 10% lowers the opacity by 0.1.
            string[] items = { "none", "10%", "20%", "30%", "40%", "50%" };
            double[] opacities = { 0.999, 0.9, 0.8, 0.7, 0.6, 0.5 };
            for (int i = 0; i < items.Length; i++)
            {
                this.form.Item("Opacity", items[i]).PerformClick();
                Assert.Equal(opacities[i], this.form.Opacity, 3);
            }
            // Minus raises opacity by 0.05 and plus lowers it by 0.05. Ctrl+wheel down and up act
            // the same way as minus and plus.
            this.form.Key(Keys.OemMinus);
            Assert.Equal(0.55, this.form.Opacity, 3);
            this.form.Key(Keys.Oemplus);
            Assert.Equal(0.5, this.form.Opacity, 3);
            this.form.WithControl(() => this.form.Wheel(-120));
            Assert.Equal(0.55, this.form.Opacity, 3);
            this.form.WithControl(() => this.form.Wheel(120));
            Assert.Equal(0.5, this.form.Opacity, 3);
            // Starting from 0.5, five presses reach the lower bound 0.25, and the other five leave
            // it unchanged.
            for (int i = 0; i < 10; i++)
            {
                this.form.Key(Keys.Oemplus);
            }
            Assert.Equal(0.25, this.form.Opacity, 3);
            // Starting from 0.25, fifteen presses would reach 1.0, but the value stops at 0.999.
            for (int i = 0; i < 20; i++)
            {
                this.form.Key(Keys.OemMinus);
            }
            Assert.Equal(0.999, this.form.Opacity, 3);
        }

        [Fact]
        public void ResizeInZoomStepsWithinItsBounds()
        {
            this.form.ShowAndHide();
            Size size = this.form.Size;
            // Each Ctrl+arrow changes the size by 16. Ctrl+Up adds 16 to the height and Ctrl+Left
            // takes 16 from the width.
            this.form.Key(Keys.Control | Keys.Up);
            this.form.Key(Keys.Control | Keys.Left);
            Assert.Equal(new Size(size.Width - 16, size.Height + 16), this.form.Size);
            // a right-button drag of (20, 10): 40 wide is 5 steps of 8, 20 high is 2 and a rest
            Point centre = this.form.Location + new Size(this.form.Centre);
            size = this.form.Size;
            this.form.Down(MouseButtons.Right);
            // Moving the form by (20, 10) from its centre stands in for the pointer moving during
            // the right-button drag.
            this.form.SetLocation(centre + new Size(20, 10));
            this.form.Up(MouseButtons.Right);
            Assert.Equal(new Size(size.Width + 40, size.Height + 16), this.form.Size);
            // A right-button drag resizes the form, while a plain right click hides it, as the
            // toggle test shows.
            Assert.True(this.form.Visible);
            for (int i = 0; i < 40; i++)
            {
                this.form.Key(Keys.Control | Keys.Up);
                this.form.Key(Keys.Control | Keys.Right);
            }
            // After 40 presses each way the size stops at its upper bound of 796 by 596.
            Assert.Equal(new Size(796, 596), this.form.Size);
            for (int i = 0; i < 60; i++)
            {
                this.form.Key(Keys.Control | Keys.Down);
                this.form.Key(Keys.Control | Keys.Left);
            }
            // After 60 presses each way the size stops at its lower bound of 188 by 132.
            Assert.Equal(new Size(188, 132), this.form.Size);
        }

        [Fact]
        public void ArrowsMoveByOneAndShiftArrowsByTen()
        {
            this.form.ShowAndHide();
            Point start = this.form.Location;
            this.form.Key(Keys.Right);
            this.form.Key(Keys.Down);
            Assert.Equal(start + new Size(1, 1), this.form.Location);
            this.form.Key(Keys.Left);
            this.form.Key(Keys.Up);
            Assert.Equal(start, this.form.Location);
            this.form.Key(Keys.Shift | Keys.Right);
            this.form.Key(Keys.Shift | Keys.Down);
            Assert.Equal(start + new Size(10, 10), this.form.Location);
            this.form.Key(Keys.Shift | Keys.Left);
            this.form.Key(Keys.Shift | Keys.Up);
            Assert.Equal(start, this.form.Location);
        }

        [Fact]
        public void EnterAndLeftClickSetTheMeasuringMark()
        {
            this.form.ShowAndHide();
            Point centre = this.form.Centre;
            // Enter toggles the mark. The column above the centre is checked only up to 4 pixels
            // short of the centre.
            this.form.Key(Keys.Return);
            using (Bitmap painted = this.form.Painted())
            {
                Assert.True(HasRed(painted, centre.X, 0, centre.Y - 4));
            }
            this.form.Key(Keys.Return);
            using (Bitmap painted = this.form.Painted())
            {
                Assert.False(HasRed(painted, centre.X, 0, centre.Y - 4));
            }
            // the magnifier moves 5 pixels right of the pointer; the mark goes to the pointer
            for (int i = 0; i < 5; i++)
            {
                this.form.Key(Keys.Right);
            }
            this.form.Press(MouseButtons.Left);
            using (Bitmap painted = this.form.Painted())
            {
                // The test expects the 5-pixel offset to show as 5 * 4 = 20 painted pixels left of
                // the centre.
                Assert.True(HasRed(painted, centre.X - 5 * 4, 0, centre.Y - 4));
                Assert.False(HasRed(painted, centre.X, 0, centre.Y - 4));
            }
            // A second left click removes the mark again.
            this.form.Press(MouseButtons.Left);
            using (Bitmap painted = this.form.Painted())
            {
                Assert.False(HasRed(painted, centre.X - 5 * 4, 0, centre.Y - 4));
            }
        }

        [Fact]
        public void CopiesTheColourUnderTheCrossHair()
        {
            using (ColourScreen())
            {
                this.form.ShowAndHide();
                // Painting once first is what the copy keys rely on before they read the colour
                // under the cross-hair.
                this.form.Painted().Dispose();
                // C copies the colour as plain hex, and Shift+C adds a leading #.
                this.form.Key(Keys.C);
                Assert.Equal("336699", Clipboard.GetText());
                this.form.Key(Keys.Shift | Keys.C);
                Assert.Equal("#336699", Clipboard.GetText());
                // The clipboard is reset, so Ctrl+left click must copy again and cannot pass on
                // the old text.
                Clipboard.SetText("none");
                this.form.WithControl(() => this.form.Press(MouseButtons.Left));
                Assert.Equal("#336699", Clipboard.GetText());
            }
        }

        [Fact]
        public void CopiesTheMagnifiedImage()
        {
            // Mono's clipboard offers an image to other X clients only, as a pixmap
            this.form.ShowAndHide();
            // Putting text on the clipboard first clears any image target that an earlier test
            // left.
            Clipboard.SetText("none");
            Assert.DoesNotContain("PIXMAP", ClipboardTargets());
            this.form.Key(Keys.B);
            Assert.Contains("PIXMAP", ClipboardTargets());
        }
        private static string ClipboardTargets()
        {
            ProcessStartInfo start = new ProcessStartInfo("xclip", "-o -selection clipboard -t TARGETS");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process xclip = Process.Start(start))
            {
                // The output is read asynchronously before the wait, so a full pipe cannot stall
                // xclip.
                System.Threading.Tasks.Task<string> output = xclip.StandardOutput.ReadToEndAsync();
                WaitFor(() => xclip.HasExited);
                return output.Result;
            }
        }

        [Fact]
        public void AboutOpensAnAboutFormAndANewOneAfterItClosed()
        {
            this.form.Item("About").PerformClick();
            // Single() fails if the first click opened no dialog or more than one.
            AboutForm first = Application.OpenForms.OfType<AboutForm>().Single();
            Assert.True(first.Visible);
            first.Close();
            this.form.Item("About").PerformClick();
            AboutForm second = Application.OpenForms.OfType<AboutForm>().Single();
            // Once the first dialog is closed, the next click must make a new instance rather than
            // reuse the old one.
            Assert.NotSame(first, second);
            Assert.True(second.Visible);
        }

        [Fact]
        public void HelpFileShipsNextToTheProgram()
        {
            // CodeBase is a URI, so LocalPath turns it into a file path in the folder the assembly
            // was loaded from.
            string help = Path.Combine(Path.GetDirectoryName(new Uri(typeof(MainForm).Assembly.CodeBase).LocalPath), "SuperMag.chm");
            byte[] header = new byte[4];
            using (FileStream file = File.OpenRead(help))
            {
                file.Read(header, 0, 4);
            }
            // A compiled HTML Help file begins with the four ASCII bytes ITSF.
            Assert.Equal("ITSF", System.Text.Encoding.ASCII.GetString(header));
        }

        [Fact]
        public void ExitEndsTheProgramAndClosingRemovesHotKeyAndHook()
        {
            MainForm main = Central.Start(new string[0]);
            IntPtr handle = main.Handle;
            EventHandler exit = null;
            // The Idle handler removes itself before clicking Exit, so Exit is clicked only once,
            // after the run has started.
            exit = (sender, e) =>
            {
                Application.Idle -= exit;
                TestForm.Item(main, "Exit").PerformClick();
            };
            Application.Idle += exit;
            using (System.Windows.Forms.Timer stop = new System.Windows.Forms.Timer())
            {
                stop.Interval = 5000;
                // The timer ends the run after 5 seconds, so the test finishes even if Exit fails
                // to end it.
                stop.Tick += (sender, e) => Application.ExitThread();    // ends a run that Exit does not end
                stop.Start();
                Application.Run(main);
            }
            // IsDisposed is read before the explicit Dispose, because after that call it would be
            // true either way.
            bool exited = main.IsDisposed;
            main.Dispose();
            Assert.True(exited);
            // UnregisterHotKey returns false when no hot key with that id is still registered on
            // the handle.
            Assert.False(Win32.UnregisterHotKey(handle, (int)HotKey.Hide));
            MovePointer(new Point(200, 150));              // a hook left running would call the disposed form
            WaitFor(() => false, 300);
        }
    }
}
