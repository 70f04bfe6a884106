using System.Collections.Generic;
using System.Linq;
using Sylenix.Dental;
using fmInterfaceBase.Commands;
using fmHyperDent.AppLogic;

namespace fmHyperDent.Commands {
    /// <summary>Nests the selected parts in their blank (see AutoNester).</summary>
    public class NestPartsInBlank : Command {
        public NestPartsInBlank() {
            mDirectExec = true;
        }

        public override bool Execute(CommandContext cc) {
            if (cc?.Model != null) {
                foreach (var group in PartsToNest(cc).GroupBy(p => cc.GetBlankModelsFromParts(new List<NestedPart> { p })?.FirstOrDefault())) {
                    if (group.Key != null) AutoNester.NestPartsInBlank(group.Key, group.ToList(), NestingLocation.PartsInBlank, false, true);
                }
                cc.Controller?.SceneInvalid();
            }
            FireCommandEnded();
            return true;
        }

        /// <summary>The parts to nest: the selected ones.</summary>
        protected virtual IEnumerable<NestedPart> PartsToNest(CommandContext cc) {
            return cc.AtLeastOneFreeObjectSelected<NestedPart>();
        }
    }

    /// <summary>Nests all parts of every blank of the project (only the unlocked ones if onlyFree).</summary>
    public class NestPartsInBlank_Global : NestPartsInBlank {
        private readonly bool mOnlyFree;

        public NestPartsInBlank_Global(bool onlyFree) {
            mOnlyFree = onlyFree;
        }

        protected override IEnumerable<NestedPart> PartsToNest(CommandContext cc) {
            return (cc.Model.GetParts() ?? new NestedPart[0]).Where(p => p != null && (!mOnlyFree || (!p.GetUserLocked() && !p.GetSystemLocked())));
        }
    }
}
