using Sylenix.Utils;
using fmHyperDent;
using fmHyperDent.Settings.Dialogs;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Components;
using fmInterfaceBase.Windows.Dialogs;
using InfoBox;
using fmWPFBase.Utilities;
using System;
using System.Collections.Generic;

namespace bridaLia.Commands
{
    /// <summary>
    /// Opens the machining settings dialog while other commands are still allowed to run.
    /// </summary>
    public class MachiningSettingsDialog : fmHyperDent.Commands.ShowMachiningSettingsDialog
    {
        private static LocString mLabel = null;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MachiningSettingsDialog() : base() 
        {
            // Other commands may interrupt this dialog, and an interruption does not cancel it.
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
            // The tool magazine documents can be printed or exported while this dialog is open.
            commands.Add(typeof(fmHyperDent.Commands.PrintDocToolMagazines));
            commands.Add(typeof(fmHyperDent.Commands.ExportDocToolMagazines));
            // The base list is returned with the two document commands added.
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
                mLabel = new LocString("Menu_Settings_Machining", "Machining...");
            }
            return mLabel;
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
                // The wait cursor covers only the time spent building the dialog.
                using (WaitCursor wc = WaitCursor.Show())
                {
                    using (fmHyperDent.Settings.Dialogs.MachiningSettingsDialog dlg = new fmHyperDent.Settings.Dialogs.MachiningSettingsDialog(false))
                    {
                        using (fmInterfaceBase.Globals.SetFormIcon(dlg, "machine_24"))
                        {
                            // Released before the modal dialog opens, so the user never sees a
                            // busy cursor over an interactive dialog; the later using-dispose then
                            // happens a second time.
                            wc.Dispose();

                            // The size when the dialog was built becomes its minimum size, checked
                            // against the screen.
                            DialogUtil.SetScreenCheckedMinimumSize(dlg, dlg.Width, dlg.Height);
                            DialogUtil.InitDialogPositionAndSize("machiningSettingsDialog", dlg, dlg.Top, dlg.Left, dlg.Width, dlg.Height);
                            DialogUtil.ShowModalDialog(dlg, null);
                            // Position and size are saved under this key and restored by the
                            // earlier call next time.
                            DialogUtil.SaveDialogPositionAndSize("machiningSettingsDialog", dlg);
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

            // Reached after a normal close and after an error alike.
            this.FireCommandEnded();
            return true;
        }
    }
}
