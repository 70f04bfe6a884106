/*
 * Opens the print settings dialog on the application properties within a transaction. Changes are
 * committed if the dialog returns true and rolled back otherwise. The command can always be
 * executed; on an exception the changes are rolled back and the message is shown. FireCommandEnded
 * and a true result follow on every path.
 */
using Sylenix.Dental;
using Sylenix.Utils;
using fmInterfaceBase.Commands;
using bridaLia.Controls;
using System;
using fmWPFBase.Utilities;
using InfoBox;

namespace bridaLia.Commands
{
  public class PrintProjectSettings : Command
    {

      private static LocString mLabel = null;

      public PrintProjectSettings() {}

      public static LocString GetLabel (CommandContext cc)
      {
        if (mLabel == null)
        {
          mLabel = new LocString("Setup_ProjectPrintSettings", "Project print settings");
        }

        return mLabel;
      }

      public static bool CanBeExecuted(CommandContext cc)
      {
        return true;
      }

      public override bool Execute(CommandContext cc)
      {
        Properties appProp = null;
        try
        {
          appProp = AppGlobals.Instance();

          if (appProp != null)
          {
            // The transaction starts before the window is built, so every edit made through the
            // dialog is kept or discarded as one unit.
            appProp.StartTransaction();

            String printSettingsText = MultiLanguageUtil.TranslateStringID("Setup_PrintSettings|Print settings");
            PrintProjectSettingsWindow settingsWindow = new PrintProjectSettingsWindow(appProp, printSettingsText);

            var dialogResult = settingsWindow.ShowDialog(Globals.GetInstance().GetMainAppWindow());
            // A null dialog result counts like false and rolls the changes back.
            if (dialogResult.HasValue && dialogResult.Value)
            {
              appProp.CommitTransaction();
            }
            else
            {
              appProp.RollbackTransaction();
            }
          }
        }
        catch (Exception ex)
        {
          // Rollback is attempted only when the properties object was obtained; an exception from
          // Instance() leaves appProp null.
          if (appProp != null) appProp.RollbackTransaction();
          LocString errorMessage = new LocString("Msg_Title_Error", "Error");
          CustomMessageBox.ShowMessageBox(ex.Message, errorMessage.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
        }

        FireCommandEnded();
        return true;
      }
    }
}
