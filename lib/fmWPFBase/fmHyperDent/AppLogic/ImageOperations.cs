namespace fmHyperDent.AppLogic {
    /// <summary>Names of the icon files of domain objects.</summary>
    public static class ImageOperations {
        /// <summary>Icon file of a tool type, e.g. "tool_ballmill.png".</summary>
        public static string GetToolIconFileName(object toolType) {
            string name = toolType?.ToString();
            return "tool_" + (string.IsNullOrEmpty(name) ? "unknown" : name.ToLowerInvariant()) + ".png";
        }
    }
}
