using System;
using System.Windows.Forms;
using SuperMag.Forms;

namespace SuperMag.Win
{
    /// <summary>
    /// Central: starts the program and holds its mouse hook and main form
    /// </summary>
    public static class Central
    {
        /// <summary>
        /// the mouse hook; it exists before MainForm, whose constructor may start it
        /// </summary>
        public static MouseHook MouseHook = new MouseHook();
        /// <summary>
        /// the magnifier
        /// </summary>
        public static MainForm MainForm;
        /// <summary>
        /// main: 'SuperMag.exe /hide' starts with only the tray icon
        /// </summary>
        /// <param name="args"></param>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.Run(Start(args));
        }
        /// <summary>
        /// create the magnifier and register its hot key: Ctrl+Alt+M shows or hides it
        /// </summary>
        /// <param name="args"></param>
        public static MainForm Start(string[] args)
        {
            bool hidden = args.Length > 0 && args[0].ToLower() == "/hide";
            MainForm = new MainForm(hidden);
            Win32.RegisterHotKey(MainForm.Handle, (int)HotKey.Hide, Win32.MOD_CONTROL | Win32.MOD_ALT, (int)Keys.M);
            return MainForm;
        }
        /// <summary>
        /// unregister the hot keys
        /// </summary>
        public static void RemoveHotKeys()
        {
            Win32.UnregisterHotKey(MainForm.Handle, (int)HotKey.Hide);
        }
    }
}
