using System.Runtime.InteropServices;
using System.Windows;

namespace fmWPFBase.Utilities
{
    /// <summary>Clipboard helpers.</summary>
    public static class ClipboardUtil
    {
        /// <summary>Puts the text on the clipboard; false when the clipboard is busy.</summary>
        public static bool SetTextToClipboard(string text) {
            try {
                Clipboard.SetText(text ?? string.Empty);
                return true;
            } catch (COMException) {
                return false;
            }
        }
    }
}
