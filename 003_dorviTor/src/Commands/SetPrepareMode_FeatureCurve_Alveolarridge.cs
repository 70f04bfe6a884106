using Sylenix.Utils;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using InfoBox;
using fmWPFBase.Utilities;



namespace dorviTor.Commands
{
    /// <summary>
    /// Opens the feature curve mode with the alveolar ridge sub-key.
    /// </summary>
    public sealed class SetPrepareMode_FeatureCurve_Alveolarridge : SetPrepareMode
    { 
        /// <summary>
        /// Constructor of the class 'SetPrepareMode_FeatureCurve_Alveolarridge'
        /// </summary>
        public SetPrepareMode_FeatureCurve_Alveolarridge() : base("featureCurve", "alveolarridge")
        {
        }
    }
}
