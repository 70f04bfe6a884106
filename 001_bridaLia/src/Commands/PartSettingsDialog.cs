/*
 * Shows the part settings dialog for the current model and remembers both its position and its
 * size between runs. When the context or its model is missing, Execute shows nothing but still
 * ends the command and returns true. The wait cursor lasts only while the dialog is built, and
 * errors are shown in an error box.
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
    public class PartSettingsDialog : fmHyperDent.Commands.ShowPartSettingsDialog
    {
        private static LocString mLabel = null;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PartSettingsDialog() : base() { }

        /// <summary>
        /// Return label.
        /// </summary>
        /// <param name="cc">Command context.</param>
        /// <returns>Label as LocString.</returns>
        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Form_Settings_Parts", "Parts...");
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
                // Without a model there is nothing to pass to the dialog, so the command skips
                // straight to FireCommandEnded.
                if (cc != null && cc.Model != null)
                {
                    using (WaitCursor wc = WaitCursor.Show())
                    {
                        using (fmHyperDent.Settings.Dialogs.PartSettingsDialog dlg = new fmHyperDent.Settings.Dialogs.PartSettingsDialog(cc.Model))
                        {
                            using (fmInterfaceBase.Globals.SetFormIcon(dlg, "part_24"))
                            {
                                wc.Dispose();

                                // Only a minimum size is enforced here. InitDialogPositionAndSize
                                // restores the saved size as well as the position, under the same
                                // key that SaveDialogPositionAndSize writes on close.
                                DialogUtil.SetScreenCheckedMinimumSize(dlg, dlg.Width, dlg.Height);
                                DialogUtil.InitDialogPositionAndSize("partInfoDialog", dlg, dlg.Top, dlg.Left, dlg.Width, dlg.Height);
                                DialogUtil.ShowModalDialog(dlg, null);
                                DialogUtil.SaveDialogPositionAndSize("partInfoDialog", dlg);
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

            // Runs on every path, including a missing model and an error.
            this.FireCommandEnded();
            return true;
        }
        /// <summary>
        /// Post executing hook-call.
        /// </summary>
        /// <param name="cc">Command context.</param>
        public override void PostExecute(CommandContext cc)
        {
            // Only delegates to the base class; this override adds no behaviour.
            base.PostExecute(cc);
        }
    }
}
