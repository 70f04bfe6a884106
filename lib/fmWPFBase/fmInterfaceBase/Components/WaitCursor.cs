/*
 * Shows a reference-counted wait cursor. The first live instance saves the current WPF override
 * cursor and sets the wait cursor. The disposal that brings the shared count back to zero restores
 * the saved cursor.
 */
using System;
using System.Windows.Input;

namespace fmInterfaceBase.Components {
    /// <summary>Shows the wait cursor over the application until disposed; nested uses keep it until the last one ends.</summary>
    public sealed class WaitCursor : IDisposable {
        private static int sCount;
        private static Cursor sPrevious;
        private bool mDisposed;

        public WaitCursor() {
            // Only the first instance saves the previous cursor, so nested instances don't
            // overwrite it with the wait cursor.
            if (sCount++ == 0) {
                sPrevious = Mouse.OverrideCursor;
                SetCursor(Cursors.Wait);
            }
        }

        public static WaitCursor Show() { return new WaitCursor(); }

        public void Dispose() {
            if (mDisposed)
                return;
            // The flag keeps a second Dispose of the same instance from lowering the shared count
            // again.
            mDisposed = true;
            if (--sCount == 0)
                SetCursor(sPrevious);
        }

        private static void SetCursor(Cursor cursor) {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            // The WPF cursor is set only on the dispatcher's thread, but the Windows Forms cursor
            // is always set: Wait maps to WaitCursor, and any other cursor maps to Default.
            if (dispatcher != null && dispatcher.CheckAccess())
                Mouse.OverrideCursor = cursor;
            System.Windows.Forms.Cursor.Current = cursor == Cursors.Wait ? System.Windows.Forms.Cursors.WaitCursor : System.Windows.Forms.Cursors.Default;
        }
    }
}
