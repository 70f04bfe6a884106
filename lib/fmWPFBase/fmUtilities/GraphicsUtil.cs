using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace fmUtilities
{
    /// <summary>System.Drawing helpers.</summary>
    public static class GraphicsUtil
    {
        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr handle);

        /// <summary>An icon of the bitmap (the caller disposes it).</summary>
        public static Icon ImageToIcon(Bitmap bitmap) {
            if (bitmap == null)
                return null;
            // The icon from FromHandle does not own the handle. Returning a clone lets the
            // GetHicon handle be destroyed here.
            IntPtr handle = bitmap.GetHicon();
            try {
                return (Icon)Icon.FromHandle(handle).Clone();
            } finally {
                DestroyIcon(handle);
            }
        }
    }
}
