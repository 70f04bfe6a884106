using Sylenix.Dental;

namespace fmHyperDent.Settings.Dialogs {
    /// <summary>Edits the milling strategy profiles (Milling strategy defaults).</summary>
    public class MillStrategyDefaultsSettingsDialog : ItemSettingsDialog {
        public MillStrategyDefaultsSettingsDialog() : base("Milling strategy defaults", false) {
            AddPage("Milling strategy defaults", new MillStrategyProfileSet().GetAll(), null);
        }
    }
}
