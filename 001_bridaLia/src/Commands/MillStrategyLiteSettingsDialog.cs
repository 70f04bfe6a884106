/*
 * Opens the user milling strategies dialog modally, in the same pattern as the defaults dialog,
 * except that no model view is required. CanBeExecuted defers to the generic settings-dialog
 * check, and PreExecute uses it. ShowMillStrategyLite is added to the valid commands in context.
 * The constructor marks the command interruptible without cancelling on interrupt. Errors are
 * shown through Globals.ShowMessageBox with a localized caption, and the command ends with
 * FireCommandEnded and returns true.
 */
using System;
using System.Collections.Generic;
using fmInterfaceBase;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using Sylenix.Utils;
using fmInterfaceBase.Windows.Dialogs;
using fmInterfaceBase.Components;
using InfoBox;
using fmHyperDent.Commands;
using fmHyperDent.Settings.Dialogs;

namespace bridaLia.Commands
{
    [Serializable]
    [Command("ShowMillStrategyLiteSettingsDialog", true, "Command_ShowMillStrategyLiteSettingsDialog_Label", "Command_ShowMillStrategyLiteSettingsDialog_Desc", typeof(MillStrategyLiteSettingsDialog), "", new[] { "ShowMillStrategyLitePanel", "ShowOperationTemplateLitePanel" }, new[] { "ShowMillStrategyLitePanel_32", "ShowOperationTemplateLitePanel_32" })]
	public class MillStrategyLiteSettingsDialog : ShowMillStrategyLiteSettingsDialog
    {
        private static LocString mLabel;

        public MillStrategyLiteSettingsDialog()
        {
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }

        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Menu_Settings_UserMillStrategies",
                    "User milling strategies...");
            }
            return mLabel;
        }

        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            List<Type> l = base.GetValidCommandsInContext(cc);

            // Add validCommand types.
            l.Add(typeof(ShowMillStrategyLite));

            return l;
        }

        public static bool CanBeExecuted(CommandContext cc)
        {
            // This uses the shared settings-dialog availability instead of a dedicated check like
            // the ones the category mapping and import commands use.
            return fmHyperDent.Commands.ShowSettingDialog.CanBeExecuted(cc);
        }

        public override bool PreExecute(CommandContext cc)
        {
            return CanBeExecuted(cc);
        }

        public override bool Execute(CommandContext cc)
        {
            try
            {
                using (WaitCursor waitCursor = WaitCursor.Show())
                {
                    using (fmHyperDent.Settings.Dialogs.MillStrategyLiteSettingsDialog d = new fmHyperDent.Settings.Dialogs.MillStrategyLiteSettingsDialog())
                    {
                        using (Globals.SetFormIcon(d, "ShowOperationTemplateLitePanel_24"))
                        {
                            // This removes the wait cursor before the modal dialog appears. The
                            // using block still covers failures while the dialog is being built.
                            waitCursor.Dispose();
                            DialogUtil.SetScreenCheckedMinimumSize(d, d.Width, d.Height);
                            DialogUtil.InitDialogPositionAndSize("millStrategiesLiteDialog", d, -1, -1, Globals.StandardBigDialogWidth, Globals.StandardBigDialogHeight);
                            DialogUtil.ShowModalDialog(d, null);
                            DialogUtil.SaveDialogPositionAndSize("millStrategiesLiteDialog", d);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The caption uses the same string id and fallback text as the other commands, but
                // it is shown through Globals instead of CustomMessageBox.
                LocString caption = new LocString("Msg_Title_Error", "Error");
                Globals.ShowMessageBox(ex.Message, caption.GetString(),
                    InformationBoxButtons.OK,
                    InformationBoxIcon.Error);
            }

            FireCommandEnded();
            return true;
        }
    }
}
