/*
 * Runs a modal pick in which the user chooses a blank-model slot in the 3D scene, either by
 * clicking a highlighted slot with the left button or, in drag mode, by releasing the button.
 * PreExecute pushes mouse and key handlers onto the navigation stack, captures the mouse in drag
 * mode, creates a BlankModelSelectControl that does the hover hit testing, and freezes selection
 * changes. PostExecute undoes these steps, keeping a copy of the final hot index before detaching
 * the control. After the command ends, callers read HotModelIdx, IsCancelled and CursorPos; Escape
 * sets the cancelled flag, which forces HotModelIdx to -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using fmInterfaceBase.Interaction.Graphics;
using fmInterfaceBase.Interaction;
using fmWPFApp.Interaction.WPF;
using fmWPFBase;
using fmWPFBase.Utilities;

using bridaLia.AppLogic;
using bridaLia;

using Sylenix.Graphics;
using Sylenix.Geo;
using Sylenix.Dental;
using Sylenix.Utils;

namespace bridaLia.Commands
{
	public class BlankModelSelect : Command
	{
		#region Construction, destruction etc

		public bool IsFromDrag
		{
			get { return (mIsFromDrag); }
		}

		public BlankModelChooseMode ChooseMode
		{
			get { return(mChooseMode); }
		}
		private List<Part> mParts = new List<Part>();
		public List<Part> Parts
		{
			get { return(mParts); }
		}
		public uint NrOfParts
		{
			get	{ return(mNrOfParts); }
		}
 
		public bool IsCancelled
		{
			get { return (mIsCancelled); }
		}

		public bool IsCursorValid
		{
			get { return (mIsCursorValid); }
		}
		private int mHotModelIdx = -1;
		/// <summary>
		/// Returns -1 when the command was cancelled or the last pointer event fell outside the
		/// viewport. While the control exists it reports the control's live index; after Dispose
		/// nulls the control, it falls back to the copy stored in PostExecute.
		/// </summary>
		public int HotModelIdx
		{
			get
			{
				if (IsCancelled || !IsCursorValid)
				{
					return(-1);
				}
				if (mBlankModelSelectControl != null)
				{
					return(mBlankModelSelectControl.HotModelIdx);
				}
				return(mHotModelIdx);
			}
		}

		/// <summary>
		/// Drops the Z of the control's 3D cursor, and falls back to a default point when there is
		/// no control or no cursor.
		/// </summary>
		public Point CursorPos
		{
			get
			{
				if (mBlankModelSelectControl != null)
				{
					Point3d cursorPos = mBlankModelSelectControl.CursorPos;
					if (cursorPos != null)
					{
						return(new Point(cursorPos.X, cursorPos.Y));
					}
				}
				return(new Point());
			}
		}

		public BlankModelSelect(bool isFromDrag, BlankModelChooseMode chooseMode, List<Part> parts, uint nrOfParts)
		{
			mIsFromDrag = isFromDrag;
			mChooseMode = chooseMode;
			mParts = parts;
			mNrOfParts = nrOfParts;

			// This command cannot be interrupted, is cancelled if an interrupt does happen, keeps
			// the selection fixed and hides object tooltips.
			mCanBeInterrupted = false;
			mCancelOnInterrupt = true;
			mCanSelectionBeChanged = false;
			mShowObjectToolTipInformation = false;

			SetInformationMessages();
		}

		#endregion
		#region Label etc

		private void SetInformationMessages()
		{
			// At least enable information messages to update directly.
			commandMessage.UpdateImmediately = true;

			if (IsFromDrag)
			{
				// Don't nag about clicking in a From Drag mode, as it doesn't really matter which
				// slot it is dropped in.
				commandMessage.UserInteractionMessage = string.Empty;
			}
			else
			{
				commandMessage.UserInteractionMessage = MultiLanguageUtil.TranslateStringID("Form_Dialog_SlotClickHintSimpleSelection", "Click to select slot");
			}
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
			// The label is created lazily once and shared by all instances; the context argument
			// is not used.
			if (mLabel == null)
			{
				mLabel = new LocString("Command_BlankModelSelect_Label", "Select blank model");
			}
			return mLabel;
		}

		/**
		 *	Returns a list of commands that can be executed while this command is running.
		 *
		 *	@param cc Command context.
		 *	@return List of command types.
		 */
		public override List<Type> GetValidCommandsInContext(CommandContext cc)
		{
			return base.GetValidCommandsInContext(cc);
		}

		#endregion

		public static bool CanBeExecuted(CommandContext cc)
		{
			// Only a context is needed here; PreExecute also requires a scene before it does
			// anything.
			return (cc != null);
		}

		#region Execution

		private MouseEventHandler mMouseMoveHandler = null;
		private MouseButtonEventHandler mMouseLMouseDownHandler = null;
		private MouseButtonEventHandler mMouseLMouseUpHandler = null;
		private MouseButtonEventHandler mMouseDblClickHandler = null;
		private KeyEventHandler mKeyDownHandler = null;
		private KeyEventHandler mKeyUpHandler = null;
		private BlankModelSelectControl mBlankModelSelectControl = null;

		private bool mIsFromDrag = false;
		private BlankModelChooseMode mChooseMode = BlankModelChooseMode.Color;
		private uint mNrOfParts = 0;
		private bool mIsCancelled = false;
		private bool mIsCursorValid = false;
		/**
		 *	Called before the command is executed. If it returns false, no further executing will
		 *	happen.
		 *
		 *	@param cc Command context.
		 *	@return False to abort entire execution.
		 */
		public override bool PreExecute(CommandContext cc)
		{
			if (cc == null || cc.Scene == null)
			{
				return false;
			}
			// mCc is stored only after the scene check; every handler below dereferences it.
			mCc = cc;

			// Mouse handling
			mMouseMoveHandler = this.MouseMove;
			cc.NavigationStack.PushMouseMoveHandler(mMouseMoveHandler);

			mMouseLMouseDownHandler = this.LMouseDown;
			cc.NavigationStack.PushMouseDownHandler(mMouseLMouseDownHandler);

			// In drag mode the mouse-up handler is pushed at once, so releasing the button ends
			// the command. In click mode it is pushed only after a left press on a hot slot, in
			// LMouseDown.
			if (IsFromDrag)
			{
				mMouseLMouseUpHandler = this.LMouseUp;
				mCc.NavigationStack.PushMouseUpHandler(mMouseLMouseUpHandler);

				// Add support for mouse capturing, so it is possible to do a from drag operation without holding the mouse button all the way.
				SceneView currentSceneView = ModelViewHandler.Instance != null ? ModelViewHandler.Instance.CurrentSceneView : null;
				IController ctrl = currentSceneView != null && currentSceneView.ModelView != null ? currentSceneView.ModelView.Controller : null;
				WPFOpenGLController wpfCtrl = ctrl != null ? ctrl as WPFOpenGLController : null;
				if (wpfCtrl != null)
				{
					wpfCtrl.CaptureMouse();
				}
			}

			// Keyboard handling
			mKeyDownHandler = this.KeyDown;
			cc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);

			// The control exists unless the mode is Color with zero parts. Without it HotModelIdx
			// stays -1, so in click mode only Escape ends the command.
			if (ChooseMode != BlankModelChooseMode.Color
					|| NrOfParts > 0)
			{
				mBlankModelSelectControl = new BlankModelSelectControl(cc.Model, (Scene)cc.Scene, mChooseMode, mParts, mNrOfParts);
				mBlankModelSelectControl.AttachToScene();
			}

			// The previous DisableChanges value is saved so that PostExecute restores it rather
			// than forcing it to false.
			mSelectionChangesDisabled = cc.Selection.DisableChanges;
			mCc.Selection.EnableSelectionChangedEvent = false;
			mCc.Selection.DisableChanges = true;

			SetHoverCursor(new MouseEventArgs(new Point(), MouseButtonStates.None, MouseButtonStates.None, MouseButtonStates.None));

			return true;
		}

		/**
		 *	Called after the command has been executed and could have any of the following
		 *	three states: Completed, Cancelled, Interrupted.
		 *
		 *	@param cc Command context.
		 */
		public override void PostExecute(CommandContext cc)
		{
			mCc.Selection.DisableChanges = mSelectionChangesDisabled;
			mCc.Selection.EnableSelectionChangedEvent = true;

			if (mBlankModelSelectControl != null)
			{
				// The hot index is copied before detaching, so HotModelIdx still answers after
				// Dispose drops the control.
				mHotModelIdx = mBlankModelSelectControl.HotModelIdx;
				mBlankModelSelectControl.DetachFromScene();
			}

			// Mouse handling
			if (mMouseMoveHandler != null)
			{
				// Each pop is guarded by its non-null field, so only handlers that this command
				// pushed are popped.
				cc.NavigationStack.PopMouseMoveHandler();
			}
			mMouseMoveHandler = null;
			if (mMouseLMouseDownHandler != null)
			{
				cc.NavigationStack.PopMouseDownHandler();
			}
			mMouseLMouseDownHandler = null;
			if (mMouseLMouseUpHandler != null)
			{
				// LMouseUp may already have popped and cleared this handler; the null field
				// prevents a second pop.
				cc.NavigationStack.PopMouseUpHandler();
			}
			mMouseLMouseUpHandler = null;

			// Keyboard handling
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

			// Mouse double click handling
			if (mMouseDblClickHandler != null)
			{
				cc.NavigationStack.PopMouseDoubleClickHandler();
			}
			mMouseDblClickHandler = null;

			if (IsFromDrag)
			{
				// Release mouse capture.
				SceneView currentSceneView = ModelViewHandler.Instance != null ? ModelViewHandler.Instance.CurrentSceneView : null;
				IController ctrl = currentSceneView != null && currentSceneView.ModelView != null ? currentSceneView.ModelView.Controller : null;
				WPFOpenGLController wpfCtrl = ctrl != null ? ctrl as WPFOpenGLController : null;
				if (wpfCtrl != null)
				{
					// Releases the capture taken in PreExecute for drag mode.
					wpfCtrl.ReleaseMouseCapture();
				}
			}

			SetNormalCursor(new MouseEventArgs(new Point(), MouseButtonStates.None, MouseButtonStates.None, MouseButtonStates.None));
		}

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
			return true;
		}

		public void MouseMove(object sender, MouseEventArgs e)
		{
			if (mCc != null && mCc.Scene != null)
			{
				// The cursor is valid only within 0..width and 0..height, inclusive. For example,
				// X = -1, or X = width + 1, marks it invalid.
				if (e.Position.X < 0 
						|| e.Position.Y < 0
						|| e.Position.X > ((Scene)mCc.Scene).ViewportWidth()
						|| e.Position.Y > ((Scene)mCc.Scene).ViewportHeight())
				{
					mIsCursorValid = false;
				}
				else
				{
					mIsCursorValid = true;
				}
			}

			if (mCc.Controller != null)
			{
				// Move information reaches the controller whether or not the cursor is valid.
				mCc.Controller.MouseMoveInfo(sender, e);
			}

			if (mBlankModelSelectControl != null)
			{
				uint range = 12;
				uint x = (uint)e.Position.X;
				uint y = (uint)e.Position.Y;
				if (!IsCursorValid)
				{
					// Outside the viewport the coordinates are replaced by int.MaxValue, so that
					// negative positions, which would wrap when cast to uint, are never passed to
					// Hover.
					x = int.MaxValue;
					y = int.MaxValue;
				}
				mBlankModelSelectControl.Hover(x, y, range);
				// The normal hover cursor shows when no slot is hot, and the wait cursor shows
				// over a hot slot.
				if (mBlankModelSelectControl.HotModelIdx < 0)
				{
					SetHoverCursor(e);
				}
				else
				{
					SetHoverHotCursor(e);
				}
			}
		}

		public void LMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (mCc != null && mCc.Scene != null)
			{
				if (e.Position.X < 0
						|| e.Position.Y < 0
						|| e.Position.X > ((Scene)mCc.Scene).ViewportWidth()
						|| e.Position.Y > ((Scene)mCc.Scene).ViewportHeight())
				{
					mIsCursorValid = false;
				}
				else
				{
					mIsCursorValid = true;
				}
			}

			// Non-left buttons are passed through to the controller, but only while the cursor is
			// inside the viewport.
			if (e.ChangedButton != MouseButtonStates.Left)
			{
				if (IsCursorValid && mCc.Controller != null)
				{
					mCc.Controller.MouseDown(sender, e);
				}
				return;
			}

			// A left press arms the release handler only when a slot is hot; otherwise it is
			// ignored.
			if (mBlankModelSelectControl == null || mBlankModelSelectControl.HotModelIdx < 0)
			{
				return;
			} 

			// Any existing mouse-up handler is popped before pushing again, so repeated presses,
			// or the handler drag mode pushed up front, never stack duplicates.
			if (mMouseLMouseUpHandler != null)
			{
				mCc.NavigationStack.PopMouseUpHandler();
			}

			mMouseLMouseUpHandler = this.LMouseUp;
			mCc.NavigationStack.PushMouseUpHandler(mMouseLMouseUpHandler);
		}

		public void LMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (mCc != null && mCc.Scene != null)
			{
				if (e.Position.X < 0
						|| e.Position.Y < 0
						|| e.Position.X > ((Scene)mCc.Scene).ViewportWidth()
						|| e.Position.Y > ((Scene)mCc.Scene).ViewportHeight())
				{
					mIsCursorValid = false;
				}
				else
				{
					mIsCursorValid = true;
				}
			}

			if (e.ChangedButton != MouseButtonStates.Left)
			{
				if (IsCursorValid && mCc.Controller != null)
				{
					mCc.Controller.MouseUp(sender, e);
				}
				return;
			}

			// The handler is removed on every left release; the next left press on a hot slot
			// re-arms it.
			if (mMouseLMouseUpHandler != null)
			{
				mCc.NavigationStack.PopMouseUpHandler();
			}
			mMouseLMouseUpHandler = null;

			// Drag mode ends on any left release, even with no hot slot, in which case HotModelIdx
			// is -1. Click mode ends only if the release happens over a hot slot; pressing on one
			// slot and releasing off it keeps the command running.
			if (IsFromDrag
				|| (mBlankModelSelectControl != null && mBlankModelSelectControl.HotModelIdx >= 0))
			{
				FireCommandEnded();
			}
		}

		public void MouseDblClick(object sender, MouseButtonEventArgs e)
		{}

		/**
		 *	Implements buttonstroke selection control.
		 *
		 *	Reacts to 'cancel' (ESC) by cancelling the command.
		 */
		public void KeyDown(object sender, KeyEventArgs e)
		{
			// Keys that KeyStroke does not consume go on to the controller.
			bool action = KeyStroke(e.Key, e.Modifiers);
			if (!action && mCc.Controller != null)
			{
				mCc.Controller.KeyDown(sender, e);
			}
		}

		public override bool KeyStroke(Keys key, ModifierKeys modifiers)
		{
			if (key == Keys.Escape)
			{
				// The cancelled flag is set before ending, so readers of HotModelIdx get -1.
				mIsCancelled = true;
				FireCommandEnded();
				return true;
			}
			return false;
		}


		#region Jump Selection

		/// <summary>
		/// Holds the DisableChanges value saved in PreExecute and restored in PostExecute.
		/// </summary>
		private bool mSelectionChangesDisabled = false;

		#endregion

		#endregion

		#region Cursor handling

		private void SetHoverCursor(MouseEventArgs e)
		{
			if (IsFromDrag)
			{
				base.SetCursor(Cursors.Drag, e);
			}
			else
			{
				base.SetCursor(Cursors.Hand, e);
			}
		}

		private void SetHoverHotCursor(MouseEventArgs e)
		{
			base.SetCursor(Cursors.Wait, e);
		}

		private void SetNormalCursor(MouseEventArgs e)
		{
			// The normal cursor is the hand in both modes, unlike the hover cursor, which is the
			// drag cursor in drag mode.
			base.SetCursor(Cursors.Hand, e);
		}

		#endregion

		#region IDisposable

		~BlankModelSelect()
		{
			// The finalizer passes false, so the managed control is not touched during
			// finalization.
			Dispose(false);
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		protected override void Dispose(bool disposing)
		{
			// This guard makes repeated Dispose calls do the work, including the base call, only
			// once.
			if (mHasBeenDisposed)
			{
				return;
			}

			if (disposing)
			{
				if (mBlankModelSelectControl != null)
				{
					mBlankModelSelectControl.Dispose();
					// The field is nulled here, so HotModelIdx then falls back to the value saved
					// in PostExecute.
					mBlankModelSelectControl = null;
				}
			}

			mHasBeenDisposed = true;
			base.Dispose(disposing);
		}
		private bool mHasBeenDisposed = false;

		#endregion
	}
}
