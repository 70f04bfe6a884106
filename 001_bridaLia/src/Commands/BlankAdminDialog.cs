/*
 * Opens the blank administration window as a modal dialog over the main window and applies its
 * edits to the application settings as one transaction. Execute starts a transaction on the shared
 * settings object. It then hands those settings to the window along with the page list and the
 * icon map from GetIcons. On OK it commits, saves and may warn that a restart is needed; otherwise
 * it rolls back. Whatever the outcome, the command signals its end and returns true.
 */
using Sylenix.Dental;
using Sylenix.Utils;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Components;
using fmWPFBase.Utilities;
using InfoBox;
using System;
using System.Collections.Generic;

namespace bridaLia.Commands
{
    public class BlankAdminDialog : Command
    {
        /// <summary>
        /// Created on the first GetLabel call and then shared by every instance of this command.
        /// </summary>
        private static LocString mLabel;

        /// <summary>
        /// Return label.
        /// </summary>
        /// <param name="cc">Command context.</param>
        /// <returns>Label as LocString.</returns>
        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Form_Settings_BlankAdmin", "Blank administration settings");
            }
            return mLabel;
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public BlankAdminDialog() : base() { }

        /// <summary>
        /// Check if we are executable.
        /// </summary>
        /// <param name="cc">Command context.</param>
        /// <returns>True, if we are executable. False, otherwise.</returns>
        public static bool CanBeExecuted(CommandContext cc)
        {
            // There is no precondition, so the command is offered in every context.
            return true;
        }

        /// <summary>
        /// Show the blank administration window.
        /// </summary>
        /// <param name="cc">Command context.</param>
        /// <returns>True, if executed successfully. False, otherwise.</returns>
        public override bool Execute(CommandContext cc)
        {
            // Declared outside the try so the catch can roll back a transaction already started.
            // It stays null when there is no application or no settings, and then no window is
            // shown.
            Properties settings = null;
            try
            {
                Sylenix.AppBase.Application application = Sylenix.AppBase.Application.Instance;
                settings = application?.AppSettings;
                if (settings != null)
                {
                    // Started before the window receives the settings, so everything changed while
                    // it is open is committed or rolled back as one unit.
                    settings.StartTransaction();

                    // The part before each '|' is the same ID used as a key in GetIcons, which
                    // ties each page to its icon entry.
                    List<string> pageArr = new List<string>() { "Form_Settings_BlankAdmin_NewBlanks|New blanks", "Form_Settings_BlankAdmin_SavedBlanks|Saved blanks" };
                    var result = new Controls.BlankAdminWindow(settings, GetIcons(), pageArr, true).ShowDialog(Globals.GetInstance().GetMainAppWindow());
                    // ShowDialog yields a nullable bool, and only an explicit true counts as
                    // confirmation. A false or null result both lead to rollback.
                    if (result.HasValue && result.Value)
                    {
                        settings.CommitTransaction();
                        // Saving comes after the commit, so the saved state holds the confirmed
                        // values.
                        application?.SaveAppSettings();

                        // Do message notification if restartrequired is true.
                        if (settings.GetValue("restartrequired") != null && (bool)settings.GetValue("restartrequired"))
                        {
                            LocString locTitleWarning = new LocString("Msg_Title_Warning", "Warning");
                            LocString locRestartRequired = new LocString("Msg_RestartRequired",
                                "These changes require a restart of the application.\n\nPlease save your changes, close and restart hyperDENT");
                            CustomMessageBox.ShowMessageBox(locRestartRequired.GetString(), new object[] { locTitleWarning.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Warning });
                        }
                    }
                    else
                    {
                        settings.RollbackTransaction();
                    }
                }
            }
            catch (Exception e)
            {
                // settings is still null if the failure happened before it was fetched, hence the
                // null-conditional call.
                settings?.RollbackTransaction();
                CustomMessageBox.ShowMessageBox(e.Message, new object[] {
                    MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"), InformationBoxButtons.OK, InformationBoxIcon.Error
                });
            }

            // Reached on success, cancel and error alike, so the command framework always learns
            // that the command finished.
            FireCommandEnded();
            return true;
        }

        /// <summary>
        /// Return the icons for this setting window.
        /// </summary>
        public Dictionary<string, string> GetIcons()
        {
            return new Dictionary<string, string>()
            {
                { "Form_Settings_BlankAdmin_NewBlanks", "blank_new_48" },
                { "Form_Settings_BlankAdmin_SavedBlanks", "blank_archive_48" },
            };
        }
    }
}
