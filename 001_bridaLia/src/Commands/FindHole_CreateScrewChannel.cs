/*
 * Lets the user define a hole screw channel by clicking three points on the part, then searches
 * the part for a matching channel. LMouseDown pushes LMouseUp only when the part is hit. LMouseUp
 * creates or restarts the draw control, adds the point, and at the third point calls
 * FindScrewChannelNear with the configured tolerance and minimum length. KeyStroke handles Delete,
 * Esc, Backspace and Enter on the drawing or the selected channels. PostExecute and Dispose
 * release the draw control.
 */
using System;
using System.Collections.Generic;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using Sylenix.Dental;
using Sylenix.Geo;
using fmHyperDent.Commands;
using fmWPFBase.Utilities;
using fmInterfaceBase.Components;
using Sylenix.Graphics;
using Sylenix.Utils;


namespace bridaLia.Commands
{
    /// <summary>
    /// Command is responsible for selecting a scew channel visually
    /// </summary>
    public class FindHole_CreateScrewChannel : FindHole
    {
        /// <summary>
        /// Holds the points being clicked; null until the first point is added and after the
        /// drawing is discarded.
        /// </summary>
        ScrewChannelDrawControl mScrewChannelDrawControl = null;
        /// <summary>
        /// Result of the last three-point search. It is reset to null whenever a new draw control
        /// is initialized.
        /// </summary>
        Sylenix.Dental.ScrewChannel mCurrentDrawnScrewChannel = null;

        /// <summary>
        /// Defaults: no plateau search, explicit detection allowed, plane sub-selection, angle
        /// tolerance 1 and minimum cylinder length 0.4.
        /// </summary>
        public FindHole_CreateScrewChannel()
            : this(SelectedPart, SelectedScrewChannel, false, true, true, 1, 1, 0.4)
        {
        }

        public FindHole_CreateScrewChannel(Sylenix.Dental.NestedPart part, Sylenix.Dental.ScrewChannel screwChannel, bool findScrewPlateau, bool allowExplicitDetectFunctionality, bool subSelectModePlane, Int32 planeCategory, Int32 findScrewChannelAngleTolerance, Double minCylinderLength)
            : base(part, screwChannel)
        {
            // These assignments overwrite the field initializers declared further down.
            mFindScrewPlateau = findScrewPlateau;
            mAllowExplicitDetectFunctionality = allowExplicitDetectFunctionality;
            mSubSelectModePlane = subSelectModePlane;
            mFindScrewChannelAngleTolerance = findScrewChannelAngleTolerance;
            mMinCylinderLength = minCylinderLength;
            InitializeCommandMessages();
        }

        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            return base.GetValidCommandsInContext(cc);
        }

        /// <summary>
        /// Guards Dispose(bool) so a second call returns at once.
        /// </summary>
        private bool mHasBeenDisposed = false;

        static private LocString mLabel = null;

        /// <summary>
        /// The label is built on first request and shared by all instances.
        /// </summary>
        static public LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Command_FindScrewChannel", "Find screw channel"); ;
            }

            return mLabel;
        }

        private bool mSubSelectModePlane = true;
        private Int32 mFindScrewChannelAngleTolerance = 1;
        private Double mMinCylinderLength = 0.4;

        private void InitializeCommandMessages()
        {
            commandMessage.UpdateImmediately = true;
            // UpdateImmediately is set first so the three-point instruction shows as soon as it is
            // assigned.
            commandMessage.UserInteractionMessage = MultiLanguageUtil.TranslateStringID("Command_FindScrewChannel_MainMessage", "Set three points at the beginning edge of the drill to set screw channel.");
        }

        public Sylenix.Dental.ScrewChannel CurrentDrawnScrewChannel
        {
            get { return mCurrentDrawnScrewChannel; }
        }

        /// <summary>
        /// Acts only on a real change. If exactly one channel is selected, SelectScrewChannel is
        /// run again on it with the new mode.
        /// </summary>
        public void SetSubSelectMode(bool plane)
        {
            if (mSubSelectModePlane != plane)
            {
                mSubSelectModePlane = plane;

                if (mCurrentSelectedScrewChannels.Count == 1)
                {
                    SelectScrewChannel(mCurrentSelectedScrewChannels[0]);
                }
            }
        }


        /// <summary>
        /// This property and MinCylinderLength are read only when the third point is placed, so
        /// changes affect the next search.
        /// </summary>
        public Int32 FindScrewChannelAngleTolerance
        {
            get { return mFindScrewChannelAngleTolerance; }
            set { mFindScrewChannelAngleTolerance = value; }
        }

        public Double MinCylinderLength
        {
            get { return mMinCylinderLength; }
            set { mMinCylinderLength = value; }
        }

        /// <summary>
        /// Returns without creating a control when there is no part. Otherwise it clears the last
        /// result and attaches a fresh control to the scene.
        /// </summary>
        private void InitializeScrewChannelDraw()
        {
            if (mPart == null) return;

            mCurrentDrawnScrewChannel = null;
            mScrewChannelDrawControl = new Sylenix.Dental.ScrewChannelDrawControl(mPart, mCc.Scene as Sylenix.Graphics.Scene);
            mScrewChannelDrawControl.AttachToScene();
        }

        /// <summary>
        /// Detaches before disposing and does nothing when no control exists, so callers can invoke
        /// it without checking.
        /// </summary>
        private void DisposeScrewChannelDraw()
        {
            if (mScrewChannelDrawControl != null)
            {
                mScrewChannelDrawControl.DetachFromScene();
                mScrewChannelDrawControl.Dispose();
                mScrewChannelDrawControl = null;
            }
        }

        public override void PostExecute(CommandContext cc)
        {
            // Base cleanup runs first, then any drawing still in progress is removed from the
            // scene.
            base.PostExecute(cc);
            DisposeScrewChannelDraw();
        }

        public override bool Execute(CommandContext cc)
        {
            // Returns false; the work happens in the mouse and key handlers.
            return false;
        }

        public override void MouseMove(object sender, MouseEventArgs e)
        {
            if (mCc.Controller != null)
            {
                mCc.Controller.MouseMoveInfo(sender, e);
            }

            if (e.RightButton == MouseButtonStates.Off)
            {
                // Picks with 2u here and in LMouseDown, narrower than the 4u used by the feature
                // curve command.
                object obj = mCc.Scene.PickSelect((UInt32)e.Position.X, (UInt32)e.Position.Y, 2u);
                if (obj == null)
                {
                    SetCursor(Cursors.Default, e);
                    return;
                }

                // Only the part gets the up-arrow cursor; matching channels and all other objects
                // show the default cursor.
                if (obj.GetType() == typeof(Sylenix.Dental.NestedPart))
                {
                    SetCursor(Cursors.UpArrow, e);
                }
                else if (obj.GetType() == typeof(Sylenix.Dental.ScrewChannel) && (obj as Sylenix.Dental.ScrewChannel).Type == mChannelType)
                {
                    SetCursor(Cursors.Default, e);
                }
                else
                {
                    SetCursor(Cursors.Default, e);
                }
            }
        }

        public override void LMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButtons.Left)
            {
                if (mCc.Controller != null)
                {
                    mCc.Controller.MouseDown(sender, e);
                }
                return;
            }

            object obj = mCc.Scene.PickSelect((UInt32)e.Position.X, (UInt32)e.Position.Y, 2u);

            // Clicks on empty space are ignored and not passed to the controller.
            if (obj == null) return;

            // A channel of this command's type is selected only when no drawing is half done, that
            // is with no control, zero points or three points.
            if (mScrewChannelDrawControl == null || mScrewChannelDrawControl.NrOfPoints() == 0 || mScrewChannelDrawControl.NrOfPoints() == 3)
            {
                if (obj.GetType() == typeof(Sylenix.Dental.ScrewChannel) && (obj as Sylenix.Dental.ScrewChannel).Type == mChannelType)
                {
                    SelectScrewChannel(obj as Sylenix.Dental.ScrewChannel);
                    return;
                }
            }
            // Hitting the part only arms LMouseUp, so each point is added on release rather than
            // on press.
            if (obj.GetType() == typeof(Sylenix.Dental.NestedPart))
            {
                mMouseLMouseUpHandler = LMouseUp;
                mCc.NavigationStack.PushMouseUpHandler(mMouseLMouseUpHandler);
            }
        }

        public void LMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButtons.Left)
            {
                if (mCc.Controller != null)
                {
                    mCc.Controller.MouseUp(sender, e);
                }
                return;
            }

            // Pops the handler pushed by LMouseDown, making each press and release pair add
            // exactly one point.
            if (mMouseLMouseUpHandler != null)
            {
                mCc.NavigationStack.PopMouseUpHandler();
            }
            mMouseLMouseUpHandler = null;

            if (mScrewChannelDrawControl == null)
            {
                InitializeScrewChannelDraw();
            }
            else if (mScrewChannelDrawControl.NrOfPoints() == 3)
            {
                DisposeScrewChannelDraw();
                InitializeScrewChannelDraw();
            }

            // The third argument, 8u, is passed unchanged with the release position.
            mScrewChannelDrawControl.AddPoint((uint)e.Position.X, (uint)e.Position.Y, 8u);
            if (mScrewChannelDrawControl.NrOfPoints() == 3)
            {
                try
                {
                    using (WaitCursor.Show())
                    {
                        if (mPart != null)
                        {
                            // The fixed false argument is passed as is. A failure inside the
                            // search is caught and ignored, leaving the previous result in place.
                            mCurrentDrawnScrewChannel = mPart.FindScrewChannelNear(ChannelType, 
                                                                                    mScrewChannelDrawControl.PointWorld(0),
                                                                                    mScrewChannelDrawControl.PointWorld(1),
                                                                                    mScrewChannelDrawControl.PointWorld(2),
                                                                                    mScrewChannelDrawControl.NormalWorld(0),
								                                                    mScrewChannelDrawControl.NormalWorld(1),
								                                                    mScrewChannelDrawControl.NormalWorld(2),
                                                                                    mScrewChannelDrawControl.PatchWorld(0),
                                                                                    mScrewChannelDrawControl.PatchWorld(1),
                                                                                    mScrewChannelDrawControl.PatchWorld(2),
                                                                                    mUseEllipse,
                                                                                    false, //always do false
                                                                                    mFindScrewPlateau,
                                                                                    mFindScrewChannelAngleTolerance,
                                                                                    mMinCylinderLength);
                        }
                    }
                }
                catch { }
                
                // Runs after the search whether it succeeded or threw.
                mScrewChannelDrawControl.ReInit();
            }
        }

        /// <summary>
        /// No code in this class assigns it, so searches always pass false here.
        /// </summary>
        private bool mUseEllipse = false;
        private bool mFindScrewPlateau = false;

        /// <summary>
        /// Only forwards to the controller; the command's own key actions live in KeyStroke.
        /// </summary>
        public override void KeyDown(object sender, KeyEventArgs e)
        {
            if(mCc.Controller != null)
            {
                mCc.Controller.KeyDown(sender, e);
            }
        }

        public override bool KeyStroke(Keys key, ModifierKeys modifiers)
        {
            // Delete reports the key as handled even when no channel is selected or the deletion
            // fails.
            if (key == Keys.del)
            {

                if (mCurrentSelectedScrewChannels.Count > 0)
                {
                    if (DeleteSelectedScrewChannel())
                    {
                        ResetPartSelection();
                    }
                }
                return true;
            }
            else if (key == Keys.esc)
            {
                // Esc restarts the drawing only while a control exists; otherwise it falls through
                // and returns false.
                if (mScrewChannelDrawControl != null)
                {
                    DisposeScrewChannelDraw();
                    InitializeScrewChannelDraw();
                    return true;
                }
            }
            else if (key == Keys.bksp)
            {
                // Backspace removes the last point, and removing the only point rebuilds an empty
                // control. Example: two points, two presses, zero points and a fresh control.
                if (mScrewChannelDrawControl != null && mScrewChannelDrawControl.NrOfPoints() > 0)
                {
                    mScrewChannelDrawControl.RemoveLastPoint();
                    if (mScrewChannelDrawControl.NrOfPoints() == 0)
                    {
                        DisposeScrewChannelDraw();
                        InitializeScrewChannelDraw();
                    }
                }
                return true;
            }
            else if (key == Keys.enter)
            {
                // Enter keeps the found channel in mCurrentDrawnScrewChannel and removes the
                // drawing only after three points gave a result.
                if (mScrewChannelDrawControl != null && mScrewChannelDrawControl.NrOfPoints() == 3 && mCurrentDrawnScrewChannel != null)
                {
                    DisposeScrewChannelDraw();
                }
                return true;
            }
            return false;
        }

        ~FindHole_CreateScrewChannel()
        {
            // The finalizer passes false, so the draw control is not touched from the finalizer
            // thread.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (mHasBeenDisposed)
                return;

            // Only an explicit Dispose releases the draw control; either path sets the flag and
            // then calls the base.
            if (disposing)
            {
                if (mScrewChannelDrawControl != null)
                {
                    mScrewChannelDrawControl.Dispose();
                    mScrewChannelDrawControl = null;
                }
            }

            mHasBeenDisposed = true;

            base.Dispose(disposing);
        }
    }
}
