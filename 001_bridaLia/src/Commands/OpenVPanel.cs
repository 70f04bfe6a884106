/*
 * Command that hands both availability and action to the subscribers of its static events, and
 * does nothing on its own. With no availability subscriber it is disabled. Execute raises the open
 * event if anyone subscribed and always finishes with true.
 */
using fmInterfaceBase;
using fmInterfaceBase.Commands;
using Sylenix.Utils;

namespace bridaLia.Commands
{
    public class OpenVPanel : Command
    {
        private static LocString mLabel;
        public delegate bool OpenVPanelCanExeHandler();
        public static event OpenVPanelCanExeHandler OpenVPanelCanExeEvent;
        public delegate void OpenVPanelHandler();
        public static event OpenVPanelHandler OpenVPanelEvent;

        public OpenVPanel()
            : base()
        {

        }

        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("MachineConnect_OpenVPanel", "Open VPanel");
            }
            return mLabel;
        }

        public static bool CanBeExecuted(CommandContext cc)
        {
            if (OpenVPanelCanExeEvent == null) return false;
            // With several subscribers, the return value of the last one invoked decides.
            return OpenVPanelCanExeEvent();
        }

        public override bool Execute(CommandContext cc)
        {
            if (OpenVPanelEvent != null) OpenVPanelEvent();
            FireCommandEnded();
            return true;
        }

    }
}
