/*
 * Edits the insertion direction of a margin line while showing it drawn on its part. The selected
 * prep line goes into the Prep property. Its setter builds, updates or disposes a PartDrawControl
 * for the part, and raises DrawControlChanged each time it does so while a command context exists.
 * During execution, a subscription to selection changes follows the selection to any newly
 * selected prep line. Clicks on another prep line select it, and clicks elsewhere end the command.
 * PostExecute removes the subscription, disposes the draw control, runs the base cleanup and only
 * then raises InsertDirEnded.
 */
using fmWPFBase.Utilities;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;

using Sylenix.Dental;
using Sylenix.Utils;

using System;
using System.Collections.Generic;

using CommandHandler = fmInterfaceBase.Commands.CommandHandler;
using Point3d = Sylenix.Geo.Point3d;
using Vector3d = Sylenix.Geo.Vector3d;

using Sylenix.Graphics;
namespace bridaLia.Commands
{
    public class FindPrepLine_InsertDirFree : FindPrepLine
    {
        #region Internal definitions
        /// <summary>
        /// Signature of DrawControlChanged, raised after the Prep setter has changed the draw
        /// control.
        /// </summary>
        public delegate void DrawControlChangedHandler(object sender);
        /// <summary>
        /// Signature of InsertDirEnded, raised as the last step of PostExecute.
        /// </summary>
        public delegate void InsertDirEndedHandler(object sender);
        #endregion

        #region Data members
        /// <summary>
        /// Draws the part with the current prep line. It is null until a non-null Prep is set while
        /// a command context exists, and becomes null again when Prep is set to null or the command
        /// ends.
        /// </summary>
        protected PartDrawControl mPartDrawControl = null;

        private PrepLine mPrep = null;
        private static LocString mLabel;

        #endregion

        #region Events
        public event DrawControlChangedHandler DrawControlChanged;
        public event InsertDirEndedHandler InsertDirEnded;

        protected void FireDrawControlChanged()
        {
            DrawControlChanged?.Invoke(this);
        }
        protected void FireInsertDirEnded()
        {
            InsertDirEnded?.Invoke(this);
        }
        #endregion

        #region Properties
        public PartDrawControl PartDrawCtrl
        {
            get { return mPartDrawControl; }
        }
        public PrepLine Prep
        {
            get { return mPrep; }
            set
            {
                // Setting the same non-null line again returns before the draw control is touched,
                // so the prep line draw mode is not added a second time.
                if (!(mPrep == null || value == null) && mPrep == value)
                    return;
                mPrep = value;

                // Clear scene. Except of the part itself
                CommandContext cc = Globals.GetInstance().GetCommandContext();
                // Without a command context only the field changes: no draw control is built and
                // no event is raised.
                if (cc != null)
                {
                    if (mPrep == null)
                    {
                        if (mPartDrawControl != null)
                        {
                            // Null detaches and disposes the draw control and drops the reference,
                            // so a later non-null Prep builds a fresh one.
                            mPartDrawControl.DetachFromSceneUnchanged();
                            mPartDrawControl.Dispose();
                            mPartDrawControl = null;
                        }
                    }
                    else if (mPartDrawControl != null)
                        mPartDrawControl.AddDrawModePrepLines(mPrep);
                    else
                    {
                        // For the first non-null line the control is built for mPart, so Part must
                        // be set before Prep. It takes the part's object-to-world transformation
                        // from the presentation when one exists, so the lines are drawn where the
                        // part is placed in the scene.
                        mPartDrawControl = new PartDrawControl(mPart, (Scene)cc.Scene);
                        Presentation presentation = cc.Scene.GetPresentation(mPart);
                        if (presentation != null)
                            mPartDrawControl.ObjectToWorldTrafo = presentation.ObjectToWorldTransformation;
                        mPartDrawControl.AttachToSceneUnchanged();
                        mPartDrawControl.SetDrawModeFacetVisibility();
                        mPartDrawControl.AddDrawModePrepLines(mPrep);
                    }
                    FireDrawControlChanged();
                }
            }
        }
        #endregion

        #region  Ctor
        /// <summary>
        /// Started from a toolbar: edits the insertion direction of the selected preparation line.
        /// </summary>
        public FindPrepLine_InsertDirFree()
            : this(true, false)
        {
            // Part is assigned before Prep because the Prep setter builds the draw control from
            // mPart.
            Part = bridaLia.AppLogic.PrepareObjectGlobals.Instance.PartToPrepareOrSelected;
            // Prep gets the result of ExactlyOneObjectSelected, or null when there is no command
            // context.
            Prep = fmInterfaceBase.Globals.GetCommandContext()?.ExactlyOneObjectSelected<PrepLine>();
        }

        /// <summary>
        /// commandEndOnReturn lets Enter end the command; the base is always set up for margin
        /// lines.
        /// </summary>
        public FindPrepLine_InsertDirFree(bool commandEndOnReturn,
            bool resetSelectionAfterInterrupt)
            : base(PrepLineType.MarginLine, resetSelectionAfterInterrupt, true)
        {
            mCommandEndOnReturn = commandEndOnReturn;
            InitCommandMessages();
        }
        #endregion

        #region Private methods
        private void InitCommandMessages()
        {
            mShowObjectToolTipInformation = true;

            commandMessage.UserInteractionMessage = MultiLanguageUtil.TranslateStringID("Command_FindPrepLine_InsertDirFree_MainMessage", "Edit insertion direction for selected margin line.");
        }
        /// <summary>
        /// Cached in a static field on the first call; the context is not read.
        /// </summary>
        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
                mLabel = new LocString("Command_FindPrepLine_InsertDir_Label", "Edit insertion direction of preparation line");
            return mLabel;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// No precondition is checked.
        /// </summary>
        public static bool CanBeExecuted(CommandContext cc)
        {
            return true;
        }
        #endregion

        #region iCommand
        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            List<Type> commands = base.GetValidCommandsInContext(cc);
            commands.Add(typeof(fmHyperDent.Commands.SetViewToMarginLineInsertDirection));
            // Besides view alignment, the undercut calculation along the insertion direction may
            // also run while this command is active.
            commands.Add(typeof(CalcUndercutsInsertDir));
            return commands;
        }
        public override bool PreExecute(CommandContext cc)
        {
            ObjectSelection selection = cc?.Selection;
            if (selection == null)
                return false;

            // Do not let the user select another object.
            selection.Changed -= OnSelectionChanged;
            // Removing the handler before adding it keeps a repeated PreExecute from subscribing
            // twice. Without a selection the command does not start and the base PreExecute is not
            // called.
            selection.Changed += OnSelectionChanged;
            return base.PreExecute(cc);
        }
        public override void PostExecute(CommandContext cc)
        {
            ObjectSelection selection = cc?.Selection;
            if (selection != null)
                selection.Changed -= OnSelectionChanged;

            // The draw control is disposed before the base cleanup, and InsertDirEnded is raised
            // only after the cleanup, so listeners see the finished state.
            if(mPartDrawControl != null)
            {
                mPartDrawControl.DetachFromSceneUnchanged();
                mPartDrawControl.Dispose();
                mPartDrawControl = null;
            }

            base.PostExecute(cc);
            FireInsertDirEnded();
        }
        private void OnSelectionChanged(Object sender)
        {
            // Only the first selected object is examined. An empty selection, or a first object
            // that is not a PrepLine, keeps the current Prep rather than clearing it.
            if (!(sender is ObjectSelection selection))
                return;

            PrepLine prep = null;
            Object[] objects = selection.GetObjects();
            if (!(objects == null || objects.Length == 0))
                prep = objects[0] as PrepLine;

            if (prep != null)
                Prep = prep;
        }
        public override bool KeyStroke(Keys key, ModifierKeys modifiers)
        {
            // Escape always ends the command; Enter ends it only when the command was created with
            // commandEndOnReturn. Both report the key as handled; other keys go to the base.
            if (key == Keys.Escape || (mCommandEndOnReturn && key == Keys.Enter))
            {
                // Exit
                FireCommandEnded();
                return true;
            }
            return base.KeyStroke(key, modifiers);
        }
        public override void MouseDown(object sender, MouseButtonEventArgs e)
        {
            #region StandardImplementation
            // If command is interrupted forward mouse event to controller.
            if (mCc == null)
                return;
            // Other buttons are passed to the controller.
            if (e.ChangedButton != MouseButtonStates.LEFT_MOUSEBUTTON_DOWN)
            {
                mCc.Controller?.MouseDown(sender, e);
                return;
            }
            #endregion StandardImplementation

            Object o = ((Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y, (uint)Scene.Target.POINT);
            // A click on the current prep line does nothing. A different one is selected through
            // the base's SelectPrepLine, and the command keeps running.
            if (o is PrepLine prep)
            {
                if (Prep != prep)
                    SelectPrepLine(prep);
                return;
            }

            // Any other click selects whatever was picked (the list holds null when nothing was
            // hit) and ends the command.
            SelectObjects(new List<Object> { o });
            FireCommandEnded();
        }
        public override void MouseUp(object sender, MouseButtonEventArgs e)
        {
            base.MouseUp(sender, e);
        }
        public override void MouseMove(object sender, MouseEventArgs e)
        {
            // Movement info goes to the controller on every move, before the cursor update, which
            // only runs while the right button is released.
            mCc.Controller?.MouseMoveInfo(sender, e);
            if (e.RightButton == MouseButtonStates.RELEASED)
            {
                Object o = ((Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y, (uint)Scene.Target.POINT);

                if (o is PrepLine)
                    base.SetCursor(Cursors.ARROW_ADD, e);
                else
                    base.SetCursor(Cursors.ARROW, e);
            }
        }
        #endregion
    }
}
