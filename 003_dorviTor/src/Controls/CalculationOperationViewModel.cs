/*
 * Holds the state of a calculation-operation control for data binding and wraps three relay
 * commands around it. OnLoaded subscribes to the shared command handler and wizard-step manager,
 * so the new-project and exit commands re-check their availability whenever a command starts or
 * ends or the wizard step changes. OnClosing must detach those handlers, or the singletons keep
 * this instance alive. SetActivation sets the end state, which enables CloseCommand and chooses
 * the workflow panel. CloseCommand raises CloseCalculationOperation for the owning view.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Sylenix.Dental;
using System.Windows.Threading;
using fmInterfaceBase.Commands;
using bridaLia.Commands;
using fmWPFBase.Commands;
using System.Collections.Generic;
using fmHyperDentExpress.Companion;
using dorviTor.Commands;

namespace dorviTor.Controls
{
    public sealed class CalculationOperationViewModel : INotifyPropertyChanged
    {
        public CalculationOperationViewModel()
        {
            NewProjectCommand = new RelayCommand(Execute_NewProject, CanExecute_NewProject);
            ExitAppCommand = new RelayCommand(Execute_ExitApp, CanExecute_ExitApp);
            CloseCommand = new RelayCommand(Execute_Close, CanExecute_Close);
        }

        public void OnLoaded()
        {
            // Re-announces the current value, so bindings attached after SetCalculationStarted ran
            // still receive it.
            NotifyPropertyChanged(nameof(IsCalculationStarted));

            // Calling OnLoaded twice without OnClosing in between would attach each handler twice
            // and run every refresh twice.
            CommandHandler.GetInstance().CommandRunningEvent += OnCommandRunning;
            WizardStepManager.Instance.WizardStepChangedEvent += OnWizardStepChanged;
        }

        public void OnClosing()
        {
            CommandHandler.GetInstance().CommandRunningEvent -= OnCommandRunning;
            WizardStepManager.Instance.WizardStepChangedEvent -= OnWizardStepChanged;
        }

        private void OnCommandRunning(Command command)
        {
            if (command == null)
            {
                return;
            }

            // Each running command is tracked only until it ends, because OnCommandEnded removes
            // itself from that command.
            command.CommandEnded += OnCommandEnded;

            // Both CanExecute methods read the global command context, which can change while a
            // command runs, so the UI must query them again.
            NewProjectCommand?.RaiseCanExecuteChanged();
            ExitAppCommand?.RaiseCanExecuteChanged();
        }
        private void OnCommandEnded(Command command)
        {
            if (command == null)
            {
                return;
            }

            command.CommandEnded -= OnCommandEnded;

            NewProjectCommand?.RaiseCanExecuteChanged();
            ExitAppCommand?.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// The step details are ignored, and any step change only refreshes command availability.
        /// </summary>
        private void OnWizardStepChanged(WizardStep currentStep,
       List<WizardStep> prevSteps, List<WizardStep> nextSteps)
        {
            NewProjectCommand?.RaiseCanExecuteChanged();
            ExitAppCommand?.RaiseCanExecuteChanged();
        }

        public void SetActivation(bool isProcessActive, CalculationSuccess calcSuccess)
        {
            // Example: isProcessActive false with WithoutError sets both flags true. Ended with
            // any other result gives true and false. An active process clears both flags, whatever
            // calcSuccess is.
            IsCalculationEnded = !isProcessActive;
            IsCalculationEndedWithoutError = !isProcessActive && calcSuccess == CalculationSuccess.WithoutError ? true : false;
        }
        public void SetCalculationStarted()
        { 
            IsCalculationStarted = true; 
        }


        public bool IsCalculationStarted
        {
            get
            {
                return mIsCalculationStarted;
            }
            set
            {
                if (mIsCalculationStarted != value)
                {
                    mIsCalculationStarted = value;

                    NotifyPropertyChanged();
                }
            }
        }
        public bool IsCalculationEnded
        {
            get
            {
                return mIsCalculationEnded;
            }
            set
            {
                if (mIsCalculationEnded != value)
                {
                    mIsCalculationEnded = value;

                    NotifyPropertyChanged();
                    // The derived visibility properties have no fields of their own, so every
                    // setter that feeds them must announce them itself.
                    NotifyPropertyChanged(nameof(IsSmallWorkflowShown));
                    NotifyPropertyChanged(nameof(IsBigWorkflowShown));

                    // CanExecute_Close returns this flag, so the close button becomes available or
                    // unavailable here.
                    CloseCommand?.RaiseCanExecuteChanged();
                }
            }
        }
        public bool IsCalculationEndedWithoutError
        {
            get
            {
                return mIsCalculationEndedWithoutError;
            }
            set
            {
                if (mIsCalculationEndedWithoutError != value)
                {
                    mIsCalculationEndedWithoutError = value;

                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(IsSmallWorkflowShown));
                    NotifyPropertyChanged(nameof(IsBigWorkflowShown));
                }
            }
        }
        /// <summary>
        /// Example: ended without error with messages collapsed gives small true and big false.
        /// Expanding them swaps the two values. Any error or a running calculation makes both
        /// false.
        /// </summary>
        public bool IsSmallWorkflowShown
        {
            get
            {
                return IsCalculationEndedWithoutError && !IsCalcMessagesExpanded;
            }
        }
        public bool IsBigWorkflowShown
        {
            get
            {
                return IsCalculationEndedWithoutError && IsCalcMessagesExpanded;
            }
        }
        public bool IsCalcMessagesExpanded
        {
            get
            {
                return mIsCalcMessagesExpanded;
            }
            set
            {
                if (mIsCalcMessagesExpanded != value)
                {
                    mIsCalcMessagesExpanded = value;

                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(IsSmallWorkflowShown));
                    NotifyPropertyChanged(nameof(IsBigWorkflowShown));
                }
            }
        }


        public RelayCommand NewProjectCommand { get; set; }
        public void Execute_NewProject()
        {
            // The `is true` test treats a missing handler (null) and a failed command the same
            // way, so the operation closes only after a successful new-project command.
            var success = CommandHandler.GetInstance()?.CommandExe(new NewProjectWelcome());
            if(success is true)
            {
                CloseCommand?.Execute(null);
            }
        }
        public bool CanExecute_NewProject()
        {
            // Availability comes from a command entry for the command type, checked against the
            // application's current command context.
            var dt = new CommandEntry(typeof(NewProjectWelcome));
            return dt.CanBeExecuted(((fmWPFApp.Globals)Globals.GetInstance()).GetCommandContext());
        }

        public RelayCommand ExitAppCommand { get; set; }
        public void Execute_ExitApp()
        {
            CommandHandler.GetInstance()?.CommandExe(new CloseApp());
        }
        public bool CanExecute_ExitApp()
        {
            // Uses the same availability check as CanExecute_NewProject, applied to the
            // application-close command.
            var dt = new CommandEntry(typeof(CloseApp));
            return dt.CanBeExecuted(((fmWPFApp.Globals)Globals.GetInstance()).GetCommandContext());
        }

        public RelayCommand CloseCommand { get; set; }

        public void Execute_Close()
        {
            // Does nothing when no view has subscribed to close the operation.
            CloseCalculationOperation?.Invoke();
        }
        public bool CanExecute_Close()
        {
            return IsCalculationEnded;
        }
        public delegate void CloseCalculationOperationHandler();
        public event CloseCalculationOperationHandler CloseCalculationOperation;
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the calling property's name, and the guard drops calls
            // where it is empty.
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// All four flags start false until OnLoaded, SetCalculationStarted, SetActivation or the
        /// view changes them.
        /// </summary>
        private bool mIsCalculationStarted;

        private bool mIsCalculationEnded;

        private bool mIsCalculationEndedWithoutError;

        private bool mIsCalcMessagesExpanded;
    }
}
