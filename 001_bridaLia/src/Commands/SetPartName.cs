/*
 * A command that renames the one selected part through a modal dialog, saves the part and reports
 * the outcome through its command message. CanBeExecuted requires a model, a model view and
 * exactly one free NestedPart selected, and PreExecute only repeats that check. Execute asks for
 * the new name, applies it only when the dialog is confirmed, autosaves the part and fills the
 * success text. Each return path in Execute calls FireCommandEnded first; an exception is shown in
 * a message box and marks the message as an error.
 */
using Sylenix.Dental;
using Sylenix.Utils;
using bridaLia.Controls.PartProperties;
using fmWPFBase.Utilities;
using fmInterfaceBase.Commands;

namespace bridaLia.Commands
{
	public sealed class SetPartName : Command
	{
		#region Constructor
		public SetPartName()
			: base()
		{
			commandMessage.UpdateImmediately = false;
			commandMessage.LockMessage = MultiLanguageUtil.TranslateStringID("Command_General_Locked", "Part is locked - please unlock.");
			commandMessage.ErrorMessage = MultiLanguageUtil.TranslateStringID("Command_EditPartName_ErrorMessage", "Could not change part name.");
			// The success text holds a [p1] placeholder that Execute replaces with the new part
			// name after a rename.
			commandMessage.SuccessMessage = MultiLanguageUtil.TranslateStringID("Command_EditPartName_MainMessage", "Changed part name to '[p1]'.");
			commandMessage.MessageType = CommandMessage.MessageTypeEnum.Message;
		}
		private static LocString mLabel;
		#endregion

		#region Public members
		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
				mLabel = new LocString("Menu_Part_EditPartName", "Edit part name");
			return mLabel;
		}

		public static string GetIconName(CommandContext cc)
		{
			return "EditPartName";
		}

		/// <summary>
		/// Determine whether the command can be executed.<br/>
		/// </summary>
		/// <param name="cc">A CommandContext</param>
		/// <returns>True if the command can be executed, false otherwise.</returns>
		public static bool CanBeExecuted(CommandContext cc)
		{
			if (cc == null || cc.Model == null || cc.ModelView == null)
				return false;

			if (!cc.IsExactlyOneFreeObjectSelected<NestedPart>())
				return false;

			return true;
		}

		public override bool PreExecute(CommandContext cc)
		{
			if (!CanBeExecuted(cc))
				return false;
			return true;
		}

		public override bool Execute(CommandContext cc)
		{
			try
			{
				var nestedPart = (NestedPart)cc.ExactlyOneFreeObjectSelected<NestedPart>();
				if (nestedPart == null || nestedPart.Part == null)
				{
					// A selection without a part object downgrades the message to a warning before
					// the command ends.
					commandMessage.MessageType = CommandMessage.MessageTypeEnum.Warning;
					FireCommandEnded();
					return false;
				}

				//Open part name window to change the name of the part
				PartNameWindow partNameWindow = new PartNameWindow(nestedPart.Part.Name);

				// ShowDialog gives a nullable bool; only true applies the name, so cancelling
				// (false or null) leaves the part unchanged but still ends with true.
				var result = partNameWindow.ShowDialog(Globals.GetInstance().GetMainAppWindow());

				//Check the dialog result if new name should be applied
				if (result.HasValue && result.Value)
				{
					nestedPart.Part.Name = partNameWindow.ViewModel.PartName;

					// The save runs after the name is set, so the autosaved part carries the new
					// name.
					var saver = new PartSaver(nestedPart);
					saver.DoAutosave();


					// Example: "Changed part name to '[p1]'." with the name "Crown 2" becomes
					// "Changed part name to 'Crown 2'." and is stored back into SuccessMessage.
					LocString str = new LocString(commandMessage.SuccessMessage);
					str.InsertParameter("p1", nestedPart.Part.Name);
					commandMessage.SuccessMessage = str.GetString();
				}

				FireCommandEnded();
				return true;
			}
			catch (System.Exception ex)
			{
				// The exception text is the box content and the localized "Error" string its
				// caption.
				commandMessage.MessageType = CommandMessage.MessageTypeEnum.Error;
				LocString strCaption = new LocString("Msg_Title_Error", "Error");
				Globals.ShowMessageBox(ex.Message, new object[]
							{
									strCaption.GetString(),
									InfoBox.InformationBoxButtons.OK,
									InfoBox.InformationBoxIcon.Information
							});

			}

			// Reached only after an exception was caught.
			FireCommandEnded();
			return false;
		}
		#endregion
	}
}
