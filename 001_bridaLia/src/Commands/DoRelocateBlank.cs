using System.Collections.Generic;
using System;

using bridaLia.Controls;
using bridaLia.Operation;
using fmHyperDent.Commands;
using fmHyperDent.AppLogic;
using fmInterfaceBase.Commands;

using fmInterfaceBase.Interaction.Graphics;
using fmInterfaceBase.Interaction;

using bridaLia.AppLogic;
using bridaLia.Calculation;


using Sylenix.Graphics;
using Sylenix.Geo;
using Sylenix.Dental;
using Sylenix.Utils;
using fmWPFBase;
using fmWPFBase.Utilities;

namespace bridaLia.Commands
{
	/// <summary>
	/// Moves the blank of the current blank model to another, empty fixture slot chosen in a
	/// slot-step panel.
	/// </summary>
	public class DoRelocateBlank : Command
	{
		public DoRelocateBlank()
		{
			mCanBeInterrupted = true;
			mCancelOnInterrupt = false;

			// MessageType None means no message unless Execute or the slot callback sets success
			// or error.
			commandMessage.UpdateImmediately = false;
			commandMessage.ErrorMessage = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Command_RelocateBlank_ErrorMessage", "Blank could not be relocated.");
			commandMessage.SuccessMessage = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Command_RelocateBlank_MainMessage", "Blank relocated.");

			commandMessage.MessageType = CommandMessage.MessageTypeEnum.None;
		}

		/**
		 *	Static function returns the localized label that should be shown in GUI to represent this
		 *	command.
		 *
		 *	@param cc Command context.
		 *	@return A software defined label from the localization system.
		 */
		private static LocString mLabel;
		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
			{
				mLabel = new LocString("Command_RelocateBlank_Label", "Relocate blank");
			}
			return mLabel;
		}

		/**
		 *	Static function returns the name of the icon that should be shown in GUI to represent this
		 *	command.
		 *
		 *	@param cc Command context.
		 *  @return The name of the icon.
		 */
		public static string GetIconName(CommandContext cc)
		{
			return "RelocateBlank";
		}

		/**
		 *	Returns a list of commands that can be executed while this command is running.
		 *
		 *	@param cc Command context.
		 *	@return List of command types.
		 */
		public override List<Type> GetValidCommandsInContext(CommandContext cc)
		{
			List<Type> list                 = base.GetValidCommandsInContext(cc);
            list.Add(typeof(MovePart));
            list.Add(typeof(NestPartsInBlank));
			list.Add(typeof(BlankModelSelect));
			return(list);
		}

		private static BlankModel GetBlankModel(CommandContext cc)
		{
			if (cc == null)
			{
				return(null);
			}
			BlankModel blankModel = cc.GetBlankModelFromContext();
			if (blankModel?.GetBlank() != null)
			{
				return(blankModel);
			}
			return(null);
		}

		/**
		 *	Static function returns if command can be executed in given context.
		 *
		 *	@param cc Command context.
		 *	@return True if command can be executed.
		 */
		public static bool CanBeExecuted(CommandContext cc)
		{
			if (cc == null || cc.Model == null || cc.ModelView == null)
			{
				return false;
			}

			// Must be multi-slot.
			if (!cc.Fixture_IsMultiSlot())
			{
				return false;
			}

			// Must have at least two available slots.
			int nrBlankModelsWoBlanks = 0;
			BlankModel blankModel = null;
			for (uint i = 0; i < cc.Model.CountBlankmodels(); i++)
			{
				blankModel = cc.Model.GetBlankmodelAt(i);
				if (blankModel != null && blankModel.GetBlank() == null)
				{
					nrBlankModelsWoBlanks++;
				}
			}
			if (nrBlankModelsWoBlanks == 0)
			{
				return false;
			}

			// Must have a blank in blankModel.
			blankModel = GetBlankModel(cc);
			if (blankModel == null || blankModel.GetBlank() == null)
			{
				return false;
			}

			// The blank must not have any system blocks.
			if (cc.IsSystemLockPresent(blankModel))
			{
				return false;
			}

			return true;
		}

		public static bool CanBeShown(CommandContext cc)
		{
			if (cc == null)
			{
				return false;
			}

			return cc.Fixture_IsMultiSlot();
		}

		/**
		 *	Called before the command is executed. If it returns false, no further executing will
		 *	happen.
		 *
		 *	@param cc Command context.
		 *	@return False to abort entire execution.
		 */
		public override bool PreExecute(CommandContext cc)
		{
			if (!CanBeExecuted(cc))
			{
				return false;
			}
			mCc = cc;

			// Paired with RaiseEnvironmentLoad(false) in PostExecute; PreExecute raises it only
			// after all checks pass.
			AppEvents.GetInstance().RaiseEnvironmentLoad(true);

			return true;
		}

		public override void PostExecute(CommandContext cc)
		{
			AppEvents.GetInstance().RaiseEnvironmentLoad(false);

			base.PostExecute(cc);
		}

		private SlotStep3DControl mSlotStepControl;

		/**
		 *	The main command logic.
		 *	Note to someone extending this function. It is important that you return
		 	whenever FireCommandEnded() or similar functions are called. To perform operations
			after a command has ended, please use the function PostExecute.

		 *	@param cc Command context.
		 *	@return False to abort rest of sequence.
		 */
		public override bool Execute(CommandContext cc)
		{
			try
			{
				BlankModel blankModel = GetBlankModel(cc);

				// Empty mode lets the user choose only among free slots, so the target slot holds
				// no blank.
				mSlotStepControl = new SlotStep3DControl(cc, BlankModelChooseMode.Empty, null, 0);
				mSlotStepControl.CloseStepEvent += this.OnSlotCloseStep;
				bridaLiaWindow win = Globals.GetInstance().GetMainAppWindow() as bridaLiaWindow;
				if (win != null)
				{
					win.ShowTopControl(mSlotStepControl, true);
					// Waits until the dispatcher is idle so the panel is rendered before the
					// command returns.
					System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
				}
			}
			catch (Exception e)
			{
				InfoBox.CustomMessageBox.ShowMessageBox(e.Message, MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"), InfoBox.InformationBoxButtons.OK, InfoBox.InformationBoxIcon.Error);
				commandMessage.MessageType = CommandMessage.MessageTypeEnum.ErrorMainMessage;
				FireCommandEnded();
				return false;
			}

			// The command keeps running; it ends from OnSlotCloseStep when the panel closes.
			return true;
		}

		/// <summary>
		/// Runs when the slot panel closes, confirmed or not; the finally block always ends the
		/// command.
		/// </summary>
		private void OnSlotCloseStep(bool success, int blankModelIdx, BlankModel blankModel, Point cursorPos)
		{
			try
			{
				// Returning here still runs the finally block, so the command ends even without
				// context or window.
				if (mCc == null)
				{
					return;
				}

				bridaLiaWindow win = Globals.GetInstance().GetMainAppWindow() as bridaLiaWindow;
				if (win == null)
				{
					return;
				}

				if (success && mSlotStepControl != null)
				{
					// The process panel is disposed right after the move, even if MoveBlankmodelTo
					// throws.
					using (var processPanel = new fmWPFBase.Process.ProcessPanel(mSlotStepControl))
					{
						// The blank model is looked up again from the current context rather than
						// kept from Execute.
						mCc.Model.MoveBlankmodelTo(GetBlankModel(mCc), (uint)mSlotStepControl.NewSlotIdx);
					}
					commandMessage.MessageType = CommandMessage.MessageTypeEnum.SuccessMainMessage;
				}

				if (mSlotStepControl != null)
				{
					// Hides the panel and unsubscribes before release, so it cannot fire into this
					// command again.
					win.ShowTopControl(mSlotStepControl, false);
					mSlotStepControl.CloseStepEvent -= this.OnSlotCloseStep;
					mSlotStepControl.OnClosing();
					mSlotStepControl.OnRelease();
				}
			}
			catch(Exception e)
			{
				InfoBox.CustomMessageBox.ShowMessageBox(e.Message, MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"), InfoBox.InformationBoxButtons.OK, InfoBox.InformationBoxIcon.Error);
				commandMessage.MessageType = CommandMessage.MessageTypeEnum.ErrorMainMessage;
			}
			finally
			{
				FireCommandEnded();
			}
		}
	}
}
