using System;
using fmInterfaceBase.Commands;
using System.Collections.Generic;
using Sylenix.Utils;
using InfoBox;



namespace dorviTor.Commands
{
    /// <summary>
    /// Command that shows the process-selection panel on top of the main window and ends when
    /// that panel raises its close event, or at once where there is no such window.
    /// </summary>
    public sealed class EnvProcess : Command
    {
        bridaLia.Controls.EnvironmentProcessControl mEnvironmentControl = null;

        private static LocString mLabel;

        /// <summary>
        /// Initializes a new instance of the <see cref = "EnvProcess" /> class.
        /// </summary>
        public EnvProcess()
        {
            // It may be interrupted, but an interrupt does not cancel it, so the open panel stays
            // in place until it closes itself.
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }

        /// <summary> 
        /// Gets the label of this command. 
        /// </summary> 
        /// <returns>The label.</returns> 
        public static LocString GetLabel(CommandContext cc)
        {
            // The label is built on first request and then shared by every instance, because the
            // field is static.
            if (mLabel == null)
            {
                //Create the labels for this command 
                mLabel = new LocString("LaserSintering_SelectProcess", "Select process");         //name, default value
            }
            return mLabel;
        }

        /// <summary> 
        /// Determines whether this command can be executed within the given context. 
        /// </summary> 
        /// <returns>Returns true if this command can be executed, false otherwise. 
        /// If CanBeExecuted returns false then the allocated slot in the user interface for this command 
        /// is disabled (for example, the accessibility of a belonging menu item or shortcut is disabled).</returns> 
        public static bool CanBeExecuted(CommandContext cc)
        {
            return true;
        }

        /// <summary> 
        /// Determines a list of type objects which all objects must be derived from and which might be available in the given context.  
        /// </summary> 
        /// <param name="cc">Command context containing command related dependencies.</param>
        /// <returns>Returns a list with any command types being compatible with the actual state and command 
        /// context.</returns> 
        public override List<System.Type> GetValidCommandsInContext(CommandContext cc) 
        { 
            return base.GetValidCommandsInContext(cc); 
        }

        /// <summary>
        /// Method called before this command will be executed. The method returns false if
        /// an error occured so that no further commands are being processed.
        /// </summary>
        /// <param name="cc">The command context in use.</param>
        /// <returns>True if the method was successful, otherwise false.</returns>
        public override bool PreExecute(CommandContext cc)
        {
            return base.PreExecute(cc);
        }
              
        /// <summary>
        /// Method called after this command was executed.
        /// </summary>
        /// <param name="cc">The command context in use.</param>
        public override void PostExecute(CommandContext cc)
        {
            // The control is null when Execute found no main window, so there is nothing to close
            // or release in that case.
            if (mEnvironmentControl is null is false)
            {
                // The panel is told it is closing before it is released, and this runs whether or
                // not the close event has already fired.
                mEnvironmentControl.OnClosing();
                mEnvironmentControl.OnRelease();
            }

            base.PostExecute(cc);
        }
        
        /// <summary>
        /// Executes the command. It returns true if the execution was successful, otherwise 
        /// false. In general, commands which were successfully executed are pushed
        /// on the UndoStack and are therewith undoable.
        /// </summary>
        /// <returns>True if the execution was successful, otherwise false.</returns>
        public override bool Execute(CommandContext cc)
        {
            try
            {
                // The cast gives null for any window type other than the compact window, and then
                // nothing is shown and the command ends at once.
                var
                mainApp = Globals.GetInstance().GetMainAppWindow() as dorviTorWindow;

                if (mainApp is null is false)
                {
                    var
                    operationContainer = mainApp.GetOperationContainer();

                    //Enable / Disable object in Operation Container
                    if (operationContainer is null is false)
                        operationContainer.IsEnabled = false;

                    mEnvironmentControl = new bridaLia.Controls.EnvironmentProcessControl();
                    // The handler is attached before the control is shown, so a close raised
                    // during display is not missed.
                    mEnvironmentControl.CloseStepEvent += OnEnvironmentCloseStep;

                    mainApp.ShowTopControl(mEnvironmentControl, true);

                    var
                    operationGrid = mainApp.operationBaseGrid;

                    if (operationGrid is null is false)
                    {
                        // Buttons get half the width of the operation grid; for example, a grid
                        // 800 units wide gives buttons 400 units wide.
                        mEnvironmentControl.ViewModel.ButtonWidth = operationGrid.ActualWidth / 2;
                    }

                    // This empty invoke at ContextIdle blocks until the dispatcher has done its
                    // pending layout and render work, so the panel is drawn before Execute
                    // returns.
                    System.Windows.Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle, null);
                }
                else
                {
                    // No panel is shown, so no close event will come to end the command.
                    FireCommandEnded();
                }

                return true;
            }
            catch (Exception ex)
            {
                LocString caption = new LocString("Msg_Title_Error", "Error");
                CustomMessageBox.ShowMessageBox(ex.Message, caption.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
                // On failure the command is ended here, because no close event will come to end
                // it.
                FireCommandEnded();
                return false;
            }
        }

        /// <summary>
        /// Ends the command when the panel closes; the success flag is not used.
        /// </summary>
        private void OnEnvironmentCloseStep(bool success, bridaLia.Controls.EnvironmentProcessControl control)
        {
            // The handler is detached first so a second close from the same control cannot end the
            // command twice.
            if (control is null is false)
                control.CloseStepEvent -= OnEnvironmentCloseStep;

            var
            app = Globals.GetInstance()?.GetMainAppWindow();

            var
            mainApp = app as dorviTorWindow;

            if (mainApp is null is false)
            {
                // The panel is hidden and the operation container enabled again, undoing what
                // Execute did.
                mainApp.ShowTopControl(control, false);

                var
                operationContainer = mainApp.GetOperationContainer();

                //Enable / Disable object in Operation Container
                if (operationContainer is null is false)
                    operationContainer.IsEnabled = true;
            }

            //Firecommand
            FireCommandEnded();
        }
    }
}
