/*
 * Closes the application by raising the static CloseAppEvent for whatever subscribed. When the
 * "ppstartmachineconnect" setting is on, closing is blocked while a calculation runs or while the
 * handler's MachineConnect reports IsRunning; otherwise it is always allowed.
 */
using System;
using System.Collections.Generic;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using Sylenix.Utils;
using bridaLia.AppLogic;

namespace bridaLia.Commands
{
    /// <summary>
    /// Can be interrupted; Execute only raises the event, so the actual shutdown depends on the
    /// event's subscribers.
    /// </summary>
    public class CloseApp : InstantCommand
    {
        public delegate void CloseAppHandler();
        public static event CloseAppHandler CloseAppEvent;

        private static LocString mLabel;

        public CloseApp()
        {
            mCanBeInterrupted = true;
        }

        public new static LocString GetLabel(CommandContext cc)
        {
            // The label is built on first request and cached in the static field for later calls.
            if (mLabel == null) mLabel = new LocString("Form_HyperDent_Close", "Close hyperDENT");
            return mLabel;
        }

        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            List<Type> ret = base.GetValidCommandsInContext(cc);
            // SaveBlank is added to the base list so it is accepted while this command is in
            // context.
            ret.Add(typeof(fmHyperDent.Commands.SaveBlank));
            return ret;
        }

        public static bool CanBeExecuted(CommandContext cc)
        {
            // With the setting off, or when no CalculationHandler exists, closing is always
            // allowed.
            if (UseMachineConnect)
            {
                CalculationHandler handler = CalculationHandler.Instance;
                if (handler != null)
                {
                    if (handler.IsCalculating())
                    {
                        return false;
                    }
                    if (handler.MachineConnect != null &&
                        handler.MachineConnect.IsRunning)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public override bool Execute(CommandContext cc)
        {
            // Copying the event into a local first means a handler removed between the null check
            // and the call cannot make the invocation fail.
            var ev = CloseAppEvent;
            if (ev != null) ev();
            FireCommandEnded();
            return true;
        }

        /// <summary>
        /// False when AppGlobals is null or the setting is absent; a stored value is cast straight
        /// to bool.
        /// </summary>
        private static bool UseMachineConnect
        {
            get
            {
                bool useMachineConnect = false;
                AppGlobals globals = AppGlobals.Instance();
                if (globals != null)
                {
                    object value = globals.GetValue("ppstartmachineconnect");
                    if (value != null)
                    {
                        useMachineConnect = (bool)value;
                    }
                }
                return useMachineConnect;
            }
        }
    }
}
