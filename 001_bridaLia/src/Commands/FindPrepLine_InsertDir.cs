/*
 * Lets the user pick one preparation line on the part and shows it through a PartDrawControl while
 * the command runs. PreExecute subscribes OnSelectionChanged to the selection's Changed event,
 * which copies the first selected object into Prep; the Prep setter then builds, updates or
 * disposes the draw control. Right presses choose the line through SelectPrepLine, and PostExecute
 * unsubscribes and disposes the control before the base pops the input handlers.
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
using fmInterfaceBase.Interaction.Events;
using fmInterfaceBase.Components;

using fmInterfaceBase;

using fmHyperDent.Commands;

using bridaLia.AppLogic;
using fmInterfaceBase.AppLogic;
using Sylenix.AppBase;

namespace bridaLia.Commands
{
	public class FindPrepLine_InsertDir : FindPrepLine
	{
		/// <summary>
		/// Created by the Prep setter and owned by this command; it is detached and disposed when
		/// Prep becomes null and in PostExecute.
		/// </summary>
		protected Sylenix.Dental.PartDrawControl mPartDrawControl = null;
		public Sylenix.Dental.PartDrawControl PartDrawCtrl
		{
			get { return mPartDrawControl; }
		}

		private Sylenix.Dental.PrepLine mPrep = null;
		private static LocString mLabel = null;
		public Sylenix.Dental.PrepLine Prep
		{
			get
			{
				return mPrep;
			}
			set
			{
				// Setting the same non-null line again returns early, so its draw mode is not
				// added a second time.
				if (mPrep != null)
				{
					if (value != null)
					{
						if (mPrep == value)
						{
							return;
						}
					}
				}

				mPrep = value;

				// mPrep is stored before this lookup, so with no command context the value changes
				// but the draw control is left as it was.
				CommandContext cc = Globals.GetInstance().GetCommandContext();

				if (cc != null)
				{
					if (mPrep == null)
					{
						if (mPartDrawControl != null)
						{
							mPartDrawControl.DetachFromSceneUnchanged();
							mPartDrawControl.Dispose();
							mPartDrawControl = null;
						}
					}

					if (mPrep != null)
					{
						if (mPartDrawControl == null)
						{
							//Use AddDrawModePrepLines for adding
							mPartDrawControl = new PartDrawControl(mPart, cc.Scene);

							// The control just built for mPart takes the presentation's
							// object-to-world transform when the scene has a presentation for that
							// part.
							Presentation p = cc.Scene.GetPresentation(mPart);
							if (p != null)
							{
								mPartDrawControl.ObjectToWorldTrafo = p.ObjectToWorldTransformation;
							}

							mPartDrawControl.AttachToSceneUnchanged();
							mPartDrawControl.SetDrawModeFacetVisibility();
							mPartDrawControl.AddDrawModePrepLines(mPrep);
						}
						else
						{
							// An existing control is reused and only gets the new line's draw mode
							// added.
							mPartDrawControl.AddDrawModePrepLines(mPrep);
						}
					}
				}
			}
		}


		/// <summary>
		/// Initializes a new instance of FindPrepLine_InsertDir.
		/// </summary>
		public FindPrepLine_InsertDir()
		{
			InitCommandMessages();
		}

		/// <summary>
		/// Initializes a new instance of FindPrepLine_InsertDir. 
		/// </summary>
		public FindPrepLine_InsertDir(bool commandEndOnReturn, bool resetSelectionAfterInterrupt)
			: base(PrepLineType.cast, resetSelectionAfterInterrupt, false)
		{
			mCommandEndOnReturn = commandEndOnReturn;
			InitCommandMessages();
		}


		private void InitCommandMessages()
		{
			mShowObjectToolTipInformation = true;
			commandMessage.UserInteractionMessage = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Command_FindPrepLine_InsertDir_MainMessage", "Edit parameters and insertion direction for selected preparation line.");
		}

		public static Sylenix.Utils.LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
			{
				mLabel = new LocString("Command_FindPrepLine_InsertDir_Label", "Edit insertion direction of preparation line");
			}

			return mLabel;
		}

		public static bool CanBeExecuted(CommandContext cc)
		{
			return true;
		}

		public override List<Type> GetValidCommandsInContext(fmInterfaceBase.Commands.CommandContext cc)
		{
			List<Type> list = base.GetValidCommandsInContext(cc);
			list.Add(typeof(SetViewToMarginLineInsertDirection));
			list.Add(typeof(CalcUndercutsInsertDir));
			return list;
		}

		public override bool PreExecute(fmInterfaceBase.Commands.CommandContext cc)
		{
			if (cc == null)
			{
				return false;
			}

			Sylenix.Dental.ObjectSelection os = cc.Selection;

			if (os == null)
			{
				return false;
			}

			// Removing before adding leaves one subscription if PreExecute runs more than once on
			// this instance; delegates made from the same method and target compare equal, so the
			// removal matches.
			os.Changed -= new ChangedHandler(OnSelectionChanged);
			os.Changed += new ChangedHandler(OnSelectionChanged);

			return base.PreExecute(cc);
		}

		void OnSelectionChanged(object sender)
		{
			if (sender == null)
			{
				return;
			}

			Sylenix.Dental.ObjectSelection cInfo = sender as Sylenix.Dental.ObjectSelection;
			if (cInfo == null)
			{
				return;
			}

			PrepLine p = null;
			object[] objects = cInfo.GetObjects();

			if (objects != null && objects.Length > 0)
			{
				// Only the first selected object counts: a selection of line A then the part gives
				// Prep = A, while the part then A gives null.
				p = objects[0] as PrepLine;
			}

			this.Prep = p;
		}

		public override void PostExecute(fmInterfaceBase.Commands.CommandContext cc)
		{
			using (fmInterfaceBase.Components.WaitCursor.Show())
			{
				if (cc != null)
				{
					Sylenix.Dental.ObjectSelection os = cc.Selection;

					if (os != null)
					{
						// Unsubscribed first so later selection changes cannot recreate the draw
						// control disposed below.
						os.Changed -= new ChangedHandler(OnSelectionChanged);
					}

					if (mPartDrawControl != null)
					{
						mPartDrawControl.DetachFromSceneUnchanged();
						mPartDrawControl.Dispose();
						mPartDrawControl = null;
					}
				}

				base.PostExecute(cc);
			}
		}

		public override void MouseDown(object sender, MouseButtonEventArgs e)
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

			object pickObject = mCc.Scene.PickSelect((uint)e.Position.X, (uint)e.Position.Y, PickModes.pickAll);

			if (pickObject != null)
			{
				PrepLine prep = pickObject as PrepLine;
				if (prep != null)
				{
					// Right-pressing the line that is already Prep does nothing, leaving the
					// selection unchanged.
					if (Prep != prep)
					{
						SelectPrepLine(prep);
					}
					return;
				}
			}

			// Any other right press, on the part or on empty space, goes through
			// SelectPrepLine(null), which selects mPart instead of a line.
			SelectPrepLine(null);
		}

		public override void MouseUp(object sender, MouseButtonEventArgs e)
		{
			base.MouseUp(sender, e);
		}

		public override void MouseMove(object sender, MouseEventArgs e)
		{
			if (mCc.Controller != null)
			{
				mCc.Controller.MouseMoveInfo(sender, e);
			}

			if (e.RightButton == fmInterfaceBase.Interaction.Base.MouseButtonStates.Released)
			{
				object pickObject = mCc.Scene.PickSelect((uint)e.Position.X, (uint)e.Position.Y, PickModes.pickAll);

				if (pickObject == null)
				{
					SetCursor(Cursors.Default, e);
				}
				else if (pickObject.GetType() == typeof(NestedPart))
				{
					SetCursor(Cursors.Default, e);
				}
				else if (pickObject.GetType() == typeof(PrepLine))     //Select prep line if mouse over
				{
					// Unlike the base, the pickup cursor shows over prep lines rather than parts,
					// matching what a right press here selects.
					SetCursor(Cursors.Pickup, e);
				}
				else
				{
					SetCursor(Cursors.Default, e);
				}
			}
		}

	}
}
