/*
 * Prepare-mode command fixed to mode key "mainDir" with an empty sub-key, both handed unchanged to
 * the base Execute.
 */
using Sylenix.Utils;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using InfoBox;
using fmWPFBase.Utilities;



namespace dorviTor.Commands
{
    public sealed class SetPrepareMode_MainDir : SetPrepareMode
    { 
        /// <summary>
        /// Constructor of the class 'SetPrepareMode_MainDir'
        /// </summary>
        public SetPrepareMode_MainDir() : base("mainDir")
        {
        }
    }
}
