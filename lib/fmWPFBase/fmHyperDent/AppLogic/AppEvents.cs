namespace fmHyperDent.AppLogic {
    /// <summary>Application-wide events of the dental logic (environment loading).</summary>
    public class AppEvents {
        public delegate void EnvironmentLoadHandler(bool loadBegins);

        private static readonly AppEvents mInstance = new AppEvents();
        private event EnvironmentLoadHandler mEnvironmentLoad;

        /// <summary>The single instance.</summary>
        public static AppEvents GetInstance() {
            return mInstance;
        }

        /// <summary>Adds a handler called when loading a machine/fixture environment begins and ends.</summary>
        public void RegisterEnvironmentLoad(EnvironmentLoadHandler handler) {
            mEnvironmentLoad -= handler;
            mEnvironmentLoad += handler;
        }

        public void DeregisterEnvironmentLoad(EnvironmentLoadHandler handler) {
            mEnvironmentLoad -= handler;
        }

        /// <summary>Tells all handlers that an environment load begins (true) or ended (false).</summary>
        public void RaiseEnvironmentLoad(bool loadBegins) {
            mEnvironmentLoad?.Invoke(loadBegins);
        }
    }
}
