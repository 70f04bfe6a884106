/*
 * Runs the base prepare-mode command with mode key "implantInterface"; the one-argument base
 * constructor leaves the sub-key as an empty string.
 */
using Sylenix.Utils;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using InfoBox;
using fmWPFBase.Utilities;



namespace dorviTor.Commands
{
    public sealed class SetPrepareMode_ImplantInterface : SetPrepareMode
    {  
        /// <summary>
        /// Constructor of the class 'SetPrepareMode_ImplantInterface'
        /// </summary>
        public SetPrepareMode_ImplantInterface() : base("implantInterface")
        {
        }
    }
}
