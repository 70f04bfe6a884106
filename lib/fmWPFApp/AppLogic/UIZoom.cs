using System.Collections.Generic;

namespace fmWPFApp.AppLogic
{
    /// <summary>Tells the open framework windows that the zoom of their user interface has changed.</summary>
    public static class UIZoom
    {
        private static readonly List<fmAppWindow> sWindows = new List<fmAppWindow>();

        internal static void Register(fmAppWindow window)
        {
            if (!sWindows.Contains(window))
            {
                sWindows.Add(window);
            }
        }

        internal static void Deregister(fmAppWindow window)
        {
            sWindows.Remove(window);
        }

        /// <summary>Calls OnWindowZoomChanged on every open framework window.</summary>
        public static void SetWindowZoomActiveWnds(bool wasMaximizedBefore)
        {
            foreach (fmAppWindow window in sWindows.ToArray())
            {
                window.OnWindowZoomChanged(wasMaximizedBefore);
            }
        }

        internal static void Clear()
        {
            sWindows.Clear();
        }
    }
}
