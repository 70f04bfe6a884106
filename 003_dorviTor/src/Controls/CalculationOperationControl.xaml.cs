/*
 * Shows a calculation's progress by keeping a CalculationOperationViewModel in step with the
 * CalculationHandler singleton and with the inner control's messages expander. The constructor
 * creates the view model and hooks the expander event. The first Loaded then subscribes to the
 * handler's started and status-changed events. Each status change works out whether a process is
 * active and what the success state is, and passes both to the view model. Destroy removes every
 * subscription.
 */
using System.Windows;
using System.Windows.Controls;
using bridaLia.AppLogic;
using bridaLia.Controls;
using fmWPFBase.Interfaces;
using Sylenix.Dental;

namespace dorviTor.Controls
{
    /// <summary>
    /// Interaction logic for CalculationOperationControl.xaml
    /// </summary>
    public sealed partial class CalculationOperationControl : UserControl, IDestroyable
    {
        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control is added to the tree
        /// again. Without this flag, each load would add another pair of handler subscriptions.
        /// </summary>
        private bool mInitialized = false;

        public CalculationOperationControl()
        {
            InitializeComponent();

            // The ViewModel property only casts DataContext. If the DataContext is ever replaced,
            // it returns null, which the null-conditional calls below tolerate.
            DataContext = new CalculationOperationViewModel();
            // Copies the expander's current state, because the event subscribed next only reports
            // later changes.
            ViewModel.IsCalcMessagesExpanded = calculationControl.IsCalcMessagesExpanded;

            CalculationControl.CalcMessagesExpanded += OnCalcMessagesExpanded;

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!mInitialized)
            {
                mInitialized = true;
                ConnectToProcessingEvents();
            }

            ViewModel?.OnLoaded();
        }

        #region ViewModel

        public CalculationOperationViewModel ViewModel
        {
            get { return DataContext as CalculationOperationViewModel; }
        }

        #endregion ViewModel

        private void OnCalcMessagesExpanded(object sender, bool isExpanded)
        {
            ViewModel.IsCalcMessagesExpanded = isExpanded;
        }

        /// <summary>
        /// Gets called when calculation messages expander is expanded or collapsed
        /// </summary>
        public void SetIsExpanded(bool isExpanded)
        {
            if (calculationControl != null)
            {
                calculationControl.IsCalcMessagesExpanded = isExpanded;
            }
        }

        #region Handle Processing Events

        private void ConnectToProcessingEvents()
        {
            CalculationHandler lCalcHandler = CalculationHandler.Instance;
            if (lCalcHandler != null)
            {
                lCalcHandler.CalculationStatusChangedEvent += OnCalculationStatusChanged;
                lCalcHandler.CalculationStartedEvent += OnCalculationStarted;

                // A calculation that is already running, or an existing calculation path, means
                // the started event may have fired before this subscription. So the view model is
                // marked as started at once.
                if (lCalcHandler.IsCalculating() || !string.IsNullOrEmpty(lCalcHandler.CalculationPath))
                {
                    ViewModel.SetCalculationStarted();
                }
            }
        }

        private void DisconnectFromProcessingEvents()
        {
            CalculationHandler lCalcHandler = CalculationHandler.Instance;
            if (lCalcHandler != null)
            {
                lCalcHandler.CalculationStatusChangedEvent -= OnCalculationStatusChanged;
                lCalcHandler.CalculationStartedEvent -= OnCalculationStarted;
            }
        }

        private void OnCalculationStatusChanged(CalculationStatus calcStatus)
        {
            CheckActivation();
        }

        private void OnCalculationStarted()
        {
            ViewModel?.SetCalculationStarted();
        }

        private void CheckActivation()
        {
            // With no handler instance, the view model gets false and NotCalculated.
            bool lCalculating = false;
            CalculationSuccess lSuccess = CalculationSuccess.NotCalculated;
            CalculationHandler lCalcHandler = CalculationHandler.Instance;
            if (lCalcHandler != null)
            {
                if (lCalcHandler.IsCalculating())
                {
                    lCalculating = true;
                }

                lSuccess = lCalcHandler.Success;

                // A running MachineConnect also counts as an active process, even when
                // IsCalculating is false.
                if (lCalcHandler.MachineConnect != null && lCalcHandler.MachineConnect.IsRunning)
                {
                    lCalculating = true;
                }
            }
            SetActivation(lCalculating, lSuccess);
        }

        private void SetActivation(bool isProcessActive, CalculationSuccess calcSuccess)
        {
            ViewModel?.SetActivation(isProcessActive, calcSuccess);
        }

        #endregion Handle Processing Events

        #region IDestroyable implementation

        /// <summary>
        /// Loaded is unhooked first so a later load cannot subscribe again. Removing the handler
        /// subscriptions drops the singleton's references to this control.
        /// </summary>
        public void Destroy()
        {
            Loaded -= OnLoaded;
            CalculationControl.CalcMessagesExpanded -= OnCalcMessagesExpanded;
            ViewModel?.OnClosing();
            DisconnectFromProcessingEvents();
        }

        #endregion IDestroyable implementation
    }
}
