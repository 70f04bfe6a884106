/*
 * Menu command that opens the category mapping settings as a modal dialog, and supplies its label
 * and availability check. PreExecute gates the command through CanBeExecuted. Execute then builds
 * the dialog, restores its saved position, shows it modally and stores the position again, and it
 * reports any exception in an error box. FireCommandEnded is reached on both the success and the
 * error path, and Execute returns true either way.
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
	[Command("ShowCategoryMappingSettingsDialog", true, "Command_ShowCategoryMappingSettingsDialog_Label", "Command_ShowCategoryMappingSettingsDialog_Desc", typeof(CategoryMappingSettingsDialog), "", new[] { "ShowCategoryMappingSettingsDialog", "ShowCategoryMappingSettingsDialog" }, new[] { "ShowCategoryMappingSettingsDialog", "ShowCategoryMappingSettingsDialog" })]
	public class CategoryMappingSettingsDialog : ShowCategoryMappingSettingsDialog
	{
		// The localized label is cached here, created on the first GetLabel call and shared by all
		// instances.
		private static LocString mLabel;

		public CategoryMappingSettingsDialog()
		{
		}

		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
			{
				mLabel = new LocString("Menu_Settings_CategoryMappings",
						"Category mappings...");
			}
			return mLabel;
		}

        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            List<Type> l = base.GetValidCommandsInContext(cc);
            return l;
        }

		public static bool CanBeExecuted(CommandContext cc)
		{
            // Availability rests only on the result of the "templateedit" check, and when that is
            // false PreExecute also returns false.
            if (hyperDENT.cl("templateedit"))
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
				using (WaitCursor waitCursor = WaitCursor.Show())
                {
                    using (var d = new fmHyperDent.Settings.Dialogs.CategoryMappingSettingsDialog())
                    {
                        using (Globals.SetFormIcon(d, "ShowCategoryMappingSettingsDialog"))
                        {
                            // This hides the wait cursor once the dialog is built and before the
                            // modal loop starts. The outer using still releases the cursor if
                            // building the dialog throws.
                            waitCursor.Dispose();

                            DialogUtil.SetScreenCheckedMinimumMaximumSize(d, d.Width, d.Height);
							DialogUtil.InitDialogPosition("categoryMappingSettingsDialog", d, -1, -1);
							DialogUtil.ShowModalDialog(d, null);
							DialogUtil.SaveDialogPosition("categoryMappingSettingsDialog", d);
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
