/*
 * Shows the progress of the calculation run by the shared CalculationHandler.Instance: a progress
 * bar, a status line, a percent line, a list of messages and stop, pause and resume buttons. The
 * constructor binds the buttons to application commands and subscribes to the handler's events.
 * Those handlers recolour the bar, rewrite the status and percent text and append or replace
 * messages. After status changes they call CheckButtonVisibility, which works out the buttons and
 * toolbar column widths again from the handler's current state. Destroy removes the subscriptions
 * made in the constructor. A static event reports to outside listeners whether the message list is
 * expanded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sylenix.Dental;
using Sylenix.Utils;
using bridaLia.AppLogic;
using bridaLia.Commands;
using fmInterfaceBase.Commands;
using fmWPFApp.Commands;
using fmWPFBase.Controls.UserControls;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;
using ListBox = System.Windows.Controls.ListBox;

namespace bridaLia.Controls
{
    /// <summary>
    /// Interaction logic for CalculationControl.xaml
    /// </summary>
    public partial class CalculationControl : System.Windows.Controls.UserControl, IDestroyable
    {
        #region Declarations

        /// <summary>
        /// Escaped colons make TimeSpan formatting print hours, minutes and seconds as literal
        /// "hh:mm:ss".
        /// </summary>
        public const string TimeSpanFormat = "hh\\:mm\\:ss";

        #endregion

        #region Constructor

        /// <summary>
        /// InitializeComponent must run first because it creates the buttons and text elements used
        /// by the following lines. DataContext is the control itself, so the XAML bindings resolve
        /// against its own properties.
        /// </summary>
        public CalculationControl()
        {
            InitializeComponent();

            SetButtonCommand(this.stopButton, "StopCalculation");
            SetButtonCommand(this.pauseButton, "PauseCalculation");
            SetButtonCommand(this.resumeButton, "ResumeCalculation");

            DataContext = this;

            // OnLoadedFirst is added before OnLoaded and removes itself, so buttons are checked
            // only on the first load. Later updates come from visibility changes and handler
            // events.
            this.Loaded += this.OnLoadedFirst;
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;

            // These subscriptions last until Destroy is called.
            ConnectToEvents();
        }

        /// <summary>
        /// The button runs the command of that name and shows its label.
        /// </summary>
        private static void SetButtonCommand(CommandButton button, string commandName)
        {
            // When no entry exists for the name, the label falls back to the raw command name.
            CommandEntry entry = CommandEntryBuilder.Instance.FindCommandEntry(commandName);
            button.CommandName = commandName;
            button.Command = WPFCommandUtil.GetAppCommand(entry);
            button.Label = entry?.GetLabel(Globals.GetInstance()?.GetCommandContext())?.GetString() ?? commandName;
        }

        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            this.Loaded -= this.OnLoadedFirst;
            this.CheckButtonVisibility();
        }

        #endregion

        #region Event handlers window

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            CalcMessagesExpanded?.Invoke(this, this.IsCalcMessagesExpanded);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            CalcMessagesExpanded?.Invoke(this, false);
        }

        #endregion

        #region Event handlers calculation

        /// <summary>
        /// When the handler instance is null at construction, no calculation events are ever
        /// received. Only the visibility and requery hooks are attached.
        /// </summary>
        private void ConnectToEvents()
        {
            CalculationHandler handler = CalculationHandler.Instance;
            if (handler != null)
            {
                handler.CalculationProgressChangedEvent += this.CalculationProgressChangedEvent;
                handler.CalculationsEndedEvent += this.CalculationsEndedEvent;
                handler.CalculationStatusChangedEvent += this.CalculationStatusChangedEvent;
                handler.CalculationMessageOutEvent += this.CalculationMessageOutEvent;
                handler.CloseAdministrationEvent += this.CloseAdministrationEvent;
                handler.ResetCalculationInformationEvent += this.ResetCalculationInformationEvent;
                handler.SetAdministrationClosableEvent += this.SetAdministrationClosableEvent;
            }

            this.IsVisibleChanged += OnIsVisibleChanged;
            CommandManager.RequerySuggested += this.OnCommandManagerRequerySuggested;
        }

        /// <summary>
        /// Removes exactly the subscriptions added by ConnectToEvents. It is called only from
        /// Destroy.
        /// </summary>
        private void DisconnectFromEvents()
        {
            CalculationHandler handler = CalculationHandler.Instance;
            if (handler != null)
            {
                handler.CalculationProgressChangedEvent -= this.CalculationProgressChangedEvent;
                handler.CalculationsEndedEvent -= this.CalculationsEndedEvent;
                handler.CalculationStatusChangedEvent -= this.CalculationStatusChangedEvent;
                handler.CalculationMessageOutEvent -= this.CalculationMessageOutEvent;
                handler.CloseAdministrationEvent -= this.CloseAdministrationEvent;
                handler.ResetCalculationInformationEvent -= this.ResetCalculationInformationEvent;
                handler.SetAdministrationClosableEvent -= this.SetAdministrationClosableEvent;
            }

            this.IsVisibleChanged -= OnIsVisibleChanged;
            CommandManager.RequerySuggested -= this.OnCommandManagerRequerySuggested;
        }

        /// <summary>
        /// Requerying refreshes the CanExecute state of the bound stop, pause and resume commands
        /// before their visibility is recomputed.
        /// </summary>
        private void CalculationsEndedEvent(Sylenix.Dental.ModelCalculator calculator)
        {
            CommandManager.InvalidateRequerySuggested();
            this.CheckButtonVisibility();
        }

        /// <summary>
        /// Without a calculator nothing is updated, not even the buttons. The bar colour is set
        /// first for every status. Only Running and Ended also touch the text colours. Ended also
        /// writes the final status text.
        /// </summary>
        private void CalculationStatusChangedEvent(Sylenix.Dental.CalculationStatus calcStatus)
        {
            CalculationHandler handler = CalculationHandler.Instance;

            if (handler == null || handler.Calculator == null) return;

            this.HandleProgressBarStatus(calcStatus, handler.Calculator.Success);

            switch (calcStatus)
            {
                case Sylenix.Dental.CalculationStatus.Running:
                {
                    if (this.CalcProgressBar != null)
                    {
                        this.CalcProgressBar.Value = 0.0;
                    }

                    if (this.CalcProgressMessage != null)
                    {
                        // FindResource throws when the key is missing, unlike the TryFindResource
                        // calls used for the bar.
                        this.CalcProgressMessage.Foreground = this.FindResource("ThemeForegroundBrush") as System.Windows.Media.Brush;
                    }

                    if (this.CalcProgressPercent != null)
                    {
                        this.CalcProgressPercent.Foreground = this.FindResource("ThemeForegroundBrush") as System.Windows.Media.Brush;
                    }
                    break;
                }

                case Sylenix.Dental.CalculationStatus.Ended:
                {
                    if (this.CalcProgressMessage != null)
                    {
                        this.CalcProgressMessage.Foreground = this.FindResource("ThemeLightForegroundBrush") as System.Windows.Media.Brush;
                    }

                    if (this.CalcProgressPercent != null)
                    {
                        this.CalcProgressPercent.Foreground = this.FindResource("ThemeLightForegroundBrush") as System.Windows.Media.Brush;
                    }

                    string statusMessage = string.Empty;

                    // Any success value other than the three listed leaves the status text empty.
                    switch (handler.Calculator.Success)
                    {
                        case CalculationSuccess.Success: statusMessage = MultiLanguageUtil.TranslateStringID("Form_Output_CalcToolPaths_Status_Done", "Done"); break;
                        case CalculationSuccess.Error: statusMessage = MultiLanguageUtil.TranslateStringID("Form_Output_CalcToolPaths_Status_EndedError", "Ended with an error"); break;
                        case CalculationSuccess.SuccessMixed:
                            // Counts the selected non-null parts with and without toolpaths. Null
                            // parts are skipped and not counted in the total. For example, five
                            // selected parts with three that have toolpaths, one without and one
                            // null give "3 of 4 objects were successfully calculated".
                            int noToolpathsParts = 0;
                            int toolpathsParts = 0;
                            if (handler.SelectedParts != null)
                            {
                                foreach (NestedPart part in handler.SelectedParts)
                                {
                                    if (part != null)
                                    {
                                        if (part.GetToolPathsExist())
                                            toolpathsParts++;
                                        else
                                            noToolpathsParts++;
                                    }
                                }
                            }

                            LocString mixedMessage = new LocString("Form_Output_CalcToolPaths_Status_SuccessMixed", "[p1] of [p2] objects were successfully calculated");
                            mixedMessage.InsertParameter("p1", toolpathsParts);
                            mixedMessage.InsertParameter("p2", toolpathsParts + noToolpathsParts);
                            statusMessage = mixedMessage.GetString();
                        break;
                    }

                    // Reusing the progress handler writes the status text and "100 %". If the user
                    // cancelled, the cancelled notice replaces the status text.
                    CalculationProgressChangedEvent(statusMessage, 100);

                    // Scrolls to the newest message so the last output of the run is visible.
                    if (this.CalcMessages.Items != null && this.CalcMessages.Items.Count > 0)
                        this.CalcMessages.ScrollIntoView(this.CalcMessages.Items[this.CalcMessages.Items.Count - 1]);
                    break;
                }
            }
            // Runs for every status, so a Suspended status also swaps the pause button for resume.
            CommandManager.InvalidateRequerySuggested();
            this.CheckButtonVisibility();
        }

        /// <summary>
        /// Each of the three target elements that is missing sets the incomplete flag. In that case
        /// the whole update is run again on the next LayoutUpdated with the same arguments. The
        /// retry rewrites any parts that were already set and schedules another retry if elements
        /// are still missing.
        /// </summary>
        private void CalculationProgressChangedEvent(string message, int percentCompleted)
        {
            bool incompleteConstruction = false;

            if (this.CalcProgressBar != null)
                this.CalcProgressBar.Value = percentCompleted;
            else
                incompleteConstruction = true;

            if (this.CalcProgressMessage != null)
            {
                // While the user has cancelled, the incoming text is replaced by the cancelled
                // notice.
                if (CalculationHandler.Instance.IsUserCancelled)
                {
                    this.CalcProgressMessage.Text = MultiLanguageUtil.TranslateStringID("Form_Output_CalcToolPaths_CalcCancelled", "Calculation cancelled");
                }
                else
                {
                    this.CalcProgressMessage.Text = message;
                }
            }

            else
                incompleteConstruction = true;

            if (this.CalcProgressPercent != null)
            {
                // For example, 42 gives "42 %" with the translated percent sign.
                StringBuilder percentText = new StringBuilder();
                percentText.Append(percentCompleted.ToString());
                percentText.Append(" ");
                percentText.Append(MultiLanguageUtil.TranslateStringID("Math_Percentage_Sign", "%"));
                this.CalcProgressPercent.Text = percentText.ToString();
            }
                
            else
                incompleteConstruction = true;

            if (incompleteConstruction)
            {
                // The variable is declared null first so the lambda can refer to itself and
                // unsubscribe. Each registration then handles exactly one LayoutUpdated.
                EventHandler layoutUpdatedHandler = null;
                layoutUpdatedHandler = (ds, de) =>
                    {
                        this.LayoutUpdated -= layoutUpdatedHandler;
                        this.CalculationProgressChangedEvent(message, percentCompleted);
                   };
                this.LayoutUpdated += layoutUpdatedHandler;
            }
        }        

        /// <summary>
        /// Messages are stored directly in the ListBox's Items collection. With overwriteLast the
        /// newest entry is replaced, for example a line being updated in place. On an empty list
        /// the message is appended instead.
        /// </summary>
        private void CalculationMessageOutEvent(string msg, bool overwriteLast, bool serious)
        {
            if (this.CalcMessages != null)
            {
                if (overwriteLast && this.CalcMessages.Items != null && this.CalcMessages.Items.Count > 0)
                    this.CalcMessages.Items[this.CalcMessages.Items.Count - 1] = new CalcMessage(msg, serious);
                else
                    this.CalcMessages.Items.Add(new CalcMessage(msg, serious));
                if (this.CalcMessages.Items != null && this.CalcMessages.Items.Count > 0)
                    this.CalcMessages.ScrollIntoView(this.CalcMessages.Items[this.CalcMessages.Items.Count - 1]);
            }
        }

        /// <summary>
        /// Clears the bar value, the text colours and all messages. The status text, the percent
        /// text and the bar colour stay as they were.
        /// </summary>
        private void ResetCalculationInformationEvent()
        {
            if (this.CalcProgressBar != null)
                this.CalcProgressBar.Value = 0.0;

            if (this.CalcProgressMessage != null)
                this.CalcProgressMessage.Foreground = this.FindResource("ThemeForegroundBrush") as System.Windows.Media.Brush;

            if (this.CalcProgressPercent != null)
                this.CalcProgressPercent.Foreground = this.FindResource("ThemeForegroundBrush") as System.Windows.Media.Brush;

            if (this.CalcMessages != null)
                this.CalcMessages.Items.Clear();

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The flag is not stored here. Commands are only requeried so that bound command
        /// availability can change.
        /// </summary>
        private void SetAdministrationClosableEvent(bool closable)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Subscribed but takes no action.
        /// </summary>
        private void CloseAdministrationEvent()
        {
        }

        #endregion

        #region Event Handlers UI

        /// <summary>
        /// Raised on load with the current state, on unload with false and on every property
        /// change. The sender tells listeners which control the state belongs to.
        /// </summary>
        public delegate void CalcMessagesExpandedHandler(object sender, bool isExpanded);
        /// <summary>
        /// The event is static, so subscribers receive the state of every instance through this one
        /// event.
        /// </summary>
        public static event CalcMessagesExpandedHandler CalcMessagesExpanded;

        #region IsCalcMessagesExpanded Dependency Property

        /// <summary>
        /// Defaults to false. Because of Inherits, the value flows down to descendant elements that
        /// read this property. Every change raises CalcMessagesExpanded through the callback.
        /// </summary>
        public static readonly DependencyProperty IsCalcMessagesExpandedProperty = DependencyProperty.Register("IsCalcMessagesExpanded",
            typeof(bool),
            typeof(CalculationControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, OnIsCalcMessagesExpandedChanged)
        );

        public bool IsCalcMessagesExpanded
        {
            get { return (bool)GetValue(IsCalcMessagesExpandedProperty); }
            set { SetValue(IsCalcMessagesExpandedProperty, value); }
        }

        /// <summary>Whether the stop/pause/resume buttons are shown.</summary>
        public bool IsNavigationShown
        {
            // CheckButtonVisibility also writes this grid's visibility, so a value set here lasts
            // only until its next run.
            get { return calculationToolbarGrid.Visibility == Visibility.Visible; }
            set { calculationToolbarGrid.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public void SetExpanderLabel(string label)
        {
            headerText.Text = label;
        }

        private static void OnIsCalcMessagesExpandedChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs eventArgs)
        {
            // The callback is registered only on this type, so the cast holds.
            CalculationControl control = (CalculationControl)depObj;
            CalcMessagesExpanded?.Invoke(control, (bool)eventArgs.NewValue);
        }
        #endregion

        /// <summary>
        /// Running, Error and Starting use the application-level brush from Globals. Suspended and
        /// Ended look up brushes from this element's resources. Any exception while colouring is
        /// caught and ignored, so the caller's status handling continues.
        /// </summary>
        private void HandleProgressBarStatus(Sylenix.Dental.CalculationStatus calcStatus, Sylenix.Dental.CalculationSuccess calcSuccess)
        {
            if (this.CalcProgressBar == null)
                return;
            try
            {
                switch (calcStatus)
                {
                    case Sylenix.Dental.CalculationStatus.Running:
                    {
                        this.CalcProgressBar.Foreground = Globals.GetInstance().GetResource("ProgressBarForegroundBrush") as System.Windows.Media.Brush;
                        this.CalcProgressBar.Value = 0.0;
                        break;
                    }

                    case Sylenix.Dental.CalculationStatus.Error:
                    {
                        this.CalcProgressBar.Foreground = Globals.GetInstance().GetResource("ProgressBarForegroundBrush") as System.Windows.Media.Brush;
                        break;
                    }

                    case Sylenix.Dental.CalculationStatus.Suspended:
                    {
                            this.CalcProgressBar.Foreground = TryFindResource("ProgressBarSuspendedBrush") as System.Windows.Media.Brush;
                       break;
                    }

                    case Sylenix.Dental.CalculationStatus.Starting:
                    {
                            this.CalcProgressBar.Foreground = Globals.GetInstance().GetResource("ProgressBarForegroundBrush") as System.Windows.Media.Brush;
                        break;
                    }

                    case Sylenix.Dental.CalculationStatus.Ended:
                    {
                        // A user cancel takes precedence over the result. Every result other than
                        // Success, including SuccessMixed and Error, gets the error brush. The bar
                        // is then filled to 100.
                        if (CalculationHandler.Instance.IsUserCancelled)
                            this.CalcProgressBar.Foreground = TryFindResource("ProgressBarBorderBrush") as System.Windows.Media.Brush;
                        else if (calcSuccess == CalculationSuccess.Success)
                            this.CalcProgressBar.Foreground = TryFindResource("ProgressBarEndedSuccessBrush") as System.Windows.Media.Brush;
                        else
                                this.CalcProgressBar.Foreground = TryFindResource("ProgressBarEndedErrorBrush") as System.Windows.Media.Brush;

                        this.CalcProgressBar.Value = 100.0;
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible recomputes the buttons.
            if (e.NewValue != null && (bool)e.NewValue)
            {
                this.CheckButtonVisibility();
            }
        }

        /// <summary>
        /// The buttons show while the calculator or the machine connection is running. Resume
        /// replaces pause when the handler status is Suspended. The toolbar grid needs at least
        /// three columns: column 0 holds stop, column 1 pause and column 2 resume. The resume block
        /// runs last, so its widths win. Running and not suspended gives column 1 Auto and column 2
        /// zero width. Running and suspended gives column 1 zero width and column 2 Auto. Not
        /// running collapses the toolbar, and columns 1 and 2 both get zero width.
        /// </summary>
        private void CheckButtonVisibility()
        {
            bool calculationButtonVisibility = false, calculationResumeButtonVisibility = false;

            CalculationHandler handler = CalculationHandler.Instance;

            if (handler != null && handler.Calculator != null)
            {
                calculationButtonVisibility = handler.Calculator.IsRunning;
                // The machine connection is checked only when the calculator itself is idle.
                if (!calculationButtonVisibility && handler.MachineConnect != null)
                    calculationButtonVisibility = handler.MachineConnect.IsRunning;

                calculationResumeButtonVisibility = handler.CalcStatus == Sylenix.Dental.CalculationStatus.Suspended;
            }

            if (this.calculationToolbarGrid != null)
                this.calculationToolbarGrid.Visibility = calculationButtonVisibility ? Visibility.Visible : Visibility.Collapsed;

            if (this.stopButton != null)
            {
                this.stopButton.Visibility = calculationButtonVisibility ? Visibility.Visible : Visibility.Collapsed;
                if (this.calculationToolbarGrid != null)
                    this.calculationToolbarGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Auto);
            }

            if (this.pauseButton != null)
            {
                // Pause shows only while running and not suspended. Its column collapses otherwise
                // so the hidden button takes no space.
                this.pauseButton.Visibility = calculationButtonVisibility && !calculationResumeButtonVisibility ? Visibility.Visible : Visibility.Collapsed;
                if (this.calculationToolbarGrid != null)
                {
                    if (calculationButtonVisibility && !calculationResumeButtonVisibility)
                    {
                        this.calculationToolbarGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Auto);
                        this.calculationToolbarGrid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);
                    }
                    else
                    {
                        this.calculationToolbarGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                    }
                }
            }

            if (this.resumeButton != null)
            {
                // Resume shows only while running and suspended. Its column collapses otherwise.
                this.resumeButton.Visibility = calculationButtonVisibility && calculationResumeButtonVisibility ? Visibility.Visible : Visibility.Collapsed;
                if (this.calculationToolbarGrid != null)
                {
                    if (calculationButtonVisibility && calculationResumeButtonVisibility)
                    {
                        this.calculationToolbarGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                        this.calculationToolbarGrid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Auto);
                    }
                    else
                    {
                        this.calculationToolbarGrid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribed but takes no action.
        /// </summary>
        private void OnCommandManagerRequerySuggested(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The control is disabled while the command is checked and run. The finally block enables
        /// it again even after the early return or an exception. When CanBeExecuted is false,
        /// nothing runs.
        /// </summary>
        private void OnCalculateToolpathsClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this.IsEnabled = false;
                if (RunCalculateToolpaths.CanBeExecuted(Globals.GetInstance().GetCommandContext()))
                {
                    CommandHandler commandHandler = CommandHandler.GetInstance();
                    if (commandHandler == null)
                    {
                        return;
                    }

                    commandHandler.CommandExe(new RunCalculateToolpaths());
                }
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        #endregion

        #region Copy to clipboard

        /// <summary>
        /// Copies the selected messages, or every message when none are selected, one per line with
        /// no trailing newline. Null items are skipped.
        /// </summary>
        private void OnCopyToClipboardClick(object sender, RoutedEventArgs e)
        {
            if (this.CalcMessages == null)
                return;

            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            if (this.CalcMessages.SelectedItems != null && this.CalcMessages.SelectedItems.Count > 0)
            {
                // Selection order is replaced by list order through sorting the indices. For
                // example, selecting item 3 and then item 1 copies item 1 first.
                List<int> selectedIndices = this.CalcMessages.SelectedItems.Cast<object>().Select(o => this.CalcMessages.Items.IndexOf(o)).ToList();
                selectedIndices.Sort();
                foreach (int index in selectedIndices)
                {
                    object message = this.CalcMessages.Items.GetItemAt(index);
                    if (message != null)
                    {
                        if (stringBuilder.Length > 0)
                            stringBuilder.AppendLine();
                        stringBuilder.Append(message.ToString());
                    }
                }
            }
            else if (this.CalcMessages.Items != null && this.CalcMessages.Items.Count > 0)
            {
                foreach (object message in this.CalcMessages.Items)
                {
                    if (message != null)
                    {
                        if (stringBuilder.Length > 0)
                            stringBuilder.AppendLine();
                        stringBuilder.Append(message.ToString());
                    }
                        
                }
            }

            Clipboard.SetText(stringBuilder.ToString());
        }

        #endregion

        /// <summary>
        /// Detaches the handler subscriptions. Without this the handler events keep referencing the
        /// control, which then keeps reacting to calculations after it is gone.
        /// </summary>
        public void Destroy()
        {
            this.DisconnectFromEvents();
            this.Loaded -= this.OnLoadedFirst;
            this.Loaded -= this.OnLoaded;
            this.Unloaded -= OnUnloaded;
        }
    }
}
