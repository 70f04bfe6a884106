/*
 * Wires the app variant's behaviour into shared UI plumbing by subscribing handlers to static
 * events. The handlers create and unload operation panels per scene, switch wizard steps for
 * macros and set-mode panels, and show a move-part panel while that command runs. The constructor
 * also sets a product distributor and an ExeCommandUtil, and Destroy unsubscribes the same
 * handlers and destroys both objects. mMovePartControl carries the move panel from the command's
 * start notification to its end notification. The load-object and selection-manager factory
 * handlers unsubscribe themselves on their first call, so they answer one request only.
 */
using System.Windows;
using System.Windows.Controls;
using Sylenix.AppBase;
using Sylenix.Dental;
using Sylenix.Utils;
using fmHyperDent.AppLogic;
using fmHyperDent.Commands;
using dorviTor.Commands;
using fmHyperDentExpress.Companion;
using dorviTor.Controls;
using dorviTor.Operation;
using bridaLia;
using bridaLia.AppLogic;
using bridaLia.Commands;
using bridaLia.Controls;
using bridaLia.Operation;
using fmInterfaceBase.Commands;
using fmWPFApp.Commands;
using fmWPFBase.Utilities;
using LoadPartOperationControl = dorviTor.Controls.LoadPartOperationControl;
using MovePart = fmHyperDent.Commands.MovePart;

namespace dorviTor
{
    public sealed class UICollectionCompact : UICollection
    {
        /// <summary>
        /// Set while the move-part panel is shown, from the move start until the move end; null
        /// otherwise.
        /// </summary>
        private MovePartControl mMovePartControl = null;

        public UICollectionCompact()
        {
            mDistributor = new ProductDistributorCompact();
            mExeCommandUtil = new ExeCommandUtilChairside();

            // Lets code that asks ExeCommandUtil for an instance receive this collection's
            // mExeCommandUtil.
            ExeCommandUtil.GetExeCommandUtilInstance += OnGetExeCommandUtilInstance;

            SceneView.CallToOperationControlEvent += OnCallToOperationControl;
            OperationInfo.Instance.EndCurrentModeEvent += OnEndCurrentMode;

            fmHyperDent.MacroInterpreter.Macro_PreExecute += OnMacro_PreExecute;
            fmHyperDent.MacroInterpreter.Macro_Calculate += OnMacro_Calculate;

            fmInterfaceBase.Commands.Delete.CanBeExeExternal += OnDeleteCanBeExeExternal;
            RunCalculateToolpaths.GetPartsToCalcMode += OnRunCalculateToolpaths_GetPartsToCalcMode;

            LoadObjectHandler.CreateLoadObject += OnCreateLoadObject;
            SelectionOperationManager.CreateSelectionOperationManager += OnCreateSelectionOperationManager;
            SetModeOperationManager.Instance.InsertControl += OnSetModeOperation_InsertControl;
            SetModeOperationManager.Instance.RemoveControl += OnSetModeOperation_RemoveControl;
            MovePart.MovePartCommandChanged += OnMovePartCommandChanged;
            TiltPartInBlankMode.TiltPartCommandChanged += OnTiltPartCommandChanged;
            WizardStep_LoadBlank.CreateLoadBlankCommand += OnCreateLoadBlankCommand;
            // Paired with DetachFromEvents in Destroy.
            DeleteObjectHandler.AttachToEvents();

            if (ModelViewHandler.Instance != null)
            {
                ModelViewHandler.Instance.UseValidateInfoMessage = false;
            }
        }

        public override void Destroy()
        {
            // Removing a handler that already unsubscribed itself, such as the two factory
            // handlers, is a no-op for C# events.
            base.Destroy();

            mDistributor?.Destroy();

            if (mExeCommandUtil != null)
            {
                ExeCommandUtil.GetExeCommandUtilInstance -= OnGetExeCommandUtilInstance;
                mExeCommandUtil.Destroy();
            }

            SceneView.CallToOperationControlEvent -= OnCallToOperationControl;
            OperationInfo.Instance.EndCurrentModeEvent -= OnEndCurrentMode;

            fmHyperDent.MacroInterpreter.Macro_PreExecute -= OnMacro_PreExecute;
            fmHyperDent.MacroInterpreter.Macro_Calculate -= OnMacro_Calculate;

            fmInterfaceBase.Commands.Delete.CanBeExeExternal -= OnDeleteCanBeExeExternal;
            RunCalculateToolpaths.GetPartsToCalcMode -= OnRunCalculateToolpaths_GetPartsToCalcMode;

            LoadObjectHandler.CreateLoadObject -= OnCreateLoadObject;
            SelectionOperationManager.CreateSelectionOperationManager -= OnCreateSelectionOperationManager;
            SetModeOperationManager.Instance.InsertControl -= OnSetModeOperation_InsertControl;
            SetModeOperationManager.Instance.RemoveControl -= OnSetModeOperation_RemoveControl;
            MovePart.MovePartCommandChanged -= OnMovePartCommandChanged;
            TiltPartInBlankMode.TiltPartCommandChanged -= OnTiltPartCommandChanged;
            WizardStep_LoadBlank.CreateLoadBlankCommand -= OnCreateLoadBlankCommand;
            DeleteObjectHandler.DetachFromEvents();
        }

        private ExeCommandUtil OnGetExeCommandUtilInstance()
        {
            return mExeCommandUtil;
        }

        /// <summary>The load-blank step runs the compact blank load wizard on the step's focused parts.</summary>
        private Command OnCreateLoadBlankCommand(System.Collections.Generic.List<NestedPart> focusedParts)
        {
            return new StepCmd_BlankLoad(focusedParts);
        }

        /// <summary>
        /// In prepare mode, a MovePart that can run in the current command context accepts the
        /// request; in every other case the base decides.
        /// </summary>
        protected override bool OnMoveObjectRequest(bool isPrepareMode)
        {
            if (isPrepareMode && MovePart.CanBeExecuted(fmInterfaceBase.Globals.GetCommandContext()))
            { return true; }
            return base.OnMoveObjectRequest(isPrepareMode);
        }

        /// <summary>
        /// Scene-view callback. Null or empty ids, unknown call ids and unknown scene ids return
        /// null. "create" returns a new panel for the scene, and "prepare" and "prepareNested"
        /// share one panel type. "unload" takes the panel from the first parameter, calls Unload
        /// only when its type matches the scene, and returns null.
        /// </summary>
        private object OnCallToOperationControl(string sceneID, string callID, params object[] parameters)
        {
            if (string.IsNullOrEmpty(sceneID) || string.IsNullOrEmpty(callID))
            { return null; }

            switch (callID)
            {
                case "create":
                    switch (sceneID)
                    {
                        case "prepare":
                        case "prepareNested":
                            return new PrepareNestedOperationControl();
                        case "prepareInqueue":
                            return new PrepareInqueueOperationControl();
                        case "checkup":
                            return new CheckUpOperationControl();
                        case "loadpart":
                            return new LoadPartOperationControl();
                        case "calculation":
                            return CreateCalculationOperation();
                    }
                    break;
                case "unload":
                    {
                        FrameworkElement c = null;
                        // A params array can still be null when a caller passes null explicitly,
                        // hence the check before indexing.
                        if (parameters != null && parameters.Length > 0)
                        {
                            object param = parameters[0];
                            if (param != null)
                            {
                                c = param as FrameworkElement;
                            }
                        }
                        if (c != null)
                        {
                            switch (sceneID)
                            {
                                case "prepare":
                                case "prepareNested":
                                    if (c is PrepareNestedOperationControl prepareControl)
                                    {
                                        prepareControl.Unload();
                                    }
                                    break;
                                case "prepareInqueue":
                                    if (c is PrepareInqueueOperationControl prepareInqueueControl)
                                    {
                                        prepareInqueueControl.Unload();
                                    }
                                    break;
                                case "checkup":
                                    if (c is CheckUpOperationControl checkupControl)
                                    {
                                        checkupControl.Unload();
                                    }
                                    break;
                                case "loadpart":
                                    if (c is LoadPartOperationControl loadpartControl)
                                    {
                                        loadpartControl.Unload();
                                    }
                                    break;
                            }
                        }
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// The panel of the calculation view: the consistency check's in its step, else the
        /// calculation's. Its Close leaves the view.
        /// </summary>
        private static FrameworkElement CreateCalculationOperation()
        {
            // Reference comparison with the consistency-check step singleton decides which panel
            // is built.
            if (WizardStepManager.Instance.WizardStep_Current == WizardStep_ConsistencyCheck.Instance)
            {
                ConsistencyCheckOperationControl check = new ConsistencyCheckOperationControl();
                check.ViewModel.CloseCalculationOperation += Companion.WizardStepUtils.ReleaseCalculationOperations;
                return check;
            }
            CalculationOperationControl calculation = new CalculationOperationControl();
            calculation.ViewModel.CloseCalculationOperation += Companion.WizardStepUtils.ReleaseCalculationOperations;
            return calculation;
        }

        /// <summary>
        /// Resets the prepare panel that matches the current step, found by searching the main
        /// window's visual tree. The step-to-panel mapping mirrors the "create" case in
        /// OnCallToOperationControl. If no panel is found, or there is no current step, nothing
        /// happens.
        /// </summary>
        private void OnEndCurrentMode()
        {
            WizardStepManager manager = WizardStepManager.Instance;
            if (manager == null || manager.WizardStep_Current == null)
            { return; }

            if (manager.WizardStep_Current.StepID == WizardStep_Prepare.ID || manager.WizardStep_Current.StepID == WizardStep_PreparePartNested.ID)
            {
                VisualUtil.FindChild<PrepareNestedOperationControl>(Globals.GetInstance().GetMainAppWindow())?.SetNoMode();
            }
            else if (manager.WizardStep_Current.StepID == WizardStep_PrepareInqueue.ID)
            {
                VisualUtil.FindChild<PrepareInqueueOperationControl>(Globals.GetInstance().GetMainAppWindow())?.SetNoMode();
            }
        }

        /// <summary>
        /// Before a macro runs, the wizard is moved to the check-up step.
        /// </summary>
        private void OnMacro_PreExecute()
        {
            WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
        }

        private void OnMacro_Calculate()
        {
            WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp_CalculateToolpaths.ID);
        }

        /// <summary>
        /// An external delete is allowed whenever a command context is given.
        /// </summary>
        private bool OnDeleteCanBeExeExternal(CommandContext cc)
        {
            if (cc == null)
            { return false; }
            return true;
        }

        /// <summary>
        /// A stored value of 0 calculates only marked parts not yet calculated. Any other value, or
        /// a missing setting (treated as 1), calculates all parts. The unboxing cast throws if the
        /// stored value is not a boxed int.
        /// </summary>
        private RunCalculateToolpaths.PartsToCalcMode OnRunCalculateToolpaths_GetPartsToCalcMode(CommandContext cc)
        {
            object value = AppGlobals.Instance()?.AppSettings?.GetValue("startCalculationPartsIncludedMode");
            int mode = (value != null) ? (int)value : 1;
            if (mode == 0)
            {
                return RunCalculateToolpaths.PartsToCalcMode.OnlyMarkedNotCalculatedParts;
            }
            else
            {
                return RunCalculateToolpaths.PartsToCalcMode.AllParts;
            }
        }

        private bridaLia.AppLogic.LoadObjectHandler OnCreateLoadObject()
        {
            // Unsubscribing before returning means only the first CreateLoadObject request gets a
            // compact handler from this collection.
            LoadObjectHandler.CreateLoadObject -= OnCreateLoadObject;
            return CompactLoadObjectHandler.CreateHandler();
        }

        private bridaLia.Operation.SelectionOperationManager OnCreateSelectionOperationManager()
        {
            // must only be executed once
            SelectionOperationManager.CreateSelectionOperationManager -= OnCreateSelectionOperationManager;

            return SelectionOperationManagerCompact.CreateManager();
        }

        /// <summary>
        /// A set-mode panel is shown by switching to the SetOperation wizard step with the panel,
        /// label and image; a null panel is ignored.
        /// </summary>
        private void OnSetModeOperation_InsertControl(FrameworkElement elementToInsert, LocString label, string imageName)
        {
            if (elementToInsert == null)
            { return; }

            WizardStepManager.Instance.SetToWizardStep(WizardStep_SetOperation.ID, elementToInsert, label, imageName);
        }

        private void OnSetModeOperation_RemoveControl(FrameworkElement elementToRemove, bool isParentOperation)
        {
            if (elementToRemove == null)
            { return; }

            // isParentOperation is passed through to the wizard manager unchanged.
            WizardStepManager.Instance.CloseOperation(elementToRemove, isParentOperation);
        }

        /// <summary>
        /// The "movePartUIShown" setting defaults to true when missing, and the unboxing cast
        /// throws if it is not a boxed bool. On start with the UI enabled, ending commands is
        /// blocked, the panel is inserted with MovePart's label and icon, and its OK is hooked. On
        /// end, the same steps run in reverse and ending commands is allowed again. The graphical
        /// hint is shown and hidden whatever the setting.
        /// </summary>
        private void OnMovePartCommandChanged(bool started, Command moveCmd)
        {
            if (moveCmd == null)
            { return; }

            object value = AppGlobals.Instance()?.AppSettings?.GetValue("movePartUIShown");
            bool displayUI = (value != null) ? (bool)value : true;
            if (started)
            {
                if (displayUI)
                {
                    CommandHandler.GetInstance().EndCommandsAllowed = false;
                    CommandContext cc = Globals.GetInstance()?.GetCommandContext();
                    mMovePartControl = new MovePartControl();
                    SetModeOperationManager.Instance.InsertSetModeControl(mMovePartControl, MovePart.GetLabel(cc), MovePart.GetIconName(cc));
                    if (mMovePartControl.ViewModel != null)
                    {
                        mMovePartControl.ViewModel.OKClose += OnOKClose;
                    }
                }

                MainWindow?.ShowGraphicalInfo("MovePartInfo");
            }
            else
            {
                if (displayUI)
                {
                    // The null check keeps a second end notification, or an end without a start,
                    // from touching a released panel.
                    if (mMovePartControl != null)
                    {
                        if (mMovePartControl.ViewModel != null)
                        {
                            mMovePartControl.ViewModel.OKClose -= OnOKClose;
                        }
                        mMovePartControl.OnClosing();
                        mMovePartControl.OnRelease();
                        SetModeOperationManager.Instance.RemoveSetModeControl(mMovePartControl);
                        // Clearing the field lets the next start create a new panel.
                        mMovePartControl = null;
                    }
                    CommandHandler.GetInstance().EndCommandsAllowed = true;
                }
                MainWindow?.HideGraphicalInfo("MovePartInfo");
            }
        }

        private void OnTiltPartCommandChanged(bool started, Command tiltCmd)
        {
            if (tiltCmd == null)
            { return; }

            if (started)
            {
                MainWindow?.ShowGraphicalInfo("TiltPartInBlank");
            }
            else
            {
                MainWindow?.HideGraphicalInfo("TiltPartInBlank");
            }
        }

        /// <summary>
        /// Null when the main window is missing or not a dorviTorWindow, which is why the callers
        /// use the null-conditional operator.
        /// </summary>
        private dorviTorWindow MainWindow
        {
            get
            {
                return Globals.GetInstance().GetMainAppWindow() as dorviTorWindow;
            }
        }

        private void OnOKClose(object sender)
        {
            // OK in the move panel cancels whatever command the handler currently runs; with no
            // handler or no current command, nothing happens.
            CommandHandler.GetInstance()?.CurrentCommand?.CancelCommand();
        }
    }
}
