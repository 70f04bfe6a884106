/*
 * One editable tab listing a project's parts.
 */
using System.Linq;
using Sylenix.Dental;

namespace fmHyperDent.Settings.Dialogs {
    /// <summary>Edits the parts of a project.</summary>
    public class PartSettingsDialog : ItemSettingsDialog {
        public PartSettingsDialog(DomainModel model) : base("Parts", false) {
            // A null model or part list gives an empty tab; nested entries that have no Part are
            // skipped.
            AddPage("Parts", model?.GetParts()?.Where(np => np?.Part != null).Select(np => np.Part), null);
        }
    }
}
