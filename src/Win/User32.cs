using System.Runtime.InteropServices;

namespace SuperMag.Win
{
    /// <summary>
    /// User32: the desktop window and its device context
    /// </summary>
    public class User32
    {
        [DllImport("user32.dll")]
        public static extern int GetDesktopWindow();
        [DllImport("user32.dll")]
        public static extern int GetWindowDC(int hWnd);
        [DllImport("user32.dll")]
        public static extern int ReleaseDC(int hWnd, int hDC);
    }
}
