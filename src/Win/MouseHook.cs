using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SuperMag.Win
{
    /// <summary>
    /// MouseHook: a low-level mouse hook that moves the magnifier with the mouse
    /// </summary>
    public class MouseHook
    {
        private IntPtr hHook = IntPtr.Zero;
        private Win32.HookProc hookProc;                       // kept referenced while the hook is installed
        /// <summary>
        /// install the hook unless it is installed
        /// </summary>
        public void Start()
        {
            if (this.hHook == IntPtr.Zero)
            {
                this.hookProc = new Win32.HookProc(this.HookCallback);
                this.hHook = Win32.SetWindowsHookEx(Win32.WH_MOUSE_LL, this.hookProc, Marshal.GetHINSTANCE(typeof(MouseHook).Module), 0);
            }
        }
        /// <summary>
        /// remove the hook
        /// </summary>
        public void Stop()
        {
            if (this.hHook != IntPtr.Zero)
            {
                Win32.UnhookWindowsHookEx(this.hHook);
                this.hHook = IntPtr.Zero;
            }
        }
        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode == Win32.HC_ACTION && (int)wParam == Win32.WM_MOUSEMOVE)
            {
                // MSLLHOOKSTRUCT starts with the cursor's screen point. The hook may be called on
                // another thread (it is under Mono's stand-in), so the form moves on its own.
                Point point = new Point(Marshal.ReadInt32(lParam), Marshal.ReadInt32(lParam, 4));
                Central.MainForm.BeginInvoke(new Action<Point>(Central.MainForm.SetLocation), point);
            }
            return Win32.CallNextHookEx(this.hHook, nCode, wParam, lParam);
        }
    }
}
