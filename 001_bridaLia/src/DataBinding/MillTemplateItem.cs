using Sylenix.Dental;

namespace bridaLia.DataBinding
{
    /// <summary>
    /// Mill strategy template offered for a part; without a template it stands for "none" or for a given text (e.g. "Various").
    /// </summary>
    public class MillTemplateItem
    {
        public MillTemplateItem(MillStrategyProfile millProfile, MillStrategy selectedMillStrategy, string text = null)
        {
            MillProfile = millProfile;
            SelectedMillStrategy = selectedMillStrategy;
            mText = text;
        }

        private readonly string mText;

        public MillStrategyProfile MillProfile { get; }

        /// <summary>Strategy of the selected parts when the item was made.</summary>
        public MillStrategy SelectedMillStrategy { get; }

        public bool IsEmpty => MillProfile == null && mText == null;

        public string Name => MillProfile?.Name ?? mText ?? string.Empty;

        public override string ToString() => Name;
    }
}
