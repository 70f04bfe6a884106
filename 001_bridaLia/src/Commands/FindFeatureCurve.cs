/*
 * Lets the user pick a feature curve of one restoration part by clicking it, or fall back to
 * selecting the part itself. PreExecute pushes mouse-down, mouse-move and key-down handlers onto
 * the navigation stack, and PostExecute pops them again. A left click picks the scene object under
 * the cursor and passes it to Select. Select replaces the selection while temporarily lifting its
 * locks. A mouse-up handler is pushed only after clicks that miss a feature curve, and the next
 * mouse-down or PostExecute removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using fmHyperDent.Commands;
using fmInterfaceBase.Components;

namespace bridaLia.Commands
{
    /// <summary>
    /// Simple command is responsible for selection/deselection of feature curves
    /// of the restoration.
    /// </summary>
    public sealed class FindFeatureCurve : Command
    {
        /// <summary>
        /// Part that is selected on Esc and on any left click that does not hit a feature curve.
        /// </summary>
        private Sylenix.Dental.NestedPart mPart;
        /// <summary>
        /// Static cache shared by all instances; null until IsFeatureDetectionAllowed first queries
        /// it.
        /// </summary>
        private static bool? mIsFeatureDetectionAllowed = null;

        /// <summary>
        /// Each handler field stays null unless its handler was pushed, so PostExecute pops only
        /// what PreExecute or SetMouseUpHandler actually pushed.
        /// </summary>
        private KeyEventHandler mKeyDownHandler = null;
        private MouseButtonEventHandler mMouseDownHandler = null;
        private MouseEventHandler mMouseMoveHandler = null;
        private MouseButtonEventHandler mMouseUpHandler = null;

        /// <summary>
        /// Set by SetMouseUpHandler and consumed once by MouseUp, which then returns without doing
        /// anything.
        /// </summary>
        private bool mDoNothingOnMouseUp = false;

        /// <summary>
        /// Started from a toolbar: works on the part to prepare or of the selection.
        /// </summary>
        public FindFeatureCurve()
            : this(bridaLia.AppLogic.PrepareObjectGlobals.Instance.PartToPrepareOrSelected)
        {
        }

        /// <summary>
        /// Constructor sets part
        /// </summary>
        /// <param name="part"></param>
        public FindFeatureCurve(Sylenix.Dental.NestedPart part)
        {
            // Feature curves are searched on this part; it may be null when started from the
            // toolbar with nothing to prepare or selected.
            mPart = part;
            this.mCanBeInterrupted = true;
            this.mShowObjectToolTipInformation = true;
            if (commandMessage != null)
            {
                this.commandMessage.UserInteractionMessage = string.Empty;
            }
        }

        /// <summary>
        /// The first read stores the result of hyperDENT.cl in the static field, and later reads in
        /// any instance reuse that stored value.
        /// </summary>
        private static bool IsFeatureDetectionAllowed
        {
            get
            {
                if (mIsFeatureDetectionAllowed == null)
                {
                    mIsFeatureDetectionAllowed = Sylenix.Dental.hyperDENT.cl("featuredetect");
                }

                return (mIsFeatureDetectionAllowed == true);
            }
        }

        /// <summary>
        /// Get valid commands in context
        /// </summary>
        /// <param name="cc"></param>
        /// <returns></returns>
        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            // Builds a fresh list without calling the base, so only these three command types are
            // offered while this command is active.
            return new List<Type>
            {
                typeof(DeleteFeatureCurve),
                typeof(fmHyperDent.Commands.MoveFeatureCurve),
                typeof(fmHyperDent.Commands.SetViewToPartSide),
            };
        }

        /// <summary>
        /// Before execution
        /// </summary>
        /// <param name="cc"></param>
        /// <returns></returns>
        public override bool PreExecute(CommandContext cc)
        {
            this.mCc = cc;
            // Without a navigation stack no handler is pushed and the handler fields stay null,
            // yet the command still reports success.
            if (this.mCc != null
                && this.mCc.NavigationStack != null)
            {
                this.mMouseDownHandler = this.MouseDown;
                this.mCc.NavigationStack.PushMouseDownHandler(this.mMouseDownHandler);

                this.mMouseMoveHandler = this.MouseMove;
                this.mCc.NavigationStack.PushMouseMoveHandler(this.mMouseMoveHandler);

                this.mKeyDownHandler = this.KeyDown;
                this.mCc.NavigationStack.PushKeyDownHandler(this.mKeyDownHandler);
            }

            return true;
        }


        /// <summary>
        /// Execution of the command
        /// </summary>
        /// <param name="cc"></param>
        /// <returns></returns>
        public override bool Execute(CommandContext cc)
        {
            // Does nothing and succeeds, because all the work happens in the event handlers pushed
            // by PreExecute.
            return true;
        }


        /// <summary>
        /// Handles cleanup after command execution
        /// </summary>
        /// <param name="cc"></param>
        public override void PostExecute(CommandContext cc)
        {
            if (this.mKeyDownHandler != null)
            {
                // The null checks on cc and its stack let cleanup run even with a missing context.
                cc?.NavigationStack?.PopKeyDownHandler();
            }

            // Removes a mouse-up handler still pushed from the last press, for example when the
            // command ends between press and release.
            this.SetMouseUpHandler(false);

            if (this.mMouseMoveHandler != null)
            {
                cc?.NavigationStack?.PopMouseMoveHandler();
            }

            if (this.mMouseDownHandler != null)
            {
                cc?.NavigationStack?.PopMouseDownHandler();
            }
        }

        /// <summary>
        /// Key down event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeyDown(object sender, KeyEventArgs e)
        {
            // Delete starts DeleteFeatureCurve and Esc reselects the part. Every key, handled here
            // or not, is still forwarded to the controller below.
            switch (e?.Key)
            {
                case Keys.delete:
                    CommandHandler.GetInstance()?.CommandExe(new DeleteFeatureCurve());
                    e.Handled = true;
                    break;
                case Keys.esc:
                    this.Select(this.mPart);
                    e.Handled = true;
                    break;
            }

            mCc?.Controller?.KeyDown(sender, e);
        }


        /// <summary>
        /// Mouse down event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Drops any mouse-up handler left over from the previous press, so at most one is ever
            // on the stack.
            this.SetMouseUpHandler(false);

            if (this.mCc == null)
            {
                return;
            }

            // Any button other than left goes to the controller unchanged.
            if (e == null
                || e.ChangedButton != MouseButtons.Left)
            {
                this.mCc?.Controller?.MouseDown(sender, e);
                return;
            }

            // Uses the same 4u pick argument as MouseMove, so hovering and clicking resolve the
            // same object.
            object currentObject = this.mCc?.Scene?.PickSelect((uint)e?.Position?.X, (uint)e?.Position?.Y, 4u);
            // Exact type comparison, so a subclass of FeatureCurve would not match and would fall
            // through to selecting the part.
            if (currentObject?.GetType() == typeof(Sylenix.Dental.FeatureCurve))
            {
                this.Select(currentObject);
                return;
            }

            // A miss (part, empty space or another object) selects the part. It also arms a
            // mouse-up handler flagged to do nothing, so the release is swallowed once.
            this.SetMouseUpHandler(true, true);
            this.Select(this.mPart);
        }


        /// <summary>
        /// Mouse move event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseMove(object sender, MouseEventArgs e)
        {
            if (this.mCc == null)
            {
                return;
            }

            // Hover information reaches the controller on every move, before and independent of
            // the cursor update.
            this.mCc.Controller?.MouseMoveInfo(sender, e);

            // While the right button is held no picking happens, which leaves the cursor unchanged
            // during right-button drags.
            if (e != null
                && e.RightButton == MouseButtonStates.Off)
            {
                object currentObject = this.mCc.Scene?.PickSelect((uint)e?.Position?.X, (uint)e?.Position?.Y, 4u);
                if (currentObject == null)
                {
                    this.SetPointOutCursor(false, e);
                    return;
                }

                System.Type type = currentObject?.GetType();
                // Only hovering the part shows the up-arrow cursor. A feature curve, another
                // object or empty space all get the default cursor.
                if (type == typeof(Sylenix.Dental.NestedPart))
                {
                    this.SetPointOutCursor(true, e);
                    return;
                }
                else if (type == typeof(Sylenix.Dental.FeatureCurve))
                {
                    this.SetPointOutCursor(false, e);
                    return;
                }

                this.SetPointOutCursor(false, e);
            }
        }

        /// <summary>
        /// Sets the pointer finger cursor to/from being shown.
        /// </summary>
        /// <param name="set">true to show, false to hide.</param>
        /// <param name="e">Event message</param>
        private void SetPointOutCursor(bool set, MouseEventArgs e)
        {
            // Assumes SetCursor comes from the Command base class; e lets it apply the cursor to
            // the event's view.
            this.SetCursor((set ? fmInterfaceBase.Interaction.Base.Cursors.UpArrow : fmInterfaceBase.Interaction.Base.Cursors.Default), e);
        }

        /// <summary>
        /// Sets or removes mouse up handler.
        /// Additionally sets doNothing argument which will decide if the command gets executed on MouseUp, if the
        /// doNothing parameter has been set using this method.
        /// </summary>
        /// <param name="set">true to set, false to remove.</param>
        /// <param name="doNothing">Set to true if this Mouse Up should not execute any command</param>
        private void SetMouseUpHandler(bool set, bool doNothing = false)
        {
            // The flag is stored even when no handler can be pushed, so a later MouseUp still sees
            // the latest value.
            this.mDoNothingOnMouseUp = doNothing;
            if (this.mCc == null
                || this.mCc.NavigationStack == null)
            {
                return;
            }

            // The null checks on mMouseUpHandler keep push and pop paired: repeated set calls push
            // once, and clear calls pop only after a push.
            if (set && this.mMouseUpHandler == null)
            {
                this.mMouseUpHandler = this.MouseUp;
                this.mCc.NavigationStack.PushMouseUpHandler(this.mMouseUpHandler);
            }
            else if (!set && this.mMouseUpHandler != null)
            {
                this.mMouseUpHandler = null;
                this.mCc.NavigationStack.PopMouseUpHandler();
            }
        }

        /// <summary>
        /// Mouse up event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseUp(object sender, MouseButtonEventArgs e)
        {
            // After a swallowed release the handler stays pushed until the next MouseDown or
            // PostExecute removes it.
            if (this.mDoNothingOnMouseUp)
            {
                this.mDoNothingOnMouseUp = false;
                return;
            }

            if (this.mCc == null)
            {
                return;
            }
            // Releases of other buttons pass to the controller and keep this handler in place.
            if (e == null
                || e.ChangedButton != MouseButtons.Left)
            {
                this.mCc.Controller?.MouseUp(sender, e);
                return;
            }

            // A left release that was not flagged to do nothing only removes this handler.
            this.SetMouseUpHandler(false);
        }

        /// <summary>
        /// Check if the object is selected
        /// </summary>
        /// <param name="objectToTest"></param>
        /// <returns></returns>
        private bool IsSelected(object objectToTest)
        {
            // A null context, a missing selection or an empty selection all count as not selected.
            if (this.mCc == null
                || this.mCc.Selection == null
                || this.mCc.Selection.Size == 0)
            {
                return false;
            }

            object[] objects = this.mCc.Selection.GetObjects();
            if (objects == null
                || objects.Length == 0)
            {
                return false;
            }

            // Compares only the first selected object, by reference. With the selection [curveA,
            // part], curveA counts as selected and part does not.
            return (objects[0] == objectToTest);
        }

        /// <summary>
        /// Perform selection
        /// </summary>
        /// <param name="selected"></param>
        private void Select(object selected)
        {
            if (this.mCc == null
                || this.mCc.Selection == null)
            {
                return;
            }

            // Already-selected targets are skipped, so repeated clicks on the same curve do not
            // clear and refill the selection.
            if (!this.IsSelected(selected))
            {
                // Both flags are saved before the lock is lifted, and the finally block restores
                // them even if Clear or Add throws.
                bool temp = this.mCc.Selection.DisableChanges;
                bool enableSelectionChanged = this.mCc.Selection.EnableSelectionChangedEvent;
                try
                {
                    // Changes are allowed and change events are suppressed only for the Clear and
                    // Add pair. Selecting part from [curveA] leaves exactly [part].
                    this.mCc.Selection.DisableChanges = false;
                    this.mCc.Selection.EnableSelectionChangedEvent = false;
                    this.mCc.Selection.Clear();
                    this.mCc.Selection.Add(selected);
                }
                finally
                {
                    this.mCc.Selection.EnableSelectionChangedEvent = true;
                    this.mCc.Selection.DisableChanges = temp;
                    this.mCc.Selection.EnableSelectionChangedEvent = enableSelectionChanged;
                }
            }
        }
    }
}
