using Sylenix.Dental;
using fmInterfaceBase.Commands;
using fmInterfaceBase.AppLogic;


using System;
using System.Text;
using fmWPFBase.Utilities;
using bridaLia.Controls;
using InfoBox;

namespace bridaLia.Commands
{
  public class ShowAboutInfo : InstantCommand
  {
      private static Sylenix.Utils.LocString mLabel = null;

      #region CommandES
      static public Sylenix.Utils.LocString GetLabel(CommandContext cc)
      {
        if (mLabel == null)
        {
          mLabel = new Sylenix.Utils.LocString("Menu_Help_About", "About");
        }

        return mLabel;
      }

      static public string GetIconName(CommandContext cc)
      {
        return "info";
      }

      static public bool CanBeExecuted(CommandContext cc)
      {
        return true;
      }

      #endregion

      public static bool CanAlwaysBeExecuted()
      {
        return true;
      }

      public override bool Execute(CommandContext cc)
      {
        try
        {
          // Get app icon
          string strIcon = Globals.GetInstance() != null ? Globals.GetInstance().ImageAbout : string.Empty;

          // Build version info
          StringBuilder sb = new StringBuilder();
          if (AppGlobals.Instance() != null)
          {
            object predeccessor = AppGlobals.Instance().GetValue("aboutTextPredecessor");
            // The predecessor text is added only when it is a non-empty string; any other stored
            // type is ignored.
            if (predeccessor != null &&
                predeccessor is string && !String.IsNullOrEmpty((string)predeccessor))
            {
              sb.AppendLine((string)predeccessor);
            }
            sb.AppendLine(AppGlobals.Instance().AppName());
            sb.Append(fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Form_Dialog_About_Version", "Version"));
            sb.Append(": ");
            sb.Append(AppGlobals.Instance().AppVersion());
            sb.AppendLine();
            sb.AppendLine();
          }

          sb.Append(@"Copyright ");
          sb.Append(@"©");
          sb.Append(fmInterfaceBase.Globals.Copyright);
          if (AppGlobals.Instance() != null)
          {
            object successor = AppGlobals.Instance().GetValue("aboutTextSuccessor");
            if (successor != null &&
                successor is string && !String.IsNullOrEmpty((string)successor))
            {
              sb.AppendLine();
              sb.Append((string)successor);
            }
          }

          string versionInfo = sb.ToString();
          // Literal backslash escapes in the setting texts become real line breaks. The \r\n pair
          // is replaced first; otherwise its \n part would be replaced alone and leave a stray \r.
          versionInfo = versionInfo.Replace("\\r\\n", Environment.NewLine);
          versionInfo = versionInfo.Replace(@"\n", Environment.NewLine);

          AboutWindow box = new AboutWindow(fmWPFBase.Converter.ImageConverter.ConvertImage(strIcon), versionInfo);
          box.ShowDialog(Globals.GetInstance().GetActiveWindow());

        }
        catch (Exception ex)
        {
          InfoBox.CustomMessageBox.ShowMessageBox(ex.Message, fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"),
               InformationBoxButtons.OK, InformationBoxIcon.Error);
        }

        this.FireCommandEnded();

        return true;
      }
    }
  }
