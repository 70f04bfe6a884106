/*
 * Holds a lazily created instance whose private event passes the changed blank model to its
 * handlers. Reset drops the instance and, with it, every registered handler.
 */
using Sylenix.Dental;

namespace fmWPFApp.AppLogic
{
    public delegate void BlankModelChangedHandler(BlankModel blankModel);

    /// <summary>Application wide events of the framework (the blank model shown has changed).</summary>
    public class AppEvents
    {
        private static AppEvents sInstance;
        private event BlankModelChangedHandler mBlankModelChanged;

        public static AppEvents GetInstance()
        {
            return sInstance ?? (sInstance = new AppEvents());
        }

        public void RegisterBlankModelChanged(BlankModelChangedHandler handler)
        {
            // Removing the handler first keeps it registered at most once, so registering twice
            // does not make it run twice per raise.
            mBlankModelChanged -= handler;
            mBlankModelChanged += handler;
        }

        public void DeregisterBlankModelChanged(BlankModelChangedHandler handler)
        {
            mBlankModelChanged -= handler;
        }

        public void RaiseBlankModelChanged(BlankModel blankModel)
        {
            mBlankModelChanged?.Invoke(blankModel);
        }

        internal static void Reset()
        {
            sInstance = null;
        }
    }
}
