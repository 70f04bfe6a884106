using System;
using System.Collections.Generic;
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
	/// Edit mode that shows only the selected part and its blank, applies a placement suggestion,
	/// and autosaves the part when the mode ends.
	/// </summary>
	public class SetAdjustPartOnAxisMode : Command
	{
		#region Constructor
		public SetAdjustPartOnAxisMode()
		{
			// The mode may be interrupted without being cancelled, and the selection stays fixed
			// while it runs so that mPart keeps matching the selection.
			mCanBeInterrupted = true;
			mCancelOnInterrupt = false;
			mCanSelectionBeChanged = false;
		}
		#endregion

		#region Private members
		private AdjustPartOnAxisControl mAdjustPartOnAxisControl;
		private KeyEventHandler mKeyDownHandler;
		private KeyEventHandler mKeyUpHandler;
		private NestedPart mPart;
		Object mView;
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

			NestedPart nP = cc.ExactlyOneFreeObjectSelected<NestedPart>();

			if (nP == null)
				return false;

			if (!nP.MoveAllowed)
				return false;

			// Only abutment, abutment crown and reduced abutment crown parts, or types derived
			// from them, have a screw channel axis to fit onto.
			// A part whose type is not assigned yet is no abutment.
			if (nP.Part.Type == null)
				return false;

			if (!nP.Part.Type.IsFromBaseType(PartType.Abutment()) && !nP.Part.Type.IsFromBaseType(PartType.AbutmentCrown()) && !nP.Part.Type.IsFromBaseType(PartType.ReducedAbutmentCrown()))
				return false;

			ScrewChannel[] sCs = nP.Part.GetAllScrewChannels();
			if (sCs == null)
				return false;

			// Exactly one normal screw channel is required, because with none or with several the
			// axis would be ambiguous. Channels of other types are not counted.
			int normalScrewChannels = 0;
			foreach (var sC in sCs)
			{
				if (sC.Type == ScrewChannelType.normal)
					normalScrewChannels++;
			}
			if (normalScrewChannels != 1)
				return false;

			// Without valid implant position data on the blank geometry there is no axis position
			// to adjust to.
			if (nP?.Blank?.Type?.Geom == null || !nP.Blank.Type.Geom.ImplantPositionDataValid)
				return false;

			return true;
		}

		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
				mLabel = new LocString("Form_OperationAdjustAxisPanel", "Adjust part on screwchannel axis");
			return mLabel;
		}

		public static string GetIconName(CommandContext cc)
		{
			return "AdjustPartOnAxis";
		}

		/// <summary>
		/// Return the list of commands that are valid after this command executed. <br/>
		/// </summary>
		/// <param name="cc"></param>
		/// <returns></returns>
		public override List<Type> GetValidCommandsInContext(CommandContext cc)
		{
			// valid are as shown and selecting commands
			List<Type> commandlist = base.GetValidCommandsInContext(cc);

			commandlist.Add(typeof(AdjustPartToBlankBorder));

			return commandlist;
		}

		public override bool PreExecute(CommandContext cc)
		{
			if (cc == null)
				return false;

			// mCc is stored before the check so that KeyDown can reach the controller. If the
			// check fails, nothing else is set up.
			mCc = cc;

			if (!CanBeExecuted(cc))
				return false;

			mPart = cc.ExactlyOneFreeObjectSelected<NestedPart>();
			if (mPart == null || mPart.Blank == null)
				return false;

			mAdjustPartOnAxisControl = new AdjustPartOnAxisControl();
			SetModeOperationManager.Instance.InsertSetModeControl(mAdjustPartOnAxisControl, GetLabel(cc), GetIconName(cc));

			if (mAdjustPartOnAxisControl.ViewModel != null)
				mAdjustPartOnAxisControl.ViewModel.OKClose += OnOKClose;

			// The delegate is kept in a field so that PostExecute knows a handler was pushed and
			// pops exactly one.
			mKeyDownHandler = KeyDown;
			cc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);

			return true;
		}

		public override bool Execute(CommandContext cc)
		{
			if (mPart == null)
			{
				// Illegal state
				FireCommandEnded();
				return false;
			}

			Blank blank = mPart.Blank;
			if (blank == null)
			{
				// Illegal state
				FireCommandEnded();
				return false;
			}

			//Hide all other parts.
			mView = mCc.Scene.SaveView();
			cc.Scene.HideAll();
			cc.Scene.Show(blank);
			cc.Scene.Show(mPart);

			List<BlankModel> bM = cc.GetBlankModelsFromParts(new List<NestedPart> { mPart });
			BlankModel blankModel = (bM != null && bM.Count > 0) ? bM[0] : null;
			if (blankModel == null)
			{
				FireCommandEnded();
				return false;
			}

			// The suggestion is applied when the geometry is missing or its position data is
			// valid. Only a present geometry with invalid data skips it.
			if ((blank?.Type?.Geom == null) || blank.Type.Geom.ImplantPositionDataValid)
				SuggestPartPositions.CreateFromBlankModel(blankModel, mPart).ApplyPlacementSuggestion();

			return true;
		}

		public override void PostExecute(CommandContext cc)
		{
			if (mAdjustPartOnAxisControl != null)
			{
				if (mAdjustPartOnAxisControl.ViewModel != null)
					mAdjustPartOnAxisControl.ViewModel.OKClose -= OnOKClose;
				mAdjustPartOnAxisControl.OnClosing();
				mAdjustPartOnAxisControl.OnRelease();
				SetModeOperationManager.Instance.RemoveSetModeControl(mAdjustPartOnAxisControl);
			}

			// The part is saved on every end of the mode, whether it ends by OK, by Escape or by
			// interruption.
			DoAutoSave(mPart);

			if (cc?.Scene != null && mView != null)
				cc.Scene.RestoreView(mView);
			// The key handlers are popped only if this command pushed them. This keeps the
			// navigation stack balanced when PreExecute failed early.
			if (mKeyDownHandler != null)
				cc.NavigationStack.PopKeyDownHandler();
			mKeyDownHandler = null;

			if (mKeyUpHandler != null)
				cc.NavigationStack.PopKeyUpHandler();
			mKeyUpHandler = null;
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

		private void DoAutoSave(NestedPart nPart)
		{
			if (nPart == null || nPart.Part == null)
				return;

			PartSaver partSaver = new PartSaver(nPart);
			partSaver.DoAutosave();
		}
		#endregion
	}
}
