using Sylenix.AppBase;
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
    /// Execute does no work itself; the panel does the editing while the command stays active.
    /// </summary>
    public class SetUndercutMode : Command
	{
		#region Constructor
		public SetUndercutMode()
		{
			// The command can be interrupted without being cancelled, and the selection stays
			// fixed while the panel is open.
			mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
            mCanSelectionBeChanged = false;
		}
		#endregion

		#region Private members
		/// <summary>
		/// Protected so the derived PreExecute can fill these fields and the inherited PostExecute
		/// can clean them up.
		/// </summary>
		protected UndercutSetControl mUndercutSetControl;
        protected KeyEventHandler mKeyDownHandler;
		protected KeyEventHandler mKeyUpHandler;
		/// <summary>
		/// Null until the first CanBeShown call, then holds the cached setting.
		/// </summary>
		private static bool? mShow_Undercut = null;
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

			if (!cc.IsExactlyOneFreeObjectSelected<NestedPart>())
				return false;

			return true;
		}

		public static bool CanBeShown(CommandContext cc)
		{
			if (!CanBeExecuted(cc))
				return false;

			// When the application, its settings or the value is absent, the result falls back to
			// true.
			if (mShow_Undercut == null)
				mShow_Undercut = (bool?)Application.Instance?.AppSettings?.GetValue("opButtonUndercutVisible") ?? true;
			return mShow_Undercut.Value;
		}

		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel != null)
				return mLabel;

			mLabel = new LocString("Command_SetUndercutMode_Label", "Handle undercuts");
			return mLabel;
		}

		public static string GetIconName(CommandContext cc)
		{
			return "undercutHandle";
		}

		/// <summary>
		/// Return the list of commands that are valid after this command executed. <br/>
		/// </summary>
		/// <param name="cc"></param>
		/// <returns></returns>
		public override System.Collections.Generic.List<System.Type> GetValidCommandsInContext(CommandContext cc)
		{
            // valid are as shown and selecting commands
            System.Collections.Generic.List<System.Type> commandlist = base.GetValidCommandsInContext(cc);
            commandlist.Add(typeof(EditWorkingSurface));
            commandlist.Add(typeof(EditUndercuts));
            return commandlist;
		}

		public override bool PreExecute(CommandContext cc)
		{
			if (cc == null)
				return false;

			mCc = cc;

			// mCc is stored before the check because KeyDown later uses it to reach the
			// controller.
			if (!CanBeExecuted(cc))
				return false;

			mUndercutSetControl = new UndercutSetControl();
			SetModeOperationManager.Instance.InsertSetModeControl(mUndercutSetControl, GetLabel(cc), GetIconName(cc));

			// PostExecute unsubscribes under the same ViewModel check, so the handler is removed
			// exactly when it was added.
			if (mUndercutSetControl.ViewModel != null)
				mUndercutSetControl.ViewModel.OKClose += OnOKClose;

			mKeyDownHandler = KeyDown;
            cc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);
            
			return true;
		}

		public override void PostExecute(CommandContext cc)
		{
			if (mUndercutSetControl != null)
			{
				if (mUndercutSetControl.ViewModel != null)
					mUndercutSetControl.ViewModel.OKClose -= OnOKClose;
				mUndercutSetControl.OnClosing();
				mUndercutSetControl.OnRelease();
				SetModeOperationManager.Instance.RemoveSetModeControl(mUndercutSetControl);
			}

			// A handler is popped only when one was pushed, and the field is cleared so a second
			// PostExecute does not pop again.
			if (mKeyDownHandler != null)
                cc.NavigationStack.PopKeyDownHandler();
			mKeyDownHandler = null;

			if (mKeyUpHandler != null)
                cc.NavigationStack.PopKeyUpHandler();
			mKeyUpHandler = null;
		}
		
		/// <summary>
		/// Returns at once; the command ends only when OKClose or Escape calls FireCommandEnded.
		/// </summary>
		public override bool Execute(CommandContext cc)
		{
			return true;
		}

		protected void OnOKClose(object sender)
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
			// Keys this command does not handle are forwarded; the null-conditional calls skip
			// forwarding when there is no context or controller.
			if (!KeyStroke(e.Key, e.Modifiers))
				mCc?.Controller?.KeyDown(sender, e);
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

	public class SetUndercutMode_UDA : SetUndercutMode
	{
		#region Constructor
		public SetUndercutMode_UDA() { }
		#endregion

		#region Private members
		/// <summary>
		/// Hides the base field, so this class reads and caches the same setting on its own.
		/// </summary>
		private static bool? mShow_Undercut = null;
		#endregion

		#region Private member fuctions
		private PrepLine PreSelected(CommandContext cc)
		{
			PrepLine preSel = cc?.ExactlyOneFreeObjectSelected<PrepLine>();
			if (preSel != null && preSel.IsAutoGenerated)
				return preSel;
			return null;
		}
		#endregion

		#region Public members
		/// <summary>
		/// Static methods are not virtual, so this hides the base check and runs only when called
		/// on this class, as the overriding PreExecute does; no NestedPart is needed.
		/// </summary>
		public static bool CanBeExecuted(CommandContext cc)
		{
			PrepLine preSel = cc?.ExactlyOneFreeObjectSelected<PrepLine>();
			if (preSel == null)
				return false;

			if (!preSel.IsAutoGenerated)
				return false;

			return true;
		}

		public static bool CanBeShown(CommandContext cc)
		{
			if (!CanBeExecuted(cc))
				return false;

			if (mShow_Undercut == null)
				mShow_Undercut = (bool?)Application.Instance?.AppSettings?.GetValue("opButtonUndercutVisible") ?? true;
			return mShow_Undercut.Value;
		}

		public override bool PreExecute(CommandContext cc)
		{
			if (cc == null)
				return false;

			mCc = cc;

			if (!CanBeExecuted(cc))
				return false;

			// PreSelected repeats the check that CanBeExecuted just passed, so the panel receives
			// the selected line.
			mUndercutSetControl = new UndercutSetControl(PreSelected(cc));
			// Label and icon come from the base class, so both commands show the same entry.
			SetModeOperationManager.Instance.InsertSetModeControl(mUndercutSetControl, SetUndercutMode.GetLabel(cc), SetUndercutMode.GetIconName(cc));

			if (mUndercutSetControl.ViewModel != null)
				mUndercutSetControl.ViewModel.OKClose += OnOKClose;

			mKeyDownHandler = KeyDown;
            cc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);

			return true;
		}
		#endregion
	}
}
