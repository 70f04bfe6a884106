/*
 * Mirrors the toolpath calculation on the window's taskbar entry: progress state and value, an
 * overlay icon, and Stop, Pause and Resume thumbnail buttons. The lazy singleton subscribes to
 * language changes on first access so the button tooltips follow the current language. SetItemInfo
 * must be called with the window's TaskbarItemInfo to create the buttons and subscribe to the
 * CalculationHandler events; before that, no calculation handler is attached. CloseDown removes
 * those calculation subscriptions again.
 */
using bridaLia.Commands;
using fmInterfaceBase.Commands;
using fmWPFApp.Commands;
using fmWPFBase.Converter;
using Sylenix.Dental;
using Sylenix.Utils;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shell;

namespace bridaLia.AppLogic
{
    /// <summary>
    /// taskbar item handler
    /// </summary>
    public class TaskbarItemInfoHandler
    {
        /// <summary>
        /// Created on the first read. The subscription to LanguageChangedEvent happens inside the
        /// same null check, so it is made only once.
        /// </summary>
        private static TaskbarItemInfoHandler mInstance = null;
        public static TaskbarItemInfoHandler Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new TaskbarItemInfoHandler();
                    ((fmWPFBase.Globals)Globals.GetInstance()).LanguageChangedEvent += mInstance.LanguageChanged;
                }

                return mInstance;
            }
        }

        /// <summary>
        /// Each stored label is turned into text again, so after a language switch the tooltips
        /// show the new translation. SetDescription skips buttons that do not exist yet.
        /// </summary>
        private void LanguageChanged()
        {
            CommandContext context = Globals.GetInstance().GetCommandContext();

            this.SetDescription(this.mButtonStop, this.mButtonStopLabel);
            this.SetDescription(this.mButtonPause, this.mButtonPauseLabel);
            this.SetDescription(this.mButtonResume, this.mButtonResumeLabel);
        }

        private TaskbarItemInfoHandler()
        {
        }

        /// <summary>
        /// Null until SetItemInfo; every calculation handler returns at once while it is null.
        /// </summary>
        public TaskbarItemInfo ItemInfo { get; private set; }

        public void SetItemInfo(TaskbarItemInfo itemInfo)
        {
            this.ItemInfo = itemInfo;

            // Each call runs Initialize, which creates three new buttons and adds them to the
            // item's ThumbButtonInfos.
            this.Initialize();
        }

        #region initialize
        private ThumbButtonInfo mButtonStop = null;
        private ThumbButtonInfo mButtonPause = null;
        private ThumbButtonInfo mButtonResume = null;

        private LocString mButtonStopLabel = null;
        private LocString mButtonPauseLabel = null;
        private LocString mButtonResumeLabel = null;
        private void Initialize()
        {
            // With no item info or no CalculationHandler, nothing is subscribed and no buttons are
            // created.
            if (this.ItemInfo == null || CalculationHandler.Instance == null)
            {
                return;
            }

            // Removing before adding keeps one subscription per event when Initialize runs more
            // than once.
            CalculationHandler.Instance.CalculationStartedEvent -= this.OnCalculationStarted;
            CalculationHandler.Instance.CalculationsEndedEvent -= this.OnCalculationsEnded;
            CalculationHandler.Instance.CalculationStatusChangedEvent -= this.OnCalculationStatusChanged;
            CalculationHandler.Instance.CalculationProgressChangedEvent -= this.OnCalculationProgressChanged;
            CalculationHandler.Instance.ResetCalculationInformationEvent -= this.OnResetCalculationInformation;
            CalculationHandler.Instance.CalculationStartedEvent += this.OnCalculationStarted;
            CalculationHandler.Instance.CalculationsEndedEvent += this.OnCalculationsEnded;
            CalculationHandler.Instance.CalculationStatusChangedEvent += this.OnCalculationStatusChanged;
            CalculationHandler.Instance.CalculationProgressChangedEvent += this.OnCalculationProgressChanged;
            CalculationHandler.Instance.ResetCalculationInformationEvent += this.OnResetCalculationInformation;

            CommandContext context = Globals.GetInstance().GetCommandContext();
            Rect relativeModelView = Globals.GetInstance().RelativeModelViewPos;


            // A zero clip margin lets the thumbnail show the whole window.
            this.ItemInfo.ThumbnailClipMargin = new Thickness(0);

            this.mButtonStop = new ThumbButtonInfo();
            this.mButtonPause = new ThumbButtonInfo();
            this.mButtonResume = new ThumbButtonInfo();

            // Each button takes its command and label from the registered command entry; a missing
            // entry leaves that button without a command or description.
            CommandEntry commandEntryStop = CommandEntryBuilder.Instance.FindCommandEntry("StopCalculation");
            CommandEntry commandEntryPause = CommandEntryBuilder.Instance.FindCommandEntry("PauseCalculation");
            CommandEntry commandEntryResume = CommandEntryBuilder.Instance.FindCommandEntry("ResumeCalculation");
            if (commandEntryStop != null)
            {
                this.mButtonStop.Command = (System.Windows.Input.ICommand)WPFCommandUtil.GetAppCommand(commandEntryStop);
                this.mButtonStopLabel = commandEntryStop.GetLabel(context);
                this.SetDescription(this.mButtonStop, this.mButtonStopLabel);
            }
            if (commandEntryPause != null)
            {
                this.mButtonPause.Command = (System.Windows.Input.ICommand)WPFCommandUtil.GetAppCommand(commandEntryPause);
                this.mButtonPauseLabel = commandEntryPause.GetLabel(context);
                this.SetDescription(this.mButtonPause, this.mButtonPauseLabel);
            }
            if (commandEntryResume != null)
            {
                this.mButtonResume.Command = (System.Windows.Input.ICommand)WPFCommandUtil.GetAppCommand(commandEntryResume);
                this.mButtonResumeLabel = commandEntryResume.GetLabel(context);
                this.SetDescription(this.mButtonResume, this.mButtonResumeLabel);
            }

            this.mButtonStop.ImageSource = ImageConverter.ConvertImage("stop_neg_24");
            this.mButtonPause.ImageSource = ImageConverter.ConvertImage("pause_neg_24");
            this.mButtonResume.ImageSource = ImageConverter.ConvertImage("resume_neg_24");

            // The order of adding sets the order in the thumbnail toolbar: Stop, Pause, Resume.
            this.ItemInfo.ThumbButtonInfos.Add(this.mButtonStop);
            this.ItemInfo.ThumbButtonInfos.Add(this.mButtonPause);
            this.ItemInfo.ThumbButtonInfos.Add(this.mButtonResume);

            // Resume starts hidden; OnCalculationStatusChanged later swaps Pause and Resume.
            this.mButtonResume.Visibility = Visibility.Collapsed;
        }

        private void SetDescription(ThumbButtonInfo button, LocString buttonLabel)
        {
            if (button == null)
            {
                return;
            }

            // A null label gives an empty description instead of null.
            button.Description = buttonLabel?.GetString() ?? string.Empty;
        }
        #endregion

        private void OnCalculationStarted()
        {
            if (this.ItemInfo == null)
            {
                return;
            }

            // A new calculation starts from an empty bar in normal state, with the calculation
            // overlay.
            this.ItemInfo.ProgressState = TaskbarItemProgressState.Normal;
            this.ItemInfo.ProgressValue = 0;

            this.ItemInfo.Overlay = ImageConverter.ConvertImage("CalculateToolpaths_neg_24");
        }

        private void OnCalculationsEnded(ModelCalculator calculator)
        {
            if (this.ItemInfo == null)
            {
                return;
            }
            if (calculator == null)
            {
                return;
            }

            // A user cancel removes the bar. Otherwise the bar is filled, in normal state for
            // Success and in error state for any other result.
            if (CalculationHandler.Instance?.IsUserCancelled ?? false)
            {
                this.ItemInfo.ProgressState = TaskbarItemProgressState.None;
            }
            else
            {
                this.ItemInfo.ProgressState = (calculator.Success == CalculationSuccess.Success) ? TaskbarItemProgressState.Normal : TaskbarItemProgressState.Error;
            }

            this.ItemInfo.ProgressValue = 1;

            // The overlay is removed once all calculations have ended.
            this.ItemInfo.Overlay = null;
        }

        private void OnCalculationStatusChanged(CalculationStatus calcStatus)
        {
            if (this.ItemInfo == null)
            {
                return;
            }

            // Finished fills the bar without changing its state. Pending and Starting show an
            // indeterminate bar. Suspended shows paused state with the pause overlay and swaps in
            // Resume, while Running, Starting and Finished show Pause. Any other status changes
            // nothing.
            switch (calcStatus)
            {
                case CalculationStatus.Finished:
                    this.ItemInfo.ProgressValue = 1;

                    if (this.mButtonPause != null)
                    {
                        this.mButtonPause.Visibility = Visibility.Visible;
                    }
                    if (this.mButtonResume != null)
                    {
                        this.mButtonResume.Visibility = Visibility.Collapsed;
                    }
                    break;
                case CalculationStatus.Pending:
                    this.ItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
                    this.ItemInfo.ProgressValue = 1;

                    break;
                case CalculationStatus.Running:
                    this.ItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                    this.ItemInfo.Overlay = ImageConverter.ConvertImage("CalculateToolpaths_neg_24");

                    if (this.mButtonPause != null)
                    {
                        this.mButtonPause.Visibility = Visibility.Visible;
                    }
                    if (this.mButtonResume != null)
                    {
                        this.mButtonResume.Visibility = Visibility.Collapsed;
                    }
                    break;
                case CalculationStatus.Starting:
                    this.ItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
                    this.ItemInfo.ProgressValue = 0;

                    if (this.mButtonPause != null)
                    {
                        this.mButtonPause.Visibility = Visibility.Visible;
                    }
                    if (this.mButtonResume != null)
                    {
                        this.mButtonResume.Visibility = Visibility.Collapsed;
                    }
                    break;
                case CalculationStatus.Suspended:
                    this.ItemInfo.ProgressState = TaskbarItemProgressState.Paused;
                    this.ItemInfo.Overlay = ImageConverter.ConvertImage("pause_neg_24");

                    if (this.mButtonResume != null)
                    {
                        this.mButtonResume.Visibility = Visibility.Visible;
                    }
                    if (this.mButtonPause != null)
                    {
                        this.mButtonPause.Visibility = Visibility.Collapsed;
                    }
                    break;
            }
        }

        private void OnCalculationProgressChanged(string message, int percentCompleted)
        {
            if (this.ItemInfo == null)
            {
                return;
            }

            // Progress is shown only while a calculation runs. An indeterminate or paused state is
            // switched back to normal so the value becomes visible. Example: 45 percent gives
            // ProgressValue 0.45.
            if (CalculationHandler.Instance?.IsCalculating() ?? false)
            {
                if (this.ItemInfo.ProgressState != TaskbarItemProgressState.Normal)
                {
                    this.ItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                }

                this.ItemInfo.ProgressValue = percentCompleted / 100.0;
            }
        }

        private void OnResetCalculationInformation()
        {
            if (this.ItemInfo == null)
            {
                return;
            }

            // The overlay, value and state are all cleared.
            this.ItemInfo.Overlay = null;

            this.ItemInfo.ProgressValue = 0;
            this.ItemInfo.ProgressState = TaskbarItemProgressState.None;
        }

        public void CloseDown()
        {
            // Only the calculation subscriptions are removed; the LanguageChangedEvent handler
            // added by Instance and the thumbnail buttons stay in place.
            CalculationHandler.Instance.CalculationStartedEvent -= this.OnCalculationStarted;
            CalculationHandler.Instance.CalculationsEndedEvent -= this.OnCalculationsEnded;
            CalculationHandler.Instance.CalculationStatusChangedEvent -= this.OnCalculationStatusChanged;
            CalculationHandler.Instance.CalculationProgressChangedEvent -= this.OnCalculationProgressChanged;
            CalculationHandler.Instance.ResetCalculationInformationEvent -= this.OnResetCalculationInformation;
        }
    }
}
