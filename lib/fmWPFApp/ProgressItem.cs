namespace fmWPFApp
{
    /// <summary>A step of the workflow progress shown by the wizard step buttons.</summary>
    public class ProgressItem
    {
        public ProgressItem(string modeKey, string label)
        {
            ModeKey = modeKey;
            Label = label;
        }

        /// <summary>The id of the wizard step.</summary>
        public string ModeKey { get; }
        public string Label { get; }
    }
}
