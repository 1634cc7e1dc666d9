/*
 * Runs a borderless, always-on-top magnifier window that follows a screen point, copies the
 * desktop area around it and shows it enlarged with a crosshair and the sampled pixel's hex color.
 * SetLocation is the hub. It centers the form on the point and calls CaptureScreen, which
 * stretches a (Width / zoomFactor) by (Height / zoomFactor) desktop patch into a bitmap handed to
 * SetImage. SetImage's Refresh then leads to MainForm_Paint. Most mouse, key, wheel, hotkey and
 * tray-menu handlers end in SetLocation, SetZoom, SetOpacity, the two resize methods or
 * ShowAndHide. The rightDown, drag and ignore flags together turn a right-button drag into a
 * resize whose recapture waits until release.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SuperMag.Win;

namespace SuperMag.Forms
{
    /// <summary>
    /// MainForm
    /// </summary>
    public class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Resize bounds in form pixels. The resize methods snap to k * 2 * zoomFactor + zoomFactor
        /// with k = bound / (2 * zoomFactor), which can land a little off the bound: for 796 at
        /// zoom 4 it stays 796, at zoom 8 it becomes 792.
        /// </summary>
        private const int MAX_WIDTH  = 796;
        private const int MAX_HEIGHT = 596;
        private const int MIN_WIDTH  = 188;
        private const int MIN_HEIGHT = 128;
        /// <summary>
        /// Lowest Opacity that SetOpacity allows; SetOpacity clamps the upper end to 0.999.
        /// </summary>
        private const double MIN_OPACITY = 0.25;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenu contextMenu;
        private System.Windows.Forms.MenuItem itemClose;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem itemOpacityNone;
        private System.Windows.Forms.MenuItem itemOpacity10;
        private System.Windows.Forms.MenuItem itemOpacity20;
        private System.Windows.Forms.MenuItem itemOpacity30;
        private System.Windows.Forms.MenuItem itemOpacity40;
        private System.Windows.Forms.MenuItem itemOpacity50;
        private System.Windows.Forms.MenuItem itemShow;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem itemHelp;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem itemZoom1;
        private System.Windows.Forms.MenuItem itemZoom2;
        private System.Windows.Forms.MenuItem itemZoom4;
        private System.Windows.Forms.MenuItem itemZoom8;
        /// <summary>
        /// Screen point being magnified, in screen coordinates; the form is centered on it and the
        /// capture is sampled around it.
        /// </summary>
        private Point currentPoint;
        private bool track = false;                            // track mode: true/false
        /// <summary>
        /// Pixels passed to the resize methods per Ctrl+arrow press; SetZoom recomputes it, and the
        /// initial 8 matches the initial zoomFactor of 4.
        /// </summary>
        private int sizeStep = 8;
        private Point trackPoint = new Point(0, 0);            // only tracking when the tracking is on: 'track = true'
        /// <summary>
        /// True while the right button is held; with it set, any change of point in SetLocation
        /// turns on drag.
        /// </summary>
        private bool rightDown;
        private bool drag = false;                                // dragging mode: true/false
        /// <summary>
        /// Re-entry guard: during a drag resize the resize methods call back into SetLocation, and
        /// this flag makes that nested call do nothing.
        /// </summary>
        private bool ignore;
        /// <summary>
        /// Holds doubled movement too small for a whole 2 * zoomFactor step; it carries over
        /// between calls and may be negative.
        /// </summary>
        private int dragXDelta;                                // for "ResizeHorizontal()"
        private int dragYDelta;                                // for "ResizeVertical()"
        /// <summary>
        /// While true, MainForm_VisibleChanged forces the form back to invisible; only the show
        /// branch of ShowAndHide clears it.
        /// </summary>
        private bool hidden;
        /// <summary>
        /// Current magnified capture, owned by the form: each replacement disposes the previous
        /// image, and a drag resize sets it to null so nothing stale is drawn.
        /// </summary>
        private Image myImage;
        private bool controlPressed = false;
        private bool shiftPressed = false;
        /// <summary>
        /// Last sampled pixel color as six upper-case hex digits; it is updated whenever Paint
        /// draws the info box and is what C, Shift+C and Ctrl+left click copy.
        /// </summary>
        private string txtColor = "FFFFFF";
        private System.Windows.Forms.MenuItem itemAbout;
        private AboutForm aboutForm = new AboutForm();
        /// <summary>
        /// Screen-to-form magnification; the initial 4 matches the 4x menu item that starts
        /// checked.
        /// </summary>
        private int zoomFactor = 4;
        private SolidBrush brushCrossPosition = new SolidBrush(Color.Green);
        private SolidBrush brushCrossTrack = new SolidBrush(Color.Red);
        private Font fontTrack = new Font(FontFamily.GenericMonospace, 10, FontStyle.Bold);
        private SolidBrush brushTrack = new SolidBrush(Color.Black);
        private SolidBrush brushTrackBack = new SolidBrush(Color.Yellow);
        /// <summary>
        /// constructor
        /// </summary>
        public MainForm(bool inHidden)
        {
            // Double buffering with all painting done in WM_PAINT avoids flicker from the frequent
            // Refresh calls; ResizeRedraw repaints on every size change.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            InitializeComponent();
            hidden = inHidden;
            // When starting visible, ShowAndHide places the form at the cursor, captures and shows
            // it; otherwise it stays hidden until the hotkey, tray icon or menu shows it.
            if (!hidden)
            {
                ShowAndHide();
            }
            // The wheel changes zoom, or opacity while Ctrl is held.
            MouseWheel += new MouseEventHandler(MainForm_MouseWheel);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                // Mono's NotifyIcon(IContainer) leaves the icon out of the container; undisposed,
                // its finalizer hangs Mono's exit.
                notifyIcon.Dispose();
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Builds the tray icon with its context menu and sets up the form. The menu Index values
        /// fix item order, the 4x item starts checked to match zoomFactor, and Opacity 0.8 matches
        /// the 20% entry.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.itemAbout = new System.Windows.Forms.MenuItem();
            this.itemHelp = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.itemZoom1 = new System.Windows.Forms.MenuItem();
            this.itemZoom2 = new System.Windows.Forms.MenuItem();
            this.itemZoom4 = new System.Windows.Forms.MenuItem();
            this.itemZoom8 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.itemOpacityNone = new System.Windows.Forms.MenuItem();
            this.itemOpacity10 = new System.Windows.Forms.MenuItem();
            this.itemOpacity20 = new System.Windows.Forms.MenuItem();
            this.itemOpacity30 = new System.Windows.Forms.MenuItem();
            this.itemOpacity40 = new System.Windows.Forms.MenuItem();
            this.itemOpacity50 = new System.Windows.Forms.MenuItem();
            this.itemShow = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.itemClose = new System.Windows.Forms.MenuItem();
            //
            // notifyIcon
            //

            this.notifyIcon.ContextMenu = this.contextMenu;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "Super Magnifier";
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseDown += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDown);
            //
            // contextMenu
            //

            this.contextMenu.MenuItems.AddRange(
            new System.Windows.Forms.MenuItem[] {
            this.itemAbout,
            this.itemHelp,
            this.menuItem2,
            this.menuItem4,
            this.menuItem3,
            this.itemShow,
            this.menuItem1,
            this.itemClose});
            //
            // itemAbout
            //

            this.itemAbout.Index = 0;
            this.itemAbout.Text = "About";
            this.itemAbout.Click += new System.EventHandler(this.itemAbout_Click);
            //
            // itemHelp
            //

            this.itemHelp.Index = 1;
            this.itemHelp.Text = "Help";
            this.itemHelp.Click += new System.EventHandler(this.itemHelp_Click);
            //
            // menuItem2
            //

            this.menuItem2.Index = 2;
            this.menuItem2.Text = "-";
            //
            // menuItem4
            //

            this.menuItem4.Index = 3;
            this.menuItem4.MenuItems.AddRange(
            new System.Windows.Forms.MenuItem[] {
            this.itemZoom1,
            this.itemZoom2,
            this.itemZoom4,
            this.itemZoom8});
            this.menuItem4.Text = "Zoom";
            //
            // itemZoom1
            //

            this.itemZoom1.Index = 0;
            this.itemZoom1.RadioCheck = true;
            this.itemZoom1.Text = "off";
            this.itemZoom1.Click += new System.EventHandler(this.itemZoom1_Click);
            //
            // itemZoom2
            //

            this.itemZoom2.Index = 1;
            this.itemZoom2.RadioCheck = true;
            this.itemZoom2.Text = "2x";
            this.itemZoom2.Click += new System.EventHandler(this.itemZoom2_Click);
            //
            // itemZoom4
            //

            this.itemZoom4.Checked = true;
            this.itemZoom4.Index = 2;
            this.itemZoom4.RadioCheck = true;
            this.itemZoom4.Text = "4x";
            this.itemZoom4.Click += new System.EventHandler(this.itemZoom4_Click);
            //
            // itemZoom8
            //

            this.itemZoom8.Index = 3;
            this.itemZoom8.RadioCheck = true;
            this.itemZoom8.Text = "8x";
            this.itemZoom8.Click += new System.EventHandler(this.itemZoom8_Click);
            //
            // menuItem3
            //

            this.menuItem3.Index = 4;
            this.menuItem3.MenuItems.AddRange(
            new System.Windows.Forms.MenuItem[] {
            this.itemOpacityNone,
            this.itemOpacity10,
            this.itemOpacity20,
            this.itemOpacity30,
            this.itemOpacity40,
            this.itemOpacity50});
            this.menuItem3.Text = "Opacity";
            //
            // itemOpacityNone
            //

            this.itemOpacityNone.Index = 0;
            this.itemOpacityNone.Text = "none";
            this.itemOpacityNone.Click += new System.EventHandler(this.itemOpacityNone_Click);
            //
            // itemOpacity10
            //

            this.itemOpacity10.Index = 1;
            this.itemOpacity10.Text = "10%";
            this.itemOpacity10.Click += new System.EventHandler(this.itemOpacity10_Click);
            //
            // itemOpacity20
            //

            this.itemOpacity20.Index = 2;
            this.itemOpacity20.Text = "20%";
            this.itemOpacity20.Click += new System.EventHandler(this.itemOpacity20_Click);
            //
            // itemOpacity30
            //

            this.itemOpacity30.Index = 3;
            this.itemOpacity30.Text = "30%";
            this.itemOpacity30.Click += new System.EventHandler(this.itemOpacity30_Click);
            //
            // itemOpacity40
            //

            this.itemOpacity40.Index = 4;
            this.itemOpacity40.Text = "40%";
            this.itemOpacity40.Click += new System.EventHandler(this.itemOpacity40_Click);
            //
            // itemOpacity50
            //

            this.itemOpacity50.Index = 5;
            this.itemOpacity50.Text = "50%";
            this.itemOpacity50.Click += new System.EventHandler(this.itemOpacity50_Click);
            //
            // itemShow
            //

            this.itemShow.Index = 5;
            this.itemShow.Text = "Show";
            this.itemShow.Click += new System.EventHandler(this.itemShow_Click);
            //
            // menuItem1
            //

            this.menuItem1.Index = 6;
            this.menuItem1.Text = "-";
            //
            // itemClose
            //

            this.itemClose.Index = 7;
            this.itemClose.Text = "Exit";
            this.itemClose.Click += new System.EventHandler(this.itemClose_Click);
            //
            // MainForm
            //

            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(324, 164);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Opacity = 0.8;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Super Magnifier";
            this.TopMost = true;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseDown);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.MainForm_KeyPress);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MainForm_MouseUp);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyUp);
            this.VisibleChanged += new System.EventHandler(this.MainForm_VisibleChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.MainForm_Paint);
        }
        #endregion
        /// <summary>
        /// setLocation
        /// </summary>
        /// <param name="point"></param>
        public void SetLocation(Point point)
        {
            // A right-button press followed by a move to a different point starts a drag resize;
            // drag stays on until MainForm_MouseUp clears it.
            if (rightDown)
            {
                if (this.currentPoint.X != point.X || this.currentPoint.Y != point.Y)
                {
                    drag = true;
                }
            }
            if (drag)
            {
                if (!ignore)
                {
                    // The capture is dropped so Paint shows only the border while dragging; the
                    // next capture comes when the drag ends.
                    if (this.myImage != null)
                    {
                        this.myImage.Dispose();
                        myImage = null;
                    }
                    ignore = true;
                    // The movement since the last point feeds both axes; for example, 5 right and
                    // 3 down give ResizeHorizontal(5) and ResizeVertical(3). Their nested
                    // SetLocation calls return at once because ignore is set.
                    ResizeHorizontal(point.X - currentPoint.X);
                    ResizeVertical(point.Y - currentPoint.Y);
                    // currentPoint follows the mouse, so on release the form re-centers where the
                    // drag ended.
                    currentPoint = point;
                    this.Refresh();
                    ignore = false;
                }
            }
            else
            {
                currentPoint = point;
                // Example: Width 324 and Height 164 at point (500, 300) put the form at (338,
                // 218).
                this.Location = new Point(point.X - (this.Width / 2), point.Y - (this.Height / 2));
                this.CaptureScreen();
            }
        }
        /// <summary>
        /// set form opacity
        /// </summary>
        /// <param name="increaseDecrease"></param>
        public void SetOpacity(double increaseDecrease)
        {
            // Example: Opacity 0.8 plus 0.05 gives 0.85; 0.3 minus 0.1 would give 0.2 and is
            // raised to 0.25.
            double tempOpacity = Opacity + increaseDecrease;
            if (tempOpacity < MIN_OPACITY)
            {
                tempOpacity = MIN_OPACITY;
            }
            else if (tempOpacity > 0.999)
            {
                tempOpacity = 0.999;
            }
            // The property is set only when the value changes, so repeated presses at a limit do
            // not set it again.
            if (this.Opacity != tempOpacity)
            {
                this.Opacity = tempOpacity;
            }
        }
        /// <summary>
        /// set form zoom
        /// </summary>
        /// <param name="zoom"></param>
        public void SetZoom(int zoom)
        {
            // All zoom check marks are cleared and the matching one is set; a zoom other than 1,
            // 2, 4 or 8 leaves none checked.
            this.zoomFactor = zoom;
            this.itemZoom1.Checked = false;
            this.itemZoom2.Checked = false;
            this.itemZoom4.Checked = false;
            this.itemZoom8.Checked = false;
            switch (this.zoomFactor)
            {
                case 1:
                    this.itemZoom1.Checked = true;
                    break;
                case 2:
                    this.itemZoom2.Checked = true;
                    break;
                case 4:
                    this.itemZoom4.Checked = true;
                    break;
                case 8:
                    this.itemZoom8.Checked = true;
                    break;
            }
            // The keyboard resize step is one full 2 * zoomFactor unit, doubled by ResizeHorizontal
            // and ResizeVertical, so each key press changes the size by exactly two zoomed pixels
            // per side.
            sizeStep = this.zoomFactor * 2;
            // Forces each side to an odd multiple of zoomFactor, because W - (W % 2z) + z always
            // has that form. Example: Width 324 at zoom 8 gives 324 % 16 = 4, so 324 + 8 - 4 = 328
            // = 41 * 8. An odd count of zoomed pixels keeps the sampled pixel in the exact middle.
            this.Width += this.zoomFactor - (this.Width % (this.zoomFactor * 2));
            this.Height += this.zoomFactor - (this.Height % (this.zoomFactor * 2));
            // Re-centers on the same point and recaptures at the new scale.
            this.SetLocation(currentPoint);
        }
        /// <summary>
        /// set image
        /// </summary>
        public Image SetImage
        {
            // Takes ownership of value after disposing the previous image, then repaints at once
            // through Refresh.
            set
            {
                if (myImage != null)
                {
                    myImage.Dispose();
                    myImage = null;
                }
                this.myImage = value;
                this.Refresh();
            }
        }
        /// <summary>
        /// Reads the desktop through GDI. Each zero handle or failed StretchBlt returns early, and
        /// an exception only prints to the console; either way the previous image stays in place.
        /// </summary>
        private void CaptureScreen()
        {
            int hDC;
            int hMemDC;
            int hBitmap;
            int hOld;

            try
            {
                // Device context of the whole desktop window, the copy source; Cleanup releases it
                // against the same window.
                hDC = User32.GetWindowDC(User32.GetDesktopWindow());
                if (hDC == 0)
                {
                    return;
                }
                // Memory DC into which the bitmap is selected as the StretchBlt target.
                hMemDC = GDI32.CreateCompatibleDC(hDC);
                if (hMemDC == 0)
                {
                    return;
                }
                hOld = GDI32.CreateCompatibleDC(hMemDC);
                if (hOld == 0)
                {
                    return;
                }

                int bitmapWidth = this.Width;
                int bitmapHeight = this.Height;

                // The bitmap has the form's full size, so StretchBlt enlarges each source pixel
                // into a zoomFactor-square block.
                hBitmap = GDI32.CreateCompatibleBitmap(hDC, bitmapWidth, bitmapHeight);
                if (hBitmap == 0)
                {
                    return;
                }

                // Example at zoom 4 with Width 324 and Height 164: the source starts 40 pixels
                // left of and 20 above currentPoint and spans 81 by 41 pixels, so currentPoint is
                // the middle source pixel.
                int sourceX = currentPoint.X - (this.Width / (2 * zoomFactor));
                int sourceY = currentPoint.Y - (this.Height / (2 * zoomFactor));

                int sourceWidth = this.Width / zoomFactor;
                int sourceHeight = this.Height / zoomFactor;

                int hOldMemBitmap = GDI32.SelectObject(hMemDC, hBitmap);

                if (hOldMemBitmap == 0)
                {
                    return;
                }
                // 13369376 = SRCCOPY
                if (GDI32.StretchBlt(hMemDC, 0, 0, this.Width, this.Height, hDC, sourceX, sourceY, sourceWidth, sourceHeight, 13369376) == 0)
                {
                    return;
                }

                // Image.FromHbitmap copies the GDI bitmap into a GDI+ image, which is why Cleanup
                // can delete hBitmap afterwards.
                this.SetImage = Image.FromHbitmap(new IntPtr(hBitmap));

                this.Cleanup(hBitmap, hDC, hMemDC);
                GDI32.DeleteDC(hOld);
            }
            catch (Exception)
            {
                Console.WriteLine("?");
            }
        }
        /// <summary>
        /// Releases the desktop DC, then deletes the memory DC and the GDI bitmap.
        /// </summary>
        private void Cleanup(int hBitmap, int hdcSrc, int hdcDest)
        {
            User32.ReleaseDC(User32.GetDesktopWindow(), hdcSrc);
            GDI32.DeleteDC(hdcDest);
            GDI32.DeleteObject(hBitmap);
        }
        /// <summary>
        /// show or hide form
        /// </summary>
        public void ShowAndHide()
        {
            // Hiding stops the mouse hook and shows the cursor; showing hides the cursor and
            // starts the hook. Cursor.Hide and Cursor.Show stay paired across the two branches.
            if (this.Visible)
            {
                this.Visible = false;
                Central.MouseHook.Stop();
                Cursor.Show();
            }
            else
            {
                Point p = new Point(0, 0);
                Win32.GetCursorPos(ref p);
                Cursor.Hide();
                Central.MouseHook.Start();
                // SetLocation runs before Visible is set, so the form appears already centered on
                // the cursor with a fresh capture.
                SetLocation(p);
                // hidden must be cleared before Visible becomes true, or MainForm_VisibleChanged
                // would hide the form again at once.
                hidden = false;
                this.Visible = true;
            }
        }
        /// <summary>
        /// resize vertical
        /// </summary>
        /// <param name="delta"></param>
        public void ResizeVertical(int delta)
        {
            // Movement is doubled because the form stays centered and grows on both sides. Only
            // whole 2 * zoomFactor steps are applied, and the signed remainder carries over.
            // Example at zoom 4: delta 3 gives 6 with no change; another 3 gives 12, so Height
            // grows by 8 and 4 carries over.
            dragYDelta += (delta * 2);
            int i = dragYDelta / (zoomFactor * 2);
            if (Math.Abs(i) > 0)
            {
                dragYDelta = (dragYDelta % (zoomFactor * 2));
                this.Height += (i * (zoomFactor * 2));
                // At zoom 4 an oversize height becomes 596 / 8 = 74, then 74 * 8 + 4 = 596; an
                // undersize one becomes 128 / 8 = 16, then 16 * 8 + 4 = 132.
                if (this.Height > MAX_HEIGHT)
                {
                    i = MAX_HEIGHT / (zoomFactor * 2);
                    this.Height = (i * (zoomFactor * 2)) + zoomFactor;
                }
                else if (this.Height < MIN_HEIGHT)
                {
                    i = MIN_HEIGHT / (zoomFactor * 2);
                    this.Height = (i * (zoomFactor * 2)) + zoomFactor;
                }
                // Outside a drag this re-centers and recaptures; inside a drag ignore makes it do
                // nothing.
                this.SetLocation(this.currentPoint);
            }
        }
        /// <summary>
        /// resize horizontal
        /// </summary>
        /// <param name="delta"></param>
        public void ResizeHorizontal(int delta)
        {
            // Same scheme as ResizeVertical on the X axis. Example at zoom 8: a Ctrl+Right press
            // passes 16, dragXDelta becomes 32, i = 2, and Width grows by 32 with no remainder.
            dragXDelta += (delta * 2);
            int i = dragXDelta / (zoomFactor * 2);
            if (Math.Abs(i) > 0)
            {
                dragXDelta = (dragXDelta % (zoomFactor * 2));
                this.Width += (i * (zoomFactor * 2));
                if (this.Width > MAX_WIDTH)
                {
                    // At zoom 4 an oversize width becomes 99 * 8 + 4 = 796; an undersize one
                    // becomes 23 * 8 + 4 = 188.
                    i = MAX_WIDTH / (zoomFactor * 2);
                    this.Width = (i * (zoomFactor * 2)) + zoomFactor;
                }
                else if (this.Width < MIN_WIDTH)
                {
                    i = MIN_WIDTH / (zoomFactor * 2);
                    this.Width = (i * (zoomFactor * 2)) + zoomFactor;
                }
                this.SetLocation(this.currentPoint);
            }
        }
        /// <summary>
        /// WndProc: used to capture the 'hotkey events'.
        /// </summary>
        /// <param name="message"></param>
        protected override void WndProc(ref Message message)
        {
            try
            {
                // For WM_HOTKEY, WParam holds the hotkey's identifier, cast here to HotKey. Only
                // Hide is acted on, and every message still goes on to base.WndProc.
                if (message.Msg == Win32.WM_HOTKEY)
                {
                    HotKey hotKey = (HotKey)(int)message.WParam;
                    if (hotKey == HotKey.Hide)
                    {
                        ShowAndHide();
                    }
                }
                base.WndProc(ref message);
            }
            catch (Exception ex)
            {
                // Exceptions from message handling are printed and swallowed so they do not leave
                // WndProc.
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Releases what the form holds outside its components container: the about window, the
        /// hotkeys, the mouse hook and the current capture. The close is never cancelled.
        /// </summary>
        private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!aboutForm.IsDisposed)
            {
                aboutForm.Dispose();
            }
            Central.RemoveHotKeys();
            Central.MouseHook.Stop();
            if (this.myImage != null)
            {
                this.myImage.Dispose();
                myImage = null;
            }
        }
        private void MainForm_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                rightDown = true;
                // Zeroing the carried remainders keeps an earlier resize from shifting the first
                // step of a new drag.
                dragXDelta = 0;
                dragYDelta = 0;
            }
        }
        private void MainForm_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                rightDown = false;
                // A finished drag re-centers and takes its first capture since the drag began; a
                // right click without movement toggles the form instead.
                if (drag)
                {
                    drag = false;
                    SetLocation(this.currentPoint);
                }
                else
                {
                    this.ShowAndHide();
                }
            }
            else if (e.Button == MouseButtons.Left)
            {
                // Ctrl+left click copies the color with a leading '#'. A plain left click toggles
                // tracking, with the anchor read from the actual cursor position.
                if (controlPressed)
                {
                    Clipboard.SetDataObject("#"+txtColor);
                }
                else
                {
                    if (track)
                    {
                        track = false;
                    }
                    else
                    {
                        Win32.GetCursorPos(ref trackPoint);
                        track = true;
                    }
                    // Recaptures and repaints so the tracking lines appear or vanish at once.
                    SetLocation(currentPoint);
                }
            }
        }
        private void notifyIcon_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ShowAndHide();
            }
        }
        private void itemClose_Click(object sender, System.EventArgs e)
        {
            Close();
        }
        private void itemShow_Click(object sender, System.EventArgs e)
        {
            ShowAndHide();
        }
        /// <summary>
        /// The labels give transparency, so 10% sets Opacity 0.9. Each opacity and zoom menu item
        /// also toggles visibility through ShowAndHide.
        /// </summary>
        private void itemOpacityNone_Click(object sender, System.EventArgs e)
        {
            Opacity = 0.999;
            ShowAndHide();
        }
        private void itemOpacity10_Click(object sender, System.EventArgs e)
        {
            Opacity = 0.9;
            ShowAndHide();
        }
        private void itemOpacity20_Click(object sender, System.EventArgs e)
        {
            Opacity = 0.8;
            ShowAndHide();
        }
        private void itemOpacity30_Click(object sender, System.EventArgs e)
        {
            Opacity = 0.7;
            ShowAndHide();
        }
        private void itemOpacity40_Click(object sender, System.EventArgs e)
        {
            Opacity = 0.6;
            ShowAndHide();
        }
        private void itemOpacity50_Click(object sender, System.EventArgs e)
        {
            Opacity = 0.5;
            ShowAndHide();
        }
        private void itemHelp_Click(object sender, System.EventArgs e)
        {
            Help.ShowHelp(this, "SuperMag.chm");
        }
        /// <summary>
        /// Draws the yellow info box with the color of the form pixel at cP and, while tracking,
        /// the signed pixel span in tP. Because cP is the form center, the box sits a quarter of
        /// the way across and three quarters down.
        /// </summary>
        private void DrawTrackString(Graphics g, Point cP, Point tP)
        {
            // GetPixel needs a Bitmap, so a temporary copy of myImage is made and disposed right
            // after.
            Bitmap b = new Bitmap(myImage);
            Color foreColor = b.GetPixel(cP.X, cP.Y);
            b.Dispose();
            // ToArgb puts alpha in the top byte. For an opaque pixel the hex text has eight
            // digits, such as ff12ab34, and dropping the first two leaves 12AB34.
            txtColor = String.Format("{0:x6}", foreColor.ToArgb()).Substring(2).ToUpper();
            string txt = "c: " + txtColor;
            SizeF sizeColor = g.MeasureString(txt, fontTrack);
            int largestWidth = (int)sizeColor.Width;
            int sumHeights = (int)sizeColor.Height;
            string txtX = "w: " + tP.X + "px";
            string txtY = "h: " + tP.Y + "px";
            if (track)
            {
                SizeF sizeX = g.MeasureString(txtX, fontTrack);
                SizeF sizeY = g.MeasureString(txtY, fontTrack);
                int largestX_Y = (int)((sizeX.Width < sizeY.Width) ? sizeY.Width : sizeX.Width);
                int sumHeights_X_Y = (int)(sizeX.Height + sizeY.Height);
                largestWidth = (largestWidth > largestX_Y) ? largestWidth : largestX_Y;
                sumHeights += sumHeights_X_Y;
            }
            int x = (cP.X / 2) - (largestWidth / 2);
            int y = cP.Y + (cP.Y / 2) - (sumHeights / 2);
            // A box that would pass the bottom of the screen moves up by cP.Y, to about a quarter
            // of the height; one that would start left of the screen moves right by cP.X.
            if (this.Top + y + sumHeights > (Screen.FromPoint(currentPoint).Bounds.Height))
            {
                y -= (cP.Y);
            }
            if ((this.Left + x) < 0)
            {
                x += (cP.X);
            }
            Rectangle rect = new Rectangle(x, y, largestWidth, sumHeights);
            g.FillRectangle(this.brushTrackBack, rect);
            // While tracking, the w and h lines come first; each line advances by the color line's
            // height.
            int i = y;
            if (track)
            {
                g.DrawString(txtX, fontTrack, brushTrack, x + 1, i);
                i += (int)sizeColor.Height;
                g.DrawString(txtY, fontTrack, brushTrack, x + 1, i);
                i += (int)sizeColor.Height;
            }
            g.DrawString(txt, fontTrack, brushTrack, x + 1, i);
        }
        /// <summary>
        /// Draws four green bars of zoomFactor thickness from the edges toward p, leaving the
        /// zoomed pixel under p uncovered. Example at zoom 4 with p (162, 82): x = 160 and y = 80,
        /// and the right bar starts at Width - x = 164, just past the gap from 160 to 163.
        /// </summary>
        private void DrawPosition(Graphics g, Point p)
        {
            int x = p.X - (zoomFactor / 2);
            int y = p.Y - (zoomFactor / 2);
            g.FillRectangle(brushCrossPosition, x, 0, zoomFactor, y);
            g.FillRectangle(brushCrossPosition, x, y + zoomFactor, zoomFactor, Height - y);
            g.FillRectangle(brushCrossPosition, 0, y, x, zoomFactor);
            g.FillRectangle(brushCrossPosition, Width - x, y, x, zoomFactor);
        }
        /// <summary>
        /// Same layout as DrawPosition but with dotted red lines of pen width zoomFactor. p can lie
        /// outside the form, and then the lines are partly off the drawing area.
        /// </summary>
        private void DrawTrack(Graphics g, Point p)
        {
            int x = p.X - (zoomFactor / 2);
            int y = p.Y - (zoomFactor / 2);
            Pen pen = new Pen(brushCrossTrack, zoomFactor);
            pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            g.DrawLine(pen, x + (zoomFactor / 2), y, x + (zoomFactor / 2), 0);
            g.DrawLine(pen, x + (zoomFactor / 2), y + zoomFactor, x + (zoomFactor / 2), Height);
            g.DrawLine(pen, x, y + (zoomFactor / 2), 0, y + (zoomFactor / 2));
            g.DrawLine(pen, x + zoomFactor, y + (zoomFactor / 2), Width, y + (zoomFactor / 2));
            pen.Dispose();
        }
        private void MainForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            if (myImage != null)
            {
                g.DrawImage(myImage, 0, 0);
            }
            // During a drag only the border is drawn, since myImage is null then.
            if (!drag)
            {
                // Cursor position in form coordinates; once SetLocation has centered the form it
                // is (Width / 2, Height / 2).
                Point a = new Point(currentPoint.X - this.Left, currentPoint.Y - this.Top);
                DrawPosition(g, a);
                if (track)
                {
                    // The tracked point lies (currentPoint - trackPoint) source pixels from the
                    // cursor, which is that many times zoomFactor on the form.
                    Point b = new Point(a.X - ((currentPoint.X - trackPoint.X) * zoomFactor), a.Y - ((currentPoint.Y - trackPoint.Y) * zoomFactor));
                    DrawTrack(g, b);
                    // Inclusive signed span from trackPoint to the cursor: from X 100 to X 110
                    // gives 11, to X 90 gives -11, and equal points give 1.
                    Point c = new Point((currentPoint.X - trackPoint.X) + ((currentPoint.X < trackPoint.X) ? -1 : 1), (currentPoint.Y - trackPoint.Y) + ((currentPoint.Y < trackPoint.Y) ? -1 : 1));
                    DrawTrackString(g, a, c);
                }
                else
                {
                    // Without tracking the third argument is unused.
                    DrawTrackString(g, a, a);
                }
            }
            g.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
        }
        private void itemZoom1_Click(object sender, System.EventArgs e)
        {
            SetZoom(1);
            ShowAndHide();
        }
        private void itemZoom2_Click(object sender, System.EventArgs e)
        {
            SetZoom(2);
            ShowAndHide();
        }
        private void itemZoom4_Click(object sender, System.EventArgs e)
        {
            SetZoom(4);
            ShowAndHide();
        }
        private void itemZoom8_Click(object sender, System.EventArgs e)
        {
            SetZoom(8);
            ShowAndHide();
        }
        private void MainForm_VisibleChanged(object sender, System.EventArgs e)
        {
            // Undoes any attempt to show the form while hidden is set.
            if (this.hidden)
            {
                this.Visible = false;
            }
        }
        private void MainForm_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Wheel down halves the zoom down to 1, or raises opacity by 0.05 with Ctrl held;
            // wheel up does the reverse, doubling up to 8. Example: zoom 4 goes to 8 on wheel up,
            // and a further wheel up changes nothing.
            if (e.Delta < 0)
            {
                if (this.controlPressed)
                {
                    SetOpacity(0.05);
                }
                else if (zoomFactor > 1)
                {
                    SetZoom(zoomFactor / 2);
                }
            }
            else if (e.Delta > 0)
            {
                if (this.controlPressed)
                {
                    SetOpacity(-0.05);
                }
                else if (zoomFactor < 8)
                {
                    SetZoom(zoomFactor * 2);
                }
            }
        }
        private void MainForm_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // KeyChar 27 is Escape, which toggles the form like the other show/hide paths.
            if (e.KeyChar == 27)
            {
                ShowAndHide();
            }
        }
        private void itemAbout_Click(object sender, System.EventArgs e)
        {
            // A closed AboutForm is disposed, so a new one is made before showing it again.
            if (aboutForm.IsDisposed)
            {
                aboutForm = new AboutForm();
            }
            aboutForm.Show();
        }
        private void MainForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Ctrl state is kept in controlPressed for the wheel and mouse-up handlers. The key is
            // then handled by modifier, with Shift checked before Ctrl.
            if(e.KeyCode == Keys.ControlKey)
            {
                this.controlPressed = true;
            }
            else if(e.KeyCode == Keys.ShiftKey)
            {
                this.shiftPressed = true;
            }
            if (e.Shift)
            {
                switch (e.KeyCode)
                {
                    case Keys.Up:
                        // Arrows move the sampled point, not the system cursor; SetLocation
                        // re-centers the form and recaptures.
                        SetLocation(new Point(currentPoint.X, currentPoint.Y - 10));
                        break;
                    case Keys.Down:
                        SetLocation(new Point(currentPoint.X, currentPoint.Y + 10));
                        break;
                    case Keys.Right:
                        SetLocation(new Point(currentPoint.X + 10, currentPoint.Y));
                        break;
                    case Keys.Left:
                        SetLocation(new Point(currentPoint.X - 10, currentPoint.Y));
                        break;
                    case Keys.C:
                        Clipboard.SetDataObject("#" + txtColor, true);
                        break;
                }
            }
            else if (e.Control)
            {
                switch (e.KeyCode)
                {
                    case Keys.Up:
                        // Each press changes the side by 2 * sizeStep after doubling, which is 4 *
                        // zoomFactor pixels.
                        ResizeVertical(sizeStep);
                        break;
                    case Keys.Down:
                        ResizeVertical(-sizeStep);
                        break;
                    case Keys.Right:
                        ResizeHorizontal(sizeStep);
                        break;
                    case Keys.Left:
                        ResizeHorizontal(-sizeStep);
                        break;
                }
            }
            else
            {
                switch (e.KeyCode)
                {
                    case Keys.Up:
                        SetLocation(new Point(currentPoint.X, currentPoint.Y - 1));
                        break;
                    case Keys.Down:
                        SetLocation(new Point(currentPoint.X, currentPoint.Y + 1));
                        break;
                    case Keys.Right:
                        SetLocation(new Point(currentPoint.X + 1, currentPoint.Y));
                        break;
                    case Keys.Left:
                        SetLocation(new Point(currentPoint.X - 1, currentPoint.Y));
                        break;
                    case Keys.Return:
                        if (track)
                        {
                            track = false;
                        }
                        else
                        {
                            // Unlike a left click, Return anchors tracking at currentPoint, which
                            // can differ from the cursor after arrow-key moves.
                            this.trackPoint = currentPoint;
                            track = true;
                        }
                        SetLocation(currentPoint);
                        break;
                    // Minus makes the form more opaque and plus more transparent, in the same
                    // directions as Ctrl with the wheel.
                    case Keys.OemMinus:
                        SetOpacity(0.05);
                        break;
                    case Keys.Oemplus:
                        SetOpacity(-0.05);
                        break;
                    // Digit keys 1 to 4 select zoom 1, 2, 4 and 8; unlike the zoom menu items,
                    // they do not toggle visibility.
                    case Keys.D1:
                        SetZoom(1);
                        break;
                    case Keys.D2:
                        SetZoom(2);
                        break;
                    case Keys.D3:
                        SetZoom(4);
                        break;
                    case Keys.D4:
                        SetZoom(8);
                        break;
                    case Keys.C:
                        // Copies the bare hex color, without the '#' that Shift+C adds.
                        Clipboard.SetDataObject(txtColor, true);
                        break;
                    case Keys.B:
                        if (myImage != null)
                        {
                            // Copies the captured image only; the crosshair and info box are drawn
                            // in Paint and are not part of it.
                            Clipboard.SetDataObject(myImage, true);
                        }
                        break;
                }
            }
        }
        private void MainForm_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Releasing a modifier only clears its flag; F1 toggles the form and then opens the
            // help file.
            if (e.KeyCode == Keys.ControlKey)
            {
                this.controlPressed = false;
                return;
            }
            if (e.KeyCode == Keys.ShiftKey)
            {
                this.shiftPressed = false;
                return;
            }
            if (e.KeyCode == Keys.F1)
            {
                ShowAndHide();
                Help.ShowHelp(this, "SuperMag.chm");
            }
        }
        // EOF
    }
}
