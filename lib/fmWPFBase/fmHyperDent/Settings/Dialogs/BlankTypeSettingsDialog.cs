/*
 * One editable tab of blank types; no save action is passed, so OK only keeps the in-place edits.
 */
using Sylenix.Dental;

namespace fmHyperDent.Settings.Dialogs {
    /// <summary>Edits the blank types.</summary>
    public class BlankTypeSettingsDialog : ItemSettingsDialog {
        public BlankTypeSettingsDialog() : base("Blank types", false) {
            AddPage("Blank types", new BlankTypeSet().GetAll(), null);
        }
    }
}
