/*
 * Hosts the slot picker for moving a blank to another fixture slot, and reports the outcome to the
 * caller through DialogResult, RelocateValid and NewSlotIdx. The constructor builds a toolbar page
 * with Apply and Cancel around a RelocateControl and ties the view model's selection to Apply's
 * enabled state. It also sizes the window from the number of slots. Apply, Enter and a
 * double-clicked item close with DialogResult true, while Cancel and Escape close with false.
 * RelocateValid is set only when a slot is selected and it differs from the blank's current slot.
 */
using System;
using System.Windows;
using System.Windows.Input;
using fmHyperDent.AppLogic;
using fmHyperDent.Commands;
using bridaLia.AppLogic;
using fmInterfaceBase.Commands;
using fmWPFBase;
using fmWPFBase.Controls.UserControls;
using fmWPFBase.Converter;
using fmWPFBase.Settings;
using fmWPFBase.Window;
using Sylenix.Dental;
using Sylenix.Utils;
using InfoBox;

namespace bridaLia.Controls
{
    public partial class RelocateWindow : ExtendedWindow
    {
        /// <summary>
        /// The blank being moved; CurrentSlotIdx compares it by reference to find its current slot.
        /// </summary>
        private BlankModel mBlankModel = null;
        protected RelocateControl mRelocateControl = null;

        /// <summary>
        /// Default window sizes, chosen by InitDefWndSize from the slot count.
        /// </summary>
        private const double defwnd_width2items = 900;
        private const double defwnd_width3items = 1300;
        private const double defwnd_height1items = 460;
        private const double defwnd_height2items = 700;

        public SlotMode SlotMode { get; }

        /// <summary>
        /// -1 until CurrentSlotIdx finds the blank. A found index is cached; a miss is searched
        /// again on the next read.
        /// </summary>
        private int mCurrentSlotIdx = -1;

        public RelocateWindow(SlotMode slotMode, BlankModel blankModel, string iconName, string titleId, string titleDef, string descrId, string descrDef)
        {
            SlotMode = slotMode;

            mBlankModel = blankModel;

            // init frontend
            InitializeComponent();

            // create page contents
            InitPageContent(iconName, titleId, titleDef, descrId, descrDef);

            // language
            LanguageConverter.SetLanguageBinding(this, TitleProperty, titleId, titleDef);

            // icon
            Icon = ImageConverter.ConvertImage(iconName);

            // size and size in relation to the number of fixture slots
            if (mRelocateControl?.ViewModel != null)
            {
                // Reading Collection builds the slot list now, before the window is shown. It is
                // never null; it is empty when no multi-slot fixture is selected, which falls to
                // the largest default size.
                int count = mRelocateControl.ViewModel.Collection.Count;

                InitDefWndSize(count);
            }

            // init
            Loaded += OnLoadedFirst;
            // Attached on every load and removed on every unload, so KeyDown is never subscribed
            // twice.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

        }

        // this method is guaranteed to call only once when the window is opened
        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            // Unsubscribing here makes the placement and recordings initialise only once, even if
            // the window is loaded again.
            Loaded -= OnLoadedFirst;

            InitUserActionRecordings();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // attach input events
            KeyDown += OnKeyDown;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // detach input events
            KeyDown -= OnKeyDown;
        }

        // this method is called when the window is closed but BEFORE OnUnloaded
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Removes the handlers attached in the constructor, InitPageContent and OnLoaded, then
            // releases the recordings and has the control tear itself down.
            Loaded -= OnLoadedFirst;
            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;

            KeyDown -= OnKeyDown;

            ReleaseUserActionRecordings();

            if (RelocateContentPanel != null)
            {
                RelocateContentPanel.ToolbarButtonClickEvent -= OnPageToolbarButtonClick;
            }

            if (mRelocateControl != null)
            {
                if (mRelocateControl.ViewModel != null)
                {
                    mRelocateControl.ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                }

                mRelocateControl.ProjectItemDoubleClickEvent -= OnProjectItemDoubleClickEvent;

                mRelocateControl.Destroy();
            }
        }

        private void InitPageContent(string iconName, string titleId, string titleDef, string descrId, string descrDef)
        {
            // init fixed buttons of the page special window
            RelocateContentPanel.AddToolBarItem(ToolbarContentPanel.ToolbarSide.Right, "apply", new LocString("General_Apply", "Apply"),
                new LocString("General_Apply", "Apply"), null, "apply", ToolbarContentPanel.InteractionType.Static);

            // Apply starts disabled; OnViewModelPropertyChanged enables it once a slot item is
            // selected.
            SetApplyEnabled(false);

            RelocateContentPanel.AddToolBarItem(ToolbarContentPanel.ToolbarSide.Right, "cancel", new LocString("General_Cancel", "Cancel"),
                new LocString("General_Cancel", "Cancel"), null, "exit", ToolbarContentPanel.InteractionType.Static);

            // init page content
            mRelocateControl = new RelocateControl(SlotMode);
            // The control receives this window's SlotMode, which is already set because the
            // constructor assigns it before calling here.
            RelocateContentPanel.AddStaticPage(new LocString(titleId, titleDef), new LocString(descrId, descrDef), iconName, mRelocateControl);

            // attach events
            RelocateContentPanel.ToolbarButtonClickEvent += OnPageToolbarButtonClick;
            // Selection changes raised before this subscription do not update the Apply button.
            mRelocateControl.ViewModel.PropertyChanged += OnViewModelPropertyChanged;
            mRelocateControl.ProjectItemDoubleClickEvent += OnProjectItemDoubleClickEvent;

            // init
            mRelocateControl.ViewModel.BlankModelToRelocate = mBlankModel;

        }

        private void OnPageToolbarButtonClick(object sender, string identifier)
        {
            // The identifiers match the names given to AddToolBarItem; any other identifier is
            // ignored.
            if (identifier == "apply")
            {
                ApplyStep();
            }
            else if (identifier == "cancel")
            {
                CancelStep();
            }
        }

        protected void ApplyStep()
        {
            try
            {
                // A move counts only if a slot is selected (index 0 or above) and it differs from
                // the current slot. Choosing the same slot still closes with DialogResult true but
                // leaves RelocateValid false, so callers must check RelocateValid.
                if (NewSlotIdx >= 0 && NewSlotIdx != CurrentSlotIdx)
                {
                    // something changed
                    RelocateValid = true;
                }

                // WPF throws when DialogResult is set on a window not opened with ShowDialog; such
                // an exception is caught below and shown in a message box.
                DialogResult = true;

                Close();
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName, InformationBoxButtons.OK, InformationBoxIcon.Error);
            }
        }

        protected void CancelStep()
        {
            DialogResult = false;

            Close();
        }

        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "SelectedItem")
                {
                    if (mRelocateControl?.ViewModel != null)
                    {
                        // Apply is enabled exactly while the view model has a selected item.
                        SetApplyEnabled(mRelocateControl.ViewModel.SelectedItem != null);
                    }
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        private void OnProjectItemDoubleClickEvent(FixtureSlotItem slotItem)
        {
            Logger logger = new Logger("bridaLia.Controls.RelocateWindow.ProjectItemDoubleClickEvent");

            // The clicked item is only checked for null. The target slot is the view model's
            // current selection, read through NewSlotIdx.
            if (slotItem == null)
            {
                return;
            }

            if (NewSlotIdx >= 0 && NewSlotIdx != CurrentSlotIdx)
            {
                // something changed
                RelocateValid = true;
            }

            logger.Log_Debug("Trigger Window.Close()");

            DialogResult = true;

            Close();
        }

        private void SetApplyEnabled(bool enabled)
        {
            ModeChoiceButton applyButton = RelocateContentPanel.GetToolbarButton("apply");
            if (applyButton == null)
            {
                return;
            }

            applyButton.IsEnabled = enabled;
        }

        /// <summary>
        /// Set only by ApplyStep and the double-click handler, and never reset to false.
        /// </summary>
        public bool RelocateValid { get; private set; } = false;

        public int NewSlotIdx
        {
            get
            {
                if (mRelocateControl?.ViewModel != null)
                {
                    // The selected item's slot info index, or -1 when nothing is selected.
                    return mRelocateControl.ViewModel.SelectedSlotIdx;
                }

                return -1;
            }
        }

        public int CurrentSlotIdx
        {
            get
            {
                if (mCurrentSlotIdx < 0)
                {
                    if (mBlankModel == null)
                    {
                        return -1;
                    }

                    DomainModel domainModel = Globals.GetInstance().GetCommandContext().Model;
                    if (domainModel == null)
                    {
                        return -1;
                    }

                    // Scans the domain model's blank positions and matches by reference. The
                    // position found is the same index the view model passes to GetBlankmodelAt
                    // for a slot.
                    for (uint i = 0; i < domainModel.CountBlankmodels(); ++i)
                    {
                        BlankModel blankModel = domainModel.GetBlankmodelAt(i);
                        if (blankModel == null)
                        {
                            continue;
                        }

                        if (blankModel == mBlankModel)
                        {
                            mCurrentSlotIdx = (int)i;
                            break;
                        }
                    }
                }

                return mCurrentSlotIdx;
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter applies whether or not the Apply button is enabled. With no selection,
            // NewSlotIdx is -1, so the dialog closes with DialogResult true and RelocateValid
            // false.
            if (e.Key == Key.Return)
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

        private void InitDefWndSize(int slotCount)
        {
            double wndWidth;
            double wndHeight;

            // 1 or 2 slots give 900 x 460; 3 slots give 1300 x 460; 4 slots give 900 x 700; 0 or 5
            // and more give 1300 x 700.
            switch (slotCount)
            {
                case 1:
                    wndWidth = defwnd_width2items;
                    wndHeight = defwnd_height1items;
                    break;
                case 2:
                    wndWidth = defwnd_width2items;
                    wndHeight = defwnd_height1items;
                    break;
                case 3:
                    wndWidth = defwnd_width3items;
                    wndHeight = defwnd_height1items;
                    break;
                case 4:
                    wndWidth = defwnd_width2items;
                    wndHeight = defwnd_height2items;
                    break;
                default:
                    wndWidth = defwnd_width3items;
                    wndHeight = defwnd_height2items;
                    break;
            }

            // defines the size of the window the FIRST time (registry settings are preferred each subsequent time)
            Width = wndWidth;
            Height = wndHeight;
        }

        /// <summary>
        /// Called once, from OnLoadedFirst. The placement key must match the one released in
        /// ReleaseUserActionRecordings.
        /// </summary>
        protected virtual void InitUserActionRecordings()
        {
            // window placement
            UserActionRecordings.InitWindowPlacement("RelocateBlankWindow", this);

            mRelocateControl?.InitUserActionRecordings();
        }

        /// <summary>
        /// Called from OnClosing; derived windows may override what is released.
        /// </summary>
        protected virtual void ReleaseUserActionRecordings()
        {
            // window placement
            UserActionRecordings.ReleaseWindowPlacement("RelocateBlankWindow", this);

            mRelocateControl?.ReleaseUserActionRecordings();
        }
    }
}
