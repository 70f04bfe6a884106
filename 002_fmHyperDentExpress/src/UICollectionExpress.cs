/*
 * Fits the Express behaviour into shared framework hooks: the constructor subscribes handlers to
 * static and singleton events of commands, scene views and managers, and Destroy removes the same
 * set, so each new subscription needs a matching removal there. Scene views call
 * OnCallToOperationControl with a scene ID and "create" or "unload" to get or tear down the
 * operation control of a workflow step. The load-object and selection-manager factory handlers
 * unsubscribe themselves on their first call, so each Express replacement is built once. MovePart
 * start and end events create and release a MovePartControl held in mMovePartControl, and block
 * ending commands while it is shown.
 */
using fmHyperDent.Commands;
using fmHyperDentExpress.Companion;
using fmHyperDentExpress.Controls;
using fmHyperDentExpress.Operation;
using bridaLia.AppLogic;
using bridaLia.Controls;
using bridaLia.Operation;
using fmInterfaceBase.Commands;
using fmWPFApp.Commands;
using System;
using System.Linq;
using System.Windows;
using Sylenix.Utils;
using Sylenix.AppBase;
using Sylenix.Dental;


namespace fmHyperDentExpress
{
    /// <summary>
    /// collection of user interface and relevant objects for hyperDENT EXPRESS (or similar devices like hyperDENT LAB)
    /// </summary>
    public sealed class UICollectionExpress : bridaLia.UICollection             // compare: fmInterface.UICollection
    {
        #region Members

        /// <summary>
        /// Holds the MovePart control between the start and end events of the MovePart command; it
        /// is non-null only while MovePart runs with its UI shown, and it is reset to null during
        /// cleanup.
        /// </summary>
        private MovePartControl mMovePartControl;


        #endregion // Members


        #region Construction/Destruction

        /// <summary>
        /// Subscribes every handler that Destroy later removes; keep both lists in step, or a
        /// handler stays attached to a static event after this collection is destroyed.
        /// </summary>
        public UICollectionExpress()
            : base()
        {
            // Replaces the distributor set up by the base; Destroy releases it after base.Destroy.
            mDistributor = new ProductDistributorExpress();

            // Init command util
            mExeCommandUtil = new fmHyperDentExpress.Commands.ExeCommandUtilChairside();
            // From here on, any code raising GetExeCommandUtilInstance receives the chairside
            // command util created on the line above.
            ExeCommandUtil.GetExeCommandUtilInstance += OnGetExeCommandUtilInstance;

            SceneView.CallToOperationControlEvent += OnCallToOperationControl;
            OperationInfo.Instance.EndCurrentModeEvent += OnEndCurrentMode;
            Delete.CanBeExeExternal += OnDeleteCanBeExeExternal;
            bridaLia.Commands.RunCalculateToolpaths.GetPartsToCalcMode += OnRunCalculateToolpaths_GetPartsToCalcMode;
            LoadObjectHandler.CreateLoadObject += OnCreateLoadObject;
            SelectionOperationManager.CreateSelectionOperationManager += OnCreateSelectionOperationManager;
            SetModeOperationManager.Instance.InsertControl += OnSetModeOperation_InsertControl;
            SetModeOperationManager.Instance.RemoveControl += OnSetModeOperation_RemoveControl;
            MovePart.MovePartCommandChanged += OnMovePartCommandChanged;
            bridaLia.Commands.TiltPartInBlankMode.TiltPartCommandChanged += OnTiltPartCommandChanged;
            // Paired with DetachFromEvents in Destroy.
            fmHyperDent.AppLogic.DeleteObjectHandler.AttachToEvents();

            // The model view handler may not exist yet when the collection is built; in that case
            // the flag is left unchanged.
            if (ModelViewHandler.Instance != null)
            {
                ModelViewHandler.Instance.UseValidateInfoMessage = false;
            } // if (ModelViewHandler.Instance != null)
        } // UICollectionExpress()

        public override void Destroy()
        {
            // The base collection is torn down first, then the objects and subscriptions this
            // class added.
            base.Destroy();

            if (mDistributor != null)
            {
                mDistributor.Destroy();
            } // if (mDistributor != null)
            ;
            // The getter event is detached before the util is destroyed, so callers are not handed
            // a destroyed instance.
            if (mExeCommandUtil != null)
            {
                ExeCommandUtil.GetExeCommandUtilInstance -= OnGetExeCommandUtilInstance;
                mExeCommandUtil.Destroy();
            } // if (mExeCommandUtil != null)

            // Removes exactly the handlers added in the constructor, event by event.
            SceneView.CallToOperationControlEvent -= OnCallToOperationControl;
            OperationInfo.Instance.EndCurrentModeEvent -= OnEndCurrentMode;
            Delete.CanBeExeExternal -= OnDeleteCanBeExeExternal;
            bridaLia.Commands.RunCalculateToolpaths.GetPartsToCalcMode -= OnRunCalculateToolpaths_GetPartsToCalcMode;
            LoadObjectHandler.CreateLoadObject -= OnCreateLoadObject;
            SelectionOperationManager.CreateSelectionOperationManager -= OnCreateSelectionOperationManager;
            SetModeOperationManager.Instance.InsertControl -= OnSetModeOperation_InsertControl;
            SetModeOperationManager.Instance.RemoveControl -= OnSetModeOperation_RemoveControl;
            MovePart.MovePartCommandChanged -= OnMovePartCommandChanged;
            bridaLia.Commands.TiltPartInBlankMode.TiltPartCommandChanged -= OnTiltPartCommandChanged;
            fmHyperDent.AppLogic.DeleteObjectHandler.DetachFromEvents();
        } // Destroy()

        #endregion // Construction/Destruction

        /// <summary>
        /// Answers GetExeCommandUtilInstance with the util created in the constructor.
        /// </summary>
        private ExeCommandUtil OnGetExeCommandUtilInstance()
        {
            return mExeCommandUtil;
        } // OnGetExeCommandUtilInstance()

        /// <summary>
        /// In prepare mode, a move request is accepted as soon as MovePart can run in the current
        /// command context; in every other case, including prepare mode where MovePart cannot run,
        /// the base class decides.
        /// </summary>
        protected override bool OnMoveObjectRequest(bool isPrepareMode)
        {
            // Für hyperDENT Express soll MovePart nur für Werkstück, UP-Abutment oder Scanning-Abutment ausgeführt werden, die abgesetzt sind.
            if (isPrepareMode)
            {
                CommandContext cc = fmInterfaceBase.Globals.GetCommandContext(); // cc.item always is null in blank view
                if (MovePart.CanBeExecuted(cc))
                {
                    return true;
                } // if
            } // if
            
            return base.OnMoveObjectRequest(isPrepareMode);

        } // OnMoveObjectRequest



        #region UIx Setup and events

        /// <summary>
        /// Returns a new operation control for "create" and null for everything else. An empty or
        /// null scene or call ID returns null at once, as does any call ID other than "create" or
        /// "unload".
        /// </summary>
        object OnCallToOperationControl(string sceneID, string callID, params object[] parameters)          // compare: ScanPrepareOperationController_CallEvent_OperationControl()
        {
            if (string.IsNullOrEmpty(sceneID) || string.IsNullOrEmpty(callID))
            {
                return null;
            } // if

            // Each "create" case returns directly, so control never falls through into "unload".
            switch (callID)
            {
                case "create":
                    switch (sceneID)
                    {
                        case "prepare":
                        // "prepare" and "prepareNested" share one control type; an unknown scene
                        // ID yields null.
                        case "prepareNested":
                            {
                                return new PrepareNestedOperationControl();
                            } // case "prepareNested":

                        case "prepareInqueue":
                            {
                                return new PrepareInqueueOperationControl();
                            } // case "prepareInqueue":

                        case "checkup":
                            {
                                return new CheckUpOperationControl();
                            } // case "checkup":

                        case "loadpart":
                            {
                                return new LoadPartOperationControl();
                            } // case "loadpart":

                        case "calculation":
                            {
                                return new CalculationOperationControl();
                            } // case "calculation":

                        case "blank":
                            {
                                return new BlankOperationControl();
                            } // case "blank":

                        default:
                            {
                                return null;
                            } // default
                    } // switch (sceneID)


                // The first parameter is expected to be the control returned earlier by "create"
                // for the same scene. If its type does not match the scene ID, the cast yields
                // null and nothing is unloaded: for example, scene "prepareInqueue" given a
                // PrepareNestedOperationControl does nothing.
                case "unload":
                    {
                        // Cast first parameter to FrameworkElement and check for null
                        // (first paramter is exspected to be previous set OperationControl)
                        FrameworkElement operationControl = null;
                        if (parameters != null && parameters.Length > 0)
                        {
                            operationControl = parameters[0] as FrameworkElement;
                        } // if

                        if (operationControl != null)
                        {
                            switch (sceneID)
                            {
                                case "prepare":
                                case "prepareNested":
                                    {
                                        PrepareNestedOperationControl prepareOperation = operationControl as PrepareNestedOperationControl;
                                        if (prepareOperation != null)
                                        {
                                            prepareOperation.Unload();
                                        } // if
                                        break;
                                    } // case "prepareNested":

                                case "prepareInqueue":
                                    {
                                        PrepareInqueueOperationControl prepareInqueueOperation = operationControl as PrepareInqueueOperationControl;
                                        if (prepareInqueueOperation != null)
                                        {
                                            prepareInqueueOperation.Unload();
                                        } // if
                                        break;
                                    } // case "prepareInqueue":

                                case "checkup":
                                    {
                                        CheckUpOperationControl checkupOperation = operationControl as CheckUpOperationControl;
                                        if (checkupOperation != null)
                                        {
                                            checkupOperation.Unload();
                                        } // if
                                        break;
                                    } // case "checkup":

                                case "loadpart":
                                    {
                                        LoadPartOperationControl loadPartOperation = operationControl as LoadPartOperationControl;
                                        if (loadPartOperation != null)
                                        {
                                            loadPartOperation.Unload();
                                        } // if
                                        break;
                                    } // case "loadpart":

                                case "blank":
                                    {
                                        (operationControl as BlankOperationControl)?.Unload();
                                        break;
                                    } // case "blank":

                            } // switch (sceneID)
                        } // if
                        break;
                    } // case "unload":
            } // switch (callID)

            // Reached after any "unload" and for call IDs with no case.
            return null;
        } // OnCallToOperationControl()


        #endregion // UIx Setup and events


        #region Events

        /// <summary>
        /// Clears the active mode on the prepare control of the current wizard step. Prepare and
        /// PreparePartNested steps look up a PrepareNestedOperationControl in the main window's
        /// visual tree, the PrepareInqueue step looks up a PrepareInqueueOperationControl, and any
        /// other step, a missing manager or a missing current step does nothing.
        /// </summary>
        void OnEndCurrentMode()
        {
            // compare: UICollection.ScanPrepareOperationController_EndCurrentMode()
            WizardStepManager wsm = WizardStepManager.Instance;
            if (wsm == null || wsm.WizardStep_Current == null)
            {
                return;
            } // if

            if (wsm.WizardStep_Current.StepID == WizardStep_Prepare.ID || wsm.WizardStep_Current.StepID == WizardStep_PreparePartNested.ID)
            {
                DependencyObject mainWin = Globals.GetInstance().GetMainAppWindow();
                PrepareNestedOperationControl operationControl = fmWPFBase.Utilities.VisualUtil.FindChild<PrepareNestedOperationControl>(mainWin, "");
                if (operationControl != null)
                {
                    operationControl.SetNoMode();
                } // if

            } // if
            else if (wsm.WizardStep_Current.StepID == WizardStep_PrepareInqueue.ID)
            {
                DependencyObject mainWin = Globals.GetInstance().GetMainAppWindow();
                PrepareInqueueOperationControl operationControl = fmWPFBase.Utilities.VisualUtil.FindChild<PrepareInqueueOperationControl>(mainWin, "");
                if (operationControl != null)
                {
                    operationControl.SetNoMode();
                } // if

            } // else if
        } //OnEndCurrentMode()


        /// <summary>
        /// Allows external execution of Delete for any non-null command context; a null context is
        /// refused.
        /// </summary>
        bool OnDeleteCanBeExeExternal(CommandContext cc)
        {
            if (cc == null)
            {
                return false;
            } // if

            return true;
        } // OnDeleteCanBeExeExternal()


        /// <summary>
        /// Handles the PartsToCalculate event of the RunCalculateToolpaths command for hyperDENT CC.
        /// </summary>
        bridaLia.Commands.RunCalculateToolpaths.PartsToCalcMode OnRunCalculateToolpaths_GetPartsToCalcMode(CommandContext cc)
        {
            // Retrieve calcToMode from parameter "startCalculationPartsIncludedMode", which is defined in "hyperdent.config.dist"
            int calcMode = Convert.ToInt32(
                Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("startCalculationPartsIncludedMode") ?? 1); // 0-Calculate only selected; 1-calculate incomplete

            // Worked cases: a missing setting or a missing application falls back to 1 and picks
            // incomplete parts; a value of 0 picks loaded and selected parts; any other integer,
            // such as 2, also picks incomplete parts. A non-numeric string makes Convert.ToInt32
            // throw.
            if (calcMode == 0)
            {
                return bridaLia.Commands.RunCalculateToolpaths.PartsToCalcMode.mpCalculateLoadedAndSelectedParts;
            }
            else
            {
                // calcMode default: 1 = calculate incomplete parts
                return bridaLia.Commands.RunCalculateToolpaths.PartsToCalcMode.mpCalculateIncompleteParts;
            } // else
        } // OnRunCalculateToolpaths_GetPartsToCalcMode()


        /// <summary>
        /// Handles the CreateLoadObject event of the LoadObjectHandler class for hyperDENT Chairside.
        /// </summary>
        LoadObjectHandler OnCreateLoadObject()
        {
            // The handler removes itself before it builds the Express load-object handler, so
            // later CreateLoadObject raises no longer reach it.
            LoadObjectHandler.CreateLoadObject -= OnCreateLoadObject;
            LoadObjectHandler expressLoadObject = ExpressLoadObjectHandler.CreateHandler();
            return expressLoadObject;
        } // OnCreateLoadObject()


        /// <summary>
        /// Handles the CreateSelectionOperationManager event of the SelectionOperationManager class.
        /// </summary>
        SelectionOperationManager OnCreateSelectionOperationManager()
        {
            // Same pattern as OnCreateLoadObject: it unsubscribes first, so the Express selection
            // manager is created only on the first raise.
            SelectionOperationManager.CreateSelectionOperationManager -= OnCreateSelectionOperationManager;
            SelectionOperationManagerExpress selectionOperationManager = fmHyperDentExpress.Operation.SelectionOperationManagerExpress.CreateManager();
            return selectionOperationManager;

        } // OnCreateSelectionOperationManager()

        #endregion // Events


        /// <summary>
        /// Handles the InsertControl event of the SetModeOperationManager class.
        /// </summary>
        void OnSetModeOperation_InsertControl(FrameworkElement elementToInsert, LocString label, string imageName)
        {
            // A null control is ignored; otherwise the control, its label and its image name are
            // handed to the set-operation wizard step as one object array.
            if (elementToInsert == null)
            {
                return;
            } // if

            WizardStepManager.Instance.SetToWizardStep(WizardStep_SetOperation.ID, new object[] { elementToInsert, label, imageName });

        } // OnSetModeOperation_InsertControl()

        /// <summary>
        /// Handles the RemoveControl event of the SetModeOperationManager class.
        /// </summary>
        void OnSetModeOperation_RemoveControl(FrameworkElement elementToRemove, bool isParentOperation)
        {
            // A null control is ignored; otherwise the wizard step manager closes it, and
            // isParentOperation is passed through unchanged.
            if (elementToRemove == null)
            {
                return;
            } // if

            WizardStepManager.Instance.CloseOperation(elementToRemove, isParentOperation);

        } // OnSetModeOperation_RemoveControl()


        /// <summary>
        /// Shows or hides the MovePart UI as the command starts or ends. The setting is read again
        /// on every event; only a stored bool is used, and anything else, including a missing
        /// setting or application, counts as true. EndCommandsAllowed is switched off on start and
        /// back on at the end only when the UI is shown.
        /// </summary>
        void OnMovePartCommandChanged(bool started, Command moveCmd)
        {
            if (moveCmd == null)
            {
                return;
            } // if

            // Get parameter "movePartUIShown" from "application_settings.conf" (0=no, 1=yes)
            bool isUIShown = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("movePartUIShown") is bool autoSaveValue
                        ? autoSaveValue : true;

            // The graphical info hint is shown on start and hidden on end whatever the UI setting
            // says.
            if (started)
            {
                // Show MovePart UI, if parameter "movePartUIShown" has value "1"
                if (isUIShown)
                {
                    // Disable CancelCommands while MovePartMode is active to avoid that the Command QuitAction clashes
                    // with the LeftBlankMouseButton event during moving if Mouse is to far away from the RotationButton
                    CommandHandler.GetInstance().EndCommandsAllowed = false;

                    CommandContext cc = Globals.GetInstance()?.GetCommandContext();

                    // A fresh control is built on every start and replaces any control still held
                    // in the field.
                    mMovePartControl = new MovePartControl();

                    // Label and icon come from the MovePart command for the current command
                    // context, which may be null when no Globals instance exists.
                    SetModeOperationManager.Instance.InsertSetModeControl(mMovePartControl, fmHyperDent.Commands.MovePart.GetLabel(cc), MovePart.GetIconName(cc));

                    // OnOKClose is hooked to the view model only when one exists; it is unhooked
                    // in the same conditional way at the end.
                    if (mMovePartControl.ViewModel != null)
                    {
                        mMovePartControl.ViewModel.OKClose += OnOKClose;
                    } // if (mMovePartControl.ViewModel != null)
                } // if

                MainWindow?.ShowGraphicalInfo("MovePartInfo");
            } // if (started)
            else
            {
                // Hide MovePart UI
                if (isUIShown)
                {
                    // Cleanup order: detach OKClose, run the closing and release steps, remove the
                    // control from the set-mode manager, then clear the field.
                    if (mMovePartControl != null)
                    {
                        if (mMovePartControl.ViewModel != null)
                        {
                            mMovePartControl.ViewModel.OKClose -= OnOKClose;
                        } // if (mMovePartControl.ViewModel != null)
                        
                        // Closing might be valuable, when method CancelCommand is executed from other places
                        mMovePartControl.OnClosing();

                        mMovePartControl.OnRelease();
                        
                        SetModeOperationManager.Instance.RemoveSetModeControl(mMovePartControl);
                        // Clearing the field makes a repeated end event skip this cleanup.
                        mMovePartControl = null;
                    } // if (mMovePartControl != null)

                    // Now, re-enable CancelCommands after MovePart command ended and clean-up is done
                    CommandHandler.GetInstance().EndCommandsAllowed = true;
                } // if

                MainWindow?.HideGraphicalInfo("MovePartInfo");
            } // else
        } // OnMovePartCommandChanged()

        /// <summary>
        /// Only toggles the tilt hint in the main window; a null command is ignored.
        /// </summary>
        void OnTiltPartCommandChanged(bool started, Command tiltCmd)
        {
            if (tiltCmd == null)
            {
                return;
            } // if

            if (started)
            {
                MainWindow?.ShowGraphicalInfo("TiltPartInBlank");
            } // if (started)
            else
            {
                MainWindow?.HideGraphicalInfo("TiltPartInBlank");
            } // else
        } // OnTiltPartCommandChanged()

        /// <summary>
        /// Null when no Globals instance exists or the main window is not the Express window;
        /// callers use ?., so the show and hide calls are then skipped.
        /// </summary>
        private fmHyperDentExpressWindow MainWindow
        {
            get
            {
                return Globals.GetInstance()?.GetMainAppWindow() as fmHyperDentExpressWindow;
            } // get
        } // MainWindow


        /// <summary>
        /// Cancels whichever command is current when OK is pressed in the MovePart control; it does
        /// nothing if there is no handler or no current command.
        /// </summary>
        private void OnOKClose(object sender)
        {
            CommandHandler.GetInstance()?.CurrentCommand?.CancelCommand();
        }
    } // class UICollectionExpress
} // namespace fmHyperDentExpress
