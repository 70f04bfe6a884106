/*
 * Shows machine-connection progress on a progress bar and four text blocks, which are found by
 * name in the visual tree each time they are needed. Status and progress events come from the
 * CalculationHandler singleton; the constructor subscribes to them and to the static OpenVPanel
 * command events. OnLoaded resets the named elements and hooks double-click handlers that open the
 * machine's VPanel. Status changes recolour the bar and replace the texts, and progress events
 * write the elapsed and remaining time, a message and a percentage. Destroy must be called to
 * remove the handlers on the singleton and the static events, because those handlers otherwise
 * keep this control referenced.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text;
using fmWPFBase.Utilities;
using fmWPFBase.Controls.UserControls;
using fmWPFBase.Interfaces;
using Sylenix.Dental;
using Sylenix.Utils;
using MachineConnectStatus = Sylenix.Dental.MachineConnect;

namespace bridaLia.Controls.MachineConnect
{
    public partial class MachineProcessControl : UserControl, IDestroyable
    {
        /// <summary>
        /// The escaped colons give two-digit hours, minutes and seconds, so 1 h 5 min 9 s shows as
        /// "01:05:09". The hh specifier covers only the hours component, so days are dropped: 26
        /// hours shows as "02:00:00".
        /// </summary>
        public const String TimeSpanFormat = @"hh\:mm\:ss";

        public MachineProcessControl()
        {
            this.InitializeComponent();

            // The view model holds no state. ViewModel reads it back by casting DataContext, so
            // ViewModel returns null if DataContext is set to another type.
            this.DataContext = new MachineProcessViewModel();

            this.Loaded += OnLoaded;
            // Subscribing here rather than in OnLoaded keeps the handlers live from construction
            // until Destroy calls DisconnectFromEvents.
            this.ConnectToEvents();
        }

        public MachineProcessViewModel ViewModel
        {
            get { return this.DataContext as MachineProcessViewModel; }
        }

        #region Methods handling the events and the general use case
        private void OnLoaded(Object sender, RoutedEventArgs e)
        {
            // Removing the handler makes the reset and the mouse hooks below run only once; a
            // second Loaded event would otherwise attach the mouse handlers twice.
            this.Loaded -= OnLoaded;

            // Each lookup is checked for null, so an element missing from the template is skipped
            // rather than causing an error.
            ProgressBar progressBar = VisualUtil.FindChild<ProgressBar>(this, "MachProgressBar");
            if (progressBar != null)
            {
                progressBar.MouseDoubleClick += machProgressBar_MouseDoubleClick;
                progressBar.ToolTip = MultiLanguageUtil.TranslateStringID("Form_MachConnect_OpenVPanel_DoubleClick", "Double click here to open machine related VPanel.");
                progressBar.Value = 0;
            }

            TextBlock timeRemain = VisualUtil.FindChild<TextBlock>(this, "MachProgressMessage");
            if (timeRemain != null)
            {
                // The variable names do not match the element names; go by the names passed to
                // FindChild. Both text blocks get machTextBlock_MouseDown, which passes only
                // double clicks on, so the text acts like the progress bar.
                timeRemain.MouseDown += machTextBlock_MouseDown;
                timeRemain.Text = String.Empty;
            }

            TextBlock messageRow = VisualUtil.FindChild<TextBlock>(this, "MachProgressPercent");
            if (messageRow != null)
            {
                messageRow.MouseDown += machTextBlock_MouseDown;
                messageRow.Text = String.Empty;
            }

            TextBlock timeLeft = VisualUtil.FindChild<TextBlock>(this, "MachProgressTime");
            if (timeLeft != null)
            {
                // Only the time block gets starting text; the other blocks are cleared until the
                // first status or progress event arrives.
                timeLeft.Text = MultiLanguageUtil.TranslateStringID("Form_Output_CalcToolPaths_Status_Init", "Initialization");
            }

            TextBlock message = VisualUtil.FindChild<TextBlock>(this, "MachProgressFullRow");
            if (message != null)
            {
                message.Text = String.Empty;
            }

            // Sets the VPanel button from the current running state at load time. After that it is
            // refreshed only by status events.
            this.CheckButtonVisibility();
        }

        private void ConnectToEvents()
        {
            // If Instance is null, no calculator events are hooked, but the OpenVPanel command
            // events below still are.
            bridaLia.AppLogic.CalculationHandler calculator = bridaLia.AppLogic.CalculationHandler.Instance;
            if (calculator != null)
            {
                calculator.MachineStatusChanged += this.OnMachineStatusChanged;
                calculator.MachineProgressChanged += this.OnMachineProgressChanged;
            }

            // OpenVPanel is accessed through its type, so these are static events. They hold a
            // reference to this control until DisconnectFromEvents removes the handlers.
            bridaLia.Commands.OpenVPanel.OpenVPanelCanExeEvent += OnOpenVPanelCanExe;
            bridaLia.Commands.OpenVPanel.OpenVPanelEvent += OnOpenVPanelExe;
        }

        private void DisconnectFromEvents()
        {
            // Reads Instance again and removes the same four handlers that ConnectToEvents added.
            bridaLia.AppLogic.CalculationHandler calculator = bridaLia.AppLogic.CalculationHandler.Instance;
            if (calculator != null)
            {
                calculator.MachineStatusChanged -= this.OnMachineStatusChanged;
                calculator.MachineProgressChanged -= this.OnMachineProgressChanged;
            }

            bridaLia.Commands.OpenVPanel.OpenVPanelCanExeEvent -= OnOpenVPanelCanExe;
            bridaLia.Commands.OpenVPanel.OpenVPanelEvent -= OnOpenVPanelExe;
        }

        private void OnMachineStatusChanged(MachineConnectStatus machStatus)
        {
            // Makes WPF ask all commands for CanExecute again, so buttons that depend on the
            // machine state update now instead of on the next user input.
            CommandManager.InvalidateRequerySuggested();
            this.CheckButtonVisibility();

            // Without the progress bar the handler returns before changing any text. After this
            // line, the progressBar null checks inside the switch are always true.
            ProgressBar progressBar = VisualUtil.FindChild<ProgressBar>(this, "MachProgressBar");
            if (progressBar == null)
                return;

            Boolean wasSuccess = true;

            TextBlock timeLeft = VisualUtil.FindChild<TextBlock>(this, "MachProgressTime");
            TextBlock timeRemain = VisualUtil.FindChild<TextBlock>(this, "MachProgressMessage");
            TextBlock messageRow = VisualUtil.FindChild<TextBlock>(this, "MachProgressFullRow");
            TextBlock percentageRow = VisualUtil.FindChild<TextBlock>(this, "MachProgressPercent");

            // An exception thrown by a resource lookup or a translation is caught and ignored,
            // which can leave the display only partly updated.
            try
            {
                // Cancelled, Finished, ServerError and the finished-error path fill the bar to
                // 100, use the light foreground and show an end message. Init, Running and
                // Suspended only recolour and keep the value and texts. Started resets the value
                // to 0.
                switch (machStatus)
                {
                    case MachineConnectStatus.Cancelled:
                        if (progressBar != null)
                        {
                            progressBar.Foreground = this.TryFindResource("ProgressBarEndedErrorBrush") as Brush;
                            this.Foreground = this.TryFindResource("ThemeLightForegroundBrush") as Brush;
                            progressBar.Value = 100;
                        }
                        if (timeLeft != null) { timeLeft.Text = MultiLanguageUtil.TranslateStringID("Form_MachConnect_Status_Cancelled", "Process cancelled"); }
                        if (timeRemain != null) { timeRemain.Text = String.Empty; }
                        if (messageRow != null) { messageRow.Text = String.Empty; }
                        if (percentageRow != null) { percentageRow.Text = String.Empty; }
                        break;
                    case MachineConnectStatus.Finished:
                        if (progressBar != null)
                        {
                            if (wasSuccess)
                                progressBar.Foreground = this.TryFindResource("ProgressBarEndedSuccessBrush") as Brush;
                            else
                                progressBar.Foreground = this.TryFindResource("ProgressBarEndedErrorBrush") as Brush;

                            this.Foreground = this.TryFindResource("ThemeLightForegroundBrush") as Brush;
                            progressBar.Value = 100;
                        }
                        if (timeLeft != null) { timeLeft.Text = MultiLanguageUtil.TranslateStringID("Form_Output_CalcToolPaths_Status_Done", "Done"); }
                        if (timeRemain != null) { timeRemain.Text = String.Empty; }
                        if (messageRow != null) { messageRow.Text = String.Empty; }
                        if (percentageRow != null) { percentageRow.Text = String.Empty; }
                        break;
                    case MachineConnectStatus.Init:
                        if (progressBar != null)
                        {
                            // Init, Running and Started take the normal bar brush from the Globals
                            // resource store. The other cases use TryFindResource on this control.
                            progressBar.Foreground = (Globals.GetInstance().GetResource("ProgressBarForegroundBrush") as Brush);
                        }
                        this.Foreground = this.TryFindResource("ThemeForegroundBrush") as Brush;
                        break;
                    case MachineConnectStatus.Running:
                        if (progressBar != null)
                        {
                            progressBar.Foreground = (Globals.GetInstance().GetResource("ProgressBarForegroundBrush") as Brush);
                        }
                        this.Foreground = this.TryFindResource("ThemeForegroundBrush") as Brush;
                        break;
                    case MachineConnectStatus.Started:
                        if (progressBar != null)
                        {
                            progressBar.Foreground = (Globals.GetInstance().GetResource("ProgressBarForegroundBrush") as Brush);
                            this.Foreground = this.TryFindResource("ThemeForegroundBrush") as Brush;
                            progressBar.Value = 0;
                        }
                        if (timeLeft != null) { timeLeft.Text = MultiLanguageUtil.TranslateStringID("Form_MachConnect_Status_Started", "Process started"); }
                        if (timeRemain != null) { timeRemain.Text = String.Empty; }
                        if (messageRow != null) { messageRow.Text = String.Empty; }
                        if (percentageRow != null) { percentageRow.Text = String.Empty; }
                        break;
                    // Suspended changes only the colours, so the last progress value and texts
                    // stay visible.
                    case MachineConnectStatus.Suspended:
                        if (progressBar != null)
                        {
                            progressBar.Foreground = this.TryFindResource("ProgressBarSuspendedBrush") as Brush;
                        }
                        this.Foreground = this.TryFindResource("ThemeForegroundBrush") as Brush;
                        break;
                    case MachineConnectStatus.Error:
                        if (progressBar != null)
                        {
                            progressBar.Foreground = this.TryFindResource("ProgressBarEndedErrorBrush") as Brush;
                        }
                        this.Foreground = this.TryFindResource("ThemeLightForegroundBrush") as Brush;

                        // Only update the UI if the Calculation IsFinished property is false. If it is
                        // then the error was generated by the HyperDENT application itself and information
                        // about the error is displayed through the ProgressBar / Error Message as part of the
                        // MachineConnect class
                        // ==========================================================================================
                        bridaLia.AppLogic.CalculationHandler calculator = bridaLia.AppLogic.CalculationHandler.Instance;
                        // If the handler or its MachineConnect is null, the else branch runs and
                        // the process is shown as ended. With IsFinished false, the bar keeps its
                        // value and shows "An error occurred on machine". With IsFinished true, it
                        // fills to 100 and shows "Ended with an error".
                        if (calculator != null && calculator.MachineConnect != null && calculator.MachineConnect.IsFinished == false)
                        {
                            if (timeLeft != null) { timeLeft.Text = MultiLanguageUtil.TranslateStringID("Form_MachConnect_Status_ErrorOcc", "An error occurred on machine"); }
                            if (timeRemain != null) { timeRemain.Text = String.Empty; }
                            if (messageRow != null) { messageRow.Text = String.Empty; }
                            if (percentageRow != null) { percentageRow.Text = String.Empty; }
                        }
                        else
                        {
                            if (progressBar != null) { progressBar.Value = 100; }
                            if (timeLeft != null) { timeLeft.Text = MultiLanguageUtil.TranslateStringID("Form_Output_CalcToolPaths_Status_EndedError", "Ended with an error"); }
                            if (timeRemain != null) { timeRemain.Text = String.Empty; }
                            if (messageRow != null) { messageRow.Text = String.Empty; }
                            if (percentageRow != null) { percentageRow.Text = String.Empty; }
                        }
                        break;
                    case MachineConnectStatus.ServerError:
                        if (progressBar != null)
                        {
                            progressBar.Foreground = this.TryFindResource("ProgressBarEndedErrorBrush") as Brush;
                            this.Foreground = this.TryFindResource("ThemeLightForegroundBrush") as Brush;
                            progressBar.Value = 100;
                        }
                        if (timeLeft != null) { timeLeft.Text = MultiLanguageUtil.TranslateStringID("Form_MachConnect_Status_ErrorFatal", "A fatal error occurred on machine"); }
                        if (timeRemain != null) { timeRemain.Text = String.Empty; }
                        if (messageRow != null) { messageRow.Text = String.Empty; }
                        if (percentageRow != null) { percentageRow.Text = String.Empty; }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception) { }
        }

        private void OnMachineProgressChanged(String message, String jobName, Int32 partIdx, TimeSpan timePassed, TimeSpan timeRemain, UInt32 percentCompleted)
        {
            // Each progress event overwrites the current texts. MachProgressTime gets the combined
            // time string, MachProgressMessage gets the message, and MachProgressPercent gets the
            // percentage.
            ProgressBar progressBar = VisualUtil.FindChild<ProgressBar>(this, "MachProgressBar");
            TextBlock timeLeft = VisualUtil.FindChild<TextBlock>(this, "MachProgressTime");
            TextBlock timeRemaining = VisualUtil.FindChild<TextBlock>(this, "MachProgressMessage");
            TextBlock machMessage = VisualUtil.FindChild<TextBlock>(this, "MachProgressFullRow");
            TextBlock percentage = VisualUtil.FindChild<TextBlock>(this, "MachProgressPercent");

            // The parameter names match the bracketed placeholders in the default text. With
            // 0:12:30 passed and 1:05:00 remaining, the inserted values are "00:12:30" and
            // "01:05:00".
            LocString remainingTimeText = new LocString("MachineConnect_ProgressCombi", "Passed: [passed] Remain: [remain]");
            remainingTimeText.InsertParameter("passed", timePassed.ToString(TimeSpanFormat));
            remainingTimeText.InsertParameter("remain", timeRemain.ToString(TimeSpanFormat));

            if (timeLeft != null) { timeLeft.Text = remainingTimeText.GetString(); }
            if (timeRemaining != null) { timeRemaining.Text = message; }

            // With the default sign, 42 gives "42 %"; a translated sign replaces only the symbol
            // after the space.
            StringBuilder percentageString = new StringBuilder();
            percentageString.Append(percentCompleted.ToString());
            percentageString.Append(" ");
            percentageString.Append(MultiLanguageUtil.TranslateStringID("Math_Percentage_Sign", "%"));

            if (percentage != null) { percentage.Text = percentageString.ToString(); }

            // The UInt32 is widened to double. WPF coerces Value into the bar's Minimum..Maximum
            // range, which is 0..100 unless the template sets something else. The status handler's
            // 100 matches that default.
            if (progressBar != null) { progressBar.Value = percentCompleted; }
        }

        private void CheckButtonVisibility()
        {
            // Stays false when the handler or its Calculator is null. Otherwise it is true while
            // the calculation runs, or, when the calculation is idle, while MachineConnect runs.
            Boolean isProcessing = false;

            bridaLia.AppLogic.CalculationHandler calculator = bridaLia.AppLogic.CalculationHandler.Instance;
            if (calculator != null && calculator.Calculator != null)
            {
                isProcessing = calculator.Calculator.IsRunning;
                if (!isProcessing)
                {
                    if (calculator.MachineConnect != null)
                    {
                        isProcessing = calculator.MachineConnect.IsRunning;
                    }
                }
                Sylenix.Dental.CalculationStatus calcStatus = calculator.CalcStatus;
            }

            CommandButton vPanelButton = VisualUtil.FindChild<CommandButton>(this, "vPanelButton");
            if (vPanelButton != null)
            {
                // Collapsed also removes the button from layout, so the row closes the gap while
                // nothing is processing.
                vPanelButton.Visibility = isProcessing ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void machProgressBar_MouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            // Only the left button opens the panel. The same method is reached from text blocks
            // through machTextBlock_MouseDown.
            if (e.ChangedButton != MouseButton.Left) return;
            OnOpenVPanelExe();
        }

        private void machTextBlock_MouseDown(Object sender, MouseButtonEventArgs e)
        {
            // ClickCount is 2 on the second press of a double click. The original event arguments
            // are passed on, so the left-button check still applies.
            if (e.ClickCount == 2)
            {
                this.machProgressBar_MouseDoubleClick(sender, e);
            }
        }

        /// <summary>
        /// Acts as the CanExecute test for the OpenVPanel command. It is true only when a current
        /// CalculationConnect exists and it has a MachineItem.
        /// </summary>
        private Boolean OnOpenVPanelCanExe()
        {
            bridaLia.AppLogic.CalculationHandler calculator = bridaLia.AppLogic.CalculationHandler.Instance;
            bridaLia.Calculation.CalculationConnect calcConnect = calculator != null ? calculator.CurrentCalcConnect : null;
            return (calcConnect != null && calcConnect.MachineItem != null);
        }

        /// <summary>
        /// Uses the same null checks as OnOpenVPanelCanExe, so calling it when that test is false
        /// does nothing.
        /// </summary>
        private void OnOpenVPanelExe()
        {
            bridaLia.AppLogic.CalculationHandler calculator = bridaLia.AppLogic.CalculationHandler.Instance;
            bridaLia.Calculation.CalculationConnect calcConnect = calculator != null ? calculator.CurrentCalcConnect : null;
            if (calcConnect != null)
            {
                if (calcConnect.MachineItem != null)
                {
                    calcConnect.MachineItem.OpenVPanel();
                }
            }
        }
        #endregion

        public Boolean UseMachineConnect
        {
            get
            {
                // Defaults to false when AppGlobals is missing or holds no "ppstartmachineconnect"
                // value. A stored value that is not a Boolean makes the unboxing cast throw
                // InvalidCastException.
                Boolean useMachCon = false;
                AppGlobals appGlobals = AppGlobals.Instance();
                if (appGlobals != null)
                {
                    Object value = appGlobals.GetValue("ppstartmachineconnect");
                    if (value != null)
                    {
                        useMachCon = (Boolean)value;
                    }
                }
                return useMachCon;
            }
        }
        public void Destroy()
        {
            // Removes the singleton and static command handlers first, then the mouse handlers
            // that OnLoaded attached to the named elements.
            DisconnectFromEvents();

            ProgressBar progressBar = VisualUtil.FindChild<ProgressBar>(this, "MachProgressBar");
            if (progressBar != null)
            {
                progressBar.MouseDoubleClick -= machProgressBar_MouseDoubleClick;
            }

            TextBlock timeRemain = VisualUtil.FindChild<TextBlock>(this, "MachProgressMessage");
            if (timeRemain != null)
            {
                timeRemain.MouseDown -= machTextBlock_MouseDown;
            }

            TextBlock percentageRow = VisualUtil.FindChild<TextBlock>(this, "MachProgressPercent");
            if (percentageRow != null)
            {
                percentageRow.MouseDown -= machTextBlock_MouseDown;
            }
        }
    }

    /// <summary>
    /// Has no members beyond the constructor; it is only the object placed in DataContext.
    /// </summary>
    public class MachineProcessViewModel
    {
        public MachineProcessViewModel()
        {
        }
    }
}
