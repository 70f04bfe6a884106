using System;
using System.Windows;
using Sylenix.Dental;
using Sylenix.Geo;
using Sylenix.Graphics;
using Sylenix.Utils;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Events;
using fmInterfaceBase.Components;
using fmInterfaceBase;
using System.Collections.Generic;
using Sylenix.AppBase;
using fmInterfaceBase.AppLogic;

namespace bridaLia.Commands
{
	/// <summary>
	/// Base command for picking a part and its preparation lines in the 3D view. Right-button picks
	/// are handled here and all other buttons and unhandled keys are forwarded to the controller,
	/// so navigation keeps working.
	/// </summary>
	public class FindPrepLine : fmInterfaceBase.Commands.Command
	{
		public delegate void SelectionChangedEventHandler();
		public event SelectionChangedEventHandler SelectionChangedEvent = null;


		/// <summary>
		/// Handler for key down. 
		/// </summary>
		protected fmInterfaceBase.Interaction.Events.KeyEventHandler mKeyDownHandler = null;
		/// <summary>
		/// Handler for key up. 
		/// </summary>
		protected fmInterfaceBase.Interaction.Events.KeyEventHandler mKeyUpHandler = null;
		/// <summary>
		/// Handler for mouse moving. 
		/// </summary>
		protected fmInterfaceBase.Interaction.Events.MouseEventHandler mMouseMoveHandler = null;
		/// <summary>
		/// Handler for mouse buttons. 
		/// </summary>
		protected fmInterfaceBase.Interaction.Events.MouseButtonEventHandler mMouseMouseDownHandler = null;
		/// <summary>
		/// Handler for mouse buttons. 
		/// </summary>
		protected fmInterfaceBase.Interaction.Events.MouseButtonEventHandler mMouseMouseUpHandler = null;

		/// <summary>
		/// Line type used when lines are created; the parameterless constructor sets it to cast.
		/// </summary>
		protected PrepLineType mPrepType;
		/// <summary>
		/// While true, PreExecute only re-checks mPart and skips pushing handlers again, so a
		/// resumed command does not stack duplicate handlers.
		/// </summary>
		protected bool mPrepSelectMode = false;

		/// <summary>
		/// Flag to remember if selection changes are allowed or not.
		/// </summary>
		protected bool mSelectionChangesDisabled = false;

		/// <summary>
		/// Allow changes of selection
		/// </summary>
		private readonly bool mAllowSelectionChanges = false;

		/// <summary>
		/// Remember part to prep line.
		/// </summary>
		protected NestedPart mPart;

		/// <summary>
		/// Is feature detection allowed
		/// </summary>
		private static bool? mIsFeatureDetectionAllowed = null;

		/// <summary>
		/// May user/defined areas be added
		/// </summary>
		private static bool? mCanCreate_Userdefarea = null;

		public PrepLineType PrepType
		{
			get
			{
				return mPrepType;
			}
			set
			{
				mPrepType = value;
			}
		}

		/// <summary>
		/// Get the currently selected part
		/// </summary>
		public NestedPart Part
		{
			get
			{
				return mPart;
			}
			set
			{
				mPart = value;
			}
		}



		/// <summary>
		/// Readonly, so it can only change through the three-argument constructor.
		/// </summary>
		private readonly bool mResetSelectionAfterInterrupt = true;

		/// <summary>
		/// Initializes a new instance of FindPrepLine. 
		/// </summary>
		public FindPrepLine()
		{
			mPrepType = PrepLineType.cast;
			mCanBeInterrupted = true;
			commandMessage.UpdateImmediately = true;
			mShowObjectToolTipInformation = true;
		}

		/// <summary>
		/// Initializes a new instance of FindPrepLine. 
		/// </summary>
		public FindPrepLine(PrepLineType prepType, bool resetSelectionAfterInterrupt, bool allowSelectionChanges)
			: this()
		{
			mPrepType = prepType;
			mResetSelectionAfterInterrupt = resetSelectionAfterInterrupt;
			mAllowSelectionChanges = allowSelectionChanges;
		}

		/// <summary>
		/// Is feature detection allowed
		/// </summary>
		protected static bool IsFeatureDetectionAllowed
		{
			get
			{
				if (!mIsFeatureDetectionAllowed.HasValue)
				{
					// The result is cached in a static field, so the check runs once per process
					// and is shared by all instances.
					mIsFeatureDetectionAllowed = hyperDENT.cl("featuredetect");
				}

				// HasValue is always true here after the assignment above; the else branch is a
				// fallback that is never taken.
				if (mIsFeatureDetectionAllowed.HasValue)
					return mIsFeatureDetectionAllowed.GetValueOrDefault();
				else
					return false;
			}
		}
		/// <summary>
		/// May user/defined areas be added into the application? 
		/// </summary>
		protected static bool CanCreate_Userdefarea
		{
			get
			{
				if (!mCanCreate_Userdefarea.HasValue)
				{
					// If the setting is missing or there is no application instance, the button
					// counts as visible (true). A non-null value that is not a bool throws on the
					// cast below.
					object bSetting = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("opButtonDrawUserDefAreaVisible");

					mCanCreate_Userdefarea = bSetting != null ? (bool)bSetting : true;
				}

				if (mCanCreate_Userdefarea.HasValue)
					return mCanCreate_Userdefarea.GetValueOrDefault();
				else
					return false;
			}
		}



		/// <summary>
		/// Implements the GetValidCommandsInContext method.
		/// </summary>
		/// <param name="cc">The Command context to obtain the list for.</param>
		/// <returns>Returns a List that contains all the valid commands.</returns>
		public override List<Type> GetValidCommandsInContext(fmInterfaceBase.Commands.CommandContext cc)
		{
			List<Type> list = base.GetValidCommandsInContext(cc);

			// DeletePrepLine is offered only with feature detection; DeleteUserDefArea is always
			// offered.
			if (IsFeatureDetectionAllowed == true)
			{
				list.Add(typeof(fmInterfaceBase.Commands.DeletePrepLine));
			}
			list.Add(typeof(fmInterfaceBase.Commands.DeleteUserDefArea));
			list.Add(typeof(fmHyperDent.Commands.MovePrepLine));
			list.Add(typeof(Commands.PreplineModifyToInner));
			list.Add(typeof(fmHyperDent.Commands.SetPreplineUndercut));
			list.Add(typeof(fmHyperDent.Commands.SetPreplineTypeCoping));
			list.Add(typeof(fmHyperDent.Commands.SetPreplineTypeOnlay));
			list.Add(typeof(fmHyperDent.Commands.SetPreplineTypeAbutmentbase));
			list.Add(typeof(fmHyperDent.Commands.SetPreplineTypeEmergence));
			list.Add(typeof(fmHyperDent.Commands.SetPreplineTypeToothpocket));
			if (CanCreate_Userdefarea)
			{
				list.Add(typeof(fmHyperDent.Commands.SetPreplineTypeUserDefArea));
				list.Add(typeof(SelectUDAsByCategoryWPF));
				list.Add(typeof(fmHyperDent.Commands.CopyPrepLineToUserDefArea));
			}
			return list;
		}

		/// <summary>
		/// Resumed after an interrupt while a line was selected, PreExecute runs again (see mPrepSelectMode).
		/// </summary>
		public override bool PreExecuteOnResume
		{
			get
			{
				return mPrepSelectMode;
			}
		}

		/// <summary>
		/// Implements the PreExecute method.
		/// Adds the handler for the keyboard, 
		/// object pick and cavity detection.
		/// </summary>
		/// <param name="cc">The CommandContext to execute the command upon.</param>
		/// <returns>Returns true to continue the control flow.</returns>
		public override bool PreExecute(CommandContext cc)
		{

			// This is a re-entry after an interrupt while a line was selected. Handlers from the
			// first run are still on the stack, so only the part is checked.
			if (mPrepSelectMode)
			{
				if (mPart == null)
				{
					return false;
				}

				if (mResetSelectionAfterInterrupt)
				{
					ResetPartSelection(true);
					mCc.Selection.EnableSelectionChangedEvent = false;
				}

				return true;
			}

			// The globally prepared part takes priority over the current selection. A failed
			// lookup keeps the part from an earlier run instead of clearing it.
			NestedPart part = bridaLia.AppLogic.PrepareObjectGlobals.Instance.PartToPrepare;

			if (part == null)
			{
				part = cc.ExactlyOneFreeObjectSelected<NestedPart>();
			}

			if (part != null)
			{
				mPart = part;
			}

			// The command needs a part with underlying geometry. Returning before mCc is set means
			// PostExecute finds no handlers to pop.
			if (mPart == null || mPart.Part == null)
			{
				return false;
			}

			mCc = cc;

			// Each push here must match one pop in PostExecute, in the same handler categories;
			// the fields being non-null is what triggers the pops.
			mMouseMoveHandler = new MouseEventHandler(MouseMove);
			mCc.NavigationStack.PushMouseMoveHandler(mMouseMoveHandler);
			mMouseMouseDownHandler = new MouseButtonEventHandler(MouseDown);
			mCc.NavigationStack.PushMouseDownHandler(mMouseMouseDownHandler);
			mKeyDownHandler = new KeyEventHandler(KeyDown);
			mCc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);

			// The caller's DisableChanges value is saved so PostExecute can restore it. Selection
			// changes stay locked unless the constructor allowed them.
			mSelectionChangesDisabled = mCc.Selection.DisableChanges;
			mCc.Selection.EnableSelectionChangedEvent = false;
			mCc.Selection.DisableChanges = !mAllowSelectionChanges;

			return true;
		}


		/// <summary>
		/// Resets the part selection; currently makes no selection.
		/// </summary>
		/// <returns>Always false.</returns>
		public bool ResetPartSelection(bool force)
		{
			return false;
		}
		/// <summary>
		/// Implements the PostExecute method.
		/// Removes the added handlers.
		/// </summary>
		/// <param name="cc">The CommandContext to execute the command upon.</param>
		public override void PostExecute(CommandContext cc)
		{
			// Restores the saved selection lock. The changed event is always re-enabled, whatever
			// its state was before.
			ResetPartSelection(true);


			if (cc != null && cc.Selection != null)
			{
				cc.Selection.DisableChanges = mSelectionChangesDisabled;
				cc.Selection.EnableSelectionChangedEvent = true;
			}

			//Remove methods subscribed to event
			if (this.SelectionChangedEvent != null)
			{
				// Every subscriber is removed, so listeners do not outlive this command run.
				foreach (SelectionChangedEventHandler del in this.SelectionChangedEvent.GetInvocationList())
				{
					this.SelectionChangedEvent -= del;
				}
			}

			if (mMouseMoveHandler != null)
			{
				cc.NavigationStack.PopMouseMoveHandler();
			}
			mMouseMoveHandler = null;
			if (mMouseMouseDownHandler != null)
			{
				cc.NavigationStack.PopMouseDownHandler();
			}
			mMouseMouseDownHandler = null;
			// The mouse-up handler is pushed only on demand (for example by the derived automatic
			// command), so it is popped only if one is still pending.
			if (mMouseMouseUpHandler != null)
			{
				cc.NavigationStack.PopMouseUpHandler();
			}
			mMouseMouseUpHandler = null;
			if (mKeyDownHandler != null)
			{
				cc.NavigationStack.PopKeyDownHandler();
			}
			mKeyDownHandler = null;
			if (mKeyUpHandler != null)
			{
				cc.NavigationStack.PopKeyUpHandler();
			}
			mKeyUpHandler = null;
		}

		/// <summary>
		/// Implements the Execute method.
		/// Dummy only, works with event handler.
		/// </summary>
		/// <param name="cc">The CommandContext to execute the command upon.</param>
		/// <returns>Return true.</returns>
		public override bool Execute(CommandContext cc)
		{
			return true;
		}

		/// <summary>
		/// Implements the MouseMove method.
		/// Just updates the cursor.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event arguments.</param>
		virtual public void MouseMove(object sender, MouseEventArgs e)
		{
			if (mCc.Controller != null)
			{
				mCc.Controller.MouseMoveInfo(sender, e);
			}

			// Picking only happens while the right button is up, so a right-drag does not re-pick
			// on every move.
			if (e.RightButton == fmInterfaceBase.Interaction.Base.MouseButtonStates.Released)
			{
				object pickObject = mCc.Scene.PickSelect((uint)e.Position.X, (uint)e.Position.Y, PickModes.pickAll);
				if (pickObject == null)
				{
					SetCursor(fmInterfaceBase.Interaction.Base.Cursors.Default, e);
				}
				else if (pickObject.GetType() == typeof(NestedPart))   //Try selecting part
				{
					SetCursor(fmInterfaceBase.Interaction.Base.Cursors.Pickup, e);
				}
				else if (pickObject.GetType() == typeof(PrepLine))   //Select prep line if mouse over
				{
					SetCursor(fmInterfaceBase.Interaction.Base.Cursors.Default, e);
				}
				else
				{
					SetCursor(fmInterfaceBase.Interaction.Base.Cursors.Default, e);
				}
			}
		}

		/// <summary>
		/// Implements the MouseDown method.
		/// Selects the picked prep line or part.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event arguments.</param>
		virtual public void MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (mCc == null)
			{
				return;
			}

			if (e.ChangedButton != fmInterfaceBase.Interaction.Base.MouseButton.Right)
			{
				if (mCc.Controller != null)
				{
					mCc.Controller.MouseDown(sender, e);
				}
				return;
			}

			// Drops any mouse-up handler still pending from an earlier press, so two never pile up
			// on the stack.
			if (mMouseMouseUpHandler != null)
			{
				mCc.NavigationStack.PopMouseUpHandler();
			}
			mMouseMouseUpHandler = null;

			object pickObject = mCc.Scene.PickSelect((uint)e.Position.X, (uint)e.Position.Y, PickModes.pickAll);

			if (pickObject == null)
			{
				return;
			}

			if (pickObject.GetType() == typeof(PrepLine))   //Select prep line if mouse over
			{
				SelectPrepLine(pickObject as PrepLine);
			}
			else if (pickObject.GetType() == typeof(NestedPart))   //Try selecting part
			{
				SelectPart(pickObject as NestedPart);
			}
		}

		/// <summary>
		/// Implements the MouseUp method.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event arguments.</param>
		virtual public void MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (mCc == null)
			{
				return;
			}

			if (mCc.Controller != null)
			{
				mCc.Controller.MouseUp(sender, e);
			}
		}

		/// <summary>
		/// Implements the KeyDown methods. 
		/// Wraps it into the KeyStroke method and routes the events to other controllers. 
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event arguments.</param>
		public virtual void KeyDown(object sender, KeyEventArgs e)
		{

			if (!KeyStroke(e.Key, e.Modifiers))
			{
				if (mCc != null)
				{
					if (mCc.Controller != null)
					{
						mCc.Controller.KeyDown(sender, e);
					}
				}
			}
		}

		/// <summary>
		/// Implements the KeyStroke method. 
		/// </summary>
		/// <param name="key">The key being pressed.</param>
		/// <param name="modifiers">The key modifiers.</param>
		/// <returns></returns>
		public override bool KeyStroke(fmInterfaceBase.Interaction.Base.Keys key, fmInterfaceBase.Interaction.Base.ModifierKeys modifiers)
		{
			// Delete is always consumed (returns true), even when nothing could be deleted, so it
			// never reaches the controller.
			if (key == fmInterfaceBase.Interaction.Base.Keys.Delete)
			{
				if (fmInterfaceBase.Commands.CommandHandler.GetInstance() != null)
				{
					if (hyperDENT.cl("featuredetect"))
					{
						if (DeletePrepLine.CanBeExecuted(mCc) == true)
						{
							if (CommandHandler.GetInstance().CommandExe(new fmInterfaceBase.Commands.DeletePrepLine()))
							{
								mPrepSelectMode = false;
								ResetPartSelection(true);
							}
						}
					}
					else
					{
						if (fmInterfaceBase.Commands.DeleteUserDefArea.CanBeExecuted(mCc) == true)
						{
							if (CommandHandler.GetInstance().CommandExe(new fmInterfaceBase.Commands.DeleteUserDefArea()))
							{
								mPrepSelectMode = false;
								ResetPartSelection(true);
							}
						}
					}
				}
				return true;
			}
			else if ((key == fmInterfaceBase.Interaction.Base.Keys.Escape) ||
					 (mCommandEndOnReturn && key == fmInterfaceBase.Interaction.Base.Keys.Return))
			{
				// Escape or Return, with nothing selected, reselects the working part and consumes
				// the key. If a part is still selected, the key goes to the controller.
				if (mCc.IsAtLeastOneFreeObjectSelected<NestedPart>() == false)
				{
					SelectPart(mPart);
					return true;
				}
			}

			return false;
		}


		/// <summary>
		/// Replaces the whole selection with the given line, or with the part when prep is null.
		/// The lock is lifted and events are muted only for the change itself.
		/// </summary>
		public void SelectPrepLine(PrepLine prep)
		{
			bool oldDisableSelectChanges = mCc.Selection.DisableChanges;
			bool oldReportChanges = mCc.Selection.EnableSelectionChangedEvent;
			try
			{
				mCc.Selection.DisableChanges = false;
				mCc.Selection.EnableSelectionChangedEvent = false;

				mCc.Selection.Clear();

				if (prep != null)
				{
					mCc.Selection.Add(prep);

				}
				else
				{
					mCc.Selection.Add(mPart);
				}
			}
			finally
			{
				// The event is set to true first and then set back to its saved value, which may
				// give listeners a toggle; the order matters if the selection reacts to that.
				mCc.Selection.EnableSelectionChangedEvent = true;
				mCc.Selection.DisableChanges = oldDisableSelectChanges;
				mCc.Selection.EnableSelectionChangedEvent = oldReportChanges;
			}
		}
		/// <summary>
		/// The argument only gates the call; mPart, not nPart, is what gets selected.
		/// </summary>
		public void SelectPart(NestedPart nPart)
		{
			if (nPart == null)
			{
				return;
			}

			bool oldDisableSelectChanges = mCc.Selection.DisableChanges;
			bool oldReportChanges = mCc.Selection.EnableSelectionChangedEvent;
			try
			{
				mCc.Selection.DisableChanges = false;
				mCc.Selection.EnableSelectionChangedEvent = false;

				mCc.Selection.Clear();

				if (mPart != null)
				{
					mCc.Selection.Add(mPart);
				}
			}
			finally
			{
				mCc.Selection.EnableSelectionChangedEvent = true;
				mCc.Selection.DisableChanges = oldDisableSelectChanges;
				mCc.Selection.EnableSelectionChangedEvent = oldReportChanges;
			}
		}
		/// <summary>
		/// Null or empty objs just clear the selection.
		/// </summary>
		public void SelectObjects(List<object> objs)
		{
			bool oldDisableSelectChanges = mCc.Selection.DisableChanges;
			bool oldReportChanges = mCc.Selection.EnableSelectionChangedEvent;
			try
			{
				mCc.Selection.DisableChanges = false;
				mCc.Selection.EnableSelectionChangedEvent = false;

				mCc.Selection.Clear();

				if (objs != null)
				{
					foreach (object obj in objs)
					{
						mCc.Selection.Add(obj);
					}
				}
			}
			finally
			{
				mCc.Selection.EnableSelectionChangedEvent = true;
				mCc.Selection.DisableChanges = oldDisableSelectChanges;
				mCc.Selection.EnableSelectionChangedEvent = oldReportChanges;
			}
		}


		protected void TriggerSelectionChangedEvent()
		{
			if (this.SelectionChangedEvent != null)
			{
				this.SelectionChangedEvent();
			}
		}


	}
}
