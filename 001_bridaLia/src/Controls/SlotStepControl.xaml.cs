/*
 * A step panel that asks the user to assign a fixture slot for a blank. It builds a
 * RelocateControl in SlotBlank mode, puts it on the page panel, and keeps the apply button enabled
 * only while a slot is selected. Applying happens through the button, the toolbar's "apply", Enter
 * or a slot double-click. Cancelling happens through the button, the toolbar's "cancel" or Escape.
 * Both raise CloseStepEvent with success true or false, after which the owner reads RelocateValid,
 * NewSlotIdx and CurrentSlotIdx. OnClosing unhooks the page, view-model and key handlers and ends
 * the recordings.
 */
using fmHyperDent.AppLogic;
using Sylenix.Dental;
using Sylenix.Utils;
using fmWPFApp.Interaction.WPF;
using fmWPFBase.Commands;
using fmWPFBase.Controls.UserControls;
using fmWPFBase.Utilities;
using InfoBox;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace bridaLia.Controls
{
    /// <summary>
    /// Interaction logic for SlotStepControl.xaml
    /// </summary>
    public partial class SlotStepControl : System.Windows.Controls.UserControl
    {
        public delegate void CloseStepHandler(bool success, SlotStepControl control);
        public event CloseStepHandler CloseStepEvent;

        /// <summary>
        /// InitPageContent runs right after InitializeComponent because it needs RelocatePagePanel
        /// and applyButton from the XAML.
        /// </summary>
        public SlotStepControl()
        {
            InitializeComponent();
            InitPageContent();
            Loaded += OnLoadedFirst;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Runs only on the first Loaded, so recordings start once; OnClosing releases them.
        /// </summary>
        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoadedFirst;
            InitUserActionRecordings();
        }

        /// <summary>
        /// Enter and Escape reach AppKeyDown only while this step is loaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            AppNavigations.Instance.RegisterKeyDown(new KeyDownHandler(AppKeyDown));
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            AppNavigations.Instance.DeregisterKeyDown(new KeyDownHandler(AppKeyDown));
        }

        /// <summary>
        /// Detaches the load handlers first, so a later Loaded cannot register the key handler
        /// again after closing.
        /// </summary>
        public void OnClosing()
        {
            Loaded -= OnLoadedFirst;
            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;
            AppNavigations.Instance.DeregisterKeyDown(new KeyDownHandler(AppKeyDown));

            if (RelocatePagePanel != null)
            {
                RelocatePagePanel.ToolbarButtonClickEvent -= OnPageToolbarButtonClick;
            }
            if (mRelocateControl != null)
            {
                mRelocateControl.ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                mRelocateControl.OnClosing();
            }
            ReleaseUserActionRecordings();
        }

        public void OnRelease()
        {
            if (mRelocateControl != null)
            {
                mRelocateControl.OnRelease();
            }
        }

        private void InitPageContent()
        {
            RelocatePagePanel.CaptionLabel = MultiLanguageUtil.TranslateStringID("Milling_Slot", "Slot");
            RelocatePagePanel.DescriptionLabel = MultiLanguageUtil.TranslateStringID("Form_Dialog_SlotWarningAssignBlank", "Assign a fixture slot for the blank.");
            // SlotBlank mode makes RelocateControl confirm before a slot holding another blank is
            // overwritten on a multi-slot fixture.
            mRelocateControl = new RelocateControl(SlotMode.SlotBlank);
            RelocatePagePanel.AddStaticPage(new LocString("Milling_Slot", "Slot"), new LocString("Form_Dialog_SlotWarningAssignBlank", "Assign a fixture slot for the blank."), "RelocateBlank", mRelocateControl);
            RelocatePagePanel.ToolbarButtonClickEvent += OnPageToolbarButtonClick;
            mRelocateControl.ViewModel.PropertyChanged += OnViewModelPropertyChanged;
            // The private method ProjectItemDoubleClickEvent, not an event, is added as the
            // handler.
            mRelocateControl.ProjectItemDoubleClickEvent += ProjectItemDoubleClickEvent;

            // inital binding
            if(mRelocateControl != null && mRelocateControl.ViewModel != null)
            {
                // Sets the initial apply state; OnViewModelPropertyChanged keeps it current
                // afterwards.
                applyButton.IsEnabled = mRelocateControl.ViewModel.SelectedItem != null;
            }
        }

        private void OnApplyButtonClick(object sender, RoutedEventArgs e)
        {
            ApplyStep();
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            CancelStep();
        }

        /// <summary>
        /// The page toolbar reports buttons by identifier; identifiers other than "apply" and
        /// "cancel" are ignored.
        /// </summary>
        private void OnPageToolbarButtonClick(string identifier)
        {
            if (identifier == "apply")
            {
                ApplyStep();
            }
            else if (identifier == "cancel")
            {
                CancelStep();
            }
        }

        /// <summary>
        /// With no selected item it returns without closing. Otherwise it always closes with
        /// success, but sets RelocateValid only for a real move. For example, current slot 2 and
        /// new slot 3 set it; new slot 2 leaves it false.
        /// </summary>
        protected void ApplyStep()
        {
            try
            {
                if(mRelocateControl.ViewModel.SelectedItem == null)
                {
                    return;
                }
                if(NewSlotIdx>=0 && NewSlotIdx !=CurrentSlotIdx)
                {
                    mRelocateValid = true;
                }
                if (CloseStepEvent != null)
                {
                    CloseStepEvent(true, this);
                }
            }
            catch (Exception excep)
            {
                // Errors while applying are shown to the user, and the step stays open.
                CustomMessageBox.ShowMessageBox(excep.Message, new object[] { Globals.GetInstance().TranslatedAppName, InformationBoxButtons.OK, InformationBoxIcon.Error });
            }
        }

        protected void CancelStep()
        {
            if (CloseStepEvent != null)
            {
                CloseStepEvent(false, this);
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "SelectedItem") 
                {
                    if (mRelocateControl != null && mRelocateControl.ViewModel != null)
                    {
                        // Follows the selection, so Enter and the apply button both do nothing
                        // useful until a slot is picked.
                        applyButton.IsEnabled = mRelocateControl.ViewModel.SelectedItem != null;
                    }
                }
            }
            catch (Exception excep)
            {
                CustomMessageBox.ShowMessageBox(excep.Message, new object[] { Globals.GetInstance().TranslatedAppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error });
            }
        }

        /// <summary>
        /// Mirrors ApplyStep, but it checks the double-clicked item instead of the view model's
        /// SelectedItem.
        /// </summary>
        private void ProjectItemDoubleClickEvent(FixtureSlotItem slotItem)
        {
            Logger logger = new Logger("bridaLia.Controls.RelocateWindow.ProjectItemDoubleClickEvent");
            if (slotItem == null)
            {
                return;
            }
            if (NewSlotIdx >= 0 && NewSlotIdx != CurrentSlotIdx)
            {
                mRelocateValid = true;
            }
            logger.Log_Debug("Trigger Window.Close()", "RelocateWindow.xaml.cs", 148, "ProjectItemDoubleClickEvent");
            if (CloseStepEvent != null)
            {
                CloseStepEvent(true, this);
            }
        }

        private Sylenix.Dental.BlankModel mBlankModel = null;
        protected RelocateControl mRelocateControl;
        private int mCurrentSlotIdx = -1;
        /// <summary>
        /// Set only by ApplyStep or a double-click, and never reset here, so it stays true once
        /// set.
        /// </summary>
        private bool mRelocateValid = false;

        public bool RelocateValid
        {
            get { return mRelocateValid; }
        }
        /// <summary>
        /// Reads the view model's selected slot index, or -1 when the control or its view model is
        /// missing.
        /// </summary>
        public int NewSlotIdx
        {
            get
            {
                if (mRelocateControl == null || mRelocateControl.ViewModel == null)
                {
                    return -1;
                }
                return mRelocateControl.ViewModel.SelectedSlotIdx;
            }
        }
        /// <summary>
        /// dynamically obtains the current slot idx
        /// </summary>
        public int CurrentSlotIdx
        {
            // A found index is cached in mCurrentSlotIdx, but -1 is not, so a failed lookup is
            // retried on every read. With mBlankModel null it returns -1.
            get
            {
                if (mCurrentSlotIdx < 0)
                {
                    if (mBlankModel == null)
                    {
                        return -1;
                    }
                    Sylenix.Dental.DomainModel rootCase = Globals.GetInstance().GetCommandContext().Model;
                    if (rootCase == null)
                    {
                        return -1;
                    }
                    // Blank models are compared by reference, and the match's position in the
                    // domain model becomes the index; for example, a match at position 2 gives 2.
                    for (uint i = 0; i < rootCase.CountBlankmodels(); i++)
                    {
                        Sylenix.Dental.BlankModel blank = rootCase.GetBlankmodelAt(i);
                        if (blank == null)
                        {
                            continue;
                        }
                        // current global blank model exists in slot item
                        if (blank == mBlankModel)
                        {
                            mCurrentSlotIdx = (int)i;
                            break;
                        }
                    }
                }
                return mCurrentSlotIdx;
            }
        }

        /// <summary>
        /// Event handler for Application key down.
        /// </summary>        
        private void AppKeyDown(KeyEventArgs e)
        {
            // Marking the event handled stops Enter and Escape from going on to other registered
            // handlers or controls.
            if (e.Key == Key.Enter)
            {
                ApplyStep();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                CancelStep();
                e.Handled = true;
            }
        }

        /// <summary>
        /// CaptionLabel and DescriptionLabel read and write the page panel's texts, falling back to
        /// an empty string when the panel is missing.
        /// </summary>
        public string CaptionLabel
        {
            get
            {
                if (RelocatePagePanel == null)
                {
                    return string.Empty;
                }
                return RelocatePagePanel.CaptionLabel;
            }
            set
            {
                if (RelocatePagePanel != null)
                {
                    RelocatePagePanel.CaptionLabel = value;
                }
            }
        }

        public string DescriptionLabel
        {
            get
            {
                if (RelocatePagePanel == null)
                {
                    return string.Empty;
                }
                return RelocatePagePanel.DescriptionLabel;
            }
            set
            {
                if (RelocatePagePanel != null)
                {
                    RelocatePagePanel.DescriptionLabel = value;
                }
            }
        }

        /// <summary>
        /// Virtual so derived steps can add recordings; the base forwards to the RelocateControl.
        /// </summary>
        protected virtual void InitUserActionRecordings()
        {
            if (mRelocateControl != null)
            {
                mRelocateControl.InitUserActionRecordings();
            }
        }

        protected virtual void ReleaseUserActionRecordings()
        {
            if (mRelocateControl != null)
            {
                mRelocateControl.ReleaseUserActionRecordings();
            }
        }
    }
}
