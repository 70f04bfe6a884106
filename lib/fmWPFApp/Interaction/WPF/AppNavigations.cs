using System.Collections.Generic;
using System.Windows.Input;

namespace fmWPFApp.Interaction.WPF
{
    /// <summary>Handles a key pressed anywhere in the main window; set Handled to stop the others.</summary>
    public delegate void KeyDownHandler(KeyEventArgs e);

    /// <summary>
    /// Application wide key handling: panels register while shown; the main window passes every key
    /// down to them, the last registered first, until one marks it handled.
    /// </summary>
    public class AppNavigations
    {
        private static AppNavigations sInstance;
        private readonly List<KeyDownHandler> mKeyDownHandlers = new List<KeyDownHandler>();

        public static AppNavigations Instance => sInstance ?? (sInstance = new AppNavigations());

        public void RegisterKeyDown(KeyDownHandler handler)
        {
            if (handler != null)
            {
                mKeyDownHandlers.Remove(handler);
                mKeyDownHandlers.Add(handler);
            }
        }

        public void DeregisterKeyDown(KeyDownHandler handler)
        {
            mKeyDownHandlers.Remove(handler);
        }

        /// <summary>Passes the key to the registered handlers, newest first.</summary>
        public void RaiseKeyDown(KeyEventArgs e)
        {
            for (int i = mKeyDownHandlers.Count - 1; i >= 0 && !e.Handled; i--)
            {
                if (i < mKeyDownHandlers.Count)
                {
                    mKeyDownHandlers[i](e);
                }
            }
        }

        internal void Clear()
        {
            mKeyDownHandlers.Clear();
        }
    }
}
