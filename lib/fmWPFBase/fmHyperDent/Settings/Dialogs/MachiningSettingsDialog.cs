/*
 * One tab of machines; readOnly disables the grid, and with no save action OK stores nothing
 * further.
 */
using Sylenix.Dental;

namespace fmHyperDent.Settings.Dialogs {
    /// <summary>Edits the machines.</summary>
    public class MachiningSettingsDialog : ItemSettingsDialog {
        public MachiningSettingsDialog(bool readOnly) : base("Machining", readOnly) {
            AddPage("Machines", MachinetoolSet.GetMachinetools(), null);
        }
    }
}
