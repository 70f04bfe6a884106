/*
 * Shows the part identification settings dialog modally, with its icon, screen-checked size limits
 * and a position remembered under one key. The wait cursor covers only the building of the dialog.
 * Errors end up in an error box, and the command ends and returns true in every case.
 */
using Sylenix.Utils;
using fmHyperDent;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Components;
using fmInterfaceBase.Windows.Dialogs;
using fmHyperDent.Settings.Dialogs;
using InfoBox;
using fmWPFBase.Utilities;
using System;

namespace bridaLia.Commands
{
    public class PartIdentificationSettingsDialog : fmHyperDent.Commands.ShowPartIdentificationSettingsDialog
    {
        private static LocString mLabel = null;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PartIdentificationSettingsDialog() : base() 
        {
            // Assigned after the base constructor runs, so these override the inherited defaults.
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
                mLabel = new LocString("Menu_Settings_PartIdentification", "Part identification...");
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
                    using (fmHyperDent.Settings.Dialogs.PartIdentificationSettingsDialog dlg = new fmHyperDent.Settings.Dialogs.PartIdentificationSettingsDialog(false))
                    {
                        using (fmInterfaceBase.Globals.SetFormIcon(dlg, "partinfo_24"))
                        {
                            // Released before sizing and showing, so the user sees the normal
                            // cursor while the dialog is open.
                            wc.Dispose();

                            DialogUtil.SetScreenCheckedMinimumMaximumSize(dlg, dlg.Width, dlg.Height);
                            // InitDialogPosition and SaveDialogPosition share this key, so the
                            // position saved on close is restored on the next run.
                            DialogUtil.InitDialogPosition("partIdentificationSettingsDialog", dlg, dlg.Top, dlg.Left);
                            DialogUtil.ShowModalDialog(dlg, null);
                            DialogUtil.SaveDialogPosition("partIdentificationSettingsDialog", dlg);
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

            // Called after the catch as well, so an exception never leaves the command without its
            // end notification.
            this.FireCommandEnded();
            return true;
        }
    }
}
