using Sylenix.Dental;

namespace fmHyperDent.Settings.Dialogs {
    /// <summary>Edits the part identification entries.</summary>
    public class PartIdentificationSettingsDialog : ItemSettingsDialog {
        public PartIdentificationSettingsDialog(bool readOnly) : base("Part identification", readOnly) {
            AddPage("Part identification", new PartInformationSet().GetAll(), null);
        }
    }
}
