/*
 * Imports the GDI functions that copy a stretched part of the screen into a bitmap. Handles are
 * passed as int, and each DC or bitmap made here must be freed with DeleteDC or DeleteObject.
 */
using System.Runtime.InteropServices;

namespace SuperMag.Win
{
    /// <summary>
    /// GDI32: device contexts and bitmaps for the screen capture
    /// </summary>
    public class GDI32
    {
        /// <summary>
        /// Makes a memory DC that matches the given DC, so a bitmap can be selected into it and
        /// drawn on.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int CreateCompatibleDC(int hDC);
        [DllImport("gdi32.dll")]
        public static extern int CreateCompatibleBitmap(int hDC, int width, int height);
        /// <summary>
        /// Returns the object that was selected before, which can be selected back before the DC is
        /// deleted.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int SelectObject(int hDC, int hObject);
        /// <summary>
        /// StretchBlt: returns 0 on failure
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int StretchBlt(int hDCDest, int xDest, int yDest, int widthDest, int heightDest, int hDCSrc, int xSrc, int ySrc, int widthSrc, int heightSrc, int rasterOp);
        [DllImport("gdi32.dll")]
        public static extern int DeleteDC(int hDC);
        [DllImport("gdi32.dll")]
        public static extern int DeleteObject(int hObject);
    }
}
