/*
 * Hosts the application's main window: it creates the view model, connects it to command,
 * model-view and environment-load events, and places overlay controls on the panels over the 3D
 * view. Loading runs in stages. The constructor creates the environment and message overlays.
 * OnLoad restores recorded layout values, builds the column lookup and arranges the columns for
 * the operation side. OnPostLoad zooms the scene and restores the window placement. A stack of
 * info ids decides which overlay is shown on the top graphical panel, and while commands run the
 * environment overlay is disabled.
 */
using dorviTor.AppLogic;
using fmHyperDentExpress.Companion;
using bridaLia;
using bridaLia.AppLogic;
using bridaLia.Operation;
using fmInterfaceBase.Commands;
using fmUtilities;
using fmWPFApp;
using fmWPFBase.Settings;
using fmWPFBase.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace dorviTor {
    /// <summary>
    /// WPF-Version of the HyperDent compact version application.
    /// </summary>
    public sealed partial class dorviTorWindow : bridaLiaWindow {

        /// <summary>
        /// Set at the end of the first Dispose(bool) pass, so the cleanup guarded by it runs only
        /// once.
        /// </summary>
        private bool mHasBeenDisposed = false;
        /// <summary>
        /// Created in the constructor and started in OnLoad, where its NavigationChanged event is
        /// hooked. It is unhooked and destroyed in CloseAllContents.
        /// </summary>
        private ModelViewListener mModelViewListener;

        /// <summary>
        /// Constructor.
        /// </summary>
        public dorviTorWindow() {
            // The stack has to exist before any overlay is shown. It starts empty and gets its
            // "EnvironmentInfo" base entry on first use.
            mGraphicalInfoIDs = new Stack<string>();

            InitializeComponent();
            // ViewModel is only a cast of DataContext, so every line below that reads ViewModel
            // depends on this assignment coming first.
            DataContext = new DorviTorViewModel();

            mModelViewListener = new ModelViewListener();

            // Unsubscribed in CloseAllContents. The handler keeps the message panel's alignment
            // and the button tooltip in step with the expanded flag.
            ViewModel.PropertyChanged += OnPropertyChanged;
            // The button beside the message line expands or collapses it.
            MessageExpandedButton.Command = ViewModel.MessageExpandedCommand;

            InitializeUIComponent();

            // Runs before LoadUserInterface, so the project assembly list in the globals is
            // already filled when the interface is loaded.
            SetAssemblies();
            LoadUserInterface();

            // With no selection manager nothing happens. A missing globals instance, command
            // context or model passes null to InitializeControls instead.
            SelectionOperationManager.Instance?.InitializeControls(Globals.GetInstance()?.GetCommandContext()?.Model);

            // The overlays over the views live as long as the window; the model views they watch
            // exist once the model view listener has initialized them.
            Create_Environment();
            Create_PrepPartMessages();
            // SetModelRefs initializes mEnvControl, so it has to follow Create_Environment.
            SetModelRefs();

            // Both subscriptions are undone later: the model view event in CloseAllContents and
            // the environment load callback in Dispose.
            ModelViewHandler.Instance.ModelViewChangedEvent += OnModelViewChanged;
            fmHyperDent.AppLogic.AppEvents.GetInstance().RegisterEnvironmentLoad(OnEnvironmentLoad);
        }

        #region Attributes

        /// <summary>
        /// The view model of this window.
        /// </summary>
        public DorviTorViewModel ViewModel {
            get {
                // Gives null if DataContext holds anything other than a DorviTorViewModel, which
                // is why most callers reach it through ?.
                return DataContext as DorviTorViewModel;
            }
        }

        /// <summary>
        /// Will be called after this appWindow finished loading.
        /// </summary>
        public override void OnLoad() {
            base.OnLoad();

            // The command info text object may be absent. The same null check guards the matching
            // unsubscription in Dispose.
            if (fmInterfaceBase.Commands.CommandContext.CommandInfoText != null) {
                fmInterfaceBase.Commands.CommandContext.CommandInfoText.UpdateTextFromType += OnCommandUpdateTextFromType;
            }

            ViewModel?.OnLoaded();

            // An exception from restoring recorded layout, starting the listener or notifying the
            // wizard is shown in an error box instead of aborting the load. The button the user
            // picks in that box is not used.
            try {
                // Builds the column lookup that ReactOnOperationAlignment needs and then applies
                // the current operation side once.
                InitUserActionRecordings();

                if (mModelViewListener != null) {
                    // Hooked before the listener's own OnLoad runs, and unhooked again in
                    // CloseAllContents.
                    mModelViewListener.NavigationChanged += OnNavigationChanged;
                    mModelViewListener.OnLoad();
                }

                WizardStepManager.Instance?.OnMainWindowLoad(this);

            } catch(Exception ex) {
                Sylenix.Utils.LocString caption = new Sylenix.Utils.LocString("Msg_Title_Error", "Error");
                
                InfoBox.CustomMessageBox.ShowMessageBox(ex.Message, caption.GetString(), InfoBox.InformationBoxButtons.OKCancel, InfoBox.InformationBoxIcon.Error);
            }
        }

        /// <summary>
        /// Is called after appWindow was loaded and is being validated.
        /// </summary>
        public override void OnPostLoad() {
            base.OnPostLoad();

            try {
                InitFinalUserActionRecordings();

                // Reached through a null-conditional chain, so without a model view, controller or
                // scene the initial zoom to fit all objects is skipped.
                var scene = ModelView?.Controller?.Scene;

                if (scene != null) {
                    scene.ZoomAllImmediate();
                }

                // Notifies the wizard after the recorded placement has been applied and the scene
                // has been zoomed.
                WizardStepManager.Instance.OnMainWindowReady(this);


            } catch (Exception ex) {
                Sylenix.Utils.LocString caption = new Sylenix.Utils.LocString("Msg_Title_Error", "Error");
                
                InfoBox.CustomMessageBox.ShowMessageBox(ex.Message, caption.GetString(), InfoBox.InformationBoxButtons.OKCancel, InfoBox.InformationBoxIcon.Error);
            }
        }

        /// <summary>
        /// Assigned from outside. When it is non-null, ReactOnOperationAlignment moves it to the
        /// model view's column: 2 when the operation side is left, 0 when it is right.
        /// </summary>
        public System.Windows.FrameworkElement MViewMenu { get; set; }

        #endregion Attributes

        #region Operations


        /// <summary>
        /// Runs the license, path and settings checks in that order, and only then the base class
        /// checks.
        /// </summary>
        protected override void CheckEnvironment() {
            CheckLicenseExpiration();
            CheckSystemPaths();
            CheckSystemSettings();
            base.CheckEnvironment();
        }

        /// <summary>
        /// This function cleans up the resources that are being used.
        /// </summary>
        public void Dispose() {
            // Standard dispose pattern: the real work happens in Dispose(bool), and suppressing
            // finalization keeps the finalizer from running the cleanup a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This function cleans up the resources that are being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // The base class is disposed on every call; only the part below is guarded by
            // mHasBeenDisposed.
            base.Dispose(disposing);
            if (mHasBeenDisposed) {
                return;
            }

            // Handler removal and overlay teardown happen only on an explicit Dispose, not when
            // called with disposing false.
            if (disposing) {
                fmHyperDent.AppLogic.AppEvents.GetInstance().DeregisterEnvironmentLoad(OnEnvironmentLoad);

                if (fmInterfaceBase.Commands.CommandContext.CommandInfoText != null) {
                    fmInterfaceBase.Commands.CommandContext.CommandInfoText.UpdateTextFromType -= OnCommandUpdateTextFromType;
                }

                mEnvControl?.Destroy();
                mPrepPartMessagesControl?.Destroy();

                // The view model is told the window is closing as the last managed step.
                ViewModel?.OnClosing();
            }

            mHasBeenDisposed = true;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // When messages are expanded the bottom panel is centered; when collapsed it sits at
            // the left. The tooltip names what the next button press will do.
            if (e.PropertyName == nameof(DorviTorViewModel.IsInteractionMessageExpanded)) {
                viewBottomCenterPanel.HorizontalAlignment = ViewModel.IsInteractionMessageExpanded ? System.Windows.HorizontalAlignment.Center : System.Windows.HorizontalAlignment.Left;
                MessageExpandedButton.ToolTip = ViewModel.IsInteractionMessageExpanded ?
                    MultiLanguageUtil.TranslateStringID("Compact_CloseMessages", "Close messages") :
                    MultiLanguageUtil.TranslateStringID("Compact_ShowMessages", "Show messages");
            }
        }

        private void OnModelViewChanged(SceneView sceneView, bool isFirstUse) {
            // A null view is ignored. Switching to any view other than the load-part view closes
            // the drag part info control.
            if (sceneView == null) {
                return;
            }
            if (!(sceneView is LoadPartSceneView)) {
                dragPartInfoControl?.Close();
            }
        }

        /// <summary>
        /// Returns the main container UI element.
        /// </summary>
        /// <returns>The main container UI element.</returns>
        public override System.Windows.Controls.UIElementCollection GetMainContainer() {
            // Returns the live children collection, so callers that add to it change the grid
            // directly. The getters below likewise hand out named XAML elements.
            return appWindowGrid.Children;
        }

        /// <summary>
        /// Returns the top bar container UI element.
        /// </summary>
        /// <returns>The top bar container UI element.</returns>
        public override System.Windows.Controls.UIElementCollection GetTopBarContainer() {
            return mainMenuBarGrid.Children;
        }

        /// <summary>
        /// Returns the UI Element that contains the views.
        /// </summary>
        /// <returns>The container element.</returns>
        public override System.Windows.UIElement GetViewContainer() {
            return viewsGrid;
        }

        /// <summary>
        /// Returns the UI Element that contains the views.
        /// </summary>
        /// <returns>The container element.</returns>
        public override System.Windows.UIElement GetOperationContainer() {
            return operationBaseGrid;
        }

        /// <summary>
        /// Returns the UI Element that contains top controls.
        /// </summary>
        /// <returns>The container element.</returns>
        public override System.Windows.UIElement GetTopControlContainer() {
            return topWindowGrid;
        }
        /// <summary>
        /// Returns the UI Element that contains base controls.
        /// </summary>
        /// <returns>The container element.</returns>
        public override System.Windows.UIElement GetBaseControlContainer() {
            return baseWindowGrid;
        }


        #endregion Operations


        #region Eventhandlers

        /// <summary>
        /// This command handler is called when a command is being qued.
        /// </summary>
        /// <param name="cmd">The command in its initial state.</param>
        protected override void CommandStarted(Command cmd) {
            // Null commands and those marked DirectExec leave both the part info setting and the
            // environment overlay untouched.
            if (cmd == null || cmd.DirectExec) {
                return;
            }
            if (!(cmd is InstantCommand)) {
                // For any non-instant command, a stored false for isPartInfoVisible is switched to
                // true. A setting that is not present at all stays unset.
                var propertyValue = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("isPartInfoVisible");
                if ((propertyValue != null) && ((bool)propertyValue == false)) {
                    Sylenix.AppBase.Application.Instance?.AppSettings?.SetValue("isPartInfoVisible", true);
                }
            }
            // The environment overlay stays disabled while a command is queued or running, and
            // CommandEnded decides when to enable it again.
            mEnvControl?.SetEnabled(false);
        }

        /// <summary>
        /// This command handler is called when a command has finished.
        /// </summary>
        /// <param name="cmd">The command.</param>
        protected override void CommandEnded(Command cmd) {
            // Another command may still be current when this one ends. CurrentCommand tells
            // whether anything is still active.
            CommandHandler cmdHandler = CommandHandler.GetInstance();
            Command curCmd = cmdHandler?.CurrentCommand;
            if (curCmd != null) {
                // Idle processing on the model runs only while some command is still current.
                Model.IdleProcessing();
            }
            if (!(cmd is InstantCommand)) {
                var propertyValue = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("isPartInfoVisible");
                if ((propertyValue != null) && ((bool)propertyValue == false)) {
                    Sylenix.AppBase.Application.Instance?.AppSettings?.SetValue("isPartInfoVisible", true); // ensure visibility
                }
            }
            // Example: one command ends while another is still current, so curCmd is non-null and
            // the overlay stays disabled. Only when no command remains is it enabled again.
            mEnvControl?.SetEnabled(curCmd == null);
        }

        /// <summary>
        /// Loads the part file a macro (or the command line) opens into the tray and hands the tray's parts on.
        /// </summary>
        protected override void MacroHandler_OpenObject(string file, string name) {
            // Loads the file into the tray view's model view. If the tray view or its model view
            // is missing, the load is skipped but tray handling below still runs.
            ModelViewHandler.Instance?.TraySceneView?.ModelView?.LoadObject(file, name);
            MacroHandler_HandlePartsInTray();
        }

        /// <summary>
        /// This function handles the partsInTray.
        /// </summary>
        protected override void MacroHandler_HandlePartsInTray() {
            try {
                // Errors from handling the tray parts are shown in a box captioned with the
                // translated application name instead of reaching the macro caller.
                LoadObjectHandler.Instance?.HandlePartsInTray();

            } catch (Exception ex) {
                InfoBox.CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Called when the operation alignment has changed.
        /// </summary>
        /// <param name="operAlign">The operation alignment.</param>
        public override void OnOperationAlignmentChanged(int operAlign) {
            // The value passed in is not used. ReactOnOperationAlignment reads the current side
            // from the globals.
            ReactOnOperationAlignment();
        }

        #endregion Eventhandlers


        #region Functions

        #region Controls

        /// <summary>
        /// Created once and added to the top graphical panel; the null check turns later calls into
        /// no-ops.
        /// </summary>
        private void Create_PrepPartMessages() {
            if (mPrepPartMessagesControl != null) {
                return;
            }
            mPrepPartMessagesControl = new Controls.PreparePartMessagesControl() {
                Margin = new System.Windows.Thickness(0, 0, 7, 5),
                MinWidth = 75,
            };
            viewGraphicalTopPanel?.Children.Add(mPrepPartMessagesControl);
        }

        /// <summary>
        /// The environment overlay is the base entry of the graphical info stack, so it is created
        /// and added to the panel right away rather than on demand.
        /// </summary>
        private void Create_Environment() {
            if (mEnvControl != null) {
                return;
            }
            mEnvControl = new Controls.EnvironmentControl() {
                Margin = new System.Windows.Thickness(5, 2, 5, 5),
                MinWidth = 250,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top
            };

            Grid.SetColumn(mEnvControl, 0);
            Grid.SetRow(mEnvControl, 0);
            viewGraphicalTopPanel?.Children.Add(mEnvControl);
        }

        /// <summary>
        /// Unlike the environment overlay, this control is only created here and not added to a
        /// panel. HandleGraphicalInfo adds it to and removes it from the top panel.
        /// </summary>
        private void Create_MovePartInfo() {
            if (mMovePartInfoControl != null) {
                return;
            }
            mMovePartInfoControl = new Controls.MovePartInfoControl() {
                Margin = new System.Windows.Thickness(7, 0, 7, 5),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom
            };

            Grid.SetColumn(mMovePartInfoControl, 0);
            Grid.SetRow(mMovePartInfoControl, 0);
        }

        /// <summary>
        /// Created on first use only. Placing it on the top panel is left to HandleGraphicalInfo,
        /// in the same way as the move overlay.
        /// </summary>
        private void Create_TiltPartInfo() {
            if (mTiltPartInfoControl != null) {
                return;
            }
            mTiltPartInfoControl = new Controls.TiltPartInfoControl() {
                Margin = new System.Windows.Thickness(7, 0, 7, 5),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Bottom
            };

            Grid.SetColumn(mTiltPartInfoControl, 0);
            Grid.SetRow(mTiltPartInfoControl, 0);
        }

        /// <summary>
        /// Stack of overlay ids for the top graphical panel. Only the id on top is shown, and
        /// "EnvironmentInfo" is pushed as the base whenever the stack is found empty.
        /// </summary>
        private readonly Stack<string> mGraphicalInfoIDs;

        /// <summary>
        /// Example: with an empty stack, ShowGraphicalInfo("MovePartInfo") pushes
        /// "EnvironmentInfo", hides it, pushes "MovePartInfo" and shows it, leaving two entries.
        /// Showing the same id again pushes a second copy, so each show needs its own hide.
        /// </summary>
        public void ShowGraphicalInfo(string id) {
            if (mGraphicalInfoIDs.Count == 0) {
                mGraphicalInfoIDs.Push("EnvironmentInfo");
            }

            HandleGraphicalInfo(mGraphicalInfoIDs.Peek(), false);
            mGraphicalInfoIDs.Push(id);
            HandleGraphicalInfo(id, true);
        }

        /// <summary>
        /// Pops and hides entries until one equal to id has been removed, then shows the new top.
        /// Example: with EnvironmentInfo, MovePartInfo, TiltPartInBlank, hiding "MovePartInfo"
        /// hides tilt and move and shows the environment overlay. The loop ends only on a match, so
        /// the id is expected to be on the stack.
        /// </summary>
        public void HideGraphicalInfo(string id) {
            if (mGraphicalInfoIDs.Count == 0) {
                mGraphicalInfoIDs.Push("EnvironmentInfo");
            }

            string peekId;
            do {
                peekId = mGraphicalInfoIDs.Pop();
                HandleGraphicalInfo(peekId, false);
            } while (id != peekId);

            HandleGraphicalInfo(mGraphicalInfoIDs.Peek(), true);
        }

        /// <summary>
        /// Only the three ids tested here have an effect; any other id passes through. The Contains
        /// checks keep an element from being added twice, which WPF rejects because an element can
        /// have only one parent panel.
        /// </summary>
        private void HandleGraphicalInfo(string id, bool show) {
            if (id == "EnvironmentInfo") {
                if (viewGraphicalTopPanel != null) {
                    if (show) {
                        if (!viewGraphicalTopPanel.Children.Contains(mEnvControl)) {
                            viewGraphicalTopPanel.Children.Add(mEnvControl);
                        }
                    } else {
                        if (viewGraphicalTopPanel.Children.Contains(mEnvControl)) {
                            viewGraphicalTopPanel.Children.Remove(mEnvControl);
                        }
                    }
                }
            }

            if (id == "MovePartInfo") {
                Create_MovePartInfo();
                if (viewGraphicalTopPanel != null) {
                    if (show) {
                        if (!viewGraphicalTopPanel.Children.Contains(mMovePartInfoControl)) {
                            viewGraphicalTopPanel.Children.Add(mMovePartInfoControl);
                        }
                    } else {
                        if (viewGraphicalTopPanel.Children.Contains(mMovePartInfoControl)) {
                            viewGraphicalTopPanel.Children.Remove(mMovePartInfoControl);
                        }
                    }
                }

                // Attach and Detach run even when the top panel is null, so the control's own
                // state follows the show flag whatever its placement.
                if (show) {
                    mMovePartInfoControl.Attach();
                } else {
                    mMovePartInfoControl.Detach();
                }
            }

            if (id == "TiltPartInBlank") {
                Create_TiltPartInfo();
                if (viewGraphicalTopPanel != null) {
                    if (show) {
                        if (!viewGraphicalTopPanel.Children.Contains(mTiltPartInfoControl)) {
                            viewGraphicalTopPanel.Children.Add(mTiltPartInfoControl);
                        }
                    } else {
                        if (viewGraphicalTopPanel.Children.Contains(mTiltPartInfoControl)) {
                            viewGraphicalTopPanel.Children.Remove(mTiltPartInfoControl);
                        }
                    }
                }

                if (show) {
                    mTiltPartInfoControl.Attach();
                } else {
                    mTiltPartInfoControl.Detach();
                }
            }
        }


        /// <summary>
        /// Created lazily when navigation mode 1 is active and added to the app window grid. After
        /// that it is only collapsed, never removed.
        /// </summary>
        private fmWPFApp.Controls.NavTouchControl mNavTouchControl;
        private void Create_NavTouch() {
            if (mNavTouchControl != null) {
                return;
            }
            mNavTouchControl = new fmWPFApp.Controls.NavTouchControl() {
                Margin = new Thickness(20),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            if (appWindowGrid != null) {
                appWindowGrid.Children.Add(mNavTouchControl);
            }
        }

        /// <summary>
        /// Created lazily when navigation mode 2 is active and added to the app window grid. Like
        /// the mode 1 control, it is only collapsed afterwards.
        /// </summary>
        private fmWPFApp.Controls.NavSingleTouchControl mNavSingleTouchControl;
        private void Create_NavSingleTouch() {
            if (mNavSingleTouchControl != null) {
                return;
            }
            mNavSingleTouchControl = new fmWPFApp.Controls.NavSingleTouchControl() {
                Margin = new Thickness(20),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            if (appWindowGrid != null) {
                appWindowGrid.Children.Add(mNavSingleTouchControl);
            }
        }

        /// <summary>
        /// Reads the touch flag and the navigation mode from the AppGlobals instance rather than
        /// from the application settings used by HandleTouchControls. A missing mode counts as 0,
        /// which collapses both navigation controls.
        /// </summary>
        private void HandleMainUIProperties() {
            Sylenix.Dental.AppGlobals globals = Sylenix.Dental.AppGlobals.Instance();

            if (globals != null) {
                bool touchManipulationEnabled = (bool)(globals.GetValue("enableTouchManipulation"));
                object m = globals.GetValue("navigationModeTouchControl");
                int mode = (m != null) ? (int)m : 0;

                // handle navigation mode touch
                if (touchManipulationEnabled) {
                    // Mode 1 with touch enabled shows NavTouchControl. Any other mode, or touch
                    // disabled, collapses it if it already exists.
                    if (mode == 1) {
                        Create_NavTouch();
                        mNavTouchControl.Visibility = System.Windows.Visibility.Visible;
                    } else {
                        if (mNavTouchControl != null) {
                            mNavTouchControl.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                } else {
                    if (mNavTouchControl != null) {
                        mNavTouchControl.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                if (touchManipulationEnabled) {
                    // Mode 2 with touch enabled shows NavSingleTouchControl. Otherwise it is
                    // collapsed if it already exists.
                    if (mode == 2) {
                        Create_NavSingleTouch();
                        mNavSingleTouchControl.Visibility = System.Windows.Visibility.Visible;
                    } else {
                        if (mNavSingleTouchControl != null) {
                            mNavSingleTouchControl.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                } else {
                    if (mNavSingleTouchControl != null) {
                        mNavSingleTouchControl.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
        }


        /// <summary>
        /// These overrides give the base window class access to the operation header, text and
        /// image elements defined in XAML.
        /// </summary>
        public override Grid OperationGrid => operationGrid;

        public override Border OperationHeaderGrid => operationHeaderGrid;

        public override TextBlock OperationTextBlock => operationTextBlock;

        public override Image OperationImage => operationImage;

        public override void AddVolatileToolbar(FrameworkElement toolbar) {
            // Null toolbars are ignored. Otherwise adding and removing is passed on to the
            // navigation view control, if there is one.
            if (toolbar == null) {
                return;
            }
            navViewControl?.AddVolatileToolbar(toolbar);
        }
        public override void RemoveVolatileToolbar(FrameworkElement toolbar) {
            if (toolbar == null) {
                return;
            }
            navViewControl?.RemoveVolatileToolbar(toolbar);
        }


        /// <summary>
        /// Built on the first OnTopElements call and cached from then on. Children added to these
        /// grids later are not picked up.
        /// </summary>
        private List<UIElement> mTopElements = null;

        /// <summary>
        /// Returns the top elements.
        /// </summary>
        /// <returns>The top elements.</returns>
        protected override List<UIElement> OnTopElements() {
            if (mTopElements == null) {
                mTopElements = new List<UIElement>();
                if (appWindowGrid != null) {
                    foreach (UIElement elem in appWindowGrid.Children) {
                        // Collects every child of the app window grid except the views grid. It
                        // then adds all operation base grid children, the header bar, both
                        // splitters and the bottom dock's children.
                        if ((elem != null) && (elem != viewsGrid)) {
                            mTopElements.Add(elem);
                        }
                    }
                }
                if (operationBaseGrid != null) {
                    foreach (UIElement elem in operationBaseGrid.Children) {
                        if (elem != null) {
                            mTopElements.Add(elem);
                        }
                    }
                }
                if (headerBar != null) {
                    mTopElements.Add(headerBar);
                }
                if (viewsSplitter != null) {
                    mTopElements.Add(viewsSplitter);
                }
                if (bottomDockSplitter != null) {
                    mTopElements.Add(bottomDockSplitter);
                }
                if (bottomDockGrid != null) {
                    foreach (UIElement elem in bottomDockGrid.Children) {
                        if (elem != null) {
                            mTopElements.Add(elem);
                        }
                    }
                }
            }
            return mTopElements;
        }

        /// <summary>
        /// Shows or hides a content control.
        /// </summary>
        /// <param name="show">Show/hide.</param>
        public override void ShowContentControl(UIElement control, bool show) {
            // Adding a control that already has a parent throws in WPF, so each show needs a
            // matching hide before the next show.
            if (contentWindowGrid != null) {
                if (show) {
                    contentWindowGrid.Children.Add(control);
                } else {
                    contentWindowGrid.Children.Remove(control);
                }
            }
        }

        public override void ShowTopControl(UIElement control, bool show) {
            if (topFullscreenWindowGrid != null) {
                if (show) {
                    topFullscreenWindowGrid.Children.Add(control);
                } else {
                    topFullscreenWindowGrid.Children.Remove(control);
                }

                // With a null background the empty fullscreen grid does not take hit tests, so
                // input reaches the views beneath it. With any child present it gets the panel
                // brush, or null if that resource is not found.
                topFullscreenWindowGrid.Background =
                    (topFullscreenWindowGrid.Children.Count > 0) ? TryFindResource("PanelBackgroundBrush") as Brush : null;
                
            }
        }

        /// <summary>
        /// Shows or hides a focus area control.
        /// </summary>
        /// <param name="show">Show/hide.</param>
        public override void ShowFocusAreaControl(System.Windows.UIElement control, bool show) {
            if (focusAreaGrid != null) {
                if (show) {
                    focusAreaGrid.Children.Add(control);
                } else {
                    focusAreaGrid.Children.Remove(control);
                }
            }
        }

        /// <summary>
        /// Handles the touch manipulation.
        /// </summary>
        /// <param name="enableTouchManipulation">If set to <c>true</c> enable/disable touch manipulation.</param>
        public override void HandleTouchManipulation(bool enableTouchManipulation) {
            // Passed on unchanged to the view model. A missing view model makes this a no-op.
            ViewModel?.HandleTouchManipulation(enableTouchManipulation);
        }

        /// <summary>
        /// Handles the touch controls for given set of touch manipulation flag.
        /// </summary>
        /// <param name="enableTouchManipulation">If set to <c>true</c> enable/disable touch manipulation.</param>
        public override void HandleTouchControls(bool enableTouchManipulation) {
            // Mode comes from the application settings. A missing value counts as 0, which
            // collapses both navigation controls even when touch is enabled.
            object m = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("navigationModeTouchControl");
            int mode = (m != null) ? (int)m : 0;

            // handle navigation mode single touch
            if (enableTouchManipulation) {
                if (mode == 2) {
                    Create_NavSingleTouch();
                    mNavSingleTouchControl.Visibility = System.Windows.Visibility.Visible;
                } else {
                    if (mNavSingleTouchControl != null) {
                        mNavSingleTouchControl.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            } else {
                if (mNavSingleTouchControl != null) {
                    mNavSingleTouchControl.Visibility = System.Windows.Visibility.Collapsed;
                }

            }

            // handle navigation mode touch 
            if (enableTouchManipulation) {
                if (mode == 1) {
                    Create_NavTouch();
                    mNavTouchControl.Visibility = System.Windows.Visibility.Visible;
                } else {
                    if (mNavTouchControl != null) {
                        mNavTouchControl.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            } else {
                if (mNavTouchControl != null) {
                    mNavTouchControl.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Updates the text based on the command type from the CommandContext.
        /// </summary>
        /// <param name="infoText">The message text.</param>
        /// <param name="messageType">Type of the message.</param>
        private void OnCommandUpdateTextFromType(string infoText, fmInterfaceBase.Commands.CommandMessage.MessageTypeEnum messageType) {
            // Stroke messages go to the bottom panel, which is hidden when the text is null or
            // empty. Any running top animation is jumped to its end state.
            if (messageType == fmInterfaceBase.Commands.CommandMessage.MessageTypeEnum.Stroke) {
                if (StrokeMessageTextBlock != null) {
                    StrokeMessageTextBlock.Text = infoText;
                }
                if (viewBottomCenterPanel != null) {
                    viewBottomCenterPanel.Visibility = String.IsNullOrEmpty(infoText) ? Visibility.Hidden : System.Windows.Visibility.Visible;
                }
                if (viewTopCenterPanel != null) {
                    mMessagesAnimation?.SkipToFill(viewTopCenterPanel);
                }
            } else {
                // Other message types go to the static top text, and the bottom panel is hidden
                // for them in every case.
                if (StrokeMessageStaticTextBlock != null) {
                    StrokeMessageStaticTextBlock.Text = infoText;
                }
                if (viewTopCenterPanel != null) {
                    if (String.IsNullOrEmpty(infoText)) {
                        mMessagesAnimation?.SkipToFill(viewTopCenterPanel);
                    } else {
                        // The storyboard is looked up from the resources on the first non-empty
                        // message. Later messages first skip the running animation to its end,
                        // then start it again.
                        if (mMessagesAnimation == null) {
                            mMessagesAnimation = TryFindResource("MessagesAnimation") as Storyboard;
                        } else {
                            mMessagesAnimation.SkipToFill(viewTopCenterPanel);
                        }
                        // Started as controllable, which SkipToFill needs in order to act on this
                        // same animation later.
                        mMessagesAnimation.Begin(viewTopCenterPanel, true);
                    }
                }
                if (viewBottomCenterPanel != null) {
                    viewBottomCenterPanel.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// While an edit operation runs the whole operation grid is disabled; passing false enables
        /// it again.
        /// </summary>
        public void HandleEditOperation(bool editOperationStarted) {
            if (operationGrid != null) {
                operationGrid.IsEnabled = !editOperationStarted;
            }
        }

        /// <summary>
        /// Handles the environment load events.
        /// </summary>
        /// <param name="loadBegins">If set to <c>true</c> load begins.</param>
        private void OnEnvironmentLoad(bool loadBegins) {
            // Only the end of an environment load refreshes the title and reloads the environment
            // overlay's data. The begin notification is ignored.
            if (!loadBegins) {
                SetTitle();
                if (mEnvControl != null && mEnvControl.ViewModel != null) {
                    mEnvControl.ViewModel.UpdateData();
                }
            }
        }

        /// <summary>
        /// Handles the header logo changed.
        /// </summary>
        public override void HeaderLogoChanged() {
            ViewModel?.OnHeaderLogoChanged();
        }

        /// <summary>
        /// Maps column names to the ColumnDefinition objects declared in XAML, so
        /// ReactOnOperationAlignment can rebuild both grids' column lists in a different order.
        /// </summary>
        private Dictionary<string, ColumnDefinition> mOperationAlignmentColumns;
        private void InitOperationAlignment() {
            // Rebuilt from scratch on each call. If the main grid is missing the map stays empty
            // and every lookup returns null.
            mOperationAlignmentColumns = new Dictionary<string, ColumnDefinition>();

            if (mainWindowGrid == null) {
                return;
            }

            // Dictionary.Add throws on a repeated key, so column names have to be unique across
            // both grids.
            foreach (ColumnDefinition def in mainWindowGrid.ColumnDefinitions) {
                if (def != null) {
                    mOperationAlignmentColumns.Add(def.Name, def);
                }
            }
            foreach (ColumnDefinition column in appWindowGrid.ColumnDefinitions) {
                if (column != null) {
                    mOperationAlignmentColumns.Add(column.Name, column);
                }
            }
        }
        /// <summary>
        /// Returns null when the map has not been built yet or holds no column with that name.
        /// </summary>
        private ColumnDefinition GetOperationAlignmentColumn(string identifier) {
            ColumnDefinition column;

            if (mOperationAlignmentColumns != null) {
                if (!mOperationAlignmentColumns.TryGetValue(identifier, out column)) {
                    return null;
                }
                return column;
            }    
            return null;
        }
        private void ReactOnOperationAlignment() {
            if (mainWindowGrid == null) {
                return;
            }

            HorizontalAlignment operAlign = Globals.GetInstance().OperationAlignment;
            // If there is no view model, the control bar counts as expanded.
            bool ctrlBarExpanded = ViewModel?.ControlBarExpanded ?? true;

            // Both grids are cleared before re-adding, because a ColumnDefinition can belong to
            // only one collection and the stored definitions are the very objects that were in
            // these lists.
            mainWindowGrid.ColumnDefinitions.Clear();
            ColumnDefinition mvColumn = GetOperationAlignmentColumn("modelView");
            ColumnDefinition opExpColumn = GetOperationAlignmentColumn("operationExpanded");
            ColumnDefinition opCollColumn = GetOperationAlignmentColumn("operationCollapsed");
            ColumnDefinition splExpColumn = GetOperationAlignmentColumn("gridSplitterExpanded");
            ColumnDefinition splCollColumn = GetOperationAlignmentColumn("gridSplitterCollapsed");

            appWindowGrid.ColumnDefinitions.Clear();
            ColumnDefinition awStarColumn = GetOperationAlignmentColumn("appWndStarColumn");
            ColumnDefinition awAutoColumn = GetOperationAlignmentColumn("appWndAutoColumn");

            // Example for left with the bar expanded: the main grid becomes operationExpanded,
            // gridSplitterExpanded, modelView. The operation panel then sits in column 0, the
            // splitter in 1, and the app and top windows in 2. The app window grid gets star then
            // auto, so overlays in its column 0 fill the star column.
            if (operAlign == HorizontalAlignment.Left) {
                mainWindowGrid.ColumnDefinitions.Add(ctrlBarExpanded ? opExpColumn : opCollColumn);
                mainWindowGrid.ColumnDefinitions.Add(ctrlBarExpanded ? splExpColumn : splCollColumn);
                mainWindowGrid.ColumnDefinitions.Add(mvColumn);

                appWindowGrid.ColumnDefinitions.Add(awStarColumn);
                appWindowGrid.ColumnDefinitions.Add(awAutoColumn);

                Grid.SetColumn(operationBaseGrid, 0);
                Grid.SetColumn(dragPartInfoControl, 0);
                Grid.SetColumn(viewsSplitter, 1);
                Grid.SetColumn(appWindowGrid, 2);
                Grid.SetColumn(topWindowGrid, 2);
                Grid.SetColumn(viewTopCenterPanel, 0);
                Grid.SetColumn(viewBottomPanel, 0);
                Grid.SetColumn(viewGraphicalTopPanel, 0);
                Grid.SetColumn(focusAreaGrid, 0);
                // Gets column 1 here and column 2 further down when the control exists; the later
                // call decides the final column.
                Grid.SetColumn(navViewControl, 1);

                // Leaves 20 on the outer and vertical edges and 0 toward the splitter.
                operationBaseGrid.Margin = new Thickness(20, 20, 0, 20);

                if (mNavTouchControl != null) {
                    mNavTouchControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                }
                if (mNavSingleTouchControl != null) {
                    mNavSingleTouchControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                }

                if (dragPartInfoControl != null) {
                    dragPartInfoControl.SetHorizontalAlignment(System.Windows.HorizontalAlignment.Right);
                }

                if (bottomDockSplitter != null) {
                    Grid.SetColumn(bottomDockSplitter, 0);
                }
                if (bottomDockGrid != null) {
                    Grid.SetColumn(bottomDockGrid, 0);
                }

                if (MViewMenu != null) {
                    Grid.SetColumn(MViewMenu, 2);
                }

                if (navViewControl != null) {
                    navViewControl.Margin = new Thickness(20);
                    navViewControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                    Grid.SetColumn(navViewControl, 2);

                }
            } else if (operAlign == HorizontalAlignment.Right) {
                // Mirrors the left layout: model view, splitter, operation. The app window grid
                // puts auto first, so the overlay panels move to column 1, which is now its star
                // column. Touch and navigation controls move to the left edge.
                mainWindowGrid.ColumnDefinitions.Add(mvColumn);
                mainWindowGrid.ColumnDefinitions.Add(ctrlBarExpanded ? splExpColumn : splCollColumn);
                mainWindowGrid.ColumnDefinitions.Add(ctrlBarExpanded ? opExpColumn : opCollColumn);

                appWindowGrid.ColumnDefinitions.Add(awAutoColumn);
                appWindowGrid.ColumnDefinitions.Add(awStarColumn);

                Grid.SetColumn(appWindowGrid, 0);
                Grid.SetColumn(topWindowGrid, 0);
                Grid.SetColumn(viewsSplitter, 1);
                Grid.SetColumn(operationBaseGrid, 2);
                Grid.SetColumn(dragPartInfoControl, 2);
                Grid.SetColumn(navViewControl, 0);
                Grid.SetColumn(focusAreaGrid, 1);
                Grid.SetColumn(viewTopCenterPanel, 1);
                Grid.SetColumn(viewBottomPanel, 1);
                Grid.SetColumn(viewGraphicalTopPanel, 1);

                // Mirrors the left margin: no gap toward the splitter, which is now on the panel's
                // left side.
                operationBaseGrid.Margin = new Thickness(0, 20, 20, 20);

                if (mNavTouchControl != null) {
                    mNavTouchControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                }
                if (mNavSingleTouchControl != null) {
                    mNavSingleTouchControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                }

                if (dragPartInfoControl != null) {
                    dragPartInfoControl.SetHorizontalAlignment(System.Windows.HorizontalAlignment.Left);
                }

                if (bottomDockSplitter != null) {
                    Grid.SetColumn(bottomDockSplitter, 2);
                }
                if (bottomDockGrid != null) {
                    Grid.SetColumn(bottomDockGrid, 2);
                }
                if (MViewMenu != null) {
                    Grid.SetColumn(MViewMenu, 0);
                }

                if (navViewControl != null) {
                    navViewControl.Margin = new Thickness(20);
                    navViewControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    Grid.SetColumn(navViewControl, 0);
                }
            }

            // Only Left and Right rebuild the columns. The view model is notified in every case.
            ViewModel?.ReactOnOperationAlignment();
        }

        /// <summary>
        /// Sets the open dialog position.
        /// </summary>
        /// <param name="control">The control.</param>
        public override void SetOpenDialogPosition(System.Windows.Forms.Control control) {
            if (control == null) {
                return;
            }
            // Only with the operation panel on the left is the dialog moved: to the panel's
            // top-left corner, converted from screen to window coordinates and truncated to whole
            // pixels. Otherwise its position is left as it is.
            if (Globals.GetInstance().OperationAlignment == System.Windows.HorizontalAlignment.Left) {
                System.Windows.Point ptScreen = operationBaseGrid.PointToScreen(new System.Windows.Point(0.0, 0.0));
                System.Windows.Point ptWindow = PointFromScreen(ptScreen);
                control.Left = (int)ptWindow.X;
                control.Top = (int)ptWindow.Y;
            }
        }

        public void AddToBottomDock(FrameworkElement control) {
            if (bottomDockGrid == null) {
                return;
            }
            // Clearing first means the dock holds at most one control, and the view model is then
            // marked as showing the dock.
            bottomDockGrid.Children.Clear();
            bottomDockGrid.Children.Add(control);
            ViewModel.BottomDockShown = true;
        }

        public void RemoveFromBottomDock(FrameworkElement control) {
            if (bottomDockGrid == null) {
                return;
            }
            // The shown flag is cleared even when the given control was not in the dock.
            bottomDockGrid.Children.Remove(control);
            ViewModel.BottomDockShown = false;
        }

        #endregion Controls


        /// <summary>
        /// Sets the assemblies to globals
        /// </summary>
        private void SetAssemblies() {
            // Always starts with this executable and four framework assemblies, found through
            // types they define. The command DLLs loaded below are appended to it.
            List<System.Reflection.Assembly> assemblies = new List<System.Reflection.Assembly>() {
                System.Reflection.Assembly.GetExecutingAssembly(),
                System.Reflection.Assembly.GetAssembly(typeof(bridaLiaWindow)),
                System.Reflection.Assembly.GetAssembly(typeof(fmAppWindow)),
                System.Reflection.Assembly.GetAssembly(typeof(fmHyperDent.fmHyperDentForm)),
                System.Reflection.Assembly.GetAssembly(typeof(fmInterfaceBase.fmInterfaceBaseForm)),
            };
            try {
                // Searches only the top level of the base directory for DLLs whose names match the
                // pattern.
                string[] assemblyFiles = System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "hdCmd*.dll", System.IO.SearchOption.TopDirectoryOnly);
                if (assemblyFiles != null) {
                    foreach (string file in assemblyFiles) {
                        if (!String.IsNullOrEmpty(file)) {
                            System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFile(file);
                            if (assembly != null) {
                                assemblies.Add(assembly);
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                // If a file fails to load, the error is shown and the list gathered so far is
                // still stored, so DLLs loaded before the failure stay registered.
                Sylenix.Utils.LocString caption = new Sylenix.Utils.LocString("Msg_Title_Error", "Error");

                InfoBox.CustomMessageBox.ShowMessageBox(ex.Message, caption.GetString(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            Globals.GetInstance().ProjectAssemblies = assemblies;
        }

        /// <summary>
        /// Sets model references to some user controls.
        /// </summary>
        private void SetModelRefs() {
            // Gives the environment overlay its model references. It does nothing if the overlay
            // was never created.
            mEnvControl?.Initialize();
        }

        public override void ObjectsDropped(List<Sylenix.Dental.NestedPart> nparts) {
            // Empty or null lists, or a missing model view or controller, end the call before
            // anything is selected.
            if ((nparts == null) || (nparts.Count == 0)) {
                return;
            }
            if (ModelView == null || (ModelView.Controller == null)) {
                return;
            }
            // A single dropped part takes the ObjectDropped path with changeTypeRequired false.
            // Several parts are each selected and auto-adjusted one by one, then nested together.
            if (nparts.Count == 1) {
                ObjectDropped(nparts[0], false);
            } else {
                List<object> parts = new List<object>();
                foreach (Sylenix.Dental.NestedPart elem in nparts) {
                    if (elem != null) {
                        parts.Add(elem);
                        ModelView.Controller.SelectObject(elem);
                        Sylenix.Dental.hyperDENT.AutoAdjust(elem, Model);
                    }
                }
                if (fmInterfaceBase.Commands.CommandHandler.GetInstance() != null) {
                    ModelView.Controller.SelectObjects(parts);
                    List<Sylenix.Dental.BlankModel> mlist = Globals.GetInstance().GetCommandContext().GetBlankModelsFromParts(nparts);
                    // All parts are nested into the first blank model found for them, or into null
                    // when none is found.
                    fmHyperDent.AppLogic.AutoNester.NestPartsInBlank(mlist != null && (mlist.Count > 0) ? mlist[0] : null, nparts, Sylenix.Dental.NestingLocation.PartsInBlank, true, true);
                }
                // The whole set is selected again after nesting, and the scene zooms out to show
                // it.
                ModelView.Controller.SelectObjects(parts);
                ModelView.Controller.Scene.ZoomOut();
            }
        }

        public override void ObjectDropped(Sylenix.Dental.NestedPart npart, bool changeTypeRequired) {
            if (npart == null) {
                return;
            }
            if (ModelView == null || (ModelView.Controller == null)) {
                return;
            }
            ModelView.Controller.SelectObject(npart);
            // The part is selected first and then auto-adjusted against the window's model before
            // nesting.
            Sylenix.Dental.hyperDENT.AutoAdjust(npart, Model);

            if (fmInterfaceBase.Commands.CommandHandler.GetInstance() != null) {
                // Nests the single part within its own model.
                fmHyperDent.AppLogic.AutoNester.NestPartsInBlank(npart.Model, new List<Sylenix.Dental.NestedPart>() { npart }, Sylenix.Dental.NestingLocation.PartsInBlank, true, true);
            }

            // Zooms out only once the current wizard step has loaded its content. Without a
            // current step no zoom happens.
            var step = WizardStepManager.Instance?.WizardStep_Current;
            if (step != null && step.ContentWasLoaded) {
                ModelView.Controller.Scene.ZoomOut();
            }
        }

        #endregion Functions

        #region Members

        /// <summary>
        /// Handles the recording of user action related informations for this appWindow. Must be called during initialization procedure.
        /// </summary>
        private void InitUserActionRecordings() {
            // In HDLG mode fullscreen is left as it is. In HD mode the recorded flag is used, with
            // fullscreen as the default; any other mode is set to windowed.
            if (StartupBehavior != StartupMode.HDLG) {
                bool isFullScreen = StartupBehavior == StartupMode.HD ? UserActionRecordings.GetAsBool("IsInFullscreenMode", true) : false;

                SwitchFullScreen(isFullScreen);
            }

            if (ViewModel != null) {
                // Each recorded value falls back to the view model's current value, so a first
                // start keeps the defaults.
                ViewModel.ControlBarSize = UserActionRecordings.GetAsFloating("ControlBarSize", ViewModel.ControlBarSize);
                ViewModel.ControlBarExpanded = UserActionRecordings.GetAsBool("ControlBarExpanded", ViewModel.ControlBarExpanded);
                ViewModel.BottomDockSize = UserActionRecordings.GetAsFloating("BottomDockSize", ViewModel.BottomDockSize);
                // The dock mode is stored as a bool: true restores Splitter and false restores
                // Flyout.
                ViewModel.BottomDockSizeMode = UserActionRecordings.GetAsBool("BottomDockExpanded",  ViewModel.BottomDockSizeMode == BottomDockMode.Splitter) ? BottomDockMode.Splitter : BottomDockMode.Flyout;
                ViewModel.IsInteractionMessageExpanded = UserActionRecordings.GetAsBool("InteractionMessageExpanded", ViewModel.IsInteractionMessageExpanded);
            }
            // The column map has to exist before ReactOnOperationAlignment looks columns up.
            // ControlBarExpanded is restored above so the expanded or collapsed columns are chosen
            // correctly.
            InitOperationAlignment();
            ReactOnOperationAlignment();
        }

        private void InitFinalUserActionRecordings() {
            // Window placement is restored only in HD mode, and only when the recorded state is
            // windowed. The resulting WindowState is then kept in mLastWindowState.
            if (StartupBehavior == StartupMode.HD) {
                if (!UserActionRecordings.GetAsBool("IsInFullscreenMode", true)) {
                    UserActionRecordings.InitWindowPlacement("HyperDentCompactWindow", this);
                    mLastWindowState = WindowState;
                }
            }
        }

        /// <summary>
        /// Handles the release of user action related informations for this appWindow. Must be called during disposing procedure.
        /// </summary>
        private void ReleaseUserActionRecordings() {
            // Placement is saved only when windowed, in line with InitFinalUserActionRecordings,
            // which restores it only in that case.
            if (!IsInFullscreenMode) {
                UserActionRecordings.ReleaseWindowPlacement("HyperDentCompactWindow", this);
            }
            UserActionRecordings.SetFromBool("IsInFullscreenMode", IsInFullscreenMode);

            if (ViewModel != null) {
                // The keys have to match those read in InitUserActionRecordings, or the values
                // will not be restored on the next start.
                UserActionRecordings.SetFromFloating("ControlBarSize", ViewModel.ControlBarSize, 2);
                UserActionRecordings.SetFromBool("ControlBarExpanded", ViewModel.ControlBarExpanded);
                UserActionRecordings.SetFromFloating("BottomDockSize", ViewModel.BottomDockSize, 2);
                UserActionRecordings.SetFromBool("BottomDockExpanded", ViewModel.BottomDockSizeMode == BottomDockMode.Splitter);
                UserActionRecordings.SetFromBool("InteractionMessageExpanded", ViewModel.IsInteractionMessageExpanded);
            }
        }

        /// <summary>
        /// Undoes the subscriptions made in the constructor and OnLoad, destroys the listener, and
        /// then saves the layout values.
        /// </summary>
        protected override void CloseAllContents() {
            base.CloseAllContents();

            ModelViewHandler.Instance.ModelViewChangedEvent -= OnModelViewChanged;
            ViewModel.PropertyChanged -= OnPropertyChanged;

            if (mModelViewListener != null) {
                mModelViewListener.NavigationChanged -= OnNavigationChanged;
                mModelViewListener.Destroy();
            }

            ReleaseUserActionRecordings();
        }


        /// <summary>
        /// Overlay controls for the top graphical panel. The environment and messages controls are
        /// created in the constructor and destroyed in Dispose; the move and tilt controls are
        /// created on first use.
        /// </summary>
        private Controls.PreparePartMessagesControl mPrepPartMessagesControl;
        private Controls.EnvironmentControl mEnvControl;
        private Controls.MovePartInfoControl mMovePartInfoControl;
        private Controls.TiltPartInfoControl mTiltPartInfoControl;
        private Controls.ViewVectorInfoControl mViewVecControl;

        private const double sMessageFontSizeNormal = 14;
        private const double sMessageFontSizeBig = 16;
        /// <summary>
        /// Loaded lazily from the window resources by OnCommandUpdateTextFromType and reused for
        /// every later message.
        /// </summary>
        private System.Windows.Media.Animation.Storyboard mMessagesAnimation;


        #endregion Members
    }

}
