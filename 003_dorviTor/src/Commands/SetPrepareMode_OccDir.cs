/*
 * Sets mode key "occDir" and an empty sub-key, which the base Execute sends to the prepare-mode
 * event or the nested-part step.
 */
using Sylenix.Utils;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using InfoBox;
using fmWPFBase.Utilities;



namespace dorviTor.Commands
{
    public sealed class SetPrepareMode_OccDir : SetPrepareMode
    {  
        /// <summary>
        /// Constructor of the class 'SetPrepareMode_OccDir'
        /// </summary>
        public SetPrepareMode_OccDir() : base("occDir")
        {
        }
    }
}
