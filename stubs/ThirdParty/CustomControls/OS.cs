// Stand-in for the file dialog's shell settings (CustomControls.OS): the folder view modes.
namespace CustomControls {
    public static class OS {
        /// <summary>How the dialog lists a folder.</summary>
        public enum FolderViewMode {
            Default,
            Icon
        }
    }
}
