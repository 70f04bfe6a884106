namespace fmInterfaceBase.Interaction.Navigation {
    /// <summary>The 3D mouse navigating the model views; one per application, released by Dispose.</summary>
    public sealed class SpaceMouseDevice : System.IDisposable {
        private static SpaceMouseDevice sInstance;

        private SpaceMouseDevice() { }

        public static SpaceMouseDevice GetInstance() {
            if (sInstance == null)
                sInstance = new SpaceMouseDevice();
            return sInstance;
        }

        public void Dispose() {
            if (sInstance == this)
                sInstance = null;
        }
    }
}
