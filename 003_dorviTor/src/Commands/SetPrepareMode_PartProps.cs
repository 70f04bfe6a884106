/*
 * Prepare-mode command for mode key "partProps"; the sub-key is empty because the one-argument
 * base constructor is used.
 */
using Sylenix.Utils;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using InfoBox;
using fmWPFBase.Utilities;



namespace dorviTor.Commands
{
    public sealed class SetPrepareMode_PartProps : SetPrepareMode
    { 
        /// <summary>
        /// Constructor of the class 'SetPrepareMode_PartProps'
        /// </summary>
        public SetPrepareMode_PartProps() : base("partProps")
        {
        }
    }
}
