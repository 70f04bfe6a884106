using System;
using fmInterfaceBase.Commands;
using System.Collections.Generic;
using Sylenix.Utils;
using InfoBox;



namespace dorviTor.Commands
{
    /// <summary>
    /// Command that shows the machine-fixture panel on top of the main window and ends when
    /// that panel raises its close event, or at once where there is no such window.
    /// </summary>
    public sealed class EnvMachineFixture : Command
    {
        bridaLia.Controls.EnvironmentMachineFixtureControl mEnvironmentControl = null;

        private static LocString mLabel;

        /// <summary>
        /// Initializes a new instance of the <see cref = "EnvMachineFixture" /> class.
        /// </summary>
        public EnvMachineFixture()
        {
            // It may be interrupted, but an interrupt does not cancel it, so the panel stays open
            // until it closes itself.
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }

        /// <summary> 
        /// Gets the label of this command. 
        /// </summary> 
        /// <returns>The label.</returns> 
        public static LocString GetLabel(CommandContext cc)
        {
            // The label is created once and then shared by every instance through the static
            // field.
            if (mLabel == null)
            {
                //Create the labels for this command 
                mLabel = new LocString("Form_Dialog_Machining", "Select machining");         //name, default value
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
            // The control is null when Execute found no compact main window, and then there is
            // nothing to close or release.
            if (mEnvironmentControl is null is false)
            {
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
                // The cast gives null for any other window type, and then nothing is shown and the
                // command ends at once.
                var
                mainApp = Globals.GetInstance().GetMainAppWindow() as dorviTorWindow;

                if (mainApp is null is false)
                {
                    var
                    operationContainer = mainApp.GetOperationContainer();

                    //Enable / Disable object in Operation Container
                    if (operationContainer is null is false)
                        operationContainer.IsEnabled = false;

                    mEnvironmentControl = new bridaLia.Controls.EnvironmentMachineFixtureControl();
                    // The handler is attached before the control is shown, so a close raised
                    // during display is not missed.
                    mEnvironmentControl.CloseStepEvent += OnEnvironmentCloseStep;

                    mainApp.ShowTopControl(mEnvironmentControl, true);

                    var
                    operationGrid = mainApp.operationBaseGrid;

                    if (operationGrid is null is false)
                    {
                        // Buttons get half the width of the operation grid; for example, a grid
                        // 600 units wide gives buttons 300 units wide.
                        mEnvironmentControl.ViewModel.ButtonWidth = operationGrid.ActualWidth / 2;

                        var
                        operationAlignment = Globals.GetInstance().OperationAlignment;

                        // The column on the operation's side collapses to zero and the other takes
                        // all remaining space. Any alignment other than Left or Right leaves the
                        // view model's defaults as they are.
                        if (operationAlignment == System.Windows.HorizontalAlignment.Left)
                        {
                            mEnvironmentControl.ViewModel.LeftColumnWidth = new System.Windows.GridLength(0);
                            mEnvironmentControl.ViewModel.RightColumnWidth = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                        }
                        else if (operationAlignment == System.Windows.HorizontalAlignment.Right)
                        {
                            mEnvironmentControl.ViewModel.LeftColumnWidth = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
                            mEnvironmentControl.ViewModel.RightColumnWidth = new System.Windows.GridLength(0);
                        }
                    }

                    // This empty invoke at ContextIdle waits for pending layout and render work,
                    // so the panel is on screen before Execute returns.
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
        private void OnEnvironmentCloseStep(bool success, bridaLia.Controls.EnvironmentMachineFixtureControl control)
        {
            // The handler is detached first so the same control cannot end the command a second
            // time.
            if (control is null is false)
                control.CloseStepEvent -= OnEnvironmentCloseStep;

            var
            app = Globals.GetInstance()?.GetMainAppWindow();

            var
            mainApp = app as dorviTorWindow;

            if (mainApp is null is false)
            {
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
