/*
 * Instant command labelled OK that asks the OperationInfo singleton to end the current operation
 * mode.
 */
using fmHyperDent;
using bridaLia.AppLogic;
using fmInterfaceBase.Commands;

namespace bridaLia.Commands
{
    /// <summary>
    /// Ends the current operation mode.
    /// </summary>
    public class EndCurrentMode : InstantCommand
    {
        private static Sylenix.Utils.LocString mLabel = null;
        public new static Sylenix.Utils.LocString GetLabel(fmInterfaceBase.Commands.CommandContext cc)
        {
            if (mLabel == null)
                mLabel = new Sylenix.Utils.LocString("General_OK", "OK");
            return mLabel;
        }
        public new static string GetIconName(fmInterfaceBase.Commands.CommandContext cc)
        {
            return "apply_32";
        }
        public new static bool CanAlwaysBeExecuted()
        {
            return true;
        }

        public override bool Execute(fmInterfaceBase.Commands.CommandContext cc)
        {
            // CommandEnded is fired whether or not an OperationInfo exists; the return value tells
            // only whether a mode was ended.
            OperationInfo operationInfo = OperationInfo.Instance;
            if (operationInfo != null)
            {
                operationInfo.EndCurrentMode();
                FireCommandEnded();
                return true;
            }
            FireCommandEnded();
            return false;
        }
    }
}
