using System;
using Sylenix.Dental;
using Sylenix.Geo;

namespace fmHyperDent.AppLogic {
    /// <summary>Diameters of a screw channel as shown and edited in the UI: detected radii, nominal diameters (0 = not set), and values scaled by the part's transformation.</summary>
    public class ScrewChannelDataUIAccess {
        private readonly ScrewChannel mScrewChannel;

        public ScrewChannelDataUIAccess(ScrewChannel screwChannel) {
            mScrewChannel = screwChannel;
        }

        public double MaxRadius => mScrewChannel?.MaxRadius ?? 0;
        public double MinRadius => mScrewChannel?.MinRadius ?? 0;
        /// <summary>True if the channel has one diameter only.</summary>
        public bool IsSingleDiameterScrewChannel => Math.Abs(MaxRadius - MinRadius) < 1e-6;

        /// <summary>Nominal outer diameter; the detected one while none was set.</summary>
        public double NominalMaxDiameter {
            get { return NominalMaxDiameterModified ? mScrewChannel.NominalMaxDiameter : MaxRadius * 2; }
            set { if (mScrewChannel != null) mScrewChannel.NominalMaxDiameter = value; }
        }

        /// <summary>Nominal inner diameter; the detected one while none was set.</summary>
        public double NominalMinDiameter {
            get { return NominalMinDiameterModified ? mScrewChannel.NominalMinDiameter : MinRadius * 2; }
            set { if (mScrewChannel != null) mScrewChannel.NominalMinDiameter = value; }
        }

        public bool NominalMaxDiameterModified => mScrewChannel != null && mScrewChannel.NominalMaxDiameter > 0;
        public bool NominalMinDiameterModified => mScrewChannel != null && mScrewChannel.NominalMinDiameter > 0;

        /// <summary>The outer diameter as it appears after the part's transformation (its scaling).</summary>
        public double GetScaledMaxDiameter(Matrix3d partToWorld) { return NominalMaxDiameter * Scale(partToWorld); }
        public double GetScaledMinDiameter(Matrix3d partToWorld) { return NominalMinDiameter * Scale(partToWorld); }

        /// <summary>Sets the nominal outer diameter from a value seen after the part's transformation.</summary>
        public void SetFromScaledMaxDiameter(Matrix3d partToWorld, double scaled) { NominalMaxDiameter = scaled / Scale(partToWorld); }
        public void SetFromScaledMinDiameter(Matrix3d partToWorld, double scaled) { NominalMinDiameter = scaled / Scale(partToWorld); }

        private static double Scale(Matrix3d m) {
            double s = m == null ? 1 : (m * new Vector3d(1, 0, 0)).Length;
            return s > 1e-9 ? s : 1;
        }
    }
}
