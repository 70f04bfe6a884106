using Sylenix.Dental;

namespace fmHyperDent.Settings.Dialogs {
    /// <summary>Edits the milling strategy profiles (User milling strategies).</summary>
    public class MillStrategyLiteSettingsDialog : ItemSettingsDialog {
        public MillStrategyLiteSettingsDialog() : base("User milling strategies", false) {
            AddPage("User milling strategies", new MillStrategyProfileSet().GetAll(), null);
        }
    }
}
