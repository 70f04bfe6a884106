using Sylenix.Utils;
using fmHyperDent;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Components;
using fmInterfaceBase.Windows.Dialogs;
using fmHyperDent.Settings.Dialogs;
using InfoBox;
using fmWPFBase.Utilities;
using System;
using System.Collections.Generic;

namespace bridaLia.Commands
{
    /// <summary>
    /// Opens the milling strategy settings dialog; it needs the "templateedit" licence and allows a
    /// single strategy to be shown from inside it.
    /// </summary>
    public class MillStrategySettingsDialog : fmHyperDent.Commands.ShowMillStrategySettingsDialog
    {
        private static LocString mLabel = null;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MillStrategySettingsDialog() : base() 
        {
            // Can be interrupted while staying open, which the sub dialog relies on.
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }

        /// <summary>
        /// The current commands that are executable while this command is open in context of the command context.
        /// </summary>
        /// <param name="cc">Command context.</param>
        /// <returns>List of types.</returns>
        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            // The sub dialog should be possible to open if the parent dialog is opened.
            List<Type> commands = base.GetValidCommandsInContext(cc);
            // A single strategy can be opened while the strategy list dialog is open.
            commands.Add(typeof(fmHyperDent.Commands.ShowMillStrategy));
            return commands;
        }

        /// <summary>
        /// Return label.
        /// </summary>
        /// <param name="cc">Command context.</param>
        /// <returns>Label as LocString.</returns>
        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Menu_Settings_MillStrategies", "Milling strategies...");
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
            // Licence check only; the context is ignored.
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
            // The check is repeated before execution, so a start that bypasses the menu is also
            // blocked.
            return MillStrategySettingsDialog.CanBeExecuted(cc);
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
                using (WaitCursor wc = WaitCursor.Show())
                {
                    using (fmHyperDent.Settings.Dialogs.MillStrategySettingsDialog dlg = new fmHyperDent.Settings.Dialogs.MillStrategySettingsDialog())
                    {
                        using (fmInterfaceBase.Globals.SetFormIcon(dlg, "ShowOperationTemplatePanel_24"))
                        {
                            // Released before the modal dialog opens.
                            wc.Dispose();

                            DialogUtil.SetScreenCheckedMinimumSize(dlg, dlg.Width, dlg.Height);
                            // Unlike the other dialogs, the defaults are -1 positions and the
                            // standard big dialog size instead of the size at build time; a saved
                            // position and size take priority.
                            DialogUtil.InitDialogPositionAndSize("millStrategiesDialog", dlg, -1, -1, fmInterfaceBase.Globals.StandardBigDialogWidth, fmInterfaceBase.Globals.StandardBigDialogHeight);
                            DialogUtil.ShowModalDialog(dlg, null);
                            DialogUtil.SaveDialogPositionAndSize("millStrategiesDialog", dlg);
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

            // Fired on every path.
            this.FireCommandEnded();
            return true;
        }
    }
}
