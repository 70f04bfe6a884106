/*
 * Fixes the mode key to "hole" and, through the one-argument base constructor, the sub-key to an
 * empty string.
 */
using Sylenix.Utils;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using InfoBox;
using fmWPFBase.Utilities;



namespace dorviTor.Commands
{
    public sealed class SetPrepareMode_Hole : SetPrepareMode
    {
        /// <summary>
        /// Constructor of the class 'SetPrepareMode_Hole'
        /// </summary>
        public SetPrepareMode_Hole() : base("hole")
        {
        }
    }
}
