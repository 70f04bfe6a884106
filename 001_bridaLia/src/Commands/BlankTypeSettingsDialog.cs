/*
 * Builds the blank type settings dialog under a wait cursor, restores its last screen position and
 * shows it modally. After the dialog closes, it stores the position again. Any exception is shown
 * in an error box. The command then ends with FireCommandEnded and returns true on every path.
 */
using Sylenix.Utils;
using fmHyperDent;
using fmHyperDent.Settings.Dialogs;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Components;
using fmInterfaceBase.Windows.Dialogs;
using InfoBox;
using fmWPFBase.Utilities;
using System;

namespace bridaLia.Commands
{
    public class BlankTypeSettingsDialog : fmHyperDent.Commands.ShowBlankTypeSettingsDialog
    {
        private static LocString mLabel = null;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public BlankTypeSettingsDialog() : base() 
        {
            // These run after the base constructor, so they replace whatever values it set for the
            // inherited flags.
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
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
                mLabel = new LocString("Menu_Settings_BlankTypes", "Blank types...");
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
                using (WaitCursor wc = WaitCursor.Show())
                {
                    using (fmHyperDent.Settings.Dialogs.BlankTypeSettingsDialog dlg = new fmHyperDent.Settings.Dialogs.BlankTypeSettingsDialog())
                    {
                        using (fmInterfaceBase.Globals.SetFormIcon(dlg, "blank_24"))
                        {
                            // Disposed early so the wait cursor only covers building the dialog
                            // and setting its icon, not the time the user spends in it.
                            wc.Dispose();

                            DialogUtil.SetScreenCheckedMinimumMaximumSize(dlg, dlg.Width, dlg.Height);
                            // The key must match the one passed to SaveDialogPosition below, so
                            // the position stored on close is the one restored next time. The
                            // dialog's own Top and Left are passed in as well.
                            DialogUtil.InitDialogPosition("blankTypeSettingsDialog", dlg, dlg.Top, dlg.Left);
                            DialogUtil.ShowModalDialog(dlg, null);
                            DialogUtil.SaveDialogPosition("blankTypeSettingsDialog", dlg);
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

            // Called after the catch too, so an exception never keeps the command from being
            // reported as ended.
            this.FireCommandEnded();
            return true;
        }
    }
}
