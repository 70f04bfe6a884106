/*
 * One editable tab of all milling strategy profiles; no save action is passed, so OK only keeps
 * the in-place edits.
 */
using Sylenix.Dental;

namespace fmHyperDent.Settings.Dialogs {
    /// <summary>Edits the milling strategy profiles (Milling strategies).</summary>
    public class MillStrategySettingsDialog : ItemSettingsDialog {
        public MillStrategySettingsDialog() : base("Milling strategies", false) {
            AddPage("Milling strategies", new MillStrategyProfileSet().GetAll(), null);
        }
    }
}
