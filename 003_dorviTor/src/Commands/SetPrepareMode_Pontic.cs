/*
 * Fixes the mode key to "pontic" and leaves the sub-key empty through the one-argument base
 * constructor.
 */
using Sylenix.Utils;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using InfoBox;
using fmWPFBase.Utilities;

namespace dorviTor.Commands
{
    public sealed class SetPrepareMode_Pontic : SetPrepareMode
    { 
        /// <summary>
        /// Constructor of the class 'SetPrepareMode_Pontic'
        /// </summary>
        public SetPrepareMode_Pontic() : base("pontic")
        {
        }
    }
}
