using Sylenix.Utils;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using InfoBox;
using fmWPFBase.Utilities;



namespace dorviTor.Commands
{
    /// <summary>
    /// Opens the feature curve mode with the arch curve sub-key.
    /// </summary>
    public sealed class SetPrepareMode_FeatureCurve_Archcurve : SetPrepareMode
    {   
        /// <summary>
        /// Constructor of the class 'SetPrepareMode_FeatureCurve_Archcurve'
        /// </summary>
        public SetPrepareMode_FeatureCurve_Archcurve() : base("featureCurve", "archcurve")
        {
        }
    }
}
