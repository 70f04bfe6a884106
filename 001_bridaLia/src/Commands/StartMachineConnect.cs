/*
 * Commands that hand a calculation path to the machine-connect request of the calculation handler.
 * The base uses the calculator's path while a calculation is running, and an empty string
 * otherwise. The pre-selection variant overrides GetCalculationPath to use the parent of the first
 * selected part's tool-path folder. Execute is shared, so only the path differs between the two.
 */
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction;
using fmInterfaceBase.Interaction.Events;
using System.Collections.Generic;
using Sylenix.Utils;
using Sylenix.Dental;

namespace bridaLia.Commands
{
    public class StartMachineConnect : Command
    {
        // private data
        static LocString mLabel;

        // ctor
        public StartMachineConnect() : base()
        {
            // Interrupting this command does not cancel it.
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }

        // methods
        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("MachineConnect_MachineConnectDots", "Machine Connect ...");
            }
            return mLabel;
        }

        public static bool CanBeExecuted(CommandContext cc)
        {
            return true;
        }

        protected virtual string GetCalculationPath(CommandContext cc)
        {
            if (cc == null) return string.Empty;
            string caltPath = string.Empty;
            // The handler, its calculator and the running check must all hold; otherwise the empty
            // path is passed on.
            if (AppLogic.CalculationHandler.Instance != null && AppLogic.CalculationHandler.Instance.Calculator != null
                && AppLogic.CalculationHandler.Instance.Calculator.IsRunning)
            {
                caltPath = AppLogic.CalculationHandler.Instance.Calculator.CalculationPath;
            }
            return caltPath;
        }

        public override bool Execute(CommandContext cc)
        {
            AppLogic.CalculationHandler.Instance.RequestMachineConnect(cc, GetCalculationPath(cc));
            FireCommandEnded();
            return true;
        }

    }

    public class StartMachineConnect_PreSelection : StartMachineConnect
    {
        // private data
        static LocString mLabel;

        // ctor
        public StartMachineConnect_PreSelection() : base()
        {
        }

        // methods
        public static new LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("MachineConnect_MachineConnectDots_PreSelection", "Open in Machine Connect ...");
            }
            return mLabel;
        }

        /// <summary>
        /// The new keyword hides the base static members, so lookups through this type get its own
        /// label and availability.
        /// </summary>
        public static new bool CanBeExecuted(CommandContext cc)
        {
            return true;
        }

        protected override string GetCalculationPath(CommandContext cc)
        {
            if (cc == null) return string.Empty;
            string caltPath = string.Empty;
            // Selected nested parts are scanned in order, and the first one with a non-empty
            // ToolPathFolder wins. Appending a backslash and two dots names that folder's parent:
            // for example, jobs\A\tp becomes jobs\A\tp\.., which refers to jobs\A. If no part
            // qualifies, the path stays empty.
            List<NestedPart> nestedParts = cc.AtLeastOneObjectSelected<NestedPart>();
            if (nestedParts != null && nestedParts.Count > 0)
            {
                foreach (NestedPart np in nestedParts)
                {
                    if (np != null && !string.IsNullOrEmpty(np.ToolPathFolder))
                    {
                        caltPath = np.ToolPathFolder + "\\..";
                        break;
                    }
                }
            }
            return caltPath;
        }

    }

}
