using Sylenix.Dental;

namespace fmHyperDent.Settings.Dialogs {
    /// <summary>Edits the tools and tool holders.</summary>
    public class ToolSettingsDialog : ItemSettingsDialog {
        public ToolSettingsDialog() : base("Tools", false) {
            AddPage("Tools", new ToolSet().GetAll(null), null);
            AddPage("Tool holders", new ToolHolderSet().GetAll(null), null);
        }
    }
}
