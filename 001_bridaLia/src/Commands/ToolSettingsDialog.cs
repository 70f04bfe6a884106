using Sylenix.Dental;
using Sylenix.Utils;
using fmHyperDent.Settings.Dialogs;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Components;
using fmInterfaceBase.Windows.Dialogs;
using InfoBox;
using fmWPFBase.Utilities;
using System;

namespace bridaLia.Commands
{
    /// <summary>
    /// Opens the tool settings dialog; allowed only when the licence check for "templateedit"
    /// passes.
    /// </summary>
    public class ToolSettingsDialog : fmHyperDent.Commands.ShowToolSettingsDialog
    {
        private static LocString mLabel = null;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ToolSettingsDialog() : base() { }

        /// <summary>
        /// Return label.
        /// </summary>
        /// <param name="cc">Command context.</param>
        /// <returns>Label as LocString.</returns>
        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Menu_Settings_Tools", "Tools...");
            }
            return mLabel;
        }

        /// <summary>
        /// Check if the command can be executed.
        /// </summary>
        /// <param name="cc">command context.</param>
        /// <returns>True if the command can be executed.</returns>
        public static bool CanBeExecuted(CommandContext cc)
        {
            // The licence check decides on its own; the context is not used.
            if (Sylenix.Dental.hyperDENT.cl("templateedit"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if the command can be executed.
        /// </summary>
        /// <param name="cc">command context.</param>
        /// <returns>True if the command can be executed.</returns>
        public override bool PreExecute(CommandContext cc)
        {
            // The same licence check runs before execution, so the command is blocked even if it
            // is started another way than through the menu.
            return ToolSettingsDialog.CanBeExecuted(cc);
        }

        /// <summary>
        /// Execute command.
        /// </summary>
        /// <param name="cc">Command context.</param>
        /// <returns>True if executed successfully.</returns>
        public override bool Execute(CommandContext cc)
        {
            try
            {
                // Without a loaded model the dialog is not shown, yet the command still ends and
                // reports success.
                if (cc != null && cc.Model != null)
                {
                    using (WaitCursor wc = WaitCursor.Show())
                    {
                        using (fmHyperDent.Settings.Dialogs.ToolSettingsDialog dlg = new fmHyperDent.Settings.Dialogs.ToolSettingsDialog())
                        {
                            using (fmInterfaceBase.Globals.SetFormIcon(dlg, "tool_24"))
                            {
                                // Released before the modal dialog opens.
                                wc.Dispose();

                                // The size is fixed to the build size; only the position is saved
                                // under "toolSettingsDialog".
                                DialogUtil.SetScreenCheckedMinimumMaximumSize(dlg, dlg.Width, dlg.Height);
                                DialogUtil.InitDialogPosition("toolSettingsDialog", dlg, dlg.Top, dlg.Left);

                                DialogUtil.ShowModalDialog(dlg, null);
                                DialogUtil.SaveDialogPosition("toolSettingsDialog", dlg);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CustomMessageBox.ShowMessageBox(e.Message, new object[] {
                    MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"), InformationBoxButtons.OK, InformationBoxIcon.Error
                });
            }

            // Fired whether or not the dialog was shown.
            this.FireCommandEnded();
            return true;
        }
    }
}
