/*
 * The mode key is "prepLine", with a capital L, and the sub-key is empty; both are passed on
 * exactly as written.
 */
using Sylenix.Utils;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using InfoBox;
using fmWPFBase.Utilities;



namespace dorviTor.Commands
{
    public sealed class SetPrepareMode_Prepline : SetPrepareMode
    { 
        /// <summary>
        /// Constructor of the class 'SetPrepareMode_Prepline'
        /// </summary>
        public SetPrepareMode_Prepline() : base("prepLine")
        {
        }
    }
}
