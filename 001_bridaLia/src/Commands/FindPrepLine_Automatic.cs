/*
 * Sets preparation lines on a part from right-clicks. A right press on a prep line selects it and
 * enters select mode, and a right press on a part not in ProcessStatus_NotDone pushes a mouse-up
 * handler. On the right release, the part under the cursor is picked again: the view ray gives a
 * point and normal, FindMinimumVertexPoint turns them into a vertex point, and FindPrepLineNear
 * searches there with mAngle and mPrepType. Other buttons go to the controller.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Sylenix.Dental;
using Sylenix.Geo;
using Sylenix.Graphics;
using Sylenix.Utils;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase;
using fmInterfaceBase.Interaction.Events;


namespace bridaLia.Commands
{

	public class FindPrepLine_Automatic : FindPrepLine
	{
		/// <summary>
		/// Passed to FindPrepLineNear as a double; the default constructor leaves it at 0.
		/// </summary>
		private uint mAngle;
		/// <summary>
		/// Shared by all instances and built on the first GetLabel call.
		/// </summary>
		private static LocString mLabel = null;

		public FindPrepLine_Automatic()
		{
			mAngle = 0;

			InitCommandMessages();
		}
		/// <summary>
		/// The false passed as the last base argument makes the base PreExecute set
		/// Selection.DisableChanges to true while the command runs.
		/// </summary>
		public FindPrepLine_Automatic(
			bool commandEndOnReturn,
			uint angle,
			PrepLineType prepType,
			bool resetSelectionAfterInterrupt)
			: base(prepType, resetSelectionAfterInterrupt, false)
		{
			mCommandEndOnReturn = commandEndOnReturn;
			mAngle = angle;

			InitCommandMessages();
		}

		private void InitCommandMessages()
		{
			commandMessage.UserInteractionMessage = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Command_FindPrepLines_MainMessage", "Click in cavities to set preparation curves automatically on object.");
		}

		public static Sylenix.Utils.LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
			{
				mLabel = new LocString("Menu_MacroInterpreter_FindPrepLines", "Set preparation line automatically");
			}

			return mLabel;
		}

		public override List<Type> GetValidCommandsInContext(fmInterfaceBase.Commands.CommandContext cc)
		{
			List<Type> list = base.GetValidCommandsInContext(cc);
			return list;
		}

		public override bool PreExecute(fmInterfaceBase.Commands.CommandContext cc)
		{
			return base.PreExecute(cc);
		}

		public override void PostExecute(fmInterfaceBase.Commands.CommandContext cc)
		{
			base.PostExecute(cc);
		}

		public override void MouseMove(object sender, MouseEventArgs e)
		{
			base.MouseMove(sender, e);
		}

		public override void MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton != fmInterfaceBase.Interaction.Base.MouseButton.Right)
			{
				if (mCc.Controller != null)
				{
					mCc.Controller.MouseDown(sender, e);
				}
				return;
			}

			object pickObject = mCc.Scene.PickSelect((uint)e.Position.X, (uint)e.Position.Y, PickModes.pickAll);

			if (pickObject != null && pickObject.GetType() == typeof(PrepLine))   //Select prep line if mouse over
			{
				SelectPrepLine(pickObject as PrepLine);

				// Select mode makes PreExecuteOnResume true, so after an interrupt the base
				// PreExecute takes its short path and keeps mPart.
				mPrepSelectMode = true;
				if (CommandHandler.GetInstance() != null)
				{
					if (CommandHandler.GetInstance().IsActiveCommand(this) == true)
					{
						InsertInformation(commandMessage.SupportMessage);
					}
				}
				return;
			}

			if (mPrepSelectMode)
			{
				// A further right press on the stored part, or on empty space, leaves select mode
				// and removes the support text inserted above.
				if (pickObject == mPart || pickObject == null)
				{
					ResetPartSelection(true);
					RemoveLastInformation();
					mPrepSelectMode = false;
					return;
				}
			}

			if (pickObject != null && pickObject.GetType() == typeof(NestedPart))
			{
				NestedPart p = pickObject as NestedPart;

				// A part still ProcessStatus_NotDone gets no mouse-up handler, so releasing over
				// it starts no search.
				if (p.ProcessStatus != ProcessStatus.ProcessStatus_NotDone)
				{
					mMouseMouseUpHandler = new MouseButtonEventHandler(MouseUp);
					mCc.NavigationStack.PushMouseUpHandler(mMouseMouseUpHandler);
				}
			}

		}


		public override void MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton != fmInterfaceBase.Interaction.Base.MouseButton.Right)
			{
				if (mCc.Controller != null)
				{
					mCc.Controller.MouseUp(sender, e);
				}
				return;
			}

			if (mMouseMouseUpHandler != null)
			{
				mCc.NavigationStack.PopMouseUpHandler();
			}
			// Nulling the field keeps the base PostExecute from popping this handler a second
			// time.
			mMouseMouseUpHandler = null;

			uint tempX = (uint)e.Position.X;
			uint tempY = (uint)e.Position.Y;

			// The pick uses the release position, so if no NestedPart lies under the cursor there,
			// no search runs.
			NestedPart pickObject = mCc.Scene.PickSelect(tempX, tempY, PickModes.pickAll) as NestedPart;

			if (pickObject != null)
			{
				Vector3d normal = null;
				Point3d p = null;
				Point3d pp = null;

				try
				{
					using (fmInterfaceBase.Components.WaitCursor.Show())
					{
						mCc.Scene.GetObjectViewRayAt(pickObject, tempX, tempY, out p, out normal);
						pp = pickObject.FindMinimumVertexPoint(p, normal);

						if (pp != null)
						{
							pickObject.FindPrepLineNear(pp, (double)mAngle, mPrepType);
						}
					}
				}
				finally
				{
					// Each of the three is disposed whether or not the ray query or search throws,
					// and is null-checked because a throw can come before it is assigned.
					if (normal != null)
					{
						normal.Dispose();
						normal = null;
					}
					if (p != null)
					{
						p.Dispose();
						p = null;
					}
					if (pp != null)
					{
						pp.Dispose();
						pp = null;
					}
				}
			}
		}


	}
}
