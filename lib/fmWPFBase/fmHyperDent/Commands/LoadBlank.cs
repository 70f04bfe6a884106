/*
 * Creates a blank of the given type in a fixture slot of the model and applies the stored scaling,
 * display name, external ID and charge to it in one step.
 */
using Sylenix.Dental;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Creates a new blank of a type (scaled, named) in a fixture slot of the project.</summary>
    public class LoadBlank : Command {
        private readonly double mScalingX, mScalingY, mScalingZ;
        private readonly BlankType mType;
        private readonly string mName, mExternalID, mCharge;
        private readonly uint mSlotIdx;

        public LoadBlank(double scalingX, double scalingY, double scalingZ, BlankType type, string name, string externalID, string charge, uint slotIdx) {
            mScalingX = scalingX;
            mScalingY = scalingY;
            mScalingZ = scalingZ;
            mType = type;
            mName = name;
            mExternalID = externalID;
            mCharge = charge;
            mSlotIdx = slotIdx;
            mDirectExec = true;
        }

        /// <summary>Zoom the view to the whole project afterwards.</summary>
        public bool ZoomOut { get; set; } = true;

        public override bool Execute(CommandContext cc) {
            // A null type, context or model, or a slot where no blank model is created, leaves
            // blank null, so nothing changes and the command returns false.
            Blank blank = mType == null ? null : cc?.Model?.CreateBlankAt(mSlotIdx, mType)?.GetBlank();
            if (blank != null) {
                blank.ScalingX = mScalingX;
                blank.ScalingY = mScalingY;
                blank.ScalingZ = mScalingZ;
                blank.DisplayName = mName;
                blank.ExternalID = mExternalID;
                blank.Charge = mCharge;
                // The view is zoomed only when a blank was created; setting ZoomOut to false
                // leaves the view as it is.
                if (ZoomOut) cc.Scene?.ZoomOut();
                cc.Controller?.SceneInvalid();
            }
            // The end is signalled on success and failure alike.
            FireCommandEnded();
            return blank != null;
        }
    }
}
