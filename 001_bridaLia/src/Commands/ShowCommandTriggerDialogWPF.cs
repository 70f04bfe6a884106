/*
 * Command that opens the WPF command trigger dialog without blocking, with the application's main
 * form as its owner. Its attribute registers it under "ShowCommandTriggerDialog_NEW_" with
 * ShowSettingDialog in the second type slot. GetIconName returns a fixed icon name whatever the
 * context is. Because the dialog is non-modal, Execute fires CommandEnded and returns while the
 * dialog may still be open.
 */
using System;

using fmInterfaceBase;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Components;
using fmInterfaceBase.Windows.Dialogs;
using fmHyperDentLite.Controls;
using fmHyperDentLite.Controls.Interop;

using Sylenix.Utils;
using InfoBox;

namespace bridaLia.Commands
{
	[Serializable]
    [Command("ShowCommandTriggerDialog_NEW_", false, "Command_ShowCommandTriggerDialog_Label", "Command_ShowCommandTriggerDialog_Desc", typeof(ShowCommandTriggerDialogWPF), typeof(ShowSettingDialog), "ShowCommandTriggerDialog", "ShowCommandTriggerDialog")]
    public class ShowCommandTriggerDialogWPF : ShowCommandTriggerDialog
	{
		#region Constructors
		public ShowCommandTriggerDialogWPF()
		{
		}
		#endregion

		#region Public static methods
		public static string GetIconName(CommandContext cc)
		{
			return "ShowCommandTriggerDialog";
		}
		#endregion

		#region Execute
		public override bool Execute(CommandContext cc)
		{
			try
			{
				CommandTriggerDialogWPF d = new CommandTriggerDialogWPF();
				fmInterfaceBase.Globals.SetFormIcon(d, "ShowCommandTriggerDialog");

				fmInterfaceBase.Windows.Dialogs.DialogUtil.ShowNonModalDialog(d, Globals.GetApplicationForm());
			}
			catch (Exception ex)
			{
				// Errors while creating or showing the dialog are reported under a localized
				// "Error" caption.
				LocString caption = new LocString("Msg_Title_Error", "Error");
				Globals.ShowMessageBox(ex.Message, caption.GetString(), InformationBoxButtons.OK,
						InformationBoxIcon.Error);
			}

			FireCommandEnded();
			return true;
		}
		#endregion
	}
}
