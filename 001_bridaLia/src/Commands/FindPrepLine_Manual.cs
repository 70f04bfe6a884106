/*
 * Lets the user draw a preparation line on the current part by clicking points, then edit the
 * resulting line, inside the FindPrepLine command framework. Two scene controls take turns. A
 * PrepDrawControl collects clicked points and shows a hover preview once a point exists. When a
 * left-button release makes AddPoint return false, the drawn points become a PrepLine, the draw
 * control is disposed and a PreplineEditControl is attached to that line. The edit control drags
 * or erases points; Return, or a press it cannot turn into a drag, disposes it and starts drawing
 * again. Extra mouse-up, key-up and double-click handlers are pushed on the navigation stack and
 * popped by the handler itself or in PostExecute.
 */
using Sylenix.Dental;
using Sylenix.Geo;
using Sylenix.Graphics;
using System.Collections.Generic;

using System;

namespace bridaLia.Commands
{
    /// <summary>
    /// Command that is used to draw or edit a prep line.
    /// </summary>
    public class FindPrepLine_Manual : FindPrepLine
    {
        #region Control

        /// <summary>
        /// Draw-mode control; non-null only while points are being collected, and set to null when
        /// the drawn line is handed to the edit control.
        /// </summary>
        Sylenix.Dental.PrepDrawControl mPreplineDrawControl;
        /// <summary>
        /// Edit-mode control for an existing prep line; while non-null it takes precedence over the
        /// draw control in mouse handling.
        /// </summary>
        Sylenix.Dental.PreplineEditControl mPrepEditControl;
        /// <summary>
        /// Number of points committed by left-button releases in draw mode; zero means no drawing
        /// has started, which enables prep line selection on click and keeps Escape from ending the
        /// command. Reset when draw mode is rebuilt or when Backspace reports no point left.
        /// </summary>
        int mCurrentPointCount = 0;
        /// <summary>
        /// View state restored in PostExecute when non-null.
        /// </summary>
        object mSavedView = null;

        /// <summary>
        /// Double-click handler pushed on the navigation stack after a second click while a prep
        /// line is selected; kept so it is popped once, by MouseDblClick or PostExecute.
        /// </summary>
        fmInterfaceBase.Interaction.Events.MouseButtonEventHandler mMouseDblClickHandler;

        #endregion // Control

        #region Constructors

        /// <summary>
        /// This command is used to draw or edit a prep line.
        /// </summary>
        public FindPrepLine_Manual()
            :
            base()
        {
            InitCommandMessages();
        }

        /// <summary>
        /// This command is used to draw or edit a prep line of a certain prep line type.
        /// Type cannot be altered afterwards.
        /// </summary>
        public FindPrepLine_Manual(PrepLineType prepType, bool resetSelectionAfterInterrupt)
            :
            base(prepType, resetSelectionAfterInterrupt, false)
        {
            InitCommandMessages();
        }

        /// <summary>
        /// Fills the three status messages: the interaction message guides drawing, the success
        /// message is shown while a prep line is selected, and the support message while the edit
        /// control is attached.
        /// </summary>
        void InitCommandMessages()
        {
            commandMessage.SuccessMessage = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Command_DrawPrepLine_SuccessMessage"
                                                                                                       , "Edit parameters for selected preparation line - Double click to activate manual edit mode.");
            commandMessage.SupportMessage = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Command_DrawPrepLine_SupportMessage"
                                                                                                       , "Click on preperation curve, hold and move for refinement - Click middle mouse button to delete point.");
            commandMessage.UserInteractionMessage = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Command_DrawPrepLine_MainMessage"
                                                                                                                  , "Click multiple times on cavity edge at a certain distance to fulfill a closed preperation curve. Press 'Backspace' to delete the last point. Hold 'Ctrl' key to interrupt automatic edge detection.");
        }

        #endregion // Constructors
        #region Label and descriptions
        static Sylenix.Utils.LocString mLabel;

        /// <summary>
        /// Creates the localized menu label on the first call and returns the same static instance
        /// afterwards; 'new' hides the base class's static GetLabel.
        /// </summary>
        public new static Sylenix.Utils.LocString GetLabel(fmInterfaceBase.Commands.CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new Sylenix.Utils.LocString("Menu_MacroInterpreter_DrawPrepLine", "Set preparation line manually");
            }
            return mLabel;
        }

        #endregion Label and descriptions

        #region All kind of virtual functions and implementations

        /// <summary>
        /// Uses the base command table unchanged.
        /// </summary>
        public override List<Type> GetValidCommandsInContext(fmInterfaceBase.Commands.CommandContext cc)
        {
            return base.GetValidCommandsInContext(cc);
        }
        #endregion // All kind of virtual functions and implementations

        #region FindPrepLine Overrides

        public override bool PreExecute(fmInterfaceBase.Commands.CommandContext cc)
        {
            if (!base.PreExecute(cc))
                return false;
            // Draw mode is set up only when the base accepts the context; InitializePrepLineDraw
            // itself does nothing while mCc or mPart is null.
            InitializePrepLineDraw();
            return true;
        }

        #endregion // FindPrepLine Overrides

        #region Control Initialization

        /// <summary>
        /// Starts draw mode by creating and attaching a PrepDrawControl for mPart, and resets the
        /// point counter so a new line starts empty.
        /// </summary>
        void InitializePrepLineDraw()
        {
            if (mCc == null || mPart == null)
                return;
            mPreplineDrawControl = new Sylenix.Dental.PrepDrawControl(mPart, (Sylenix.Graphics.Scene)mCc.Scene);
            Presentation presentation = mCc.Scene.GetPresentation(mPart);
            // When the part has a presentation, its object-to-world transformation is handed to
            // the control as an added view transformation; without one none is set.
            if (presentation != null)
                mPreplineDrawControl.AddViewTrafo = presentation.ObjectToWorldTransformation;
            mPreplineDrawControl.AttachToScene();
            mCurrentPointCount = 0;
        }

        /// <summary>
        /// Detaches and disposes the draw control and clears the field, so later handlers see draw
        /// mode as inactive; a second call does nothing because of the null check.
        /// </summary>
        void DisposePrepLineDraw()
        {
            if (mPreplineDrawControl != null)
            {
                mPreplineDrawControl.DetachFromScene();
                mPreplineDrawControl.Dispose();
                mPreplineDrawControl = null;
            }
        }

        /// <summary>
        /// Starts edit mode for a prep line: looks up the NestedPart of the blank model whose Part
        /// is the line's part, then attaches a PreplineEditControl. If there is no blank model or
        /// no matching entry, the control is built with a null nested part.
        /// </summary>
        void InitializePrepEdit(PrepLine curPrepLine)
        {
            if (curPrepLine == null)
                return;
             NestedPart nestedPart = null;
            Part part = curPrepLine.Part;
            if (part != null && mCc != null && mCc.BlankModel != null)
            {
                NestedPart[] parts = mCc.BlankModel.GetParts();
                if (parts != null)
                {
                    foreach (Sylenix.Dental.NestedPart np in parts)
                    {
                        if (np != null && np.Part == part)
                        {
                            nestedPart = np;
                            break;
                        }
                    }
                }
            }
            mPrepEditControl = new Sylenix.Dental.PreplineEditControl(nestedPart, curPrepLine, (Sylenix.Graphics.Scene)mCc.Scene);
            // Every edit session uses the same control size of 0.5.
            mPrepEditControl.Size = 0.5;
            mPrepEditControl.AttachToScene();
            // The support message inserted here is removed by RemoveLastInformation in
            // DisposePrepEdit, so each edit session adds and removes exactly one entry.
            InsertInformation(commandMessage.SupportMessage);
        }

        /// <summary>
        /// Ends edit mode; the support message is removed only when a control existed, keeping the
        /// information entries balanced with InitializePrepEdit.
        /// </summary>
        void DisposePrepEdit()
        {
            if (mPrepEditControl != null)
            {
                mPrepEditControl.DetachFromScene();
                mPrepEditControl.Dispose();
                mPrepEditControl = null;
                RemoveLastInformation();
            }
        }
        #endregion

        #region PostExecute

        /// <summary>
        /// Restores a saved view, detaches whichever controls are still attached and pops the
        /// double-click handler if one was pushed; the controls are only detached here and disposed
        /// in Dispose. If mCc or its scene is null, nothing is done, not even the base call.
        /// </summary>
        public override void PostExecute(fmInterfaceBase.Commands.CommandContext cc)
        {
            if (mCc == null || mCc.Scene == null)
                return;
            if (mSavedView != null)
                ((Sylenix.Graphics.Scene)mCc.Scene).RestoreView(mSavedView);
            if (mPreplineDrawControl != null)
                mPreplineDrawControl.DetachFromScene();
            if (mPrepEditControl != null)
                mPrepEditControl.DetachFromScene();

            if (mMouseDblClickHandler != null)
                cc.NavigationStack.PopMouseDoubleClickHandler();
            mMouseDblClickHandler = null;

            base.PostExecute(cc);
        }

        #endregion PostExecute

        #region MouseMove
        /// <summary>
        /// In edit mode, with the left button up the control highlights what lies under the cursor
        /// (tolerance 4), and with it held the control modifies the line being dragged. Draw mode
        /// reacts only when no button is pressed, so panning or rotating gives no preview.
        /// </summary>
        public override void MouseMove(object sender, fmInterfaceBase.Interaction.Events.MouseEventArgs e)
        {
            if (mPrepEditControl != null)
            {
                if (e.LeftButton == fmInterfaceBase.Interaction.Base.MouseButtonStates.Nothing)
                {
                    mPrepEditControl.Hover((uint)e.Position.X, (uint)e.Position.Y, 4);
                }
                else
                {
                    mPrepEditControl.Modify((uint)e.Position.X, (uint)e.Position.Y);
                }
            }
            else if (mPreplineDrawControl != null
                    && e.CheckAllButtonStates(fmInterfaceBase.Interaction.Base.MouseButtonStates.Nothing))
            {
                mPreplineDrawControl.Hover((uint)e.Position.X, (uint)e.Position.Y, 4);
            }
            // Once at least one point is committed, the cursor position is added as a non-final
            // point (last argument false, tolerance 8) as a live preview; the committed point is
            // added by MouseUp with true.
            if (mPreplineDrawControl != null
                && e.CheckAllButtonStates(fmInterfaceBase.Interaction.Base.MouseButtonStates.Nothing)
                && mCurrentPointCount > 0)
            {
                mPreplineDrawControl.AddPoint((uint)e.Position.X, (uint)e.Position.Y, 8, false);
            }
            base.MouseMove(sender, e);
        }
        #endregion //MouseMove

        #region Mouse Button handling

        /// <summary>
        /// Handles presses: the middle button erases in edit mode, other non-left buttons go to the
        /// controller, and left presses select or deselect prep lines, push the mouse-up handler,
        /// or start dragging a point of the edited line.
        /// </summary>
        public override void MouseDown(object sender, fmInterfaceBase.Interaction.Events.MouseButtonEventArgs e)
        {
            //  Middle button is used to erase points in case of where control is enabled
            //
            if (e.ChangedButton == fmInterfaceBase.Interaction.Events.MouseButton.Middle && mPrepEditControl != null)
            {
                try
                {
                    // The press is consumed when a point was erased or when it is not a pan or
                    // rotate gesture; a pan or rotate press that erased nothing falls through to
                    // the controller below. Exceptions from erasing are ignored, so the press also
                    // falls through then.
                    if (mPrepEditControl.ErasePoint((uint)e.Position.X, (uint)e.Position.Y, 4)
                        || (!(mCc.NavigationBinding.Panning(e) || mCc.NavigationBinding.Rotating(e))))
                        return;
                }
                catch
                {

                }
            }

            //  Only left button clicks are processed
            //
            if (e.ChangedButton != fmInterfaceBase.Interaction.Events.MouseButton.Left)
            {
                // Non-left presses, including pan and rotate gestures let through above, are
                // passed to the scene controller.
                if (mCc.Controller != null)
                    mCc.Controller.MouseDown(sender, e);
                return;
            }

            // The picked object decides the branch below: a PrepLine, the part itself, a
            // NestedPart or nothing.
            Object obj = ((Sylenix.Graphics.Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y, 4);

            //  Handle mouse click over Prepline of part currently drawn
            if (mPreplineDrawControl != null && mCurrentPointCount == 0)
            {
                //  Switch to manual edit mode for editing of current prep line
                if (mPrepSelectMode && e.Clicks == 2)
                {
                    // A double click while a prep line is selected only registers a handler;
                    // MouseDblClick then launches the MovePrepLine command.
                    mMouseDblClickHandler = new fmInterfaceBase.Interaction.Events.MouseButtonEventHandler(MouseDblClick);
                    mCc.NavigationStack.PushMouseDoubleClickHandler(mMouseDblClickHandler);
                    return;
                }
                //  Handle case of clicking on prep line -> set prepsearchmode
                else if (obj != null && obj.GetType() == typeof(Sylenix.Dental.PrepLine))
                {
                    try
                    {
                        // Selection changes are briefly allowed with the automatic changed event
                        // off, so the selection is replaced by the picked line and one event is
                        // raised by TriggerSelectionChangedEvent; the finally block locks the
                        // selection again even if this throws.
                        mCc.Selection.DisableChanges = false;
                        mCc.Selection.EnableSelectionChangedEvent = false;
                        mCc.Selection.Clear();
                        mCc.Selection.Add(obj);
                        TriggerSelectionChangedEvent();
                    }
                    finally
                    {
                        mCc.Selection.DisableChanges = true;
                        mCc.Selection.EnableSelectionChangedEvent = true;
                    }
                    // Selection mode keeps later clicks from taking the plain drawing path until
                    // the line is deselected; the success message is shown only if this command is
                    // the active one.
                    mPrepSelectMode = true;
                    if (fmInterfaceBase.Commands.CommandHandler.GetInstance() != null
                       && fmInterfaceBase.Commands.CommandHandler.GetInstance().IsActiveCommand(this))
                        InsertInformation(commandMessage.SuccessMessage);
                    return;
                }
                //  Reactivate normal prepline draw mode after deselecting prep line
                else if (mPrepSelectMode)
                {
                    // Clicking the part or empty space while a line is selected resets the part
                    // selection, removes the success message and returns to plain drawing.
                    if (obj == mPart || obj == null)
                    {
                        ResetPartSelection(true);
                        RemoveLastInformation();
                        mPrepSelectMode = false;
                        return;
                    }
                }
            }

            //  Forward mouse event to controller in case of inactive prep line control
            if (mPrepEditControl != null
                ||
                (obj != null 
                    && obj.GetType() == typeof(Sylenix.Dental.NestedPart) 
                    && (obj as Sylenix.Dental.NestedPart).ProcessStatus != ProcessStatus.NOTKNOWN))
            {
                // The mouse-up handler is pushed when edit mode is active, draw mode is active, or
                // a NestedPart with a known process status was picked, so the matching release
                // reaches MouseUp, which pops it.
                mMouseMouseUpHandler = new fmInterfaceBase.Interaction.Events.MouseButtonEventHandler(MouseUp);
                mCc.NavigationStack.PushMouseUpHandler(mMouseMouseUpHandler);
            }
            else if (mPreplineDrawControl != null 
                    || (obj != null 
                         && obj.GetType() == typeof(Sylenix.Dental.NestedPart)
                         && (obj as Sylenix.Dental.NestedPart).ProcessStatus != ProcessStatus.NOTKNOWN))
            {
                mMouseMouseUpHandler = new fmInterfaceBase.Interaction.Events.MouseButtonEventHandler(MouseUp);
                mCc.NavigationStack.PushMouseUpHandler(mMouseMouseUpHandler);
            }

            // A press the edit control cannot turn into a drag ends edit mode: the pushed handler
            // is popped and draw mode restarts with a fresh control and a point count of zero.
            if (mPrepEditControl != null
                && (mPrepEditControl.StartModify((uint)e.Position.X, (uint)e.Position.Y, 4) == false))
            {
                //  Forward mouse event to controller
                if(mMouseMouseUpHandler != null)
                    mCc.NavigationStack.PopMouseUpHandler();
                mMouseMouseUpHandler = null;

                DisposePrepEdit();
                InitializePrepLineDraw();

            }
        }

        /// <summary>
        /// Handles releases: non-left buttons go to the controller; a left release pops the pushed
        /// handler, then either finishes a drag in edit mode or commits a point in draw mode.
        /// </summary>
        public override void MouseUp(object sender, fmInterfaceBase.Interaction.Events.MouseButtonEventArgs e)
        {
            //  Only left button clicks are processed
            //
            if (e.ChangedButton != fmInterfaceBase.Interaction.Events.MouseButton.Left)
            {
                if (mCc.Controller != null)
                    mCc.Controller.MouseUp(sender, e);
                return;
            }
            if (mMouseMouseUpHandler != null)
                mCc.NavigationStack.PopMouseUpHandler();
            mMouseMouseUpHandler = null;


            if (mPrepEditControl != null)
            {
                try
                {
                    mMouseMouseUpHandler = null;
                    // Finishing the drag applies the change to the line; setting UpdateDependents
                    // tells the part to refresh its dependent structures. Exceptions are swallowed
                    // so a failed drag leaves the command running.
                    mPrepEditControl.EndModify((uint)e.Position.X, (uint)e.Position.Y);

                    //  Let the Part update its dependent structures
                    //
                    if (mPart != null)
                        mPart.UpdateDependents = true;
                }
                catch
                {
                }
            }
            else if (mPreplineDrawControl != null)
            {
                // The final argument true commits the point, unlike the preview in MouseMove; the
                // result decides whether the drawing is turned into a prep line.
                bool wasClosed = mPreplineDrawControl.AddPoint((uint)e.Position.X, (uint)e.Position.Y, 8, true);

                ++mCurrentPointCount;

                //  Create prepline
                if (!wasClosed)
                {
                    // When AddPoint returns false, the drawn points are converted into a PrepLine
                    // of mPrepType, the draw control is discarded and edit mode starts on the new
                    // line; if creation throws or yields null, the draw control is still disposed
                    // and neither mode remains active.
                    PrepLine prepLine = null;
                    try
                    {
                        //  Temporarily create a prepline of base type prepType.
                        //
                        prepLine = mPreplineDrawControl.CreatePrepLine(mPrepType, false);

                        //  Make sure correct prep line type is used
                        //
                        if (prepLine != null && prepLine.Type != mPrepType)
                        {
                            // The type is set afterwards whenever the created line carries a
                            // different type than the one requested.
                            prepLine.Type = mPrepType;
                        }
                    }
                    catch
                    {

                    }
                    DisposePrepLineDraw();
                    if (prepLine != null)
                        InitializePrepEdit(prepLine);
                }
            }
        }
        #endregion // Mouse Button handling

        #region Key Handling

        /// <summary>
        /// Holding Ctrl in draw mode calls Interrupt(true) and pushes one key-up handler, guarded
        /// by the null check, so the release can call Interrupt(false).
        /// </summary>
        public override void KeyDown(object sender, fmInterfaceBase.Interaction.Events.KeyEventArgs e)
        {
            if (e.Key == fmInterfaceBase.Interaction.Base.Keys.ControlKey
                && mPreplineDrawControl != null)
            {
                mPreplineDrawControl.Interrupt(true);
                if (mKeyUpHandler == null)
                {
                    mKeyUpHandler = new fmInterfaceBase.Interaction.Events.KeyEventHandler(KeyUp);
                    mCc.NavigationStack.PushKeyUpHandler(mKeyUpHandler);
                }
            }
            base.KeyDown(sender, e);
        }

        /// <summary>
        /// Releasing Ctrl ends the interruption and marks the event handled; any key-up pops the
        /// handler, so it is removed after the first released key even when that key is not Ctrl.
        /// </summary>
        protected void KeyUp(object sender, fmInterfaceBase.Interaction.Events.KeyEventArgs e)
        {
            if (e.Key == fmInterfaceBase.Interaction.Base.Keys.ControlKey)
            {
                if (mPreplineDrawControl != null)
                {
                    mPreplineDrawControl.Interrupt(false);
                }
                e.Handled = true;
            }

            if (mCc != null
                && mKeyUpHandler != null)
            {
                mCc.NavigationStack.PopKeyUpHandler();
            }
            mKeyUpHandler = null;
        }

        /// <summary>
        /// Keyboard shortcuts; keys not consumed here fall through to the base KeyStroke.
        /// </summary>
        public override bool KeyStroke(fmInterfaceBase.Interaction.Base.Keys key, fmInterfaceBase.Interaction.Base.ModifierKeys modifiers)
        {
            if (key == fmInterfaceBase.Interaction.Base.Keys.Escape)
            {
                // Escape ends the command unless draw mode is active with no points yet; in that
                // case it falls through to the base.
                if (mPreplineDrawControl == null
                    || mCurrentPointCount
                    != 0)
                {
                    FireCommandEnded();
                    return true;
                }
            }
            else if (key == fmInterfaceBase.Interaction.Base.Keys.Return)
            {
                //  Check if PrepEditControl is active, if not ignore keyevent
                if (mPrepEditControl != null)
                {
                    // Return leaves edit mode and starts a new drawing.
                    DisposePrepEdit();
                    InitializePrepLineDraw();
                    return true;
                }

            }
            else if (key == fmInterfaceBase.Interaction.Base.Keys.Back)
            {
                if (mPreplineDrawControl != null)
                {
                    // Backspace removes the last drawn point; a false result resets the counter to
                    // zero, so clicks and Escape behave as for an empty drawing again.
                    if (mPreplineDrawControl.RemoveLastPoint() == false)
                    {
                        mCurrentPointCount = 0;
                    }
                    return true;
                }
            }
            else if (key == fmInterfaceBase.Interaction.Base.Keys.Subtract)
            {
                if (mPreplineDrawControl != null)
                {
                    // Add and Subtract both call the same Switch on the draw control, and its
                    // result tells whether the key was consumed.
                    return mPreplineDrawControl.Switch();                   
                }
            }
            else if (key == fmInterfaceBase.Interaction.Base.Keys.Add)
            {
                if (mPreplineDrawControl != null)
                {
                    return mPreplineDrawControl.Switch();                    
                }
            }
            else if (key == fmInterfaceBase.Interaction.Base.Keys.ControlKey && mPreplineDrawControl != null)
            {
                // Same Ctrl handling as in KeyDown; the shared null check on mKeyUpHandler keeps
                // the two paths from pushing a second handler.
                mPreplineDrawControl.Interrupt(true);
                if (mKeyUpHandler == null)
                {
                    mKeyUpHandler = new fmInterfaceBase.Interaction.Events.KeyEventHandler(KeyUp);
                    mCc.NavigationStack.PushKeyUpHandler(mKeyUpHandler);
                }
            }

            return base.KeyStroke(key, modifiers);
        }

        #endregion // Key Handling

        /// <summary>
        /// Pushed as the double-click handler after a prep line is selected; on a left double click
        /// it pops itself and starts the MovePrepLine command through the command handler, while
        /// other buttons leave it in place.
        /// </summary>
        public void MouseDblClick(object sender, fmInterfaceBase.Interaction.Events.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == fmInterfaceBase.Interaction.Events.MouseButton.Left)
            {
                if (mMouseDblClickHandler != null)
                    mCc.NavigationStack.PopMouseDoubleClickHandler();
                mMouseDblClickHandler = null;

                //  Call command which is used to edit currently set prepline
                if(fmInterfaceBase.Commands.CommandHandler.GetInstance() != null)
                    fmInterfaceBase.Commands.CommandHandler.GetInstance().CommandExe(new fmHyperDent.Commands.MovePrepLine());
            }
        }

        #region Dispose
        /// <summary>
        /// Destructor.
        /// </summary>
        ~FindPrepLine_Manual()
        {
            // Do not refactor. The following must happen in this order.
            Dispose(false);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        public void Dispose()
        {
            // Do not refactor. The following must happen in this order.
            Dispose(true);
            // Suppressing finalization after an explicit Dispose keeps the finalizer from calling
            // Dispose(false) later.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Set by the first Dispose call so repeated calls, explicit or from the finalizer, return
        /// immediately.
        /// </summary>
        private bool mHasBeenDisposed = false;
        /// <summary>
        /// Disposes class.
        /// </summary>
        /// <param name="disposing">False - this dispose was called from an destructor.</param>
        protected override void Dispose(bool disposing)
        {
            if (mHasBeenDisposed)
                return;

            // Controls are disposed only on explicit disposal; from the finalizer they are not
            // touched.
            if (disposing)
            {
                if (mPreplineDrawControl != null)
                {
                    mPreplineDrawControl.Dispose();
                    mPreplineDrawControl = null;
                }
                if (mPrepEditControl != null)
                {
                    mPrepEditControl.Dispose();
                    mPrepEditControl = null;
                }
            }

            mHasBeenDisposed = true;

            // The base Dispose runs once, after this class's controls are released.
            base.Dispose(disposing);
        }
        #endregion // Dispose

    }
}
