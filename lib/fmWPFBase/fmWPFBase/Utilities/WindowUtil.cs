using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace fmWPFBase.Utilities
{
    /// <summary>Window helpers.</summary>
    public static class WindowUtil
    {
        /// <summary>The active window of the application, else its main window.</summary>
        public static System.Windows.Window ActiveWindow =>
            Application.Current?.Windows.OfType<System.Windows.Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;

        /// <summary>Returns after the pending layout and rendering work of the UI thread is done.</summary>
        public static void WaitForRendering() {
            Dispatcher dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            dispatcher.Invoke(DispatcherPriority.ContextIdle, new Action(() => { }));
        }
    }
}
