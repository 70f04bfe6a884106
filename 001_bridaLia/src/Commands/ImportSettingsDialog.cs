/*
 * Settings-menu command that shows no dialog of its own: Execute hands a new ImportSettings
 * command to the command handler. It adds ImportSettings, the same type it passes on, to the valid
 * commands returned for its context. It also marks itself as interruptible without being cancelled
 * on interrupt. Errors appear in a message box, after which the command reports that it ended.
 */
using System;
using System.Collections.Generic;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using Sylenix.Utils;
using System.Windows.Forms;
using fmInterfaceBase.Components;
using fmWPFBase.Utilities;
using InfoBox;
using fmHyperDent.Commands;

namespace bridaLia.Commands
{
	[Serializable]
    [Command("ShowImportSettingsDialog", true, "Command_ShowImportSettingsDialog_Label", "Command_ShowImportSettingsDialog_Desc", typeof(ImportSettingsDialog), "", new[] { "ShowImportSettingsDialog", "ShowImportSettingsDialog" }, new[] { "ShowImportSettingsDialog", "ShowImportSettingsDialog" })]
	public class ImportSettingsDialog : ShowImportSettingsDialog
	{
		private static LocString mLabel;

		public ImportSettingsDialog()
		{
			mCanBeInterrupted = true;
			mCancelOnInterrupt = false;
		}

		// Function that returns a vector of valid commands - e.g. the commands that can possibly be executed directly after 
		// the settings dialog.
		public override List<Type> GetValidCommandsInContext(CommandContext cc)
		{
			List<Type> l = base.GetValidCommandsInContext(cc);

			// Add validCommand types.
			l.Add(typeof(ImportSettings));

			return l;
		}


		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
			{
				mLabel = new LocString("Menu_Settings_ImportSettings",
						"Import settings...");
			}
			return mLabel;
		}

		public static bool CanBeExecuted(CommandContext cc)
		{
            // Availability rests only on the result of the "importsettings" check.
            if (hyperDENT.cl("importsettings"))
            {
                return true;
            }
            return false;
		}

        public override bool PreExecute(CommandContext cc)
		{
            return CanBeExecuted(cc);
		}

		public override bool Execute(CommandContext cc)
		{
			try
			{
				// If no command handler exists, nothing is queued, and the command still ends
				// normally.
				if (CommandHandler.GetInstance() != null)
				{
					CommandHandler.GetInstance().CommandExe(new ImportSettings());
				}
			}
			catch (Exception ex)
			{
				CustomMessageBox.ShowMessageBox(ex.Message,
						MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"),
						InformationBoxButtons.OK,
						InformationBoxIcon.Error);
			}

			// This runs whether or not the handler call threw, so the command is marked finished
			// on every path.
			FireCommandEnded();
			return true;
		}
	}
}
