using System.Linq;
using Sylenix.Dental;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Locks the selected parts, or unlocks them if they all are locked.</summary>
    public class SetPartLock : Command {
        public SetPartLock() {
            mDirectExec = true;
        }

        /// <summary>True if parts are selected and all of them are locked by the user.</summary>
        public static bool AreSelectedPartsLocked(CommandContext cc) {
            var parts = cc?.AtLeastOneObjectSelected<NestedPart>();
            return parts != null && parts.Count > 0 && parts.All(p => p.GetUserLocked());
        }

        public static new bool CanBeExecuted(CommandContext cc) {
            var parts = cc?.AtLeastOneObjectSelected<NestedPart>();
            return parts != null && parts.Count > 0 && parts.All(p => !p.GetSystemLocked());
        }

        public override bool Execute(CommandContext cc) {
            if (CanBeExecuted(cc)) {
                bool lockParts = !AreSelectedPartsLocked(cc);
                foreach (NestedPart np in cc.AtLeastOneObjectSelected<NestedPart>()) np.SetUserLocked(lockParts);
                cc.Controller?.SceneInvalid();
            }
            FireCommandEnded();
            return true;
        }
    }
}
