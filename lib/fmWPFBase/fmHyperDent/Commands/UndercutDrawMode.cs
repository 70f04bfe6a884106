using System.Collections.Generic;
using Sylenix.Dental;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Base of the commands that switch the undercut display of parts.</summary>
    public abstract class PartDrawModeUndercutsCommand : Command {
        protected PartDrawModeUndercutsCommand() {
            mCanBeInterrupted = false;
            mDirectExec = true;
        }

        public override bool Execute(CommandContext cc) {
            ModelScene3d scene = cc?.Scene;
            if (scene != null) {
                foreach (NestedPart np in Parts(cc)) {
                    if (scene.GetPresentation(np) is NestedPartPresentation pres) pres.DrawModeUndercuts = Show(pres.DrawModeUndercuts);
                }
                cc.Controller?.SceneInvalid();
            }
            FireCommandEnded();
            return true;
        }

        /// <summary>The parts switched: the selected ones.</summary>
        protected virtual IEnumerable<NestedPart> Parts(CommandContext cc) {
            return cc.AtLeastOneObjectSelected<NestedPart>();
        }

        /// <summary>The new state from the current one.</summary>
        protected abstract bool Show(bool current);
    }

    /// <summary>Shows the undercuts of the selected parts.</summary>
    public class SetPartDrawModeUndercuts : PartDrawModeUndercutsCommand {
        protected override bool Show(bool current) { return true; }
    }

    /// <summary>Makes sure the undercuts of the selected parts are shown (used when an undercut mode opens).</summary>
    public class EnsurePartDrawModeUndercuts : PartDrawModeUndercutsCommand {
        protected override bool Show(bool current) { return true; }
    }

    /// <summary>Hides the undercuts of the selected parts.</summary>
    public class RemovePartDrawModeUndercuts : PartDrawModeUndercutsCommand {
        protected override bool Show(bool current) { return false; }
    }

    /// <summary>Switches the undercut display of all parts of the project on or off.</summary>
    public class SetPartDrawModeUndercutsGlobalSettings : PartDrawModeUndercutsCommand {
        protected override IEnumerable<NestedPart> Parts(CommandContext cc) {
            return cc.Model?.GetParts() ?? new NestedPart[0];
        }

        protected override bool Show(bool current) { return !current; }
    }
}
