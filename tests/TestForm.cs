using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SuperMag.Forms;
using SuperMag.Win;

namespace SuperMag.Tests
{
    /// <summary>
    /// TestForm: the magnifier, started hidden, driven through its own events
    /// </summary>
    public class TestForm : MainForm
    {
        public TestForm() : base(true)
        {
        }
        /// <summary>
        /// press and release a key, with its modifiers
        /// </summary>
        public void Key(Keys keys)
        {
            this.OnKeyDown(new KeyEventArgs(keys));
            this.OnKeyUp(new KeyEventArgs(keys));
        }
        /// <summary>
        /// press and release Ctrl around an action
        /// </summary>
        public void WithControl(Action action)
        {
            this.OnKeyDown(new KeyEventArgs(Keys.ControlKey | Keys.Control));
            action();
            this.OnKeyUp(new KeyEventArgs(Keys.ControlKey));
        }
        public void Press(MouseButtons button)
        {
            this.Down(button);
            this.Up(button);
        }
        public void Down(MouseButtons button)
        {
            this.OnMouseDown(new MouseEventArgs(button, 1, 0, 0, 0));
        }
        public void Up(MouseButtons button)
        {
            this.OnMouseUp(new MouseEventArgs(button, 1, 0, 0, 0));
        }
        public void Wheel(int delta)
        {
            this.OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta));
        }
        public void Escape()
        {
            this.OnKeyPress(new KeyPressEventArgs((char)27));
        }
        public void HotKeyMessage()
        {
            Message message = Message.Create(this.Handle, Win32.WM_HOTKEY, (IntPtr)HotKey.Hide, IntPtr.Zero);
            this.WndProc(ref message);
        }
        /// <summary>
        /// what the magnifier paints
        /// </summary>
        public Bitmap Painted()
        {
            Bitmap bitmap = new Bitmap(this.Width, this.Height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                this.OnPaint(new PaintEventArgs(g, this.ClientRectangle));
            }
            return bitmap;
        }
        /// <summary>
        /// the cursor's place in the window: its centre
        /// </summary>
        public Point Centre
        {
            get { return new Point(this.Width / 2, this.Height / 2); }
        }
        /// <summary>
        /// an item of the tray icon's menu, by its texts
        /// </summary>
        public static MenuItem Item(MainForm form, params string[] texts)
        {
            Menu menu = (Menu)typeof(MainForm).GetField("contextMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            foreach (string text in texts)
            {
                foreach (MenuItem item in menu.MenuItems)
                {
                    if (item.Text == text)
                    {
                        menu = item;
                    }
                }
            }
            return (MenuItem)menu;
        }
        public MenuItem Item(params string[] texts)
        {
            return Item(this, texts);
        }
    }
}
