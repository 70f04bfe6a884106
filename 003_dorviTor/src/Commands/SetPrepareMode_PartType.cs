/*
 * Prepare-mode command for mode key "partType"; the one-argument base constructor supplies an
 * empty sub-key.
 */
using Sylenix.Utils;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using InfoBox;
using fmWPFBase.Utilities;



namespace dorviTor.Commands
{
    public sealed class SetPrepareMode_PartType : SetPrepareMode
    { 
        /// <summary>
        /// Constructor of the class 'SetPrepareMode_PartType'
        /// </summary>
        public SetPrepareMode_PartType() : base("partType")
        {
        }
    }
}
