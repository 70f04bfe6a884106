namespace fmHyperDent.API {
    /// <summary>State of the background process the application waits for (macros pause while it runs).</summary>
    public static class WaitForProcess {
        public enum BackgroundProcess { none, running, waitingForUserAction }

        public delegate void BackgroundProcessChangedHandler(BackgroundProcess status);

        /// <summary>Raised when the background process state changes.</summary>
        public static event BackgroundProcessChangedHandler BackgroundProcessChangedEvent;

        private static BackgroundProcess mState = BackgroundProcess.none;

        /// <summary>Current state; setting it tells the listeners.</summary>
        public static BackgroundProcess State {
            get { return mState; }
            set {
                if (mState == value) return;
                mState = value;
                BackgroundProcessChangedEvent?.Invoke(value);
            }
        }
    }
}
