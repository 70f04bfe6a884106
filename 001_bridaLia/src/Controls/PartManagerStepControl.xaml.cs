/*
 * A WPF user control that lets the user pick a part in one of two ways: from a part manager page
 * embedded in a toolbar page panel, or through a standard file dialog opened by a toolbar action
 * button. The constructor builds the panel content, wires the toolbar, part-manager and animation
 * events, and hooks Loaded/Unloaded so the app-wide key handler is registered while the control is
 * loaded. Confirming paths raise CloseStepEvent with true and the part manager's view model: Open,
 * Return, apply from the part manager, a double-clicked item or an accepted file dialog. Open,
 * Return and apply only do so when a part is selected; cancel paths (Cancel, Escape, cancel from
 * the part manager) raise it with false. The file dialog path first writes the chosen path, part
 * type, material and color into that same view model. The owner calls OnClosing to detach every
 * handler and release user action recordings.
 */
using System;
using System.ComponentModel;
using System.Windows;
using InfoBox;
using Sylenix.Utils;
using CustomControls;
using CustomControls.Controls;
using Sylenix.Dental;
using fmInterfaceBase;
using fmInterfaceBase.Windows.Dialogs;
using fmUtilities;
using fmWPFBase.Controls.UserControls;

namespace bridaLia.Controls
{
    /// <summary>
    /// Interaktionslogik für PartManagerStepControl.xaml
    /// </summary>
    public partial class PartManagerStepControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// handles a close request for the step
        /// </summary>
        /// <param name="success">true, if the step was confirmed. False, if not</param>
        /// <param name="viewModel">the view model, from which the step was started</param>
        public delegate void CloseStepHandler(bool success, PartManagerViewModel viewModel);
        /// <summary>
        /// Subscribers tell confirm from cancel by the success flag. The view model passed is the
        /// ViewModel property, which is null only when mPartManagerControl is null.
        /// </summary>
        public event CloseStepHandler CloseStepEvent;

        /// <summary>
        /// Created in InitPageContent during construction and shown as the "partManager" page. It
        /// is protected so derivations can reach it.
        /// </summary>
        protected PartManagerControl mPartManagerControl;
        /// <summary>
        /// Nothing in this class assigns it, so every use is null-guarded. A derivation that sets
        /// it receives animation status and user action recording calls.
        /// </summary>
        protected PartFileControl mPartFileControl;

        public PartManagerStepControl()
        {
            // Must run first, because PartManagerPagePanel is an element named in XAML and every
            // following line uses it.
            this.InitializeComponent();

            PartManagerPagePanel.ToolbarPosition = System.Windows.Media.AlignmentY.Top;

            // InitPageContent calls virtual hooks from this constructor. Overrides in a derived
            // class therefore run before that class's own constructor body, and must not rely on
            // fields it initialises there.
            InitPageContent();

            // Removed again in OnClosing.
            PartManagerPagePanel.ToolbarButtonClickEvent += OnToolbarButtonClick;

            // OnLoadedFirst is added before OnLoaded and removes itself, so recordings start only
            // on the first load while OnLoaded runs on every load.
            this.Loaded += new RoutedEventHandler(OnLoadedFirst);
            this.Loaded += new RoutedEventHandler(OnLoaded);
            this.Unloaded += new RoutedEventHandler(OnUnloaded);
        }

        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            // Removing with a new delegate instance works because delegates compare equal by
            // target and method.
            this.Loaded -= new RoutedEventHandler(OnLoadedFirst);
            InitUserActionRecordings();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Paired with the deregistration in OnUnloaded, so Return and Escape act only while
            // the control is in the tree (or re-enabled through EnableInteraction).
            fmWPFApp.Interaction.WPF.AppNavigations.Instance.RegisterKeyDown(AppKeyDown);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            fmWPFApp.Interaction.WPF.AppNavigations.Instance.DeregisterKeyDown(AppKeyDown);
        }

        /// <summary>
        /// called when stepper will be closed
        /// </summary>
        public void OnClosing()
        {
            // All lifecycle handlers are detached so a later Loaded cannot register the key
            // handler again after the step closed.
            this.Loaded -= new RoutedEventHandler(OnLoadedFirst);
            this.Loaded -= new RoutedEventHandler(OnLoaded);
            this.Unloaded -= new RoutedEventHandler(OnUnloaded);
            fmWPFApp.Interaction.WPF.AppNavigations.Instance.DeregisterKeyDown(AppKeyDown);

            Logger logger = new Logger("bridaLia.Controls.PartManagerStepControl_Closing");

            if (PartManagerPagePanel != null)
            {
                PartManagerPagePanel.ToolbarButtonClickEvent -= OnToolbarButtonClick;
                PartManagerPagePanel.ToolbarPageChangedEvent -= OnToolbarPageChanged;
                PartManagerPagePanel.AnimationStatusEvent -= OnAnimationStatus;
            }

            if (mPartManagerControl != null)
            {
                // Handlers are removed before the part manager's own OnClosing runs, so it can no
                // longer call back into this control while shutting down.
                mPartManagerControl.ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                mPartManagerControl.PartItemDoubleClickEvent -= OnPartItemDoubleClick;
                mPartManagerControl.PartLoadFinish -= OnPartLoadFinish;
                mPartManagerControl.OnClosing();

            }

            logger.Log_Debug("Trigger ReleaseUserActionRecordings", "PartManagerStepControl.xaml.cs", 155, "PartManagerStepControl_Closing");
            // Besides the child controls' recordings, this also calls ReleasePageSelection for
            // derivations.
            ReleaseUserActionRecordings();
        }

        /// <summary>
        /// releases the control once the user closes the obj load dialog
        /// </summary>
        public void OnRelease()
        {
            // Unlike OnClosing, this only forwards the release to the part manager and leaves all
            // event handlers attached.
            if (mPartManagerControl != null)
            {
                mPartManagerControl.OnRelease();
            }
        }

        /// <summary>
        /// gets the part manager control
        /// </summary>
        public PartManagerControl PartManControl
        {
            get
            {
                return mPartManagerControl;
            }
        }

        #region Query Controls

        #region Page Content

        /// <summary>
        /// initiates the page content
        /// </summary>
        private void InitPageContent()
        {
            // do some preparations in derivation, e.g. settings the title of the panel (by default it is the chosen toolbar label)
            InitPageContent_Pre();

            // the part manager
            mPartManagerControl = new PartManagerControl();
            // Both subscriptions are removed in OnClosing.
            mPartManagerControl.ViewModel.PropertyChanged += OnViewModelPropertyChanged;
            mPartManagerControl.PartItemDoubleClickEvent += OnPartItemDoubleClick;

            // The identifier "partManager" must match the strings passed to SetPage and
            // IsCurrentContentPage; as a PagedInteraction item it shows mPartManagerControl as
            // page content.
            PartManagerPagePanel.AddToolBarItem(ToolbarPagePanel.ToolbarSide.Left,
                "partManager", (new LocString("Form_Dialog_PartManager_Label", "Part manager")), (new LocString("Form_Dialog_PartManager_Label", "Part manager")), (new LocString("Form_Dialog_PartManager_Descr", "Choose an object to load via part manager. (...) Use filter mechanisms to find a suitable blank. Select a blank and press 'Open' or double-click directly on a blank.")),
                "ShowOpenPartDialog_64", ToolbarPagePanel.InteractionType.PagedInteraction, mPartManagerControl);

            // Apply and cancel coming from inside the part manager are routed through
            // OnPartLoadFinish to the same handlers as the toolbar and keys.
            mPartManagerControl.PartLoadFinish += OnPartLoadFinish;

            // An ActionButton item with no page content: its click reaches OnToolbarButtonClick as
            // "baseFilePicker", which opens the file dialog.
            PartManagerPagePanel.AddToolBarItem(ToolbarPagePanel.ToolbarSide.Left,
                "baseFilePicker", (new LocString("Menu_File_OpenFile", "Open file")), (new LocString("Menu_File_OpenFile", "Open file")), (new LocString("Form_Dialog_LoadPart_StdDialog", "Select a file from standard dialog")),
                "folder_64", ToolbarPagePanel.InteractionType.ActionButton);

            // do some preparations in derivation
            InitPageContent_Post();

            // Subscribed after both items and the Post hook have been added.
            PartManagerPagePanel.ToolbarPageChangedEvent += OnToolbarPageChanged;

            InitPagePreSelection();

            // Animation status is forwarded to mPartFileControl when one exists.
            PartManagerPagePanel.AnimationStatusEvent += OnAnimationStatus;
        }

        /// <summary>
        /// called before init content, so it's time to modify some things in the panel, e.g. the title or tool tip
        /// </summary>
        protected virtual void InitPageContent_Pre()
        {
            // default: setting the caption of the page panel to "load part"
            PartManagerPagePanel.CaptionLabel = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Form_Dialog_LoadPart", "Load part");
        }

        /// <summary>
        /// called after init content, so it's time to modify some things in the panel, e.g. the title or tool tip
        /// </summary>
        protected virtual void InitPageContent_Post()
        {
        }

        /// <summary>
        /// makes an initial page selection
        /// </summary>
        protected virtual void InitPagePreSelection()
        {
            // Only while this page is current does SelectedPart return a selection, so derivations
            // that preselect another page make Open a no-op until the user switches.
            PartManagerPagePanel.SetPage("partManager");
        }

        /// <summary>
        /// releases the page selection
        /// </summary>
        protected virtual void ReleasePageSelection()
        {
        }

        #endregion

        /// <summary>
        /// gets the currently selected part
        /// </summary>
        public virtual bridaLia.DataBinding.PartItem SelectedPart
        {
            get
            {
                // On any other page the result is null, which makes OpenObject return without
                // closing.
                if (PartManagerPagePanel.IsCurrentContentPage("partManager"))
                {
                    if (mPartManagerControl != null && mPartManagerControl.ViewModel != null)
                    {
                        return mPartManagerControl.ViewModel.SelectedItem;
                    }
                }

                return null;
            }
        }

        #region Toolbar selection

        /// <summary>
        /// handles a toolbar button click
        /// </summary>
        protected virtual void OnToolbarButtonClick(string identifier)
        {
            Logger logger = new Logger("bridaLia.Controls.PartManagerContentPanel_ToolbarButtonClickEvent");

            // Null or empty identifiers are ignored; identifiers matching none of the branches
            // below also fall through without action.
            if (identifier is null || identifier.Equals(string.Empty))
            {
                return;
            }
            if (identifier.Equals("baseFilePicker"))
            {
                OpenFilePickerDialog();
                return; 
            }
            // "open" and "cancel" lead to the same handlers as the Return and Escape keys.
            if (identifier.Equals("open"))
            {
                OpenObject();
                return;
            }
            if (identifier.Equals("cancel"))
            {
                CancelStep();
                return;
            }
        }

        /// <summary>
        /// handles a partload finded (apply / cancel)
        /// </summary>
        private void OnPartLoadFinish(PartManagerControl.FinishStatus status)
        {
            // None and any unlisted status do nothing and leave the step open.
            switch (status)
            {
            case PartManagerControl.FinishStatus.None:
                break;
            case PartManagerControl.FinishStatus.Apply:
                OpenObject();
                break;
            case PartManagerControl.FinishStatus.Cancel:
                CancelStep();
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// opens the object
        /// </summary>
        protected void OpenObject()
        {
            Logger logger = new Logger("bridaLia.Controls.OpenObject");
            logger.Log_Debug("Open project", "SettingsWindow.xaml.cs", 109, "PartManagerContentPanel_ToolbarButtonClickEvent");

            try
            {
                logger.Log_Debug("Check for valid selected project", "PartManagerStepControl.xaml.cs", 118, "PartManagerContentPanel_ToolbarButtonClickEvent");
                // With nothing selected, Open is silent: no message and no close.
                if (SelectedPart == null)
                {
                    return;
                }

                logger.Log_Debug("Trigger Window.Close()", "PartManagerStepControl.xaml.cs", 127, "PartManagerContentPanel_ToolbarButtonClickEvent");
                if (CloseStepEvent != null)
                {
                    // An exception thrown by a subscriber is caught below and shown to the user
                    // instead of propagating.
                    CloseStepEvent(true, ViewModel);
                }
            }
            catch (Exception ex)
            {
                // The message box title is the translated application name.
                CustomMessageBox.ShowMessageBox(ex.Message, ((fmWPFBase.Globals)Globals.GetInstance()).TranslatedAppName, InformationBoxButtons.OK, InformationBoxIcon.Error);
            }
        }

        /// <summary>
        /// cancels the open project step
        /// </summary>
        protected void CancelStep()
        {
            // Cancelling needs no selection; subscribers receive the current view model with
            // success false.
            if (CloseStepEvent != null)
            {
                CloseStepEvent(false, ViewModel);
            }
        }

        /// <summary>
        /// handles a toolbar page change
        /// </summary>
        protected virtual void OnToolbarPageChanged(string identifier)
        {
            // in derivations, if needed
        }

        /// <summary>
        /// handles a animation event
        /// </summary>
        protected virtual void OnAnimationStatus(bool running)
        {
            // Null-guarded because mPartFileControl is only set by derivations.
            if (mPartFileControl != null)
            {
                mPartFileControl.AnimationStatus(running);
            }
        }

        #endregion

        #region Download events

        /// <summary>
        /// called when something has changed in the view model
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// called when something has changed in the view model
        /// </summary>
        private void PartFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// handles a part item double click
        /// </summary>
        /// <param name="pItem"></param>
        private void OnPartItemDoubleClick(bridaLia.DataBinding.PartItem pItem)
        {
            Logger logger = new Logger("bridaLia.Controls.PartManagerStepControl.PartItemDoubleClickEvent");

            // A null item is ignored. Unlike OpenObject, this path does not consult SelectedPart
            // or the current page.
            if (pItem == null)
            {
                return;
            }

            logger.Log_Debug("Trigger Window.Close()", "PartManagerStepControl.xaml.cs", 127, "PartItemDoubleClickEvent");
            if (CloseStepEvent != null)
            {
                CloseStepEvent(true, ViewModel);
            }
        }

        /// <summary>
        /// handles a file item double click
        /// </summary>
        /// <param name="path"></param>
        private void FilePicker_FileItemDoubleClickEvent(string path)
        {
            Logger logger = new Logger("bridaLia.Controls.FilePicker_FileItemDoubleClickEvent");

            // The path must be non-empty and name an existing file before the step closes.
            if (string.IsNullOrEmpty(path) || (!System.IO.File.Exists(path)))
            {
                return;
            }

            logger.Log_Debug("Trigger Window.Close()", "PartManagerStepControl.xaml.cs", 207, "FilePicker_FileItemDoubleClickEvent");
            if (CloseStepEvent != null)
            {
                CloseStepEvent(true, ViewModel);
            }
        }

        /// <summary>
        /// gets the slot idx
        /// </summary>
        public virtual int SelectedSlotIdx
        {
            get
            {
                // The base control has a single slot and always reports 0; derivations override
                // this.
                return 0;
            }
        }
        #endregion

        #region Utilities

        /// <summary>
        /// gets the view model of the 
        /// </summary>
        public PartManagerViewModel ViewModel
        {
            get
            {
                // Null before construction finishes; callers such as OpenFilePickerDialog check
                // for it.
                if (mPartManagerControl == null)
                {
                    return null;
                }

                return mPartManagerControl.ViewModel;
            }
        }

        /// <summary>
        /// opens the standard dialog
        /// </summary>
        protected void OpenFilePickerDialog()
        {
            // These stay null when the view model or its intended entries are absent; otherwise
            // they preselect type, material and color in the dialog.
            IPartType pType = null;
            Material pMaterial = null;
            ColorDefinition pColor = null;
            if (ViewModel != null)
            {
                if (ViewModel.IntendedPartType != null)
                {
                    pType = ViewModel.IntendedPartType.PartType;
                }
                if (ViewModel.IntendedMaterial != null)
                {
                    pMaterial = ViewModel.IntendedMaterial.Material;
                }
                if (ViewModel.IntendedColor != null)
                {
                    pColor = ViewModel.IntendedColor.ColorDef;
                }
            }
            // Both the dialog and the converted icon are disposed when the using blocks end.
            using (PartFileDialog dlg = new PartFileDialog(pType, pMaterial, pColor, false))
            {
                using (System.Drawing.Icon appIcon = GraphicsUtil.ImageToIcon(fmInterfaceBase.Globals.GetOverlayBitmap("folder_24", true)))
                {
                    dlg.Icon = appIcon;
                    dlg.StartLocation = AddonWindowLocation.Center;

                    dlg.DefaultViewMode = OS.FolderViewMode.Icon;
                    dlg.OpenDialog.Multiselect = false;
                    // Start folder fallback: the last used folder if it still exists, otherwise
                    // "..\\..\\testData\\Objects" combined with the application base directory if
                    // that exists, otherwise the base directory itself.
                    string startPath = Sylenix.Dental.AppGlobals.Instance().GetValue("lastUsedPartFolder") as string;
                    if (startPath != null && System.IO.Directory.Exists(startPath))
                    {
                        dlg.OpenDialog.InitialDirectory = startPath;
                    }
                    else
                    {
                        string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                        string testOchPath = PathUtil.GetCombinedPath(baseDir, "..\\..\\testData\\Objects");
                        if ((testOchPath != null) && System.IO.Directory.Exists(testOchPath))
                        {
                            dlg.OpenDialog.InitialDirectory = testOchPath;
                        }
                        else
                        {
                            dlg.OpenDialog.InitialDirectory = baseDir;
                        }
                    }
                    dlg.OpenDialog.AddExtension = true;
                    dlg.OpenDialog.Filter = Globals.GetInstance().PartFileFilter(true);
                    // The stored value is the int written at the end of this method after a
                    // successful pick; without one, the first filter is used, since FilterIndex is
                    // 1-based.
                    if ((Sylenix.Dental.AppGlobals.Instance().GetValue("lastUsedPartFilter")) != null)
                    {
                        dlg.OpenDialog.FilterIndex = (int)(Sylenix.Dental.AppGlobals.Instance().GetValue("lastUsedPartFilter"));
                    }
                    else
                    {
                        dlg.OpenDialog.FilterIndex = 1;
                    }
                    // Blocks until the user closes the dialog.
                    DialogUtil.ShowModalDialog(dlg);
                    
                    ((fmWPFBase.Globals)Globals.GetInstance())?.GetMainAppWindow()?.Activate(); // Bugfix #50018: If dialog not maximised, move main window to front.

                    // Folder and filter are remembered only after a confirmed pick, so a cancelled
                    // dialog leaves the previous start folder in place.
                    if (dlg.FileOK)
                    {
                        Sylenix.Dental.AppGlobals.Instance().SetValue("lastUsedPartFolder", System.IO.Path.GetDirectoryName(dlg.OpenDialog.FileName));
                        Sylenix.Dental.AppGlobals.Instance().SetValue("lastUsedPartFilter", dlg.OpenDialog.FilterIndex);
                        if (dlg != null)
                        {
                            int selectedIndex = dlg.SelectedSlotIdx;
                        }

                        // FileNames falls back to the single FileName. With Multiselect off, only
                        // the first entry is used.
                        string[] fileNames;
                        if (dlg.OpenDialog.FileNames != null)
                        {
                            fileNames = dlg.OpenDialog.FileNames; 
                        }
                        else
                        {
                            fileNames = new string[] { dlg.OpenDialog.FileName }; 
                        }
                        
                        // The path becomes an empty string when no file name is available.
                        this.ViewModel.PartFilePath = ((fileNames != null) && (fileNames.Length > 0)) ? fileNames[0] : string.Empty;
                        // The dialog's chosen type, material and color replace the intended values
                        // that seeded it, wrapped in new data-binding items.
                        this.ViewModel.IntendedPartType = new bridaLia.DataBinding.PartTypeItem(dlg.PartType);
                        this.ViewModel.IntendedMaterial = new bridaLia.DataBinding.MaterialItem(dlg.Material);
                        this.ViewModel.IntendedColor = new bridaLia.DataBinding.ColorItem(dlg.ColorDef);


                        // exit and invoke event
                        CloseStepHandler handler = this.CloseStepEvent;
                        if (handler != null)
                        {
                            handler(true, this.ViewModel);
                        }
                    }
                }
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// handles a app keydown
        /// </summary>
        /// <param name="args"></param>
        private void AppKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Apply
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Handled is set even when OpenObject returned early for lack of a selection, so
                // Return never reaches other handlers while this is registered.
                OpenObject();
                e.Handled = true;
            }

            // Cancel
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Escape always closes the step with success false.
                CancelStep();
                e.Handled = true;
            }
        }

        #region methods for interaction 

        /// <summary>
        /// enables the interaction
        /// </summary>
        /// <param name="enable"></param>
        public virtual void EnableInteraction(bool enable)
        {
            if (mPartManagerControl != null)
            {
                mPartManagerControl.EnableInteraction(enable);
            }

            if (mPartManagerControl != null)
            {
                mPartManagerControl.EnableInteraction(enable);
            }

            // Deregistering before registering keeps repeated enable calls from adding the key
            // handler twice.
            if (enable)
            {
                // don't double register / deregister
                fmWPFApp.Interaction.WPF.AppNavigations.Instance.DeregisterKeyDown(AppKeyDown);
                fmWPFApp.Interaction.WPF.AppNavigations.Instance.RegisterKeyDown(AppKeyDown);
            }
            else
            {
                fmWPFApp.Interaction.WPF.AppNavigations.Instance.DeregisterKeyDown(AppKeyDown);
            }
        }

        /// <summary>
        /// initiates the user action recordings
        /// </summary>
        protected virtual void InitUserActionRecordings()
        {
            // Each child is called only if it exists; this runs once, from the first Loaded event.
            if (mPartManagerControl != null)
            {
                mPartManagerControl.InitUserActionRecordings();
            }
            if (mPartFileControl != null)
            {
                mPartFileControl.InitUserActionRecordings();
            }
        }

        /// <summary>
        /// releases the user action recordings
        /// </summary>
        protected virtual void ReleaseUserActionRecordings()
        {
            // Called from OnClosing. After the children, ReleasePageSelection gives derivations a
            // chance to undo their page selection.
            if (mPartManagerControl != null)
            {
                mPartManagerControl.ReleaseUserActionRecordings();
            }
            if (mPartFileControl != null)
            {
                mPartFileControl.ReleaseUserActionRecordings();
            }
            ReleasePageSelection();
        }

        #endregion
    }
}
