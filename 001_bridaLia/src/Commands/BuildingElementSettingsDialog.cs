/*
 * Shows the building element settings dialog modally, optionally opened on a given page, and keeps
 * its screen position between uses under one key. The page is chosen at construction and stored in
 * mPage. Execute applies that page before sizing and positioning, then shows the dialog and saves
 * its position on close. Errors are reported in a message box, and the command ends and returns
 * true on every path.
 */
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
    public class BuildingElementSettingsDialog : fmHyperDent.Commands.ShowBuildingElementSettingsDialog
    {
        /// <summary>
        /// Undefined means the dialog keeps whatever page it picks on its own; any other value is
        /// forced onto the dialog in Execute.
        /// </summary>
        private fmHyperDent.Settings.Dialogs.BuildingElementSettingsDialog.Page mPage;
        private static LocString mLabel = null;

        /// <summary>
        /// Default constructor with default page.
        /// </summary>
        public BuildingElementSettingsDialog() : this(fmHyperDent.Settings.Dialogs.BuildingElementSettingsDialog.Page.Undefined) { }

        /// <summary>
        /// Constructor with given page.
        /// </summary>
        /// <param name="page">Active page inside the dialog.</param>
        public BuildingElementSettingsDialog(fmHyperDent.Settings.Dialogs.BuildingElementSettingsDialog.Page page) : base()
        {
            mPage = page;
            // Set after the base constructor runs, so these replace the inherited values.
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
                mLabel = new LocString("Menu_Settings_BuildingElements", "Building elements...");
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
                    using (fmHyperDent.Settings.Dialogs.BuildingElementSettingsDialog dlg = new fmHyperDent.Settings.Dialogs.BuildingElementSettingsDialog(false))
                    {
                        using (fmInterfaceBase.Globals.SetFormIcon(dlg, "connector_setting_24"))
                        {
                            // Undefined is skipped rather than assigned, so the default
                            // constructor leaves the dialog's own page choice untouched.
                            if (mPage != fmHyperDent.Settings.Dialogs.BuildingElementSettingsDialog.Page.Undefined)
                            {
                                dlg.SelectedPage = mPage;
                            }

                            DialogUtil.SetScreenCheckedMinimumMaximumSize(dlg, dlg.Width, dlg.Height);
                            DialogUtil.InitDialogPosition("buildElementSettingsDialog", dlg, dlg.Top, dlg.Left);

                            // Unlike the sibling commands, the wait cursor stays up through page
                            // selection, sizing and positioning. It is released only just before
                            // the dialog becomes modal.
                            wc.Dispose();

                            DialogUtil.ShowModalDialog(dlg, null);
                            // Uses the same key as InitDialogPosition, so the stored position is
                            // picked up on the next run.
                            DialogUtil.SaveDialogPosition("buildElementSettingsDialog", dlg);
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

            // Reached after the catch as well, so the command is reported as ended even when the
            // dialog failed.
            this.FireCommandEnded();
            return true;
        }
    }
}
