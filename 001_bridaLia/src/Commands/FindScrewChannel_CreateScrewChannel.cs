/*
 * Extends the screw-channel picking command with a three-click detection of an implant screw
 * channel on the part. A left press on the part arms a one-shot mouse-up handler, and each release
 * adds a screen point to a draw control attached to the scene. On the third point the part is
 * searched with the stored tolerance, minimum cylinder length and plateau options, and the result
 * is kept as CurrentDrawnScrewChannel. Clicks on the gingiva-border prep line select it. Keys
 * restart, undo or close the point set, and PostExecute and Dispose release the draw control.
 */
using System;
using System.Collections.Generic;
using Sylenix.Dental;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using Sylenix.Graphics;
using Sylenix.Utils;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Components;
using fmWPFBase.Utilities;

namespace bridaLia.Commands
{
    public class FindScrewChannel_CreateScrewChannel : FindScrewChannel
    {
        /// <summary>
        /// Holds the clicked points; null before the first point and after the set is closed or
        /// disposed.
        /// </summary>
        private ScrewChannelDrawControl mScrewChannelDrawControl;
        private ScrewChannel mCurrentDrawnScrewChannel;
        private bool mFindScrewPlateau;
        private bool mUseEllipse;
        private bool mSubSelectModePlane = true;
        /// <summary>
        /// Default values, which the constructor always replaces.
        /// </summary>
        private int mFindScrewChannelAngleTolerance = 1;
        private double mMinCylinderLength = 0.4;
        private bool mIsScrewChannelWithoutCavityCylinder;
        /// <summary>
        /// Static, so the label is built once and shared by every instance.
        /// </summary>
        private static LocString mLabel;
        /// <summary>
        /// Makes Dispose(bool) run its body at most once.
        /// </summary>
        private bool mHasBeenDisposed = false;

        /// <summary>
        /// The channel type is fixed to implant interfaces for this command.
        /// </summary>
        public FindScrewChannel_CreateScrewChannel(NestedPart part, ScrewChannel screwChannel, bool findScrewPlateau, bool allowExplicitDetectFunctionality, bool subSelectModePlane, int planeCategory, int findScrewChannelAngleTolerance, double minCylinderLength, bool isScrewChannelWithoutCavityCylinder)
            : base(part, screwChannel, ScrewChannelType.SCREW_CHANNEL_IMPLANT)
        {
            mFindScrewPlateau = findScrewPlateau;
            mAllowExplicitDetectFunctionality = allowExplicitDetectFunctionality;
            mSubSelectModePlane = subSelectModePlane;
            mFindScrewChannelAngleTolerance = findScrewChannelAngleTolerance;
            mMinCylinderLength = minCylinderLength;
            mIsScrewChannelWithoutCavityCylinder = isScrewChannelWithoutCavityCylinder;

            InitializeCommandMessages();
        }

        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            List<Type> list = base.GetValidCommandsInContext(cc);
            list.Add(typeof(fmHyperDent.Commands.CreateDummyScrewChannel));
            return list;
        }

        /// <summary>
        /// Hides the base GetLabel and creates the label lazily on first call.
        /// </summary>
        public static new LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null) mLabel = new LocString("Command_FindScrewChannel", "Find screw channel");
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
        /// Re-selecting the single picked channel refreshes the selection and raises the event.
        /// Nothing happens when the mode is unchanged or when zero or several channels are picked.
        /// </summary>
        public void SetSubSelectMode(bool plane)
        {
            if (mSubSelectModePlane != plane)
            {
                mSubSelectModePlane = plane;
                if (mCurrentSelectedScrewChannels.Count == 1) SelectScrewChannel(mCurrentSelectedScrewChannels[0]);
            }
        }
        public int FindScrewChannelAngleTolerance
        {
            get
            {
                return mFindScrewChannelAngleTolerance;
            }
            set
            {
                mFindScrewChannelAngleTolerance = value;
            }
        }
        public bool ScrewChannelWithoutCavityCylinder
        {
            get
            {
                return mIsScrewChannelWithoutCavityCylinder;
            }
            set
            {
                mIsScrewChannelWithoutCavityCylinder = value;
            }
        }
        public double MinCylinderLength
        {
            get
            {
                return mMinCylinderLength;
            }
            set
            {
                mMinCylinderLength = value;
            }
        }

        /// <summary>
        /// Does nothing without a part; otherwise it clears the last result and attaches a fresh,
        /// empty draw control.
        /// </summary>
        private void InitializeScrewChannelDraw()
        {
            if (mPart == null) return;
            mCurrentDrawnScrewChannel = null;
            mScrewChannelDrawControl = new ScrewChannelDrawControl(mPart, (Scene)mCc.Scene);
            mScrewChannelDrawControl.AttachToScene();
        }

        /// <summary>
        /// The control is detached from the scene before it is disposed, and the field is cleared
        /// so a new point set starts fresh.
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
        /// The base pops the input handlers first, then the draw control is released.
        /// </summary>
        public override void PostExecute(CommandContext cc)
        {
            base.PostExecute(cc);
            DisposeScrewChannelDraw();
        }

        public override bool Execute(CommandContext cc)
        {
            return false;
        }

        /// <summary>
        /// Adds the hatch cursor over a gingiva-border prep line; otherwise it matches the base
        /// behaviour.
        /// </summary>
        public override void MouseMove(object sender, MouseEventArgs e)
        {
            if (mCc.Controller != null) mCc.Controller.MouseMoveInfo(sender, e);

            if (e.RightButton == MouseButtonStates.Up)
            {
                object foundEntity = ((Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y, 2u);
                if (foundEntity == null) SetCursor(Cursors.Default, e);
                else if (foundEntity.GetType() == typeof(NestedPart)) SetCursor(Cursors.MoveSchraffur, e);
                else if ((foundEntity is PrepLine) && ((foundEntity as PrepLine).Type == PrepLineType.GINGIVA_BORDER)) SetCursor(Cursors.MoveSchraffur, e);
                else if (foundEntity.GetType() == typeof(ScrewChannel) && (foundEntity as ScrewChannel).Type == mChannelType) SetCursor(Cursors.Default, e);
                else SetCursor(Cursors.Default, e);
            }
        }

        /// <summary>
        /// A channel is picked only when no point set is half done (0 or 3 points), so clicks
        /// between points never switch the selection. A press on the part only arms the mouse-up
        /// handler, so each point is added on release.
        /// </summary>
        public override void LMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButtons.Left)
            {
                if (mCc.Controller != null) mCc.Controller.MouseDown(sender, e);
                return;
            }
            object foundObject = ((Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y, 2u);
            if (foundObject == null) return;
            if ((foundObject is PrepLine) && ((foundObject as PrepLine).Type == PrepLineType.GINGIVA_BORDER))
            {
                SelectAbutmentBase((PrepLine)foundObject);
            }
            else
            {
                if (mScrewChannelDrawControl == null || mScrewChannelDrawControl.NrOfPoints() == 0 || mScrewChannelDrawControl.NrOfPoints() == 3)
                {
                    if (foundObject.GetType() == typeof(ScrewChannel) && (foundObject as ScrewChannel).Type == mChannelType)
                    {
                        SelectScrewChannel((ScrewChannel)foundObject);
                        return;
                    }
                }
                if (foundObject.GetType() == typeof(NestedPart))
                {
                    mMouseLMouseUpHandler = LMouseUp;
                    mCc.NavigationStack.PushMouseUpHandler(mMouseLMouseUpHandler);
                }
            }
        }

        /// <summary>
        /// The handler pops itself first, so each press adds at most one point. A new control is
        /// started when there is none or the last set is full.
        /// </summary>
        public void LMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButtons.Left)
            {
                if (mCc.Controller != null) mCc.Controller.MouseUp(sender, e);
                return;
            }
            if (mMouseLMouseUpHandler != null) mCc.NavigationStack.PopMouseUpHandler();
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

            mScrewChannelDrawControl.AddPoint((uint)e.Position.X, (uint)e.Position.Y, 8u);

            if (mScrewChannelDrawControl.NrOfPoints() == 3)
            {
                //detect Screw Channel
                try
                {
                    using (WaitCursor.Show())
                    {
                        if (mPart != null)
                        {
                            // The search gets the world positions, normals and patches of the
                            // three points. Any exception is swallowed, leaving
                            // CurrentDrawnScrewChannel unassigned by this call, and ReInit then
                            // runs either way.
                            mCurrentDrawnScrewChannel = mPart.FindScrewChannelNear(mChannelType,
                                                                                   mScrewChannelDrawControl.PointWorld(0), mScrewChannelDrawControl.PointWorld(1), mScrewChannelDrawControl.PointWorld(2),
                                                                                   mScrewChannelDrawControl.NormalWorld(0), mScrewChannelDrawControl.NormalWorld(1), mScrewChannelDrawControl.NormalWorld(2),
                                                                                   mScrewChannelDrawControl.PatchWorld(0), mScrewChannelDrawControl.PatchWorld(1), mScrewChannelDrawControl.PatchWorld(2),
                                                                                    mUseEllipse, mIsScrewChannelWithoutCavityCylinder, mFindScrewPlateau, mFindScrewChannelAngleTolerance, mMinCylinderLength);
                        }
                    }
                }
                catch
                {
                }
                mScrewChannelDrawControl.ReInit();
            }
        }

        public override void KeyDown(object sender, KeyEventArgs e)
        {
            if (mCc.Controller != null) mCc.Controller.KeyDown(sender, e);
        }

        /// <summary>
        /// Escape restarts drawing only when a control exists; otherwise it returns false.
        /// Backspace removes the last point and rebuilds an empty control once none remain, and it
        /// is always consumed. Enter closes the set only after three points with a found channel,
        /// keeping that result.
        /// </summary>
        public override bool KeyStroke(Keys key, ModifierKeys modifiers)
        {
            if (key == Keys.Delete)
            {
                if (mCurrentSelectedScrewChannels.Count > 0)
                {
                    if (DeleteSelectedScrewChannel()) ResetPartSelection(true);
                }
                return true;
            }
            else if (key == Keys.Escape)
            {
                if (mScrewChannelDrawControl != null)
                {
                    DisposeScrewChannelDraw();
                    InitializeScrewChannelDraw();
                    return true;
                }
            }
            else if (key == Keys.Back)
            {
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
            else if (key == Keys.Enter)
            {
                if (mScrewChannelDrawControl != null && mScrewChannelDrawControl.NrOfPoints() == 3 && mCurrentDrawnScrewChannel != null)
                {
                    DisposeScrewChannelDraw();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The finalizer passes false, so the draw control is not touched from the finalizer
        /// thread.
        /// </summary>
        ~FindScrewChannel_CreateScrewChannel()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed release of the draw control happens only when disposing is true; the flag is set
        /// before base cleanup runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (mHasBeenDisposed) return;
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

        #endregion
    }
}
