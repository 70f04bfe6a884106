using System;
using Sylenix.Dental;
using fmHyperDent.Commands;
using bridaLia.Controls;
using bridaLia.Operation;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using Sylenix.Graphics;
using Sylenix.Utils;
using KeyEventArgs = fmInterfaceBase.Interaction.Events.KeyEventArgs;

namespace bridaLia.Commands
{
	/// <summary>
	/// Edit mode for setting engraving tags on the parts of a blank model.
	/// </summary>
	public class SetPartTagMode : Command
	{
		#region Constructor
		public SetPartTagMode()
		{
			mCanBeInterrupted = true;
			mCancelOnInterrupt = false;
			// Unlike the other modes, the selection may change while this mode runs, so tags can
			// be set on other parts.
			mCanSelectionBeChanged = true;
		}
		#endregion

		#region Private members
		private PartTagSetControl mPartTagSetControl;
		private KeyEventHandler mKeyDownHandler;
		private KeyEventHandler mKeyUpHandler;

		private static LocString mLabel;

		#endregion

		#region Public members
		/// <summary>
		/// Determine whether the command can be executed.<br/>
		/// </summary>
		/// <param name="cc">A CommandContext</param>
		/// <returns>True if the command can be executed, false otherwise.</returns>
		public static bool CanBeExecuted(CommandContext cc)
		{
			if (cc == null)
				return false;

			if (!CanBeShown(cc))
				return false;

			return true;
		}

		public static bool CanBeShown(CommandContext cc)
		{
			if (cc == null)
				return false;

			// The blank model is taken from the context with the selected part checked. The mode
			// needs both a blank and at least one nested part.
			BlankModel blankModel = cc.GetBlankModelFromContext(checkSelectedPart: true);
			NestedPart[] nestedParts = blankModel?.GetParts();

			bool hasNestedParts = nestedParts != null && nestedParts.Length > 0;
			if (blankModel?.GetBlank() == null)
				return false;

			return hasNestedParts;
		}

		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel != null)
				return mLabel;

			mLabel = new LocString("Form_Operation_SetTags", "Set tags");
			return mLabel;
		}

		public static string GetIconName(CommandContext cc)
		{
			return "tagEngraving";
		}

		/// <summary>
		/// Return the list of commands that are valid after this command executed. <br/>
		/// </summary>
		/// <param name="cc"></param>
		/// <returns></returns>
		public override System.Collections.Generic.List<System.Type> GetValidCommandsInContext(CommandContext cc)
		{
			// valid are as shown and selecting commands
			System.Collections.Generic.List<Type> commandlist = base.GetValidCommandsInContext(cc);
			// The tag editing commands and the identification settings dialog stay usable while
			// the mode is open.
			commandlist.Add(typeof(SetTag));
			commandlist.Add(typeof(SelectedTags));
			commandlist.Add(typeof(MoveTag));
			commandlist.Add(typeof(SetTagInsertDirection));
			commandlist.Add(typeof(fmInterfaceBase.Commands.DeletePartTag));
			commandlist.Add(typeof(PartIdentificationSettingsDialog));
			return commandlist;
		}

		public override bool PreExecute(CommandContext cc)
		{
			if (cc == null)
				return false;

			mCc = cc;

			if (!CanBeExecuted(cc))
				return false;

			mPartTagSetControl = new PartTagSetControl();
			SetModeOperationManager.Instance.InsertSetModeControl(mPartTagSetControl, GetLabel(cc), GetIconName(cc));


			if (mPartTagSetControl.ViewModel != null)
				mPartTagSetControl.ViewModel.OKClose += OnOKClose;

			// The stored delegate marks that a handler was pushed, so PostExecute pops exactly
			// one.
			mKeyDownHandler = KeyDown;
			cc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);

			return true;
		}

		public override void PostExecute(CommandContext cc)
		{
			if (mPartTagSetControl != null)
			{
				if (mPartTagSetControl.ViewModel != null)
					mPartTagSetControl.ViewModel.OKClose -= OnOKClose;
				mPartTagSetControl.OnClosing();
				mPartTagSetControl.OnRelease();
				SetModeOperationManager.Instance.RemoveSetModeControl(mPartTagSetControl);
			}

			if (mKeyDownHandler != null)
				cc.NavigationStack.PopKeyDownHandler();
			mKeyDownHandler = null;

			if (mKeyUpHandler != null)
				cc.NavigationStack.PopKeyUpHandler();
			mKeyUpHandler = null;
		}


		/// <summary>
		/// There is no work here. The panel does the tagging until OK or Escape ends the mode.
		/// </summary>
		public override bool Execute(CommandContext cc)
		{
			return true;
		}

		private void OnOKClose(object sender)
		{
			FireCommandEnded();
		}

		/// <summary>
		/// KeyDown-event => call KeyStroke.<br/>
		/// If KeyStroke return false and the CommandController is not null, call the CommandControllers KeyDown-method (mCc.Controller.KeyDown).
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void KeyDown(object sender, KeyEventArgs e)
		{
			if (!KeyStroke(e.Key, e.Modifiers))
				if (mCc.Controller != null)
					mCc.Controller.KeyDown(sender, e);
		}

		/// <summary>
		/// Keystroke-method.
		/// Keystrokes are handled here.
		/// </summary>
		/// <param name="key">The pressed key.</param>
		/// <param name="modifiers">Which modifier keys are pressed.</param>
		/// <returns>True if the command is finished after this method.</returns>
		public override bool KeyStroke(Keys key, ModifierKeys modifiers)
		{
			// Escape-Key
			if (key == Keys.Escape)
			{
				FireCommandEnded();
				return true;
			}

			return false;
		}
		#endregion
	}
}
