using Sylenix.Dental;

namespace fmHyperDent.Settings.Dialogs {
    /// <summary>Edits the tools and tool holders of the current model's machine.</summary>
    public class ToolSettingsDialog : ItemSettingsDialog {
        public ToolSettingsDialog() : base("Tools", false) {
            DomainModel model = fmInterfaceBase.Globals.GetCommandContext()?.Model;
            AddPage("Tools", new ToolSet().GetAll(model), null);
            AddPage("Tool holders", new ToolHolderSet().GetAll(model), null);
        }
    }
}
