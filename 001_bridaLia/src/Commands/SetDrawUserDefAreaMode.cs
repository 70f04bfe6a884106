using System;
using Sylenix.AppBase;
using Sylenix.Dental;
using bridaLia.Controls;
using bridaLia.Operation;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using Sylenix.Utils;
using KeyEventArgs = fmInterfaceBase.Interaction.Events.KeyEventArgs;

namespace bridaLia.Commands
{
	/// <summary>
	/// Edit mode that hosts the panel for drawing a user-defined area on the selected part. It ends
	/// on OK or Escape.
	/// </summary>
	public class SetDrawUserDefAreaMode : Command
	{
		#region Constructor
		public SetDrawUserDefAreaMode()
		{
			mCanBeInterrupted = true;
			mCancelOnInterrupt = false;
			mCanSelectionBeChanged = false;
		}
		#endregion

		#region Private members
		private DrawUserDefAreaSetControl mDrawUserDefAreaSetControl;
		private KeyEventHandler mKeyDownHandler;
		private KeyEventHandler mKeyUpHandler;

		/// <summary>
		/// This is read once from "opButtonDrawUserDefAreaVisible" and cached for the process. A
		/// missing value counts as visible.
		/// </summary>
		private static bool? mShow_Userdefarea = null;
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

			if (mShow_Userdefarea == null)
				mShow_Userdefarea = (bool?)Application.Instance?.AppSettings?.GetValue("opButtonDrawUserDefAreaVisible") ?? true;
			return mShow_Userdefarea.Value;
		}

		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
				mLabel = new LocString("Command_FindPrepLine_Surface_Label", "Draw user-defined area");
			return mLabel;
		}

		public static string GetIconName(CommandContext cc)
		{
			// The icon depends on whether the span-it-yourself option is visible.
			return !fmHyperDent.Commands.SetPreplineTypeUserDefArea.IsVisible_SpanItYourself ? "undercutSelect" : "prep_userdefined";
		}

		/// <summary>
		/// Return the list of commands that are valid after this command executed. <br/>
		/// </summary>
		/// <param name="cc"></param>
		/// <returns></returns>
		public override System.Collections.Generic.List<Type> GetValidCommandsInContext(CommandContext cc)
		{
			// valid are as shown and selecting commands
			System.Collections.Generic.List<Type> commandlist = base.GetValidCommandsInContext(cc);

			// The working surface and undercut editing commands stay usable while the mode is
			// open.
			commandlist.Add(typeof(EditWorkingSurface));
			commandlist.Add(typeof(EditUndercuts));
			return commandlist;
		}

		public override bool PreExecute(CommandContext cc)
		{
			if (cc == null)
				return false;

			mCc = cc;

			if (!CanBeExecuted(cc))
				return false;

			mDrawUserDefAreaSetControl = new DrawUserDefAreaSetControl();
			SetModeOperationManager.Instance.InsertSetModeControl(
				 mDrawUserDefAreaSetControl, GetLabel(cc), GetIconName(cc));

			if (mDrawUserDefAreaSetControl.ViewModel != null)
				mDrawUserDefAreaSetControl.ViewModel.OKClose += OnOKClose;

			// The delegate is stored so that PostExecute pops only a handler this command pushed.
			mKeyDownHandler = KeyDown;
			cc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);

			return true;
		}

		public override void PostExecute(CommandContext cc)
		{
			if (mDrawUserDefAreaSetControl != null)
			{
				if (mDrawUserDefAreaSetControl.ViewModel != null)
					mDrawUserDefAreaSetControl.ViewModel.OKClose -= OnOKClose;
				mDrawUserDefAreaSetControl.OnClosing();
				mDrawUserDefAreaSetControl.OnRelease();
				SetModeOperationManager.Instance.RemoveSetModeControl(mDrawUserDefAreaSetControl);
			}

			if (mKeyDownHandler != null)
				cc.NavigationStack.PopKeyDownHandler();
			mKeyDownHandler = null;

			if (mKeyUpHandler != null)
				cc.NavigationStack.PopKeyUpHandler();
			mKeyUpHandler = null;
		}


		/// <summary>
		/// There is no work here. The mode lasts until OK or Escape calls FireCommandEnded.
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
