using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Sylenix.AppBase;
using Sylenix.Dental;
using Sylenix.Graphics;
using Sylenix.Utils;
using fmHyperDent;
using fmHyperDent.AppLogic;
using bridaLia.AppLogic;
using fmInterfaceBase;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Graphics;
using fmWPFApp;
using fmWPFApp.AppLogic;
using fmWPFApp.Interaction.WPF;
using fmWPFBase.Process;
using fmWPFBase.Utilities;
using InfoBox;

using AppEvents = fmWPFApp.AppLogic.AppEvents;
namespace bridaLia
{
    public partial class bridaLiaWindow : fmAppWindow, IHyperDentWindow
    {
        private bool mHasBeenDisposed;
        private bool mDontZoomOut;

        public fmPrintDocument.HDProjectPrintDocument PrintDocument { get; } = new fmPrintDocument.HDProjectPrintDocument();

        public bridaLiaWindow()
            : base()
        {
            // Initialization has to be finished before CommandHandler and AppGlobalsListener are
            // used below.
            hyperDENTApp.Instance.FinalizeInitialization();

            // Wire up command context here because the GetCommandContext 
            // method will return commmand context according to the docipanel 
            // closed previously.
            CommandHandler commandHandler = CommandHandler.GetInstance();
            if (commandHandler != null)
            {
                // These subscriptions are removed only in Dispose(true). Without that call the
                // singletons keep this window reachable.
                commandHandler.CommandRunningEvent += CommandStarted;
                commandHandler.CommandIdleEvent += CommandEnded;
            }

            // The application commands only raise their events; the main window carries them out.
            Commands.CloseApp.CloseAppEvent += OnCloseApp;
            Commands.MinimizeApp.MinimizeAppEvent += OnMinimizeApp;
            Commands.SwitchFullscreen.SwitchFullscreenEvent += OnSwitchFullscreen;

            AppGlobalsListener.ListenToAppGlobals();

            CalculationHandler.Instance.MachineConnectRequired += OnMachineConnectRequired;
            CalculationHandler.Instance.CalculationsEndedEvent += PrintAfterCalculation;
        }

        public override void OnLoad()
        {
            base.OnLoad();
            AddMachineProcessControl();
            try
            {
                // The task info has already been set true in app.xaml by default.
                if (TaskbarItemInfo != null)
                {
                    // TaskbarItemInfo is null when it is not declared in the markup. In that case
                    // the handler is never given an item, and SetTitle will throw on
                    // TaskbarItemInfo.Description.
                    TaskbarItemInfoHandler.Instance.SetItemInfo(this.TaskbarItemInfo);
                }

                // Set command control here because Macro handler const need it.
                MacroHandler handler = MacroHandler.GetInstance();
                // The pipe manager has to exist before the events are hooked, because macro
                // commands can arrive over the pipe as soon as they are wired. Any exception stops
                // the remaining subscriptions and is only shown to the user.
                handler.InitializePipeManager();
                handler.CommandEnded += MacroHandler_CommandEnded;
                handler.ShowWindow += MacroHandler_ShowWindow;
                handler.OpenModel += MacroHandler_OpenModel;
                handler.OpenObject += MacroHandler_OpenObject;
            }
            catch (Exception ex)
            {
                LocString l = new LocString("Msg_Title_Error", "Error");
                InfoBox.CustomMessageBox.ShowMessageBox(ex.Message, l.GetString(),
                    InformationBoxButtons.OK, InformationBoxIcon.Error);
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The window handle exists only once the source is initialized, so the hook cannot be
            // installed in the constructor or in OnLoad.
            HwndSource src = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            src.AddHook(new HwndSourceHook(WindowProc));
        }

        public override Sylenix.Dental.DomainModel Model
        {
            get
            {
                // Model always comes from the nesting view, while ModelView, CommandContext and
                // ObjectSelection come from the current view. The two can belong to different
                // scene views.
                return ModelViewHandler.Instance?.NestingSceneView?.Model;
            }
            // The setter does nothing on purpose. Assigning Model has no effect because the value
            // is always derived from the nesting view.
            set { }
        }
        
        public override IModelView ModelView
        {
            get
            {
                return ModelViewHandler.Instance?.CurrentSceneView?.ModelView;
            }
        }
        
        public override CommandContext GetCommandContext()
        {
            SceneView appSceneView = ModelViewHandler.Instance?.CurrentSceneView;
            return appSceneView?.CommandContext;
        }
        
        public override ObjectSelection ObjectSelection
        {
            get
            {
                return ModelViewHandler.Instance?.CurrentSceneView?.ObjectSelection;
            }
        }

        #region IDisposable Member Functions

        /// <summary>
        /// IDispose.Dispose member function
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose pattern implementation.
        /// </summary>
        /// <param name="disposing">true to dispose the managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The base is disposed before the mHasBeenDisposed guard is checked, so it runs on
            // every call. It must tolerate being called more than once.
            base.Dispose(disposing);

            if (mHasBeenDisposed)
            {
                return;
            }

            if (disposing)
            {
                // Model is read through ModelViewHandler, so unsubscribing only reaches the model
                // that is current now. Handlers added to a model that has since been replaced stay
                // attached to it.
                DomainModel domainModel = Model;
                if (domainModel != null)
                {
                    domainModel.ObjectAdded -= DomainModel_OnObjectAdded;
                    domainModel.ObjectRemoved -= DomainModel_OnObjectRemoved;
                }

                MacroHandler handler = MacroHandler.GetInstance();
                if (handler != null)
                {
                    handler.CommandEnded -= MacroHandler_CommandEnded;
                    handler.ShowWindow -= MacroHandler_ShowWindow;
                    handler.OpenModel -= MacroHandler_OpenModel;
                    handler.OpenObject -= MacroHandler_OpenObject;
                }

                CommandHandler commandHandler = CommandHandler.GetInstance();
                if (commandHandler != null)
                {
                    commandHandler.CommandRunningEvent -= CommandStarted;
                    commandHandler.CommandIdleEvent -= CommandEnded;
                }
                CalculationHandler.Instance.MachineConnectRequired -= OnMachineConnectRequired;
                mMachineProcessControl?.Destroy();

                Commands.CloseApp.CloseAppEvent -= OnCloseApp;
                Commands.MinimizeApp.MinimizeAppEvent -= OnMinimizeApp;
                Commands.SwitchFullscreen.SwitchFullscreenEvent -= OnSwitchFullscreen;
                CalculationHandler.Instance.CalculationsEndedEvent -= PrintAfterCalculation;

                TaskbarItemInfoHandler.Instance.CloseDown();
                // This calls GetInstance without a null check, unlike the unsubscribe block above,
                // so a null handler at this point throws during Dispose.
                MacroHandler.GetInstance().ShutDownPipeManager();
            }

            // This is set even when disposing is false, so a later Dispose(true) skips releasing
            // the managed resources.
            mHasBeenDisposed = true;
        }
        #endregion

        #region IHyperDentWindow Member Functions
        /// <summary>
        /// HFConnector. Created with data from HF-Server.
        /// </summary>
        public HFConnector HFConnector { get; private set; }
        /// <summary>
        /// Member. LoadObjectWizard
        /// </summary>
        public object LoadObjectWizard { get { return null; } }
        /// <summary>
        /// Property. CheckMacrofile (Debug)
        /// </summary>
        public string CheckMacrofile 
        { 
            get { return MacroHandler.GetInstance().CheckMacrofile; }
            set { MacroHandler.GetInstance().CheckMacrofile = value; }
        }

        /// <summary>
        /// PipeManager
        /// </summary>
        public fmIPC.PipeServer.PipeManager PipeManager
        {
            get { return MacroHandler.GetInstance().PipeManager; }
        }

        /// <summary>
        /// Display a control on top of other controls taking place in the general user interface
        /// </summary>
        /// <param name="show">show the control</param>
        public virtual void ShowTopControl(UserControl control, bool show) { ShowTopControl((UIElement)control, show); }

        /// <summary>
        /// HE-300.
        /// </summary>
        public virtual void HandleTouchManipulation(bool enableTouchManipulation) { }

        /// <summary>
        /// Must be in override for HE300.
        /// </summary>
        public virtual void HandleTouchControls(bool enableTouchManipulation) { }

        /// <summary>
        /// CalculationsInProgress
        /// </summary>
        /// <returns></returns>
        public bool CalculationsInProgress()
        {
            return false;
        }
        #endregion

        #region Check-license-system member functions
        /// <summary>
        /// The license is expired, or the maintenance is expired
        /// </summary>
        protected void CheckLicenseExpiration()
        {
            // Call the commands, so it can be switch to LicenseCenter-module even though the 
            // current application is NOT started by LicenseCenter
            //
            InformationBoxResult res = InformationBoxResult.None;
            // The maintenance check runs only when there is no licence warning, so the user sees
            // at most one of the two dialogs per call.
            LocString lstr = ((Sylenix.AppBase.Application)hyperDENTApp.Instance)?.LicenseExpirationWarning();
            if (lstr != null)
            {
                res = InfoBox.CustomMessageBox.ShowMessageBox(lstr.GetString(),
                       MultiLanguageUtil.TranslateStringID("Msg_Title_Warning", "Warning"),
                       new string[] { MultiLanguageUtil.TranslateStringID("General_OK", "OK"), MultiLanguageUtil.TranslateStringID("Msg_LicOpenInCenter", "Open in LicenseCenter") },
                       InformationBoxButtons.OKOpenInLicenseCenter, InformationBoxIcon.Warning);
                if (res == InformationBoxResult.OpenInLicenseCenter)
                {
                    // Open license center
                    CommandHandler.GetInstance()?.CommandExe(new fmHyperDent.Commands.StartLicenseCenterModule(fmHyperDent.Commands.StartLicenseCenterMode.LicenseExpired));
                }
            }
            else
            {
                // Check the maintenance now
                lstr = ((Sylenix.AppBase.Application)hyperDENTApp.Instance)?.MaintenanceExpirationWarning();
                if (lstr != null)
                {
                    res = InfoBox.CustomMessageBox.ShowMessageBox(lstr.GetString(),
                           MultiLanguageUtil.TranslateStringID("Msg_Title_Warning", "Warning"),
                           new string[] { MultiLanguageUtil.TranslateStringID("General_OK", "OK"), MultiLanguageUtil.TranslateStringID("Msg_LicOpenInCenter", "Open in LicenseCenter") },
                           InformationBoxButtons.OKOpenInLicenseCenter, InformationBoxIcon.Warning);
                    if (res == InformationBoxResult.OpenInLicenseCenter)
                    {
                        // Open license center
                        CommandHandler.GetInstance()?.CommandExe(new fmHyperDent.Commands.StartLicenseCenterModule(fmHyperDent.Commands.StartLicenseCenterMode.MaintenanceExpired));
                    }
                }
            }
        }
        #endregion

        #region Check-device-system member functions
        /// <summary>
        /// Check whether there are some system paths missing.
        /// </summary>
        protected void CheckSystemPaths()
        {
            try
            {
                AppGlobals globals = Sylenix.AppBase.Application.Instance?.AppSettings;
                if (globals != null)
                {
                    string dirPath;
                    // Each missing directory adds one "label: path" line, for example "Fixtures
                    // directory: C:\x\n". A null setting value also counts as missing, because
                    // Directory.Exists returns false for null.
                    string invalidPaths = "";
                    bool bMsg = false;

                    // A setting stored as a non-string makes this cast throw. The catch below
                    // turns that into the generic system-check error.
                    dirPath = (string)globals.GetValue("configdbpath");
                    if (!System.IO.Directory.Exists(dirPath))
                    {
                        invalidPaths += MultiLanguageUtil.TranslateStringID("Setup_dbpath", "Database directory") + ": " + dirPath + "\n";
                        bMsg = true;
                    }

                    dirPath = (string)globals.GetValue("fixturespath");
                    if (!System.IO.Directory.Exists(dirPath))
                    {
                        invalidPaths += MultiLanguageUtil.TranslateStringID("Setup_fixturespath", "Fixtures directory") + ": " + dirPath + "\n";
                        bMsg = true;
                    }

                    dirPath = (string)globals.GetValue("cyclelocalizationdirectory");
                    if (!System.IO.Directory.Exists(dirPath))
                    {
                        invalidPaths += MultiLanguageUtil.TranslateStringID("Setup_cyclelocdir", "Cycle localization directory") + ": " + dirPath + "\n";
                        bMsg = true;
                    }

                    dirPath = (string)globals.GetValue("calculationpath");
                    if (!System.IO.Directory.Exists(dirPath))
                    {
                        invalidPaths += MultiLanguageUtil.TranslateStringID("Setup_calcpath", "Calculation/Output directory") + ": " + dirPath + "\n";
                        bMsg = true;
                    }

                    if (bMsg)
                    {
                        StringBuilder str = new StringBuilder();
                        str.Append(MultiLanguageUtil.TranslateStringID("Form_HyperDent_Paths_Missing1", "Some essential system paths are missing. These are:"));
                        str.Append("\n\n");
                        str.Append(invalidPaths);
                        str.Append("\n");
                        str.Append(MultiLanguageUtil.TranslateStringID("Form_HyperDent_Paths_Missing2", "Please contact support."));
                        InfoBox.CustomMessageBox.ShowMessageBox(str.ToString(),
                            MultiLanguageUtil.TranslateStringID("Msg_Title_Warning", "Warning"),
                            InformationBoxButtons.OK, InformationBoxIcon.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                LocString locString = new LocString("Form_HyperDent_Settings_Error", string.Format("An error occurred during system check: '{0}'", ex.Message));
                // The English fallback already contains ex.Message, and the parameter "p1" fills
                // the translated text when one exists.
                locString.InsertParameter("p1", ex.Message);
                InfoBox.CustomMessageBox.ShowMessageBox(locString.GetString(),
                    MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"),
                    InformationBoxButtons.OK, InformationBoxIcon.Error);
            }
        }

        /// <summary>
        /// Check whether there are some settings missing
        /// </summary>
        protected void CheckSystemSettings()
        {
            try
            {
                ColorSet colorSet = new ColorSet();
                Color[] col = colorSet.GetAll();
                if (col == null || col.Length == 0)
                {
                    // An empty colour set is silently filled with defaults. A failed save only
                    // shows an error, and the remaining checks still run.
                    colorSet.CreateDefaultColorSet();
                    try
                    {
                        colorSet.SaveAll();
                    }
                    catch (Exception exn)
                    {
                        InfoBox.CustomMessageBox.ShowMessageBox(exn.Message,
                            MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"),
                            InformationBoxButtons.OK, InformationBoxIcon.Error);
                    }
                }

                StringBuilder str = new StringBuilder();
                // Each slot index stands for one category in a fixed order, and empty slots are
                // skipped when the list is built. That keeps the message order stable. Slot 6 is
                // never filled.
                string[] s = new string[7];
                bool bMsg = false;

                // Material.
                MaterialSet materialSet = new MaterialSet();
                // GetAll is expected to return an array here. A null result throws, and the catch
                // then closes the window.
                if (materialSet.GetAll().Length == 0)
                {
                    s[0] = "- " + MultiLanguageUtil.TranslateStringID("General_Material", "Material");
                    bMsg = true;
                }
                // Blank geometry.
                BlankGeometrySet blankGeoSet = new BlankGeometrySet();
                if (blankGeoSet.GetAll().Length == 0)
                {
                    s[1] = "- " + MultiLanguageUtil.TranslateStringID("Milling_BlankGeo", "Blank geometry");
                    bMsg = true;
                }
                // Blank type.
                BlankTypeSet blankTypes = new BlankTypeSet();
                if (blankTypes.GetAll().Length == 0)
                {
                    s[2] = "- " + MultiLanguageUtil.TranslateStringID("Milling_BlankType", "Blank type");
                    bMsg = true;
                }
                // Tool holder.
                ToolHolderSet holderSet = new ToolHolderSet();
                // Tool holders and tools can only be listed for a model, so without a Model these
                // two checks are skipped and never reported.
                if (Model != null)
                {
                    if (holderSet.GetAll(Model).Length == 0)
                    {
                        s[3] = "- " + MultiLanguageUtil.TranslateStringID("Milling_ToolHolder", "Tool holder");
                        bMsg = true;
                    }
                }

                // Tool.
                ToolSet toolSet = new ToolSet();
                if (Model != null)
                {
                    if (toolSet.GetAll(Model).Length == 0)
                    {
                        s[4] = "- " + MultiLanguageUtil.TranslateStringID("Milling_Tool", "Tool");
                        bMsg = true;
                    }
                }

                // Machine
                Machinetool[] mts = MachinetoolSet.GetMachinetools();
                if (mts.Length == 0)
                {
                    s[5] = "- " + MultiLanguageUtil.TranslateStringID("Milling_Machine", "Machine");
                    bMsg = true;
                }

                // This runs whether or not anything is missing. If it throws, the window is closed
                // immediately through the catch below.
                MillStrategyProfileSet.TryDecryptDatabase(ProfileLevel.Administrator);
                if (bMsg)
                {
                    str.Append(MultiLanguageUtil.TranslateStringID("Form_HyperDent_Settings_Missing1", "Some essential system settings are missing. These are:"));
                    str.Append("\n\n");
                    foreach (string st in s)
                    {
                        if (!string.IsNullOrEmpty(st))
                        {
                            str.Append(st);
                            str.Append("\n");
                        }
                    }
                    str.Append("\n");
                    str.Append(MultiLanguageUtil.TranslateStringID("Form_HyperDent_Settings_Missing2", "Please add the missing settings under the Settings menu."));
                    InfoBox.CustomMessageBox.ShowMessageBox(str.ToString(),
                        MultiLanguageUtil.TranslateStringID("Msg_Title_Warning", "Warning"),
                        InformationBoxButtons.OK, InformationBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                LocString locString = new LocString("Form_HyperDent_Settings_Error", string.Format("An error occurred during system check: '{0}'", ex.Message));
                locString.InsertParameter("p1", ex.Message);
                InfoBox.CustomMessageBox.ShowMessageBox(locString.GetString(),
                    MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"),
                    InformationBoxButtons.OK, InformationBoxIcon.Error);
                // Unlike CheckSystemPaths, any failure here ends the application after the message
                // is shown.
                CloseFormImmediately();
            }
        }

        #endregion

        #region Toggle-normal-full-screen member functions
        /// <summary>
        /// Switch to full-screen mode if it's configured that way
        /// </summary>
        public void OnSwitchFullscreen()
        {
            SwitchFullScreen(!IsInFullscreenMode);
        }
        
        /// <summary>
        /// Switch to full-screen mode.
        //  ATTENTION
        //  Use of WindowStyle.SingleBorderWindow and WindowState.Maximized does produce a bad behavior.
        //  The client area is not set to the complete screen and the window covers the taskbar.
        //  Therefore the following assignments are used.
        //
        /// </summary>
        protected void SwitchFullScreen(bool toFullScreen)
        {
            WindowState oldWndState = WindowState;
            if (toFullScreen)
            {
                // The state is stored before any style change so that leaving full screen restores
                // exactly what the user had, for example Maximized and not Normal.
                mLastWindowState = WindowState;
                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
                // Setting Normal before Maximized makes the state really change, so the window
                // maximizes again with the borderless style. Going straight from Maximized to
                // Maximized would keep the old client area.
                WindowState = WindowState.Normal;
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowState = mLastWindowState;
                WindowStyle = WindowStyle.ThreeDBorderWindow;
                ResizeMode = ResizeMode.CanResizeWithGrip;
            }
            // This is passed whether the window was maximized before the switch. It must be
            // captured in oldWndState first, because the assignments above have already changed
            // WindowState.
            UIZoom.SetWindowZoomActiveWnds(oldWndState == WindowState.Maximized);
            // Rendering is waited for before Activate and Focus, so focus lands on the window as
            // redrawn and listeners of TriggerFullScreenChanged see the final layout.
            WindowUtil.WaitForRendering();
            Activate();
            Focus();

            TriggerFullScreenChanged(toFullScreen);
        }

        /// <summary>
        /// Property, true if window in fullscreen mode, false otherwise
        /// </summary>
        public bool IsInFullscreenMode { get { return WindowStyle == WindowStyle.None; } }
        #endregion

        #region Toolbar control member functions
        /// <summary>
        /// Disable one or more of the top toolbar controls.
        /// </summary>
        /// <param name="started">true to disable all top toolbar controls, false to enable them</param>
        protected void OnNavigationChanged(bool started)
        {
            // While a navigation is running, the top controls stop taking mouse input.
            // IsHitTestVisible is used instead of IsEnabled, so the controls keep their look.
            List<UIElement> topElems = OnTopElements();
            if (topElems != null)
            {
                foreach (UIElement ctrl in topElems)
                {
                    if (ctrl != null)
                    {
                        ctrl.IsHitTestVisible = !started;
                    }
                }
            }
        }

        /// <summary>
        /// Top toolbar controls that are disabled while navigating.
        /// </summary>
        protected virtual List<UIElement> OnTopElements()
        {
            return null;
        }

        /// <summary>
        /// Shows a toolbar of the running operation with the view navigation.
        /// </summary>
        public virtual void AddVolatileToolbar(FrameworkElement toolbar)
        {
        }

        public virtual void RemoveVolatileToolbar(FrameworkElement toolbar)
        {
        }
        #endregion

        #region Operation panel member functions
        /// <summary>
        /// The grid that holds the operation panel of the current wizard step.
        /// </summary>
        public virtual Grid OperationGrid => GetOperationContainer() as Grid;

        /// <summary>
        /// The header over the operation panel with its text and image; null where the window has none.
        /// </summary>
        public virtual Border OperationHeaderGrid => null;

        public virtual TextBlock OperationTextBlock => null;

        public virtual System.Windows.Controls.Image OperationImage => null;

        /// <summary>
        /// Places a file dialog at the operation panel.
        /// </summary>
        public virtual void SetOpenDialogPosition(System.Windows.Forms.Control control)
        {
        }
        #endregion

        #region Form event functions
        /// <summary>
        /// Close this window
        /// </summary>
        public void OnCloseApp()
        {
            Close();
        }

        /// <summary>
        /// Minimize this window
        /// </summary>
        public void OnMinimizeApp()
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Handles message when a cmd ended.
        /// </summary>
        /// <param name="cmd">cmd finished</param>
        protected virtual void MacroHandler_CommandEnded(Command cmd)
        {
        }

        /// <summary>
        /// Handles showing window.
        /// </summary>
        /// <param name="show">show main window.</param>
        protected virtual void MacroHandler_ShowWindow(bool show)
        {
            ShowWindow(show);
        }

        /// <summary>
        /// Handles opening a model.
        /// </summary>
        /// <param name="file">project file.</param>
        protected virtual void MacroHandler_OpenModel(string file)
        {
            OpenModel(file);
        }

        /// <summary>
        /// Handles opening an object (blank)
        /// </summary>
        /// <param name="file">blank file.</param>
        /// <param name="name">object name.</param>
        protected virtual void MacroHandler_OpenObject(string file, string name)
        {
        }

        /// <summary>
        /// CommandStarted
        /// </summary>
        /// <param name="cmd"></param>
        protected virtual void CommandStarted(Command cmd)
        {
        }

        /// <summary>
        /// CommandEnded
        /// </summary>
        /// <param name="cmd"></param>
        protected virtual void CommandEnded(Command cmd)
        {
        }

        /// <summary>
        /// Change the operational alignment.
        /// </summary>
        /// <param name="operAlign">operational alignment.</param>
        public virtual void OnOperationAlignmentChanged(int operAlign)
        {
        }
        #endregion

        #region Init component member functions
        public void InitializeGraphicsEvents()
        {
            if (Model == null)
            {
                return;
            }

            Model.ObjectAdded += DomainModel_OnObjectAdded;
            Model.ObjectRemoved += DomainModel_OnObjectRemoved;
        }

        public void InitializeUIComponent()
        {
            SetTitle();
            Icon = Globals.GetInstance().AppIcon;
        }

        /// <summary>
        /// Set the current title for this window
        /// </summary>
        public void SetTitle()
        {
            string title = Globals.GetInstance().GetAppTitle();

            Title = title;
            // This throws if TaskbarItemInfo is null. OnLoad only guards the handler registration,
            // not this line.
            TaskbarItemInfo.Description = title;
        }

        /// <summary>
        /// The Load Object Wizard ended with some objects. 
        /// </summary>
        private void LoadObjectWizardEndedEvent()
        {
            if (ObjectSelection != null)
            {
                ObjectSelection.DisableChanges = false;
            }
        }
        #endregion

        #region Model and Objs' events
        /// <summary>
        /// Handle a model.ObjectAdded event.
        /// Note: This event is only called when a new model blank (not a NestedPart) is dropped 
        /// into the workarea. The other handler ("CmdDropBlank_OnMouseLeftButtonUp") is used 
        /// when a NestedPart is dropped (assigned to an empty slot for instance)
        /// </summary>
        /// <param name="sender">DomainModel</param>
        /// <param name="obj">added object</param>
        private void DomainModel_OnObjectAdded(object sender, object obj)
        {
            if (obj == null)
            {
                return;
            }

            Type t = obj.GetType();
            // Exact type comparison is used on purpose, so subclasses of Blank or Fixture are
            // still handled by the branch below.
            if (typeof(Blank) != t && typeof(Fixture) != t)
            {
                try
                {
                    NestedPart nestedPart = obj as NestedPart;
                    if (nestedPart != null)
                    {
                        // The part may already be set when the object is added, or it may be set
                        // afterwards. The "part" field-change handler covers the later case.
                        if (nestedPart.Part != null)
                        {
                            //work around: workorder with assigned Part 
                            // The fmHyperdent core will probably assign the part AFTER the call to this 
                            // event (ObjectAdded). It probably ASSUME that the part is not assigned and
                            // assigns it anyway. "put object into bin (add, then assignment) e.g.  A
                            // Fall-through event is needed.
                            AddObject(nestedPart);
                        }
                        else
                        {
                            // NestedPart moved into bin. No part and no taskprofile assigned here
                            nestedPart.FieldChanged -= NestedPart_OnFieldChanged;
                            nestedPart.FieldChanged += NestedPart_OnFieldChanged;
                        }
                    }
                }
                catch { }
            }

            //bin has changed size
            UpdateUIBuilder();
        }

        /// <summary>
        /// Only Blanks should be candidates for being removed from the Bin
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="obj">removed object</param>
        private void DomainModel_OnObjectRemoved(object sender, object obj)
        {
            if (obj == null)
            {
                return;
            }

            if (obj is NestedPart nestedPart)
            {
                nestedPart.FieldChanged -= NestedPart_OnFieldChanged;
            }
            else if (obj is Blank blank)
            {
                blank.FieldChanged -= Blank_OnFieldChanged;
            }

            //bin has changed size
            UpdateUIBuilder();
        }
        
        /// <summary>
        /// Material or toolholder changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="changedProperty">changed property</param>
        private void Blank_OnFieldChanged(object sender, string changedProperty)
        {
        }

        /// <summary>
        /// Part changed. Client/Workspace need updating 
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="fn">field name</param>
        private void NestedPart_OnFieldChanged(object sender, string fn)
        {
            NestedPart nested = sender as NestedPart;
            if (nested != null)
            {
                // Only a change to the "part" field with a non-null part re-registers the handler.
                // Changes to other fields are ignored.
                if (fn == "part")
                {
                    if (nested.Part != null)
                    {
                        AddObject(nested);
                    }
                }
            }
        }

        /// <summary>
        /// Add object
        /// We don't need to detect when a new part has been added after object assignment, only change
        /// What is more, the chain of events is  ObjectDropped()-> DomainModel::AddObject()
        /// -> OnFieldChanged(part:newobj). There is thus no need for the event to deal with DomainModel 
        /// assignment.
        /// 
        /// However, the part assignment not always done first, in that cause, we still need the 'add'
        /// step. This is problability a work-arounds in the Fixture? Fall-through event used.
        /// </summary>
        /// <param name="nestedPart">added object</param>
        public void AddObject(NestedPart nestedPart)
        {
            //only when a nested part was being dropped
            if (nestedPart != null)
            {
                // Removing and then adding makes the call idempotent. Calling it repeatedly leaves
                // one handler, not several.
                nestedPart.FieldChanged -= NestedPart_OnFieldChanged;
                nestedPart.FieldChanged += NestedPart_OnFieldChanged;
            }
        }
        /// <summary>
        /// Confirm and add new parts from WB
        /// At this time, no toolpath template assigned 
        /// </summary>
        /// <param name="nparts">added object</param>
        public virtual void ObjectsDropped(List<NestedPart> nparts)
        {
        }
        /// <summary>
        /// Confirm and add new part from WB
        /// At this time, no toolpath template assigned 
        /// </summary>
        /// <param name="npart"></param>
        /// <param name="changeTypeRequired"></param>
        public virtual void ObjectDropped(NestedPart npart, bool changeTypeRequired)
        {
        }

        #endregion

        #region Load/Save Model/Objs (Load Scene also.)

        /// <summary>
        /// Create a new project.
        /// </summary>
        /// <param name="type">ProjectType</param>
        /// <exception cref="Exception"></exception>
        public void NewProject(ProjectType type)
        {
            try
            {
                // Clear selection: before NewProject!
                CommandContext?.Controller?.SelectObject(null);

                DomainModel domainModel = Model;
                if (domainModel == null)
                {
                    return;
                }
                domainModel.NewProject();
                domainModel.SetProjectType(type);
                // A new project drops the HFConnector, so closing no longer calls EndModel or
                // Dispose on it.
                HFConnector = null;

                SetTitle();
                CalculationHandler.Instance?.ResetModel();
            }
            catch (Exception ex)
            {
                LocString locString = new LocString("Msg_Title_Error", "Error");
                InfoBox.CustomMessageBox.ShowMessageBox(ex.Message, locString.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
                return;
            }

            // This runs only after success and outside the try block. If Model has no blank at
            // index 0, GetBlankmodelAt throws from here, unhandled.
            AppEvents.GetInstance().RaiseBlankModelChanged(Model.GetBlankmodelAt(0));
        }

        /// <summary> 
        /// OpenModel (from App.xaml.cs:)
        /// </summary>
        /// <param name="modelfile"></param>
        /// <returns></returns>
        public bool OpenModel(string modelfile)
        {
            ///Load project and in viewport
            try
            {
                // clear selection: before LoadProject!
                CommandContext?.Controller?.SelectObject(null);
                // Model is not checked for null here, unlike NewProject. A null model reaches the
                // catch and the method returns false.
                Model.LoadProject(modelfile);
                SetTitle();

                CalculationHandler.Instance?.ResetModel();
                AppEvents.GetInstance().RaiseBlankModelChanged(Model.GetBlankmodelAt(0));
                // OpenModelWithoutZoomOut sets this flag only for the duration of its call, so the
                // view keeps its current zoom.
                if (!mDontZoomOut)
                {
                    ModelView?.Controller?.Scene?.ZoomOut();
                }
            }
            catch (Exception exn)
            {
                SetTitle();
                Activate();
                LocString locString = new LocString("Msg_Title_Error", "Error");
                InfoBox.CustomMessageBox.ShowMessageBox(exn.Message, locString.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Open Model without zoom out.
        /// </summary>
        /// <param name="modelfile">project file</param>
        /// <returns></returns>
        public bool OpenModelWithoutZoomOut(string modelfile)
        {
            mDontZoomOut = true;
            bool isOK = OpenModel(modelfile);
            // If OpenModel threw an exception that is not caught, the flag would stay true.
            // OpenModel catches all exceptions, so it is always reset.
            mDontZoomOut = false;
            return isOK;
        }

        /// <summary>
        /// Import model, insert into the 1st slot.
        /// </summary>
        /// <param name="modelfile">open modelfile</param>
        /// <returns></returns>
        public bool LoadBlank(string modelfile)
        {
            return LoadBlank(modelfile, 0u);
        }

        /// <summary>
        /// Import model.
        /// </summary>
        /// <param name="modelfile">open modelfile</param>
        /// <param name="slotIdx">slotIndex</param>
        /// <returns></returns>
        public bool LoadBlank(string modelfile, uint slotIdx)
        {
            Logger logger = new Logger("bridaLia.bridaLiaWindow.LoadBlank");
            logger.Log_Debug($"modelfile=\"{modelfile}\", slotIdx=\"{slotIdx}\"");

            WaitCursor cursor = new WaitCursor();
            // The last loaded blank is cleared first, so a failed load leaves it unset instead of
            // pointing at the previous blank.
            LoadObjectHandler.Instance?.Clear_LastBlankLoaded();
            try
            {
                // clear selection: before LoadModel!
                if (CommandContext != null && CommandContext.Controller != null)
                {
                    CommandContext.Controller.SelectObject(null);
                }

                logger.Log_Trace("Call LoadBlankAt");
                BlankModel realBlank = Model.LoadBlankAt(modelfile, slotIdx, out NestedPart[] nestedPartsAdded);
                logger.Log_Trace("Call LoadBlankAt");
                if (realBlank != null)
                {
                    LoadObjectHandler.Instance?.SetModel_LastBlankLoaded(realBlank);
                }

                // The guard checks CommandContext.Scene, but the zoom goes through
                // ModelView.Controller.Scene. Those values can come from different objects.
                if (CommandContext != null && CommandContext.Scene != null)
                {
                    logger.Log_Trace("Call ZoomOut");
                    ModelView.Controller.Scene.ZoomOut();
                }
            }
            catch (Exception exn)
            {
                logger.Log_Trace("Handle catch");
                if (cursor != null)
                {
                    // The cursor is disposed before the error box is shown, so the box does not
                    // appear under a wait cursor. Setting it to null keeps the finally block from
                    // disposing it twice.
                    cursor.Dispose();
                    cursor = null;
                }
                Activate();

                LocString locString = new LocString("Msg_Title_Error", "Error");
                InfoBox.CustomMessageBox.ShowMessageBox(exn.Message, locString.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
                return false;
            }
            finally
            {
                logger.Log_Trace("Handle finally");
                if (cursor != null)
                {
                    cursor.Dispose();
                    cursor = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Save current project.
        /// </summary>
        /// <returns></returns>
        public bool DoSaveModel()
        {
            // The save command's own check is asked first. False is returned when saving is not
            // allowed, when there is no handler, or when the command reports failure.
            return Commands.ProjectSave.CanBeExecuted(Globals.GetInstance().GetCommandContext())
                   && CommandHandler.GetInstance() != null
                   && CommandHandler.GetInstance().CommandExe(new Commands.ProjectSave());
        }
        #endregion

        #region Close form functions

        /// <summary>
        /// Cancel the call to Hyperform (after the user has confirmed). Here do the cleaning up.
        /// </summary>
        public void CancelCalcAndExit()
        {
            CloseFormImmediately();
        }

        /// <summary>
        /// Close all activities that are open.
        /// </summary>
        protected override void CloseAllContents()
        {
            base.CloseAllContents();
        }

        /// <summary>
        /// OnClosing (if not cancelled), show calc; if not, 
        /// show dialog to confirm exit (if chass changed => show save...)
        /// </summary>
        /// <returns></returns>
        protected override bool ShowFormClosingDialog()
        {
            Command currentCmd = CommandHandler.GetInstance()?.CurrentCommand;
            // Exit is blocked while any command other than CloseApp or one derived from it is
            // running. The user has to finish that mode first.
            if (currentCmd != null && !fmUtilities.CommonUtil.IsFromBaseType(typeof(Commands.CloseApp), currentCmd))
            {
                InfoBox.CustomMessageBox.ShowMessageBox(MultiLanguageUtil.TranslateStringID("Form_HyperDent_Exit_InfoEndMode", "Please confirm or close the current mode to exit hyperDENT."),
                    AppGlobals.Instance().AppName(), InformationBoxButtons.OK, InformationBoxIcon.Information);
                return false;
            }
            if (!Commands.CloseApp.CanBeExecuted(Globals.GetInstance().GetCommandContext()))
            {
                InformationBoxResult stopmach = InfoBox.CustomMessageBox.ShowMessageBox(MultiLanguageUtil.TranslateStringID("MachineConnect_CloseApp_RunningProcess", "Manufacturing in progress. Are you sure you want to cancel process and exit hyperDENT?"),
                    AppGlobals.Instance().AppName(), InformationBoxButtons.YesNo, InformationBoxIcon.Question);
                if (stopmach != InformationBoxResult.Yes)
                {
                    return false;
                }
            }

            // When calculations were cancelled, the user has already agreed to exit, so the
            // generic "exit?" question is skipped.
            bool bCancelled = false;
            if (CalculationHandler.Instance != null && CalculationHandler.Instance.IsCalculating())
            {
                bCancelled = true;
                InformationBoxResult res = InfoBox.CustomMessageBox.ShowMessageBox(MultiLanguageUtil.TranslateStringID("Form_HyperDent_Exit_Calculating", "Toolpath calculation in progress. Are you sure you want to cancel calculations and exit hyperDENT?"),
                    AppGlobals.Instance().AppName(), InformationBoxButtons.YesNo, InformationBoxIcon.Question);

                if (res != InformationBoxResult.Yes)
                {
                    return false;
                }
                else
                {
                    CalculationHandler.Instance.CancelCalculationsAndClose();
                }
            }

            if (!bCancelled)
            {
                InformationBoxResult result = InfoBox.CustomMessageBox.ShowMessageBox(MultiLanguageUtil.TranslateStringID("Form_HyperDent_Exit", "Are you sure you want to exit hyperDENT?"),
                    AppGlobals.Instance().AppName(), InformationBoxButtons.YesNo, InformationBoxIcon.Question);

                if (result != InformationBoxResult.Yes)
                {
                    return false;
                }
            }

            // In HF-connected mode the model is handed back to the connector and the save prompt
            // is skipped completely.
            if (HFConnector != null)
            {
                HFConnector.EndModel(Model);
                HFConnector.Dispose();
                return true;
            }

            DomainModel domainModel = Model;
            if (domainModel != null && domainModel.IsModified)
            {
                // A modified project with blanks offers Save, No or Cancel. One with no blanks
                // only asks whether to continue.
                if (Globals.GetInstance().GetCommandContext().GetAllBlanks().Count > 0)
                {
                    InformationBoxResult res = InfoBox.CustomMessageBox.ShowMessageBox(MultiLanguageUtil.TranslateStringID("Form_HyperDent_Project_NotSaved", "Current project has been modified. Save changes?"),
                        AppGlobals.Instance().AppName(), InformationBoxButtons.YesNoCancel, InformationBoxIcon.Question);
                    if (res == InformationBoxResult.Yes)
                    {
                        if (!DoSaveModel())
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return res == InformationBoxResult.No;
                    }
                }
                else
                {
                    InformationBoxResult res = InfoBox.CustomMessageBox.ShowMessageBox(MultiLanguageUtil.TranslateStringID("Form_HyperDent_Project_NotSavedCont", "Current project has been modified. Continue?"),
                        AppGlobals.Instance().AppName(), InformationBoxButtons.YesNo, InformationBoxIcon.Question);
                    if (res != InformationBoxResult.Yes)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        #endregion

        #region Various member functions 
        /// <summary> 
        /// Makes it possible to override the behavior with a Style in user-level.
        /// Alternately, we can also subscribe to the piped message SC_MINIMIZED and HWND_RESTORE
        /// and ignore the message (i.e. not continue the call to DefWindowProc). Then can you make
        /// commands for maximizing and restoring the closing window.
        /// (Not fully tested with taskbar and multimonitors.)
        /// </summary>
        private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 0x24/*WM_GETMINMAXINFO*/)
            {
                // The setting is read as a nullable int and a missing value counts as 0, so the
                // flag passed on is true when "fullscreenMode" is absent or 0 and false for any
                // other value. A stored value that is not an int makes this cast throw inside the
                // window procedure.
                bool fullscreenMode = ((int?)Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("fullscreenMode") ?? 0) == 0;
                ScreenUtilities.WmGetMinMaxInfo(hwnd, lParam, fullscreenMode);
                // Marking the message handled stops WPF from applying its own min/max sizes, so
                // the limits computed by ScreenUtilities are the ones the window gets.
                handled = true;
            }
            // IntPtr.Zero is the result Windows expects after WM_GETMINMAXINFO is processed. For
            // every other message it is ignored, because handled stays false and default
            // processing goes on.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Clear complete status
        /// </summary>
        public void MacroEnded()
        {
            MacroHandler.GetInstance()?.MacroEnded();
        }

        public override void OnWindowZoomChanged(bool wasMaximizedBefore)
        {
            List<WPFOpenGLModelView> modelViews = ModelViewHandler.Instance?.ModelViewInstances;
            if (modelViews == null)
                return;

            foreach (var mv in modelViews)
                mv?.UpdateUserInterfaceZoom();
        }

        private bridaLia.Controls.MachineConnect.MachineProcessControl mMachineProcessControl;

        /// <summary>
        /// Opens Machine Connect for the calculation; once it is open, the machine's process is
        /// shown at the bottom of the views.
        /// </summary>
        private void OnMachineConnectRequired(bridaLia.Calculation.CalculationConnect calcConnect)
        {
            if (CalculationHandler.Instance.ShowMachineConnect(calcConnect, this) && mMachineProcessControl != null)
            {
                mMachineProcessControl.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The machine process panel is there, hidden, once the window has loaded, so it answers
        /// whether VPanel can be opened after a calculation (OpenVPanel); it covers the bottom of
        /// the views only once Machine Connect is open.
        /// </summary>
        private void AddMachineProcessControl()
        {
            mMachineProcessControl = new bridaLia.Controls.MachineConnect.MachineProcessControl()
            {
                Visibility = Visibility.Collapsed,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(5)
            };
            GetMainContainer()?.Add(mMachineProcessControl);
        }
        #endregion
    }
}
