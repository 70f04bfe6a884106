/*
 * Minimizes the application by raising the static MinimizeAppEvent. Both availability checks
 * return true unconditionally, so the command is never disabled.
 */
using System.Windows;
using fmInterfaceBase;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using Sylenix.Utils;

namespace bridaLia.Commands
{
    public class MinimizeApp : InstantCommand
    {
        public delegate void MinimizeAppHandler();
        public static event MinimizeAppHandler MinimizeAppEvent;

        private static LocString mLabel;

        public new static LocString GetLabel(CommandContext cc)
        {
            // The label is created on first use and cached for all later calls.
            if (mLabel == null) mLabel = new LocString("Form_Operation_TiltPart_Minimize", "Minimize");
            return mLabel;
        }

        public new static string GetIconName(CommandContext cc)
        {
            return "minimize";
        }

        public static bool CanBeExecuted(CommandContext cc)
        {
            return true;
        }
        public static bool CanAlwaysBeExecuted()
        {
            return true;
        }

        public override bool Execute(CommandContext cc)
        {
            // A local copy of the event keeps the null check and the invocation consistent if a
            // handler is removed in between.
            var ev = MinimizeAppEvent;
            if (ev != null) ev();
            FireCommandEnded();
            return true;
        }
    }
}
