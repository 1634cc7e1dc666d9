/*
 * Declares the message, hook and modifier constants and imports the user32 functions for the
 * cursor, hot keys and the low-level mouse hook. MouseHook installs and chains the hook through
 * these imports, and Central registers the Ctrl+Alt+M hot key.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SuperMag.Win
{
    /// <summary>
    /// Win32: cursor, hot key and mouse hook functions
    /// </summary>
    public class Win32
    {
        /// <summary>
        /// WM_HOTKEY is the message the registered window gets when its hot key is pressed. Its
        /// wParam holds the id that was given to RegisterHotKey.
        /// </summary>
        public const int WM_HOTKEY = 0x0312;
        public const int WM_MOUSEMOVE = 0x0200;
        public const int WH_MOUSE_LL = 14;
        public const int HC_ACTION = 0;
        /// <summary>
        /// These modifier flags are combined with a bitwise OR, so Ctrl+Alt is 0x0003.
        /// </summary>
        public const int MOD_ALT = 0x0001;
        public const int MOD_CONTROL = 0x0002;
        /// <summary>
        /// hook procedure of SetWindowsHookEx
        /// </summary>
        public delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Fills the given point with the cursor's screen position and returns false on failure.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(ref Point point);
        [DllImport("user32.dll")]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, int modifiers, int key);
        [DllImport("user32.dll")]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);
        /// <summary>
        /// Passing thread id 0 installs a global hook. The delegate must stay referenced for as
        /// long as the hook is installed.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowsHookEx(int idHook, HookProc hookProc, IntPtr hMod, int threadId);
        [DllImport("user32.dll")]
        public static extern bool UnhookWindowsHookEx(IntPtr hHook);
        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hHook, int nCode, IntPtr wParam, IntPtr lParam);
    }
}
