/*
 * Opens the milling-strategy defaults settings as a large modal dialog whose position and size are
 * kept under the "millStrategiesDefaultsDialog" key. Availability comes from the base class's
 * static CanBeExecuted. Execute shows nothing unless it gets a command context that has a model
 * view. Any exception is reported in an error box, and FireCommandEnded and a true result follow
 * on every path.
 */
using System;
using System.Collections.Generic;
using fmInterfaceBase;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using Sylenix.Utils;
using fmInterfaceBase.Windows.Dialogs;
using System.Windows.Forms;
using fmInterfaceBase.Components;
using fmWPFBase.Utilities;

using InfoBox;
using fmHyperDent.Commands;
using fmHyperDent.Settings.Dialogs;

namespace bridaLia.Commands
{
	[Serializable]
	[Command("ShowMillStrategyDefaultsSettingsDialog", true, "Command_ShowMillStrategyDefaultsSettingsDialog_Label", "Command_ShowMillStrategyDefaultsSettingsDialog_Desc", typeof(MillStrategyDefaultsSettingsDialog), "", new[] { "ShowMillStrategyDefaultPanel", "ShowOperationTemplateDefaultPanel" }, new[] { "ShowMillStrategyDefaultPanel_32", "ShowOperationTemplateDefaultPanel_32" })]
	public class MillStrategyDefaultsSettingsDialog : ShowMillStrategyDefaultsSettingsDialog
	{
		private static LocString mLabel;

		public MillStrategyDefaultsSettingsDialog()
		{
		}

		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
			{
				mLabel = new LocString("Menu_Settings_MillStrategiesDef",
						"Milling strategies defaults ...");
			}
			return mLabel;
		}
   
        public override List<Type> GetValidCommandsInContext(CommandContext cc)
		{
			return base.GetValidCommandsInContext(cc);
		}

		public override bool PreExecute(CommandContext cc)
		{
			// This calls the base class's static check explicitly, because this class declares no
			// CanBeExecuted of its own.
			return ShowMillStrategyDefaultsSettingsDialog.CanBeExecuted(cc);
		}

		public override bool Execute(CommandContext cc)
		{
			try
			{
				// With a null context or no model view the dialog is skipped, but the command
				// still ends and returns true.
				if (cc != null && cc.ModelView != null)
				{
					using (WaitCursor waitCursor = WaitCursor.Show())
					{
                        using (var d = new fmHyperDent.Settings.Dialogs.MillStrategyDefaultsSettingsDialog())
                        {
                            using (Globals.SetFormIcon(d, "ShowOperationTemplateDefaultPanel_24"))
                            {
                                waitCursor.Dispose();
                                DialogUtil.SetScreenCheckedMinimumSize(d, d.Width, d.Height);
								// Position and size are restored under the same key that
								// SaveDialogPositionAndSize writes after the dialog closes, and
								// the standard big-dialog dimensions are passed in alongside that
								// key.
								DialogUtil.InitDialogPositionAndSize("millStrategiesDefaultsDialog", d,
                                   -1, -1, Globals.StandardBigDialogWidth,
                                   Globals.StandardBigDialogHeight);
								DialogUtil.ShowModalDialog(d, null);
								DialogUtil.SaveDialogPositionAndSize("millStrategiesDefaultsDialog", d);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				CustomMessageBox.ShowMessageBox(ex.Message,
						MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"),
						InformationBoxButtons.OK,
						InformationBoxIcon.Error);
			}

			FireCommandEnded();
			return true;
		}
	}
}
