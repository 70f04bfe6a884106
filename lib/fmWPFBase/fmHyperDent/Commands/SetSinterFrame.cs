/*
 * Creates or updates the sinter frame of the context's blank from nine stored values. Execute
 * binds the blank and the context, and Apply then copies every value onto the blank's existing
 * frame or a new one. Each later UpdateParameters call stores its values and reapplies them at
 * once, so the frame can be adjusted live. Unless EndAfterSetting is set, the command keeps
 * running until Escape or Return is pressed.
 */
using Sylenix.Dental;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Puts a sinter frame around the parts of the current blank (or updates it while the command runs).</summary>
    public class SetSinterFrame : Command {
        /// <summary>
        /// Stays null until Execute finds a blank, and Apply does nothing while it is null. So the
        /// UpdateParameters call made from the constructor only stores the values.
        /// </summary>
        private BlankModel mBlankModel;

        /// <summary>A frame with the last used wall thickness, base height and extended width (toolbar).</summary>
        public SetSinterFrame() : this(false, 1000.0, false, 0.0, 0.0, Setting("sinterFrameWallThickness"), Setting("sinterFrameBaseHeight"), Setting("sinterFrameExtendedWidth"), 0.0, false) {
        }

        private static double Setting(string name) {
            // Unboxes the global setting as a double. If the setting is missing or holds another
            // type, the cast throws.
            return (double)AppGlobals.Instance().GetValue(name);
        }

        public SetSinterFrame(bool endAfterSetting, double maxLength, bool closed, double offsetX, double offsetY, double wallThickness, double baseHeight, double baseExtendedWidth, double supportPlateThickness, bool withSupportPlate) {
            EndAfterSetting = endAfterSetting;
            UpdateParameters(maxLength, closed, offsetX, offsetY, wallThickness, baseHeight, baseExtendedWidth, supportPlateThickness, withSupportPlate);
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }

        public bool EndAfterSetting { get; }
        public double MaxLength { get; private set; }
        public bool Closed { get; private set; }
        public double OffsetX { get; private set; }
        public double OffsetY { get; private set; }
        public double WallThickness { get; private set; }
        public double BaseHeight { get; private set; }
        public double BaseExtendedWidth { get; private set; }
        public double SupportPlateThickness { get; private set; }
        public bool WithSupportPlate { get; private set; }

        /// <summary>Takes new values and applies them to the frame set by this command.</summary>
        public void UpdateParameters(double maxLength, bool closed, double offsetX, double offsetY, double wallThickness, double baseHeight, double baseExtendedWidth, double supportPlateThickness, bool withSupportPlate) {
            MaxLength = maxLength;
            Closed = closed;
            OffsetX = offsetX;
            OffsetY = offsetY;
            WallThickness = wallThickness;
            BaseHeight = baseHeight;
            BaseExtendedWidth = baseExtendedWidth;
            SupportPlateThickness = supportPlateThickness;
            WithSupportPlate = withSupportPlate;
            Apply();
        }

        public override bool Execute(CommandContext cc) {
            mCc = cc;
            mBlankModel = cc?.GetBlankModelFromContext(true);
            // Without a blank the command ends at once and reports failure.
            if (mBlankModel == null) {
                FireCommandEnded();
                return false;
            }
            Apply();
            cc.Controller?.SceneInvalid();
            // Otherwise the command stays active. Further UpdateParameters calls keep editing the
            // same frame, and KeyStroke ends the command.
            if (EndAfterSetting) FireCommandEnded();
            return true;
        }

        private void Apply() {
            if (mBlankModel == null) return;
            // Reuses the blank's existing frame when there is one, so repeated calls edit a single
            // frame instead of creating new ones. The frame is assigned back to the blank in
            // either case.
            SinterFrame frame = mBlankModel.SinterFrame ?? new SinterFrame(mBlankModel);
            frame.MaxLength = MaxLength;
            frame.Closed = Closed;
            frame.OffsetX = OffsetX;
            frame.OffsetY = OffsetY;
            frame.WallThickness = WallThickness;
            frame.BaseHeight = BaseHeight;
            frame.BaseExtendedWidth = BaseExtendedWidth;
            frame.SupportPlateThickness = SupportPlateThickness;
            frame.WithSupportPlate = WithSupportPlate;
            mBlankModel.SinterFrame = frame;
            // Redraws through the context stored by Execute. mCc is always set by the time
            // mBlankModel is non-null.
            mCc?.Controller?.SceneInvalid();
        }

        public override bool KeyStroke(fmInterfaceBase.Interaction.Base.Keys key, fmInterfaceBase.Interaction.Base.ModifierKeys modifiers) {
            // Only Escape and Return end the command, and the frame keeps the values last applied.
            // The method returns false for every other key.
            if (key != fmInterfaceBase.Interaction.Base.Keys.Escape && key != fmInterfaceBase.Interaction.Base.Keys.Return) return false;
            FireCommandEnded();
            return true;
        }
    }
}
