using System;
using System.Collections.Generic;
using System.Linq;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using Sylenix.Dental;
using Sylenix.Utils;
using fmHyperDent.Commands;
using fmInterfaceBase.Components;

namespace bridaLia.Commands
{
    /// <summary>
    /// Simple command is responsible for selection/deselection pontic in Pontic Design Dialog.
    /// </summary>
    public class FindPontic : Command
    {
        /// <summary>
        /// Selection only picks existing pontics. CreatePontic also lets a left click on the part
        /// go on to PerformMouseUp.
        /// </summary>
        public enum FindPonticMode
        {
            None = 0,
            Selection,
            CreatePontic
        }
        private readonly FindPonticMode mFindPonticMode;
        /// <summary>
        /// Holds the selection lock state from before the command ran. PostExecute restores it.
        /// </summary>
        protected bool mSelectionChangesDisabled = false;
        private bool mAllowSelectionChanges;
        private static bool? mIsFeatureDetectionAllowed = null;

        private MouseButtonEventHandler  mMouseDownHandler = null;
        private MouseEventHandler mMouseMoveHandler = null;
        protected KeyEventHandler mKeyDownHandler = null;

        private bool mDoNothingOnMouseUp = false;
        private MouseButtonEventHandler mMouseUpHandler = null;

        public NestedPart Part { get; set; }

        /// <summary>
        /// Started from a toolbar: selects the pontics of the part to prepare or of the selection.
        /// </summary>
        public FindPontic()
            : this(FindPonticMode.Selection, bridaLia.AppLogic.PrepareObjectGlobals.Instance.PartToPrepareOrSelected, false)
        {
        }

        public FindPontic(FindPonticMode findPonticMode, NestedPart part, bool allowSelectionChanges)
        {
            this.mFindPonticMode = findPonticMode;
            Part = part;
            mAllowSelectionChanges = allowSelectionChanges;
            this.mCanBeInterrupted = true;
            this.mShowObjectToolTipInformation = true;
        }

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
            List<Type> validCommands = base.GetValidCommandsInContext(cc);
            // DeletePontic is offered only when the cached featuredetect check passes.
            if (IsFeatureDetectionAllowed)
            {
                validCommands.Add(typeof(DeletePontic));
            }

            return validCommands;
        }

        /// <summary>
        /// Before execution
        /// </summary>
        /// <param name="cc"></param>
        /// <returns></returns>
        public override bool PreExecute(CommandContext cc)
        {
            this.mCc = cc;
            if (this.mCc != null)
            {
                if (this.mCc.NavigationStack != null)
                {
                    this.mMouseDownHandler = this.MouseDown;
                    this.mCc.NavigationStack.PushMouseDownHandler(this.mMouseDownHandler);

                    this.mMouseMoveHandler = this.MouseMove;
                    this.mCc.NavigationStack.PushMouseMoveHandler(this.mMouseMoveHandler);
                }

                // Assumes Selection is not null whenever the context is set.
                this.mSelectionChangesDisabled = this.mCc.Selection.DisableChanges;

                this.mCc.Selection.EnableSelectionChangedEvent = false;
                // The selection is locked while the command runs unless the constructor allowed
                // changes. Select unlocks it briefly for its own changes.
                this.mCc.Selection.DisableChanges = !this.mAllowSelectionChanges;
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
            return true;
        }

        /// <summary>
        /// Handles cleanup after command execution
        /// </summary>
        /// <param name="cc"></param>
        public override void PostExecute(CommandContext cc)
        {
            if (cc != null && cc.Selection != null)
            {
                // Restores the saved lock state, but always turns change events back on rather
                // than restoring their earlier value.
                cc.Selection.DisableChanges = this.mSelectionChangesDisabled;
                cc.Selection.EnableSelectionChangedEvent = true;
            }

            // No key handler is pushed in this class. The pop runs only when a subclass has set
            // mKeyDownHandler and pushed it.
            if (this.mKeyDownHandler != null)
            {
                cc?.NavigationStack?.PopKeyDownHandler();
            }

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
        /// Performs mouse up event handling
        /// </summary>
        /// <param name="x">Position of the mouse up on the screen in pixels</param>
        /// <param name="y">Position of the mouse up on the screen in pixels</param>
        protected virtual void PerformMouseUp(uint x, uint y)
        {
        }

        // EVENT HANDLERS

        /// <summary>
        /// Mouse down event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.SetMouseUpHandler(false);

            if (this.mCc == null)
            {
                return;
            }

            if (e == null
                || e.ChangedButton != MouseButtons.Left)
            {
                this.mCc?.Controller?.MouseDown(sender, e);
                return;
            }

            // Picks with a 4 pixel tolerance. A null position casts to 0.
            object currentObject = this.mCc?.Scene?.PickSelect((uint)e?.Position?.X, (uint)e?.Position?.Y, 4u);
            System.Type type = currentObject?.GetType();
            if (type == typeof(PonticPos))
            {
                this.Select(currentObject);
            }
            else if (type == typeof(NestedPart) && this.mFindPonticMode == FindPonticMode.CreatePontic)
            {
                // In CreatePontic mode a press on the part arms a real mouse-up, which then calls
                // PerformMouseUp.
                this.SetMouseUpHandler(true, false);
            }
            else
            {
                // Any other press selects the part and swallows the mouse-up that follows.
                this.SetMouseUpHandler(true, true);
                this.Select(this.Part);
            }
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
            this.mDoNothingOnMouseUp = doNothing;
            if (this.mCc == null
                || this.mCc.NavigationStack == null)
            {
                return;
            }

            if (set && this.mMouseUpHandler == null)
            {
                this.mMouseUpHandler = this.MouseUp;
                this.mCc.NavigationStack.PushMouseUpHandler(this.mMouseUpHandler);
            }
            else if (!set && this.mMouseUpHandler == this.MouseUp)
            {
                this.mMouseUpHandler = null;
                this.mCc.NavigationStack.PopMouseUpHandler();
            }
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

            this.mCc.Controller?.MouseMoveInfo(sender, e);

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
                if (type == typeof(Sylenix.Dental.NestedPart))
                {
                    this.SetPointOutCursor(true, e);
                    return;
                }
                else if (type == typeof(PonticPos))
                {
                    this.SetPointOutCursor(false, e);
                    return;
                }

                this.SetPointOutCursor(false, e);
            }
        }

        /// <summary>
        /// Mouse up event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.mDoNothingOnMouseUp)
            {
                this.mDoNothingOnMouseUp = false;
                return;
            }

            if (this.mCc == null)
            {
                return;
            }
            if (e == null
                || e.ChangedButton != MouseButtons.Left)
            {
                this.mCc.Controller?.MouseUp(sender, e);
                return;
            }

            this.SetMouseUpHandler(false);
            // The handler is removed before the hook runs, so every PerformMouseUp call belongs to
            // its own press.
            this.PerformMouseUp((uint)e?.Position?.X, (uint)e?.Position?.Y);
        }

        /// <summary>
        /// Sets the pointer finger cursor to/from being shown.
        /// </summary>
        /// <param name="set">true to show, false to hide.</param>
        /// <param name="e">Event message</param>
        private void SetPointOutCursor(bool set, MouseEventArgs e)
        {
            this.SetCursor((set ? fmInterfaceBase.Interaction.Base.Cursors.UpArrow : fmInterfaceBase.Interaction.Base.Cursors.Default), e);
        }

        /// <summary>
        /// Check if the object is selected
        /// </summary>
        /// <param name="objectToTest"></param>
        /// <returns></returns>
        private bool IsSelected(object objectToTest)
        {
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

            // Only the first selected object is compared.
            return (objects[0] == objectToTest);
        }

        /// <summary>
        /// Perform selection
        /// </summary>
        /// <param name="selected"></param>
        protected void Select(object selected)
        {
            if (this.mCc == null
                || this.mCc.Selection == null)
            {
                return;
            }

            if (!this.IsSelected(selected))
            {
                bool temp = this.mCc.Selection.DisableChanges;
                bool enableSelectionChanged = this.mCc.Selection.EnableSelectionChangedEvent;
                try
                {
                    // The lock is lifted only for this Clear and Add, and the saved flags are
                    // restored in finally.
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
