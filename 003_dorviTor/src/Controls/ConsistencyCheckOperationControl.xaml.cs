/*
 * Shows consistency-check results by reusing CalculationOperationViewModel. The view model is kept
 * in step with the CalculationHandler singleton and with the embedded calculation control's
 * messages expander. The constructor also relabels the expander with a translated "Messages"
 * string and hides navigation. On the first Loaded the control subscribes to the handler's started
 * and status-changed events. A status change reduces the handler's state to an active flag and a
 * success value for the view model. Destroy, which Unload also calls, undoes all of this.
 */
using fmHyperDent;
using Sylenix.Graphics;
using fmHyperDent.AppLogic;
using fmWPFBase.Utilities;
using bridaLia.Controls;
using Sylenix.AppBase;
using Sylenix.Dental;
using System.Windows;
using System.Windows.Controls;
using bridaLia.AppLogic;
using fmWPFBase.Interfaces;

namespace dorviTor.Controls
{
    /// <summary>
    /// Interaction logic for ConsistencyCheckOperationControl.xaml
    /// </summary>
    public sealed partial class ConsistencyCheckOperationControl : UserControl, IDestroyable
    {
        /// <summary>
        /// Prevents a second subscription when WPF raises Loaded again for the same instance.
        /// </summary>
        private bool mInitialized = false;

        public ConsistencyCheckOperationControl()
        {
            InitializeComponent();

            // The view model exists only as DataContext, so ViewModel becomes null if the
            // DataContext is replaced. The ?. calls below allow for that.
            DataContext = new CalculationOperationViewModel();
            // Seeds the expander state, because the expanded event only reports changes after
            // subscription.
            ViewModel.IsCalcMessagesExpanded = calculationControl.IsCalcMessagesExpanded;

            // TranslateStringID gets a string ID and an English fallback text.
            calculationControl.SetExpanderLabel(MultiLanguageUtil.TranslateStringID("General_Messages", "Messages"));
            calculationControl.IsNavigationShown = false;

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

            // Runs on every load, not only the first.
            ViewModel?.OnLoaded();
        }

        public void Unload()
        {
            // Unload and Destroy do the same teardown, so a caller may use either.
            Destroy();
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

                // A calculation already in progress, or a calculation path already set, marks the
                // view model as started immediately. Otherwise the control would wait for a
                // started event that has already happened.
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
            // Defaults apply when there is no handler: the process is inactive and the success
            // value is NotCalculated.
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

                // A running MachineConnect makes the process count as active, just like
                // IsCalculating.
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
        /// Leaving the handler events subscribed would keep this control referenced by the
        /// singleton after it is discarded.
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
