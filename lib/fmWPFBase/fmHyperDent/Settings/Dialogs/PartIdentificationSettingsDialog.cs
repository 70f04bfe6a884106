using Sylenix.Dental;

namespace fmHyperDent.Settings.Dialogs {
    /// <summary>Edits the part identification: the part tag profiles and the part information fields.</summary>
    public class PartIdentificationSettingsDialog : ItemSettingsDialog {
        public PartIdentificationSettingsDialog(bool readOnly) : base("Part identification", readOnly) {
            TagProfileSet tags = new TagProfileSet();
            AddPage("Part tags", tags.GetAll(), () => tags.SaveAll());
            AddPage("Part information", new PartInformationSet().GetAll(), null);
        }
    }
}
