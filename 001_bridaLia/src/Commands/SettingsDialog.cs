/*
 * Opens the general settings window as a modal dialog and applies its edits to the application
 * settings as one transaction. Before showing the window, Execute checks whether either background
 * image file exists. If neither does, it disables the four background image settings. On OK the
 * transaction is committed, the settings are saved and a restart warning may follow; on cancel or
 * error the transaction is rolled back. The page list and the category icon map from GetIcons go
 * to the window, and the command always signals its end and returns true.
 */
using Sylenix.Dental;
using Sylenix.Utils;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Components;
using System;
using System.Collections.Generic;
using System.IO;
using fmWPFApp.Controls;
using fmUtilities;
using InfoBox;
using fmWPFBase.Utilities;
using Sylenix.AppBase;

namespace bridaLia.Commands
{
    public class SettingsDialog : Command
    {
        /// <summary>
        /// Created on the first GetLabel call and reused by all instances.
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
                mLabel = new LocString("Form_Settings_General", "General settings");
            }
            return mLabel;
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SettingsDialog() : base() { }

        /// <summary>
        /// Check if we are executable.
        /// </summary>
        /// <param name="cc">Command context.</param>
        /// <returns>True, if we are executable. False, otherwise.</returns>
        public static bool CanBeExecuted(CommandContext cc)
        {
            // There is no precondition, so the command is available in every context.
            return true;
        }
        /// <summary>
        /// Show the general settings window.
        /// </summary>
        /// <param name="cc">Command context.</param>
        /// <returns>True, if executed successfully. False, otherwise.</returns>
        public override bool Execute(CommandContext cc)
        {
            // Kept outside the try so the catch can roll back. It is null when the application or
            // its settings are missing, and then no window is shown.
            Properties settings = null;
            try
            {
                Sylenix.AppBase.Application application = Sylenix.AppBase.Application.Instance;
                settings = application?.AppSettings;
                if (settings != null)
                {
                    // Started before the background image properties are disabled, so those
                    // changes happen after the transaction has opened.
                    settings.StartTransaction();

                    // Both file names are resolved against ImagesPath, and the options are
                    // disabled only when both files are missing. For example, if only the alpha
                    // image exists, the first test is true but the second is false, so all four
                    // settings stay editable.
                    if (!File.Exists(fmUtilities.PathUtil.GetAbsolutePath(Globals.GetInstance().ImagesPath, Globals.GetInstance().imageBackground))
                        && !File.Exists(fmUtilities.PathUtil.GetAbsolutePath(Globals.GetInstance().ImagesPath, Globals.GetInstance().imageBackgroundAlpha)))
                    {
                        settings.SetPropertyDisabled("usebackgroundimage", true);
                        settings.SetPropertyDisabled("backgroundimagetransparency", true);
                        settings.SetPropertyDisabled("backgroundimagesizing", true);
                        settings.SetPropertyDisabled("backgroundimagealignment", true);
                    }

                    // Each entry is an ID and a text separated by '|'. This list puts a print
                    // settings page ahead of the two blank pages that BlankAdminDialog also shows.
                    List<string> pageArr = new List<string>() { "Setup_PrintSettings|Print settings", "Form_Settings_BlankAdmin_NewBlanks|New blanks", "Form_Settings_BlankAdmin_SavedBlanks|Saved blanks" };
                    var result = new SettingsWindow(settings, GetIcons(), pageArr).ShowDialog(Globals.GetInstance().GetMainAppWindow());
                    // A null result is treated like a cancel and leads to rollback.
                    if (result.HasValue && result.Value)
                    {
                        settings.CommitTransaction();
                        // Saved only after the commit, so the saved state holds the confirmed
                        // values.
                        application?.SaveAppSettings();

                        // Do message notification if restartrequired is true.
                        if (settings.GetValue("restartrequired") != null && (bool)settings.GetValue("restartrequired"))
                        {
                            // The restart warning comes only after the settings are already
                            // committed and saved.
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
                // settings may still be null here if the failure happened before it was fetched.
                settings?.RollbackTransaction();
                CustomMessageBox.ShowMessageBox(e.Message, new object[] {
                    MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"), InformationBoxButtons.OK, InformationBoxIcon.Error
                });
            }

            // Runs on success, cancel and error alike.
            FireCommandEnded();
            return true;
        }

        /// <summary>
        /// Return the icons for this setting window.
        /// </summary>
        public Dictionary<string, string> GetIcons()
        {
            // Maps category IDs to icon resource names. A new dictionary is built on each call, so
            // changing the returned map does not affect later calls.
            return new Dictionary<string, string>()
            {
                { "Setup_cat_misc", "miscellaneous_48" },
                { "Setup_cat_loadwizard", "loadwizard_48" },
                { "Practicelab_Prepare_Label", "wrench_48" },
                { "Practicelab_Workflow", "workflow_48" },
                { "Setup_cat_projectman", "projectman_48" },
                { "Setup_cat_Parttracking", "parttracking_48" },
                { "Setup_cat_consistencychecks", "consistency_48" },
                { "Setup_cat_calculation", "wizard_calculate_48" },
                { "Setup_cat_postprocessing", "postprocessing_48" },
                { "Setup_cat_Navigation", "navigation_48" },
                { "Setup_cat_display", "display_48" },
                { "Setup_cat_connectors", "connector_behaviour_48" },
                { "Setup_cat_SpecialSettings", "add_48" },
            };
        }
    }
}
