/*
 * Lets the user create and manage user-defined prep lines on a nested part, in one of two modes
 * chosen by InitMode. In SelectFromUndercutArea the user draws a closed contour on a working
 * surface, and SaveToPart projects it onto the part. In UseExistingPrepLine the user only picks,
 * selects or deletes prep lines held in AutoGenUDAs. PreExecute pushes mouse and key handlers onto
 * the navigation stack and subscribes to selection changes; PostExecute pops them, releases the
 * edit control and restores rotation. AutoGenUDAs is shared state: GenerateAutoUDA,
 * InitExistingAutoGenUDAs, RemoveUDA and DeleteResultPrepLines fill or change it, and ContainsUDA
 * uses it to decide which picked prep lines react.
 */
using Sylenix.Dental;
using Sylenix.Geo;
using Sylenix.Graphics;
using Sylenix.Utils;
using InfoBox;
using System;
using System.Collections.Generic;
using fmHyperDent.Commands;
using fmInterfaceBase;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;

namespace bridaLia.Commands
{
	public class EditUndercuts : fmInterfaceBase.Commands.Command
	{
		/// <summary>
		/// The same flag value goes to every PickSelect, Hover, ErasePoint and StartModify call in
		/// this class, so picking behaves the same way in all of them.
		/// </summary>
		private const uint FLAG_FORPICK = 4;

		/// <summary>
		/// Created together with the edit control in CreateWorkingSurfaceEditControl and disposed
		/// in ReleaseWorkingSurfaceEditControl; its Spline point count drives most of the
		/// drawing-mode decisions.
		/// </summary>
		protected Sylenix.Dental.WorkingSurface? mSurface;
		protected Sylenix.Dental.WorkingSurfaceEditControl? mWorkingSurfaceEditControl;
		/// <summary>
		/// SetViewToUDA can replace this with the part that owns a newly selected prep line, so
		/// later saves and deletions follow that part.
		/// </summary>
		protected Sylenix.Dental.NestedPart? mPart;

		// Interactions
		protected KeyEventHandler? mKeyDownHandler;
		protected KeyEventHandler? mKeyUpHandler;
		protected MouseEventHandler? mMouseMoveHandler;
		protected MouseButtonEventHandler? mMouseMouseDownHandler;
		protected MouseButtonEventHandler? mMouseMouseUpHandler;
		protected MouseButtonEventHandler? mMouseDoubleClickHandler;

		static Sylenix.Utils.LocString? mLabel = default;
		/// <summary>
		/// Null means the check has not run yet; the first read of IsFeatureDetectionAllowed fills
		/// it for the whole process.
		/// </summary>
		static bool? mIsFeatureDetectionAllowed = default;
		private bool mHasBeenDisposed;

		/// <summary>
		/// The constructor does not go through the InitMode setter, so no edit control exists until
		/// InitMode is assigned.
		/// </summary>
		private Sylenix.Dental.SurfaceInitMode mInitMode = Sylenix.Dental.SurfaceInitMode.UseExistingPrepLine;
		/// <summary>
		/// Mirrors the last value pushed to NavigationBinding.RotateEnabled; starting at true makes
		/// the first EnableRotating(true) a no-op.
		/// </summary>
		protected bool mCan3DBeRotated = true;

		// *****************************************************************************

		#region Constructors and Destructor

		public EditUndercuts():
			base()
		{
			mCanBeInterrupted = true;
			mCancelOnInterrupt = false;

			commandMessage.UpdateImmediately = true;
			// Only the status texts are set here; the working surface is built or released only
			// when InitMode is assigned, because only the setter calls OnInitModeChanged.
			HandleCommandMessages(InitMode);
		}

		#endregion

		// *****************************************************************************

		#region Properties

		public Sylenix.Dental.WorkingSurfaceEditControl? WorkingSurfaceEditControl
		{
			get => mWorkingSurfaceEditControl;
			set
			{
				mWorkingSurfaceEditControl = value;
			}
		}

		public Sylenix.Dental.NestedPart? Part
		{
			get => mPart;
			set
			{
				mPart = value;
			}
		}

		/// <summary>
		/// Cast to int when a contour is saved, which truncates, so 2.7 becomes category 2.
		/// </summary>
		public decimal CategoryCreationMode { get; set; } = 1;

		/// <summary>
		/// Gets or sets the InitMode of the working surface.
		/// Interrupts the command if necessary to set a new working surface.
		/// </summary>
		public Sylenix.Dental.SurfaceInitMode InitMode
		{
			get => mInitMode;
			set
			{
				// The setter runs even when the value is unchanged, so assigning
				// SelectFromUndercutArea again discards any drawn contour through Reset.
				mInitMode = value;
				OnInitModeChanged(mInitMode);
				// "Reset" is done within SurfaceInitMode-PropertySetter
			}
		}

		#endregion

		// *****************************************************************************

		#region Command

		public static bool CanBeExecuted(CommandContext cc)
		{
			return true;
		}

		/// <summary>
		/// Returns false without pushing any handler when there is no scene, so PostExecute then
		/// finds every handler field null and pops nothing.
		/// </summary>
		public override bool PreExecute(CommandContext cc)
		{
			if (!CanBeExecuted(cc))
			{
				return false;
			}

			if (cc.Scene is null)
			{
				return false;
			}

			// Stored for all event handlers, which reach the scene, selection and controller only
			// through this context.
			mCc = cc;

			mMouseMoveHandler = new MouseEventHandler(MouseMove);
			// Each push here is paired with a pop in PostExecute. The mouse-up handler is not
			// pushed here but only for the duration of a left-button press.
			mCc.NavigationStack.PushMouseMoveHandler(mMouseMoveHandler);

			mMouseMouseDownHandler = new MouseButtonEventHandler(MouseDown);
			mCc.NavigationStack.PushMouseDownHandler(mMouseMouseDownHandler);

			mMouseDoubleClickHandler = new MouseButtonEventHandler(MouseDoubleClick);
			mCc.NavigationStack.PushMouseDoubleClickHandler(mMouseDoubleClickHandler);

			mKeyDownHandler = new KeyEventHandler(KeyDown);
			mCc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);

			mKeyUpHandler = new KeyEventHandler(KeyUp);
			mCc.NavigationStack.PushKeyUpHandler(mKeyUpHandler);

			if (mCc.Selection != null)
			{
				// Unsubscribed again in PostExecute; OnSelectionChanged itself does nothing unless
				// IsSetViewToUDAEnabled is true.
				mCc.Selection.Changed += OnSelectionChanged;
			}

			return true;
		}

		public override bool Execute(CommandContext cc)
		{
			return true;
		}

		public override void PostExecute(CommandContext cc)
		{
			// The constructor sets cancel-on-interrupt to false, so this cancel runs only if that
			// flag is later set and a drawing control exists.
			if (mCancelOnInterrupt && mWorkingSurfaceEditControl != null)
			{
				CancelCommand();
			}

			if (mWorkingSurfaceEditControl != null)
			{
				mWorkingSurfaceEditControl.DetachFromScene();
				mWorkingSurfaceEditControl.Dispose();
			}
			mWorkingSurfaceEditControl = null;

			// The command may end mid-drawing, after the first point turned rotation off; this
			// restores it.
			EnableRotating(true);

			// A handler is popped only if its field is set, and each field is then nulled so no
			// handler is popped twice.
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

			// Non-null only between a left press and its release, so this removes the handler if
			// the command ends during a drag.
			if (mMouseMouseUpHandler != null)
			{
				cc.NavigationStack.PopMouseUpHandler();
			}
			mMouseMouseUpHandler = null;

			if (mMouseDoubleClickHandler != null)
			{
				cc.NavigationStack.PopMouseDoubleClickHandler();
			}
			mMouseDoubleClickHandler = null;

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

			if (mCc.Selection != null)
			{
				mCc.Selection.Changed -= OnSelectionChanged;
			}

			// Leaves the selection holding only Part, or empty when Part is null.
			ResetPartSelection();
		}

		private void ResetPartSelection()
		{
			ObjectSelection? selection = mCc?.Selection;
			if (selection != null)
			{
				// DisableChanges is lifted so Clear and Add take effect, then set back to the
				// caller's value.
				bool disableChanges = selection.DisableChanges;
				selection.DisableChanges = false;
				selection.Clear();
				if (Part != null)
				{
					selection.Add(Part);
				}
				selection.DisableChanges = disableChanges;
			}
		}

		#endregion

		// *****************************************************************************

		#region private methods

		private void CreateWorkingSurfaceEditControl()
		{
			mSurface = Sylenix.Dental.WorkingSurface.Create();
			// Needs mCc with a scene, so it may only run after PreExecute. Reset pairs it with
			// ReleaseWorkingSurfaceEditControl so only one control is attached at a time.
			mWorkingSurfaceEditControl = new Sylenix.Dental.WorkingSurfaceEditControl(mSurface, (Scene)mCc.Scene, Part);

			mWorkingSurfaceEditControl.Size = 0.5;
			// A closed contour is edited, matching the more-than-two-points rule used for
			// accepting it.
			mWorkingSurfaceEditControl.OpenCurve = false;
			mWorkingSurfaceEditControl.SurfaceEditInitMode = SurfaceInitMode.SelectFromUndercutArea;
			mWorkingSurfaceEditControl.AttachToScene();
		}

		private void ReleaseWorkingSurfaceEditControl()
		{
			if (mWorkingSurfaceEditControl != null)
			{
				// The surface is disposed only while a control exists, but both fields are nulled
				// in every case, so a second call does nothing.
				mSurface?.Dispose();

				mWorkingSurfaceEditControl.DetachFromScene();
				mWorkingSurfaceEditControl.Dispose();
			}
			mSurface = null;
			mWorkingSurfaceEditControl = null;
		}

		#endregion

		// *****************************************************************************

		#region event handling

		public delegate void CanAcceptContourHandler(object sender, WorkingSurface surface, bool canAccept);

		/// <summary>
		/// Raised by UpdateCanAcceptContour with canAccept true once the spline has more than two
		/// points, the same threshold SaveToPart requires.
		/// </summary>
		public event CanAcceptContourHandler? CanAcceptContour;

		public void MouseMove(object sender, fmInterfaceBase.Interaction.Events.MouseEventArgs e)
		{
			switch (InitMode)
			{
				case SurfaceInitMode.SelectFromUndercutArea:
					// Tracks whether the pen cursor was chosen, so the default cursor set at the
					// end of this case does not overwrite it.
					bool cursorSet = false;

					// if there is no existing drawing
					if (mSurface.Spline != null && mSurface.Spline.Count is 0)
					{
						// Checked only while nothing is drawn: the pen appears over a user-defined
						// prep line that is in AutoGenUDAs, signalling that a click will select it
						// rather than start a contour.
						var prepLine = ((Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y,
															 FLAG_FORPICK) as PrepLine;
						// show the pen if the mouse is over a UDA prep line
						if (prepLine is not null && prepLine.Type is PrepLineType.USER_DEFINED &&
							ContainsUDA(prepLine))
						{
							SetCursor(Cursors.Pen, e);
							cursorSet = true;
						}
					}

					if (mWorkingSurfaceEditControl != null)
					{
						// With the left button up the control only highlights what is under the
						// cursor; with it held the drag changes the contour started in MouseDown.
						if (e.LeftButton is MouseButtonStates.Released)
						{
							mWorkingSurfaceEditControl.Hover((uint)e.Position.X,
								(uint)e.Position.Y, FLAG_FORPICK);
						}
						else
						{
							mWorkingSurfaceEditControl.Modify((uint)e.Position.X,
								(uint)e.Position.Y);
						}
					}

					if (cursorSet)
					{
						break;
					}

					SetCursor(Cursors.Default, e);
					break;
				case SurfaceInitMode.UseExistingPrepLine:
					// cursor stuff whether the picked prepline is a UDA prepline

					// only show pen if there is a cursor over and no button was pressed
					if (e.RightButton is MouseButtonStates.Released)
					{
						// Runs only while the right button is up. No hit gives the default cursor,
						// a listed user-defined line gives the pen, an unlisted user-defined line
						// leaves the cursor as it was, and anything else gives the default.
						var datum = ((Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y,
														 FLAG_FORPICK);
						if (datum is null)
						{
							SetCursor(Cursors.Default, e);
							break;
						}

						if (datum is PrepLine prepLine &&
							prepLine.Type is PrepLineType.USER_DEFINED)
						{
							if (ContainsUDA(prepLine))
							{
								SetCursor(Cursors.Pen, e);
							}
							break;
						}
						SetCursor(Cursors.Default, e);
					}

					break;
				default:
					break;
			}
		}

		public void MouseDown(object sender, fmInterfaceBase.Interaction.Events.MouseButtonEventArgs e)
		{
			if (mCc is null)
			{
				return;
			}

			switch (InitMode)
			{
				case SurfaceInitMode.SelectFromUndercutArea:
					// Delete part of contour if using middle mouse button
					if (e.ChangedButton == System.Windows.Forms.MouseButtons.Middle &&
						mWorkingSurfaceEditControl != null)
					{
						// The middle button first tries to erase a contour point. If nothing was
						// erased and the press is bound to neither panning nor rotating, the event
						// ends here. Otherwise it falls through to the left-button check below and
						// goes on to the controller.
						if (!mWorkingSurfaceEditControl.ErasePoint((uint)e.Position.X, (uint)e.Position.Y,
							FLAG_FORPICK))
						{
							UpdateCanAcceptContour();

							if (!mCc.NavigationBinding.Panning(e) && !mCc.NavigationBinding.Rotating(e))
							{
								return;
							}
						}
						else
						{
							UpdateCanAcceptContour();
							return;
						}
					}

					// Allow selection only if using left mouse button
					if (e.ChangedButton != System.Windows.Forms.MouseButtons.Left)
					{
						// Non-left buttons go to the controller so the normal view navigation
						// keeps working during the command.
						mCc.Controller?.MouseDown(sender!, e);
						return;
					}

					// Set and register MouseUp handler upon left mouse button down
					mMouseMouseUpHandler = MouseUp;
					// Popped again in MouseUp, so mouse-up events are handled here only for a
					// press this command started.
					mCc.NavigationStack.PushMouseUpHandler(mMouseMouseUpHandler);

					if (mWorkingSurfaceEditControl != null && mSurface != null)
					{
						// if not already drawn something and a prepline is returned
						if (mSurface.Spline != null && mSurface.Spline.Count is 0)
						{
							var prepLine = ((Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y,
													 FLAG_FORPICK) as PrepLine;

							// left mouse button click on an automatically generated prepline
							// is handled in mouse up
							if (prepLine is not null && prepLine.Type is PrepLineType.USER_DEFINED &&
								prepLine.IsAutoGenerated)
							{
								return;
							}
						}

						// first point -> disable rotating and define the drawing plane
						if (mSurface.Spline.Count is 0)
						{
							// Rotation stays off while drawing so the plane fixed below keeps
							// facing the view; MouseUp turns it back on if the press left no
							// points, and Reset turns it on as well.
							EnableRotating(false);

							// find a plane which is orthogonal to the viewing direction
							Sylenix.Geo.Point3d planePoint;
							Sylenix.Geo.Vector3d padNormal;
							((Scene)mCc.Scene).GetViewRayAt(0U, 0U, out planePoint, out padNormal);
							const double PAD_CALC_DIST = 80; // mm
							// The plane point lies 80 mm from the origin against the view normal.
							// A unit normal (0,0,1) gives (0,0,-80).
							var padPoint =
								new Sylenix.Geo.Point3d(padNormal.X * -PAD_CALC_DIST,
									padNormal.Y * -PAD_CALC_DIST,
									padNormal.Z *
									-PAD_CALC_DIST);

							mSurface.PlanePoint = padPoint;
							mSurface.PlaneNormal = padNormal;
						}

						var surfEditControl = mWorkingSurfaceEditControl;
						if (surfEditControl is not null)
						{
							// Begins an edit that MouseMove continues through Modify and MouseUp
							// ends through EndModify.
							surfEditControl.StartModify((uint)e.Position.X, (uint)e.Position.Y, FLAG_FORPICK);
						}
					}
					break;
				case SurfaceInitMode.UseExistingPrepLine:
					// Discriminate mouse button
					if (e.ChangedButton != System.Windows.Forms.MouseButtons.Left)
					{
						mCc.Controller?.MouseDown(sender!, e);
						return;
					}
					// Any mouse-up handler still pushed is popped first, so repeated presses
					// without a release do not stack handlers.
					if (mMouseMouseUpHandler != null)
					{
						mCc.NavigationStack.PopMouseUpHandler();
					}
					mMouseMouseUpHandler = new MouseButtonEventHandler(MouseUp);
					mCc.NavigationStack.PushMouseUpHandler(mMouseMouseUpHandler);
					break;
			}

		}

		public void MouseUp(object sender, fmInterfaceBase.Interaction.Events.MouseButtonEventArgs e)
		{
			if (mCc is null)
			{
				return;
			}

			switch (InitMode)
			{
				case SurfaceInitMode.SelectFromUndercutArea:
					// Discriminate mouse button
					if (e.ChangedButton != System.Windows.Forms.MouseButtons.Left)
					{
						// Non-left releases go to the controller. The message is refreshed because
						// a middle-button erase may have changed the point count.
						mCc.Controller?.MouseUp(sender!, e);
						UpdateCanAcceptContour();
						return;
					}
					// detach from current mouse up handler
					if (mMouseMouseUpHandler != null)
					{
						mCc.NavigationStack.PopMouseUpHandler();
					}
					mMouseMouseUpHandler = null;

					// if no spline was given by user, a simple click selects the existing
					// UDA prepLine
					if (mSurface.Spline != null && mSurface.Spline.Count is 0)
					{
						// A click that drew nothing selects the listed user-defined prep line
						// under the cursor. The break then skips EndModify, so no contour edit is
						// finished.
						var prepLine = ((Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y,
														 FLAG_FORPICK) as PrepLine;
						if (prepLine is not null && prepLine.Type is PrepLineType.USER_DEFINED &&
							ContainsUDA(prepLine))
						{
							SelectPrepLine(prepLine);
							break;
						}
					}

					if (mWorkingSurfaceEditControl != null)
					{
						// Ends the edit begun with StartModify in MouseDown; the point count may
						// now have changed, so the message and the accept state are refreshed.
						mWorkingSurfaceEditControl.EndModify((uint)e.Position.X, (uint)e.Position.Y);
					}
					UpdateCanAcceptContour();

					// if there is no spline, rotating is enabled again
					if (mSurface != null && mSurface.Spline != null && mSurface.Spline.Count is 0)
					{
						// A press and release that produced no point gives rotation back, undoing
						// the lock set at the first point.
						EnableRotating(true);
					}
					break;
				case SurfaceInitMode.UseExistingPrepLine:
					// Discriminate mouse button
					if (e.ChangedButton != System.Windows.Forms.MouseButtons.Left)
					{
						mCc.Controller?.MouseUp(sender!, e);
						return;
					}
					if (mMouseMouseUpHandler != null)
					{
						mCc.NavigationStack.PopMouseUpHandler();
					}
					mMouseMouseUpHandler = null;
					// Only listed user-defined prep lines are selected; clicks elsewhere leave the
					// selection unchanged.
					var prep = ((Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y,
						 FLAG_FORPICK) as PrepLine;
					// if click on existing prepline the prepline can be automatically edited
					if (prep is not null && prep.Type is PrepLineType.USER_DEFINED &&
						ContainsUDA(prep))
					{
						SelectPrepLine(prep);
					}
					break;
			}
		}

		public void MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// No additional MouseUp needed for EditUndercuts
			if (mMouseMouseUpHandler != null)
			{
				// Any mouse-up handler left from the preceding press is popped first, then the
				// double click is handed to the controller alone.
				mCc.NavigationStack.PopMouseUpHandler();
			}
			mMouseMouseUpHandler = null;

			mCc?.Controller?.MouseDblClick(sender, e);
		}

		public void KeyDown(object sender, fmInterfaceBase.Interaction.Events.KeyEventArgs e)
		{
			// Keys that KeyStroke does not consume go on to the controller.
			if (KeyStroke(e.Key, e.Modifiers) is false)
			{
				mCc?.Controller?.KeyDown(sender, e);
			}
		}

		public void KeyUp(object sender, fmInterfaceBase.Interaction.Events.KeyEventArgs e)
		{
			mCc?.Controller?.KeyUp(sender, e);
		}

		public override bool KeyStroke(fmInterfaceBase.Interaction.Base.Keys key,
			ModifierKeys modifiers)
		{
			// ignore modifiers
			switch (InitMode)
			{
				// Escape is consumed only while a contour has points; with none it returns false
				// and KeyDown hands it to the controller. Enter and Delete are always consumed,
				// even when SaveToPart returns false.
				case SurfaceInitMode.SelectFromUndercutArea:
					if (key is Keys.Escape)
					{
						// Cancel pen
						if (mSurface != null && mSurface.Spline != null && mSurface.Spline.Count > 0)
						{
							Reset();
							return true;
						}
					}
					else if (key is Keys.Enter)
					{
						SaveToPart();
						return true;
					}
					else if (key is Keys.Delete)
					{
						DeleteSelectedPrepLine();
						return true;
					}
					break;
				case SurfaceInitMode.UseExistingPrepLine:
					if (key is Keys.Delete)
					{
						DeleteSelectedPrepLine();
						return true;
					}
					break;
			}

			return false;
		}

		/// <summary>
		/// Select the current prepline as scene selection
		/// </summary>
		/// <param name="prep"></param>
		public void SelectPrepLine(PrepLine? prep)
		{
			// Both selection flags are saved and restored in the finally block, so the caller's
			// settings survive even if Clear or Add throws.
			bool state = mCc.Selection.DisableChanges;
			bool requestSelectionEvent = mCc.Selection.EnableSelectionChangedEvent;

			try
			{
				mCc.Selection.DisableChanges = false;
				// The change event is held back during Clear and Add, so OnSelectionChanged does
				// not fire for this programmatic selection.
				mCc.Selection.EnableSelectionChangedEvent = false;

				mCc.Selection.Clear();
				if (prep != null)
				{
					mCc.Selection.Add(prep);
				}
				else
				{
					// A null prep line puts Part back as the selection.
					mCc.Selection.Add(Part);
				}
			}
			finally
			{
				mCc.Selection.EnableSelectionChangedEvent = true;
				mCc.Selection.DisableChanges = state;
				mCc.Selection.EnableSelectionChangedEvent = requestSelectionEvent;
			}
		}

		public bool DoCreate()
		{
			// Gives callers outside the class the same save that the Enter key triggers.
			return SaveToPart();
		}

		protected bool SaveToPart()
		{
			// Fails with no part or no control. Fewer than three spline points also fails without
			// a reset, so two drawn points stay editable.
			if (Part is null || mWorkingSurfaceEditControl is null)
			{
				return false;
			}

			Sylenix.Geo.Polyline3d polyline = null;
			if (mWorkingSurfaceEditControl.Surface != null && mWorkingSurfaceEditControl.Surface.Spline != null &&
				mWorkingSurfaceEditControl.Surface.Spline.Count > 2)
			{
				using (fmInterfaceBase.Components.WaitCursor.Show())
				{
					Sylenix.Dental.Presentation presentation = null;
					if (mCc.Scene != null)
					{
						presentation = mCc.Scene.GetPresentation(Part);
					}

					// Converts the closed contour into a world-space polyline for projection.
					polyline = mWorkingSurfaceEditControl.Surface.ToPolyline(false, 0.05);

					Vector3d transformedDirection = mWorkingSurfaceEditControl.Surface.PlaneNormal;
					// transform to nested part coordinates
					if (presentation != null)
					{
						// The polyline and the plane normal move from world into the part's object
						// coordinates, so the projection direction and the curve share one frame.
						polyline.TransformBy(presentation.WorldToObjectTransformation);
						transformedDirection = presentation.WorldToObjectTransformation * transformedDirection;
					}

					if (polyline != null)
					{
						// The contour is projected along the drawing plane's normal onto the part
						// as a user-defined prep line.
						PrepLine prepLine = Part.CreateProjectedPrepLine(transformedDirection,
							polyline, PrepLineType.USER_DEFINED, false, true);

						// only set category if prepLine exists
						if (prepLine != null)
						{
							// The list is then rebuilt from the part's prep lines that have
							// IsAutoGenerated set, and UDAAdded is raised with the new line.
							prepLine.Category = (int)CategoryCreationMode;

							// update UDA list with new member
							InitExistingAutoGenUDAs();
							UDAAdded?.Invoke(prepLine);
						}
					}
				}
			}
			else
			{
				return false;
			}

			// Reached only after an attempt with more than two points, and it returns true even
			// when no prep line came back; the contour is cleared either way.
			Reset();
			return true;
		}

		/// <summary>
		/// Reset the Working Surface management related to the specified initialization mode. Is called
		/// on attach, success, on erase-everything and on abort (keystroke ESC).
		/// </summary>
		public void Reset()
		{
			// release
			ReleaseWorkingSurfaceEditControl();
			// and create a fresh one
			CreateWorkingSurfaceEditControl();

			// A fresh control starts with no points, so rotation is allowed and the message shows
			// the empty-contour text.
			EnableRotating(true);
			UpdateCanAcceptContour();
		}
		#endregion

		// *****************************************************************************

		#region private methods

		private void EnableRotating(bool enable)
		{
			// Acts only on a real change, so repeated calls neither touch the binding nor requery
			// the command states.
			if (enable != mCan3DBeRotated)
			{
				mCan3DBeRotated = enable;
				if (mCc?.NavigationBinding != null)
				{
					mCc.NavigationBinding.RotateEnabled = enable;
				}
				// Refreshes button states - better here than in CommandEnabler to prevent excessive refreshes
				System.Windows.Input.CommandManager.InvalidateRequerySuggested();
			}
		}

		private void UpdateCanAcceptContour()
		{
			if (CanAcceptContour != null && mSurface != null && mSurface.Spline != null)
			{
				// Accepting needs at least three points, so two points report false.
				CanAcceptContour(this, mSurface, mSurface.Spline.Count > 2);
			}

			if (mSurface != null && mSurface.Spline != null)
			{
				// The texts follow the point count: 0 gives the interaction text, 1 or 2 the
				// support text, which is empty in drawing mode, and 3 or more the success text.
				if (mSurface.Spline.Count == 0)
				{
					InsertInformation(commandMessage.UserInteractionMessage);
				}
				else if (mSurface.Spline.Count < 3)
				{
					InsertInformation(commandMessage.SupportMessage);
				}
				else
				{
					InsertInformation(commandMessage.SuccessMessage);
				}
			}
		}

		/// <summary>
		/// Off by default, so selection changes do not move the view.
		/// </summary>
		public bool IsSetViewToUDAEnabled { get; set; } = false;

		private void OnSelectionChanged(object pSender)
		{
			if (IsSetViewToUDAEnabled is false)
			{
				return;
			}

			ObjectSelection? ObjectSelection = pSender as ObjectSelection;
			if (ObjectSelection is null)
			{
				return;
			}

			object[]? objects = ObjectSelection.GetObjects();
			if (objects is null)
			{
				return;
			}

			// Only the first non-null prep line in the selection moves the view.
			foreach (var pObject in objects)
			{
				if (pObject is null)
					continue;
				if (pObject is PrepLine prepLine)
				{
					SetViewToUDA(prepLine);
					break;
				}
			}
		}

		private void SetViewToUDA(PrepLine prep)
		{
			try
			{
				if (mCc.Model != null)
				{
					// The owning part from Model replaces mPart, even when the lookup gives null.
					// Only then does the loop below search the BlankModel parts by reference.
					Sylenix.Dental.NestedPart? part = mCc.Model.FindPartOf(prep);
					mPart = part;
				}

				if (mPart is null)
				{
					if (mCc.BlankModel != null)
					{
						Sylenix.Dental.NestedPart[]? parts = mCc.BlankModel.GetParts();
						if (parts != null && parts.Length > 0)
						{
							foreach (Sylenix.Dental.NestedPart nestedPart in parts)
							{
								if (nestedPart != null && nestedPart.Part != null)
								{
									Sylenix.Dental.PrepLine[]? prepLines = nestedPart.Part.GetPrepLines();
									if (prepLines != null && prepLines.Length > 0)
									{
										foreach (Sylenix.Dental.PrepLine? p in prepLines)
										{
											if (p != null && p == prep)
											{
												mPart = nestedPart;
												break;
											}
										}
									}
								}
							}
						}
					}
				}

				// Without an owning part the view stays as it is.
				if (mPart is null || mPart.Part is null)
				{
					return;
				}

				// Calculate direction
				var direction = prep.InsertionDirection;

				// Define front side view if there was no margin line insert direction
				if (direction.Length is 0)
				{
					// A zero insertion direction falls back to -Z, taken from the inverse of the
					// part's base transformation.
					direction = mPart.Part.BaseTransformation.Inverse() * new Vector3d(0, 0, -1);
				}

				// Calculate final direction
				Presentation? presentation = mCc.Scene.GetPresentation(prep);
				if (presentation != null)
				{
					// The direction is negated and carried from part coordinates into world
					// coordinates. The view is then turned to it and moved to fit the prep line's
					// bounding box.
					direction = presentation.ObjectToWorldTransformation * mPart.PartToWorldTransformation * (direction * -1);

					// Set view
					((Scene)mCc.Scene).SetCustomViewDirectionImmediate(direction.X, direction.Y, direction.Z, fmInterfaceBase.AppLogic.GraphicViewUtilities.GetGraphicViewPivotPoint());
					((Scene)mCc.Scene).TranslateToMinDistImmediate(presentation.BoundingBox, false);
				}
			}
			catch (Exception e)
			{
				// Any failure while finding the part or setting the view is shown in an error box,
				// and the command message is set to the error type.
				var translatabelMessage = new LocString("Msg_Title_Error", "Error");
				Globals.ShowMessageBox(
					e.Message,
					new object[]
					{
						translatabelMessage.GetString(),
						InformationBoxButtons.OK,
						InformationBoxIcon.Error
					});
				commandMessage.MessageType = CommandMessage.MessageTypeEnum.Error;
			}
		}

		#endregion

		// *****************************************************************************

		#region Prepline

		protected static bool IsFeatureDetectionAllowed
		{
			get
			{
				// Evaluated once and cached in the static field, so every instance shares the
				// first result.
				mIsFeatureDetectionAllowed ??= hyperDENT.cl("featuredetect");
				return mIsFeatureDetectionAllowed ?? false;
			}
		}

		#endregion

		// *****************************************************************************

		#region Deletion

		/// <summary>
		/// Deletes the selected prep line if the current prepline is a UDA prepline
		/// </summary>
		public bool DeleteSelectedPrepLine()
		{
			// act like "delete" on selection
			// retrieve the selected prepline
			PrepLine? prepLine = null;
			// The first selected prep line is captured before the delete command runs, so it can
			// be dropped from the list afterwards.
			if (mCc?.Selection?.GetObjects() is object[] selection)
			{
				foreach (object selObject in selection)
				{
					if (selObject is PrepLine selectedPrepLine)
					{
						prepLine = selectedPrepLine;
						break;
					}
				}
			}

			// The shared DeletePrepLine command does the deleting; without a command handler
			// instance the result is false.
			var success = fmInterfaceBase.Commands.CommandHandler.GetInstance()?.CommandExe(new fmInterfaceBase.Commands.DeletePrepLine()) ?? false;
			// The list changes only when the command succeeded and the line was in it; RemoveUDA
			// then raises UDARemoved.
			if (success && prepLine != null && ContainsUDA(prepLine) is true)
			{
				// remove from list
				RemoveUDA(prepLine);
			}
			return success;
		}


		/// <summary>
		/// Deletes all automatically generated UDA prep lines. Unless forced, asks the user for
		/// confirmation if the corresponding setting is active.
		/// </summary>
		/// <param name="force">Delete without asking the user?</param>
		/// <returns>True if the prep lines have been deleted, otherwise false.
		/// </returns>
		public bool DeleteResultPrepLines(bool force)
		{
			bool proceed = true;
			if (force is false)
			{
				// Ask global setting for questioning
				object? checker = ((Properties)AppGlobals.Instance())?.GetValue("deleteSelectionQuestion");
				// Asks only when the setting exists and is true; a missing setting deletes without
				// asking.
				if (checker is not null && (bool)checker is true)
				{
					System.Windows.Forms.CheckState checkState = System.Windows.Forms.CheckState.Indeterminate;
					proceed = InfoBox.CustomMessageBox.ShowMessageBox(out checkState,
						fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Form_Operation_FeatureDetect_DeleteResult", "Delete current result?"),
																	  "hyperDENT",
																	  InformationBoxButtons.YesNo,
																	  InformationBoxIcon.Question)
																	  == InformationBoxResult.Yes;

					// user may check the question box to not prompt the user on a second run
					if (checkState is System.Windows.Forms.CheckState.Checked)
					{
						((Properties)AppGlobals.Instance())?.SetValue("deleteSelectionQuestion", false);
					}
				}
			}

			if (proceed is true)
			{
				// On success the whole list is cleared; no UDARemoved events are raised for these
				// lines.
				if (DeleteSelection(mCc))
				{
					AutoGenUDAs?.Clear();
					
					return true;
				}
				else
				{
					Globals.ShowMessageBox(
						fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Command_Delete_Msg_NotPossible", "Deleting is not possible."),
						"hyperDENT", InformationBoxButtons.OK, InformationBoxIcon.Warning);
					// After the warning the method still returns false.
					proceed = false;
				}
			}
			return false;
		}

		/// <summary>
		/// Deletes all automatically generated UDA prep lines within the passed command context.
		/// </summary>
		/// <param name="cc">current command context</param>
		/// <returns>false if an exception has been thrown, otherwise true.</returns>
		private bool DeleteSelection(CommandContext? cc)
		{
			// act like "delete" on selection
			if (cc is null)
			{
				return false;
			}

			// All deletions run in one undo transaction, committed once after the loop or rolled
			// back on an exception.
			cc.Model?.GetUndoManager()?.StartTransaction();
			// Restore values are captured before the try, so the finally block can always put back
			// the selection flags and UpdateDependents.
			bool oldDisableChanges = false, oldEnableSelectionChangedEvent = true, oldUpdateDependents = Part?.UpdateDependents ?? false;

			try
			{
				if (Part != null)
				{
					// Dependent updates are held back while lines are marked deleted and restored
					// afterwards.
					Part.UpdateDependents = false;
				}
				if (cc.Selection != null)
				{
					oldDisableChanges = cc.Selection.DisableChanges;
					oldEnableSelectionChangedEvent = cc.Selection.EnableSelectionChangedEvent;

					cc.Selection.DisableChanges = false;
					cc.Selection.EnableSelectionChangedEvent = false;
				}

				int deletedObjectsCount = 0;
				// Works on a copy of AutoGenUDAs rather than on the selection, so the list can
				// change without breaking the loops.
				var selectedObjects = AutoGenUDAs != null ? new List<object>(AutoGenUDAs) : new List<object>(0);
				foreach (object item in selectedObjects)
				{
					if (item is not null)
					{
						if (item is IDeleteable deletable)
						{
							DomainObject? domainObject = deletable as DomainObject;

							// check, if the object is editable, if it is a DomainObject
							if ((domainObject is null || cc.Model is null || cc.Model.CanEdit(domainObject)) &&
								(domainObject is null || cc.BlankModel is null || cc.BlankModel.CanEdit(domainObject)))
							{
								// check, if the object is nested part, if it allows delete
								NestedPart? nestedPart = deletable as NestedPart;
								// Editable items are deleted unless they are nested parts that
								// refuse deletion.
								if (nestedPart is null || nestedPart.DeleteAllowed)
								{
									deletable.SetDeleted();
									++deletedObjectsCount;
								}
							}
						}
					}
				}

				if (cc.Model != null && cc.Model.GetUndoManager() != null)
				{
					cc.Model.GetUndoManager().CommitTransaction();
				}

				// Remove deleted objects from selection
				if (cc.Selection != null)
				{
					foreach (object item in selectedObjects)
					{
						if (item != null)
						{
							// Every listed item is removed from the selection, including items
							// that were skipped.
							cc.Selection.Remove(item);
						}
					}
				}

				// display number of deleted objects
				if (deletedObjectsCount is 1)
				{
					// One deletion and several deletions get different message types; zero
					// deletions leave the type unchanged.
					commandMessage.MessageType = CommandMessage.MessageTypeEnum.OneParameterCancel;
				}
				else if (deletedObjectsCount > 1)
				{
					commandMessage.MessageType = CommandMessage.MessageTypeEnum.MultipleParametersCancel;
				}
			}
			catch
			{
				if (cc.Model != null && cc.Model.GetUndoManager() != null)
				{
					// Deletions done so far are undone, and the method reports false.
					cc.Model.GetUndoManager().RollbackTransaction();
				}
				commandMessage.MessageType = CommandMessage.MessageTypeEnum.Error;
				return false;
			}
			finally
			{
				if (cc.Selection != null)
				{
					cc.Selection.DisableChanges = oldDisableChanges;
					cc.Selection.EnableSelectionChangedEvent = oldEnableSelectionChangedEvent;
				}
				if (Part != null)
				{
					Part.UpdateDependents = oldUpdateDependents;
				}
			}
			// Runs only on the success path, after the flags are restored.
			Globals.UIBuilderUpdate();
			return true;
		}

		#endregion

		#region Automatic User-Defined Area Creation (AutoUDA)

		public delegate void UDAAddedHandler(PrepLine autoGenUDA);

		public event UDAAddedHandler? UDAAdded;

		public delegate void UDARemovedHandler(PrepLine autoGenUDA);

		public event UDARemovedHandler? UDARemoved;

		/// <summary>
		/// Null means no list has been built. GenerateAutoUDA and InitExistingAutoGenUDAs replace
		/// it as a whole, and DeleteResultPrepLines clears it.
		/// </summary>
		public List<PrepLine>? AutoGenUDAs { get; set; }

		/// <summary>
		/// Returns if the passed prepLine is currently in the AutoGenUDAs list.
		/// </summary>
		/// <param name="prepLine"></param>
		/// <returns></returns>
		private bool ContainsUDA(PrepLine? prepLine)
		{
			// no prepLine given
			if (prepLine is null)
			{
				return false;
			}

			// empty list
			if (AutoGenUDAs is null)
			{
				// With no list, no prep line counts as listed, so the pen cursor and
				// click-selection never appear.
				return false;
			}

			// search by reference
			foreach (PrepLine search in AutoGenUDAs)
			{
				if (search is not null && search == prepLine)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Collects the automatically generated prep lines of the current part.
		/// </summary>
		public void InitExistingAutoGenUDAs()
		{
			// With no part or no prep lines the current list is kept as it is.
			var preps = Part?.Part?.GetPrepLines();
			if (preps is null)
			{
				return;
			}

			AutoGenUDAs = new List<PrepLine>();
			foreach (PrepLine prep in preps)
			{
				// add all UDA prepLines
				if (prep is not null)
				{
					if (prep.IsAutoGenerated)
					{
						AutoGenUDAs.Add(prep);
					}
				}
			}
		}

		/// <summary>
		/// Removes the passed prepLine from the AutoGenUDAs list.
		/// </summary>
		/// <param name="prepLine">prep line, which is presumably part of the AutoGenUDAs list</param>
		/// <returns>true if the passed prep line has been removed</returns>
		private bool RemoveUDA(PrepLine? prepLine)
		{
			// no prepLine given
			if (prepLine is null)
			{
				return false;
			}

			// empty list
			if (AutoGenUDAs is null)
			{
				return false;
			}

			// search by reference
			PrepLine? toRemove = null;
			foreach (PrepLine search in AutoGenUDAs)
			{
				if (search is not null && search == prepLine)
				{
					toRemove = search;
					break;
				}
			}

			// remove if there was an equality
			if (toRemove is not null)
			{
				// Only the first matching entry is removed, and UDARemoved follows the removal.
				AutoGenUDAs.Remove(toRemove);
				UDARemoved?.Invoke(toRemove);
				return true;
			}
			return false;
		}

		public void GenerateAutoUDA(Sylenix.Dental.AxisId rotationAxis,
			double maxDeviation_deg,
			double minUdaSurfaceAreaThreshold_mm2,
			double minUdaDepthThreshold_mm,
			double categoryDepthThreshold,
			int belowDepthThresholdCategory,
			int aboveDepthThresholdCategory,
			double fuzzyDistance_mm)
		{
			// Generation needs the part's presentation to be a NestedPartPresentation; otherwise
			// nothing changes.
			var presentation = mCc?.Scene?.GetPresentation(Part) as NestedPartPresentation;
			if (presentation is null)
			{
				return;
			}

			// Part-to-world and presentation object-to-world are combined, so the calculation can
			// work in world space and map results back with WorldToObjectTransformation.
			var objectToWorld = presentation.ObjectToWorldTransformation * Part.PartToWorldTransformation;
			AutoUDAs autoUDAs = new AutoUDAs
			{
				RotationAxis = rotationAxis,
				MaxDeviation_deg = maxDeviation_deg,
				MinUdaSurfaceAreaThreshold_mm2 = minUdaSurfaceAreaThreshold_mm2,
				MinUdaDepthThreshold_mm = minUdaDepthThreshold_mm,
				CategoryDepthThreshold = categoryDepthThreshold,
				BelowDepthThresholdCategory = belowDepthThresholdCategory,
				AboveDepthThresholdCategory = aboveDepthThresholdCategory,
				FuzzyDistance_mm = fuzzyDistance_mm
			};

			// A failed calculation leaves the current list unchanged.
			if (autoUDAs.Calculate(Part, objectToWorld, presentation.WorldToObjectTransformation) is false)
			{
				return;
			}

			PrepLine[]? preps = autoUDAs.GetUdaPrepLines();
			// The list is replaced as a whole; UDAAdded is not raised for these lines.
			AutoGenUDAs = preps != null ? new List<PrepLine>(preps) : new List<PrepLine>(0);
		}
		#endregion

		private void OnInitModeChanged(Sylenix.Dental.SurfaceInitMode initMode)
		{
			// The control is set up first, so the message then matches the new mode.
			HandleInfrastructure(initMode);
			HandleCommandMessages(initMode);
		}

		private void HandleInfrastructure(Sylenix.Dental.SurfaceInitMode initMode)
		{
			// Rotation comes back on, because a mode switch can happen mid-drawing.
			EnableRotating(true);

			switch (initMode)
			{
				case SurfaceInitMode.SelectFromUndercutArea:
					// Drawing mode gets a fresh, empty control.
					Reset();
					break;
				case SurfaceInitMode.UseExistingPrepLine:
					// Picking mode has no control, so the null checks in the mouse handlers skip
					// every contour step.
					ReleaseWorkingSurfaceEditControl();
					break;
			}
		}

		private void HandleCommandMessages(Sylenix.Dental.SurfaceInitMode surfaceInitMode)
		{
			switch (surfaceInitMode)
			{
				case Sylenix.Dental.SurfaceInitMode.SelectFromUndercutArea:
					commandMessage.UserInteractionMessage = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Command_EditWorkingSurface_SelectFromUndercutArea_SupportMessage", "Rotate the view frontally to the drawing surface - Then click into an undercut area to generate a contour.");
					// The support text is empty, so one or two drawn points show an empty message.
					commandMessage.SupportMessage = String.Empty;
					commandMessage.SuccessMessage = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Command_EditWorkingSurface_SelectFromUndercutArea_SuccessMessage", "If desired, edit contour. Press 'Accept' to create contour as margin line.");
					break;
				default:
					// Only the interaction text is set here; the support and success texts keep
					// their earlier values.
					commandMessage.UserInteractionMessage = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Form_Operation_FeatureDetect_AutoUDAFromUndercuts_Interaction", "Set up parameters and click 'Generate'.");
					break;
			}

			commandMessage.MessageType = CommandMessage.MessageTypeEnum.Interactive;
			InsertInformation(commandMessage.UserInteractionMessage);
		}

		public static new LocString GetLabel(CommandContext cc)
		{
			// Built once and shared by all instances.
			mLabel ??= new LocString("Form_Operation_FeatureDetect_AutoUDAFromUndercuts", "Create automatic UDAs from undercuts");

			return mLabel;
		}

		public override System.Collections.Generic.List<Type> GetValidCommandsInContext(CommandContext cc)
		{
			var result = new List<Type> {
				typeof(MovePrepLine),
				typeof(SetMarginLineInsertDirectionNoAutoSave),
			};

			// Deleting a prep line is allowed alongside this command only when feature detection
			// is allowed.
			if (IsFeatureDetectionAllowed is true)
			{
				result.Add(typeof(fmInterfaceBase.Commands.DeletePrepLine));
			}
			return result;
		}

		public override System.Collections.Generic.List<Type> GetInvalidCommandsInContext(CommandContext cc)
		{
			var result = base.GetInvalidCommandsInContext(cc);

			result.Add(typeof(SetPartDrawModeUndercutsGlobalSettings));

			// While a contour is being drawn and rotation is locked, view-changing commands are
			// blocked so the drawing plane stays facing the view.
			if (InitMode is Sylenix.Dental.SurfaceInitMode.SelectFromUndercutArea && mCan3DBeRotated is false)
			{
				result.Add(typeof(fmInterfaceBase.Commands.SetView));
				result.Add(typeof(fmInterfaceBase.Commands.RotateViewToSurface));
				result.Add(typeof(SetViewToMarginLineInsertDirection));
			}

			return result;
		}

		#region IDisposable Support
		~EditUndercuts()
		{
			// Finalizer calls Dispose(false)
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected override void Dispose(bool disposing)
		{
			// Guards against repeat calls, so base.Dispose runs once whether the call comes from
			// Dispose or from the finalizer.
			if (mHasBeenDisposed)
				return;

			mHasBeenDisposed = true;

			base.Dispose(disposing);
		}
		#endregion
	}
}
