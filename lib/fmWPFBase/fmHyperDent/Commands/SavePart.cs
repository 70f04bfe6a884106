using Sylenix.Dental;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Saves the selected parts (their part files, with the edits made in the project).</summary>
    public class SavePart : Command {
        public SavePart() {
            mDirectExec = true;
        }

        public override bool Execute(CommandContext cc) {
            var parts = cc?.AtLeastOneObjectSelected<NestedPart>();
            if (parts != null) {
                foreach (NestedPart np in parts) {
                    using (PartSaver saver = new PartSaver(np)) saver.DoAutosave();
                }
            }
            FireCommandEnded();
            return parts != null && parts.Count > 0;
        }
    }
}
