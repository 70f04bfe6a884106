/*
 * Interactive command that finds a screw channel on the part from three clicked surface points. A
 * left press on the part arms a mouse-up handler. Each release adds a face-local point to a
 * ScrewChannelDrawControl, and the third point runs FindScrewChannelNear inside an undo
 * transaction. A click on an existing channel of mChannelType selects it when no point sequence is
 * half finished. Keys edit the sequence: Backspace drops the last point, Escape restarts it, Enter
 * closes it once a channel was found, and Delete removes selected channels.
 */
using System;
using System.Collections.Generic;
using fmWPFBase.Utilities;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Components;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using Sylenix.Dental;
using Sylenix.Graphics;
using Sylenix.Utils;

namespace bridaLia.Commands
{
    public class FindHole_ScrewChannel : FindHole
    {
        /// <summary>
        /// Holds the points clicked so far; it is null while no sequence is in progress, and
        /// LMouseDown treats null the same as 0 or 3 points.
        /// </summary>
        private ScrewChannelDrawControl mScrewChannelDrawControl;
        /// <summary>
        /// Result of the last three-point search. It is reset to null whenever a new draw control
        /// is created, and Enter only closes a sequence while it is non-null.
        /// </summary>
        private ScrewChannel mCurrentDrawnScrewChannel;
        private bool mSubSelectModePlane = true;
        private bool mFindScrewPlateau;
        private bool mUseEllipse;
        private int mFindScrewChannelAngleTolerance = 1;
        private double mMinCylinderLength = 0.4;
        private static LocString mLabel;
        private bool mHasBeenDisposed;

        /// <summary>
        /// Copies the detection settings that the third mouse-up passes to FindScrewChannelNear;
        /// the base receives the part and the screw channel.
        /// </summary>
        public FindHole_ScrewChannel(NestedPart part, ScrewChannel screwChannel,
            bool findScrewPlateau, bool allowExplicitDetectFunctionality,
            bool subSelectModePlane, int findScrewChannelAngleTolerance, double minCylinderLength)
            : base(part, screwChannel)
        {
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
        /// Hides the base label. The localized string is built on the first call and cached in a
        /// static field shared by every instance.
        /// </summary>
        public new static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Command_FindScrewChannel", "Find screw channel");
            }
            return mLabel;
        }

        private void InitializeCommandMessages()
        {
            commandMessage.UpdateImmediately = true;
            commandMessage.UserInteractionMessage = MultiLanguageUtil.TranslateStringID("Command_FindScrewChannel_MainMessage", "Set three points at the beginning edge of the drill to set screw channel.");
        }

        public ScrewChannel CurrentDrawnScrewChannel
        {
            get { return mCurrentDrawnScrewChannel; }
        }

        /// <summary>
        /// Changing the mode re-selects the single selected channel so it is shown under the new
        /// mode; with zero or several channels selected, only the flag changes.
        /// </summary>
        public void SetSubSelectMode(bool plane)
        {
            if (mSubSelectModePlane != plane)
            {
                mSubSelectModePlane = plane;
                if (mCurrentSelectedScrewChannels.Count == 1)
                    SelectScrewChannel(mCurrentSelectedScrewChannels[0]);
            }
        }
        
        public int FindScrewChannelAngleTolerance
        {
            get { return mFindScrewChannelAngleTolerance; }
            set { mFindScrewChannelAngleTolerance = value; }
        }

        public double MinCylinderLength
        {
            get { return mMinCylinderLength; }
            set { mMinCylinderLength = value; }
        }

        private void InitializeScrewChannelDraw()
        {
            // Without a part no control is created, so mScrewChannelDrawControl stays null.
            if (mPart == null)
                return ;
            // Clearing the previous result means Enter cannot close a new sequence until that
            // sequence's own search succeeds.
            mCurrentDrawnScrewChannel = null;
            mScrewChannelDrawControl = new ScrewChannelDrawControl(mPart, (Scene)mCc.Scene);
            mScrewChannelDrawControl.AttachToScene();
        }

        /// <summary>
        /// Detaches before disposing so the markers leave the scene. The null field makes the next
        /// mouse-up start a fresh sequence.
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

        /// <summary>
        /// Releases the draw control after the base cleanup, so its markers do not outlive the
        /// command.
        /// </summary>
        public override void PostExecute(CommandContext cc)
        {
            base.PostExecute(cc);
            DisposeScrewChannelDraw();
        }

        /// <summary>
        /// Does nothing and returns false; the work happens in the mouse and key handlers.
        /// </summary>
        public override bool Execute(CommandContext cc)
        {
            return false;
        }

        public override void MouseMove(object sender, MouseEventArgs e)
        {
            if (mCc.Controller != null)
                mCc.Controller.MouseMoveInfo(sender, e);
            // Cursor feedback is only updated while the right button is up. Only an exact
            // NestedPart under the cursor gets the Part cursor; channels and everything else keep
            // the default.
            if (e.RightButton == MouseButtonStates.Up)
            {
                object co = ((Scene)mCc.Scene).PickSelect((UInt32)e.Position.X, (UInt32)e.Position.Y, 2);
                if (co == null)
                {  // Nothing found
                    SetCursor(Cursors.Default, e);
                }
                else if (co.GetType() == typeof(NestedPart))
                {
                    SetCursor(Cursors.Part, e);
                }
                else if ((co.GetType() == typeof(ScrewChannel)) && ((co as ScrewChannel).Type == mChannelType))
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
            // Buttons other than the left one go to the controller unchanged.
            if (e.ChangedButton != MouseButtonStates.Left)
            {
                if (mCc.Controller != null)
                    mCc.Controller.MouseDown(sender, e);
                return;
            }

            Object co = ((Scene)mCc.Scene).PickSelect((UInt32)e.Position.X, (UInt32)e.Position.Y, 2);
            if (co == null)
                return;
                        
            // Existing channels can only be selected between sequences (no control, 0 or 3
            // points). In the middle of a sequence, a click on a channel does nothing.
            if ((mScrewChannelDrawControl == null) || (mScrewChannelDrawControl.NrOfPoints() == 0) || (mScrewChannelDrawControl.NrOfPoints() == 3))
            {
                if ((co.GetType() == typeof(ScrewChannel)) && ((co as ScrewChannel).Type == mChannelType))
                {
                    SelectScrewChannel(co as ScrewChannel);
                    return;
                }
            }
            
            // A press on the part only arms LMouseUp. The point is added on release, and LMouseUp
            // then pops this handler.
            if (co.GetType() == typeof(NestedPart))
            {
                mMouseLMouseUpHandler = new MouseButtonEventHandler(LMouseUp);
                mCc.NavigationStack.PushMouseUpHandler(mMouseLMouseUpHandler);
            }
        }
        
        public void LMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButtonStates.Left)
            {
                if (mCc.Controller != null)
                    mCc.Controller.MouseUp(sender, e);
                return;
            }

            // Pops only if LMouseDown pushed a handler, which keeps the navigation stack balanced.
            if (mMouseLMouseUpHandler != null)
                mCc.NavigationStack.PopMouseUpHandler();
            mMouseLMouseUpHandler = null;

            // A fourth click starts a new sequence: a control that already has three points is
            // replaced, not extended.
            if (mScrewChannelDrawControl == null)
                InitializeScrewChannelDraw();
            else if (mScrewChannelDrawControl.NrOfPoints() == 3)
            {
                DisposeScrewChannelDraw();
                InitializeScrewChannelDraw();
            }
            mScrewChannelDrawControl.AddPoint((uint) e.Position.X, (uint) e.Position.Y,
                (uint) ScrewChannelDrawControl.ScrewChannelDrawControlPositioningType.FaceLocal);

            // Example: the first and second releases only store points; the third runs the search
            // with points 0 to 2, their normals and their patches.
            if (mScrewChannelDrawControl.NrOfPoints() == 3)
            {
                // Try to find the screw channel
                mCc.Model.GetUndoManager().StartTransaction();
                try
                {
                    using (fmInterfaceBase.Components.WaitCursor.Show())
                    {
                        if (mPart != null)
                        {
                            mCurrentDrawnScrewChannel = mPart.FindScrewChannelNear(ChannelType,
                                mScrewChannelDrawControl.PointWorld(0), mScrewChannelDrawControl.PointWorld(1),
                                mScrewChannelDrawControl.PointWorld(2),
                                mScrewChannelDrawControl.NormalWorld(0), mScrewChannelDrawControl.NormalWorld(1),
                                mScrewChannelDrawControl.NormalWorld(2),
                                mScrewChannelDrawControl.PatchWorld(0), mScrewChannelDrawControl.PatchWorld(1),
                                mScrewChannelDrawControl.PatchWorld(2),
                                mUseEllipse, false, mFindScrewPlateau, mFindScrewChannelAngleTolerance,
                                mMinCylinderLength);
                            // Commits only after the search returns. With no part, or if the
                            // search throws, the transaction is rolled back and
                            // mCurrentDrawnScrewChannel keeps its earlier value.
                            mCc.Model.GetUndoManager().CommitTransaction();
                        }
                        else
                            mCc.Model.GetUndoManager().RollbackTransaction();
                    }
                }
                catch
                {
                    mCc.Model.GetUndoManager().RollbackTransaction();
                }
                // ReInit runs whether or not a channel was found.
                mScrewChannelDrawControl.ReInit();
            }
        }

        public override void KeyDown(object sender, KeyEventArgs e)
        {
            if (mCc.Controller != null)
                mCc.Controller.KeyDown(sender, e);
        }

        public override bool KeyStroke(fmInterfaceBase.Interaction.Base.Keys key, ModifierKeys modifiers)
        {
            // Delete is always consumed. The part selection is reset only when a channel was
            // actually deleted.
            if (key == fmInterfaceBase.Interaction.Base.Keys.Delete)
            {
                if ((mCurrentSelectedScrewChannels.Count > 0) &&
                    (DeleteSelectedScrewChannel() == true))
                    ResetPartSelection(true);
                return true;
            }
            if (key == fmInterfaceBase.Interaction.Base.Keys.Escape)
            {
                // Escape restarts a sequence in progress. With no draw control it falls through
                // and the method returns false.
                if (mScrewChannelDrawControl != null)
                {
                    DisposeScrewChannelDraw();
                    InitializeScrewChannelDraw();
                    return (true);
                }
            }
            else if (key == fmInterfaceBase.Interaction.Base.Keys.Back)
            {
                if (mScrewChannelDrawControl != null)
                {
                    // Removing the last remaining point drops the control entirely, so the next
                    // click starts from scratch.
                    if (mScrewChannelDrawControl.NrOfPoints() > 0)
                    {
                        mScrewChannelDrawControl.RemoveLastPoint();
                        if (mScrewChannelDrawControl.NrOfPoints() == 0)
                            DisposeScrewChannelDraw();
                    }
                }
                return true;
            }
            else if (key == fmInterfaceBase.Interaction.Base.Keys.Enter)
            {
                if (mScrewChannelDrawControl != null)
                {
                    // Enter closes the sequence only after three points produced a channel;
                    // otherwise it is consumed with no effect.
                    if ((mScrewChannelDrawControl.NrOfPoints() == 3) && (mCurrentDrawnScrewChannel != null))
                        DisposeScrewChannelDraw();
                }
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Finalizer path: Dispose(false) skips the draw control, sets the flag and calls the base.
        /// </summary>
        ~FindHole_ScrewChannel()
        {
            Dispose(false);
        }

        public new void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeated calls return at once because of the flag. The draw control is released only
        /// when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (mHasBeenDisposed)
                return;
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
