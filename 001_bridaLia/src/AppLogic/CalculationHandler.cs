/*
 * Runs one toolpath calculation through a single shared instance. It takes the selected nested
 * parts from a command context and creates a ModelCalculator. It may show a pre-calculation
 * parameter dialog, checks each distinct blank model, locks the parts and starts the run.
 * Calculator callbacks for status, progress, messages and questions are re-raised as this class's
 * events and also broadcast as pipe messages. When the status returns to Choice, the run is
 * finished: parts are unlocked, temp files deleted, the project saved and the result read, and a
 * machine connection may be requested. The MillMachineConnect's events are rewired each time the
 * connection is replaced, and its status changes lead to dialogs or cancellation.
 */
using Sylenix.Dental;
using Sylenix.Utils;
using fmCalculationInfo;
using fmHyperDent.API;
using fmHyperDent.Commands;
using bridaLia.Calculation;
using bridaLia.Commands;
using bridaLia.Controls;
using fmInterfaceBase;
using fmWPFBase.Utilities;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Windows.Dialogs;
using fmIPC.PipeServer;
using fmUtilities;
using InfoBox;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Forms;

namespace bridaLia.AppLogic
{
    /// <summary>
    /// The private constructor means the only way to get an instance is the Instance property, so
    /// every caller shares one handler, its calculator and its machine connection.
    /// </summary>
    public class CalculationHandler : IDisposable
    {
        #region Eventdefinition
        /** gets this when the Calculations are ended */
        public delegate void CalculationsEnded(ModelCalculator calculator);
        /// <summary>
        /// Raised once per run, from OnCalculationStatusChanged, when the status returns to Choice.
        /// Exceptions thrown by subscribers are swallowed there so the rest of the end-of-run
        /// handling still runs.
        /// </summary>
        public event CalculationsEnded CalculationsEndedEvent;

        /** gets this when the Calculations are started */
        public delegate void CalculationStarted();
        /// <summary>
        /// Raised at the start of RunCalculation before AddCalculation runs, so subscribers get it
        /// even when AddCalculation returns early because a run is already active.
        /// </summary>
        public event CalculationStarted CalculationStartedEvent;

        public delegate void CloseAdministration();
        /// <summary>
        /// Raised only by CancelCalculationsAndClose, after the calculator was told to cancel and
        /// the progress was reset.
        /// </summary>
        public event CloseAdministration CloseAdministrationEvent;

        public delegate void SetAdministrationClosable(bool closable);
        /// <summary>
        /// Always invoked with true: when initialization does not start a run, and at the end of
        /// every calculator status change, not only the final one.
        /// </summary>
        public event SetAdministrationClosable SetAdministrationClosableEvent;

        public delegate void ResetCalculationInformation();
        /// <summary>
        /// Raised from ResetProgress, that is on ResetModel, RemoveCalculation and
        /// CancelCalculationsAndClose.
        /// </summary>
        public event ResetCalculationInformation ResetCalculationInformationEvent;

        public delegate void CalculationProgressChanged(string message, int percentCompleted);
        /// <summary>
        /// The percent is 0 for the initialization message from AddCalculation and is later
        /// computed from the count of finished jobs in OnProgressOutput.
        /// </summary>
        public event CalculationProgressChanged CalculationProgressChangedEvent;

        public delegate void CalculationStatusChanged(CalculationStatus calcStatus);
        /// <summary>
        /// Mirrors every status the calculator reports. OnProgressOutput also raises it with
        /// Running when the first job starts.
        /// </summary>
        public event CalculationStatusChanged CalculationStatusChangedEvent;

        public delegate void NCCalculationStatusChanged(bool finalEvent, string statusfile);
        /// <summary>
        /// Only raised while ImmediateNCOutput is true, because OnNCCalculationStatusChanged
        /// returns before reaching it otherwise.
        /// </summary>
        public event NCCalculationStatusChanged NCCalculationStatusChangedEvent;

        public delegate void CalculationMessageOut(string msg, bool overwriteLast, bool serious);
        /// <summary>
        /// Carries calculator messages unchanged; the same text is also broadcast over the pipe
        /// with an error or information severity.
        /// </summary>
        public event CalculationMessageOut CalculationMessageOutEvent;

        #endregion Eventdefinition

        /// <summary>
        /// Created on first access to Instance and never reset by the shown code, not even by
        /// Dispose.
        /// </summary>
        private static CalculationHandler mInstance;
        public static CalculationHandler Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new CalculationHandler();
                }

                return mInstance;
            }
        }

        /// <summary>
        /// Replaced by each InitializeCalculations call, which unhooks and disposes the previous
        /// calculator first. It is set back to null when the parameter dialog is not confirmed or a
        /// blank check fails.
        /// </summary>
        private ModelCalculator mCalculator;
        public ModelCalculator Calculator
        {
            get { return mCalculator; }
        }

        /// <summary>
        /// Set while RunCalculateSlicing starts its run: the calculator then slices the parts
        /// instead of calculating their toolpaths.
        /// </summary>
        public bool Slicing { get; set; }

        /// <summary>
        /// Set by RunCalculation for every run. RequestMachineConnect only fills it when it is
        /// still null, so MachineAPI can find a machine tool before any calculation ran.
        /// </summary>
        private CommandContext mCmdContext;
        public CommandContext CmdContext
        {
            get { return mCmdContext; }
        }

        /// <summary>
        /// Parts of the current run. StartCalculations locks them and OnCalculationStatusChanged
        /// unlocks them when the status returns to Choice; the cancel paths clear their toolpath
        /// and user-lock flags.
        /// </summary>
        private List<NestedPart> mSelectedParts;
        public List<NestedPart> SelectedParts
        {
            get { return mSelectedParts; }
        }

        /// <summary>
        /// Temporary screen dump file and project picture folder of the current run, removed by
        /// DeleteTempFiles once the run ends.
        /// </summary>
        private string mScreenDumpPathName;
        private string mProjPicturePathName;
        private MillMachineAPI mMachineAPI;

        /// <summary>
        /// Set to true by AddCalculation. The first NC status event of a run clears it and starts
        /// the machine connect handling; later events go straight to the connection.
        /// </summary>
        public bool FirstNCStatusEvent { get; private set; }

        /// <summary>
        /// Resolved once and then cached. The shown code never clears mMachineAPI, so later changes
        /// of the context or machine tool do not change it.
        /// </summary>
        public MillMachineAPI MachineAPI
        {
            get
            {
                if (mMachineAPI == null)
                {
                    Machinetool mTool = null;

                    if ((CmdContext != null) && (CmdContext.Model != null))
                    {
                        mTool = CmdContext.Model.GetMachinetool();
                    }
                    // Without a context, a model or a machine tool, the lookup is done with an
                    // empty machine name.
                    string mToolName = (mTool != null) ? mTool.Name : string.Empty;

                    mMachineAPI = MachineConnectManager.GetAPIFromMachineName(mToolName);
                }

                return mMachineAPI;
            }
        }

        /// <summary>
        /// Connection that receives calculation status and NC updates; only reached through the
        /// MachineConnect property so its events stay wired.
        /// </summary>
        private MillMachineConnect mMachineConnect;

        /// <summary>
        /// Setting null unhooks and disposes the current connection and leaves none in place.
        /// </summary>
        public MillMachineConnect MachineConnect
        {
            get { return mMachineConnect; }
            // The order matters: handlers come off the old connection before it is disposed, and
            // go onto the new one only after it is stored, since ConnectToMachineConnectEvents
            // reads the field.
            set
            {
                DisconnectFromMachineConnectEvents();

                if (mMachineConnect != null)
                {
                    mMachineConnect.Dispose();
                    mMachineConnect = null;
                }

                mMachineConnect = value;

                ConnectToMachineConnectEvents();
            }
        }

        /// <summary>
        /// Set to true in StartCalculations and cleared only by ResetModel; HasCalculation reads it
        /// first.
        /// </summary>
        private bool mCalculationWasStarted = false;
        /// <summary>
        /// False until StartCalculations has run. True while calculating, and afterwards only if
        /// the calculator left a calculation path.
        /// </summary>
        /// <summary>Folder of the last calculation; null before one ran.</summary>
        public string CalculationPath => Calculator?.CalculationPath;

        /// <summary>Outcome of the last calculation.</summary>
        public CalculationSuccess Success => Calculator?.Success ?? CalculationSuccess.NotCalculated;

        public bool HasCalculation
        {
            get
            {
                if (!mCalculationWasStarted)
                {
                    return false;
                }

                // A run that has started but has not yet produced a calculation path still counts
                // as having a calculation.
                if (IsCalculating())
                {
                    return true;
                }

                return ((Calculator != null) && (!string.IsNullOrEmpty(Calculator.CalculationPath)));
            }
        }

        /// <summary>
        /// Choice means idle. Only OnCalculationStatusChanged changes it, with the value the
        /// calculator reports.
        /// </summary>
        private CalculationStatus mCalcStatus = CalculationStatus.Choice;
        public CalculationStatus CalcStatus
        {
            get { return mCalcStatus; }
            private set { mCalcStatus = value; }
        }

        /// <summary>
        /// True as long as the calculator reports running or the last reported status is not
        /// Choice. For example, a calculator that stopped but last reported Running still counts as
        /// calculating.
        /// </summary>
        public bool IsCalculating()
        {
            if ((Calculator != null) && (Calculator.IsRunning))
            {
                return true;
            }

            if (CalcStatus != CalculationStatus.Choice)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resets the started flag so HasCalculation returns false, then resets the machine process
        /// and the listeners' calculation information.
        /// </summary>
        public void ResetModel()
        {
            mCalculationWasStarted = false;
            ResetProgress();
        }

        /// <summary>
        /// Normally true. OnMachineStatusChanged clears it just while it closes the machine error
        /// box itself, so OnNonModalWndClosed does not cancel the machine process in that case.
        /// </summary>
        private bool mCancelProcessOnMsgBoxClosed = true;

        private CalculationHandler()
        {
        }

        /// <summary>
        /// Resets the machine process if there is a connection, then tells listeners to clear their
        /// calculation display.
        /// </summary>
        private void ResetProgress()
        {
            if (MachineConnect != null)
            {
                MachineConnect.ResetProcess();
            }
            ResetCalculationInformationEvent?.Invoke();
        }

        /// <summary>
        /// Entry point of a run. A true result does not mean a run started: AddCalculation returns
        /// quietly when a run is active and handles its own initialization errors. False is
        /// returned only when an exception reaches the catch here, after a localized error box.
        /// </summary>
        public bool RunCalculation(CommandContext cc, List<NestedPart> nCalcParts, bool runSynchron, string screenDumpPathName,
            string projPicturePathName, List<NestedPart> calcOrderedParts)
        {
            Logger logger = new Logger("bridaLia.AppLogic.CalculationHandler.RunCalculation");

            try
            {
                // The context is stored before the started event so subscribers and MachineAPI see
                // the new one.
                mCmdContext = cc;

                if(CalculationStartedEvent != null)
                {
                    CalculationStartedEvent();
                }
                // Cleared for each run so a cancel from an earlier run does not carry over into
                // this one.
                IsUserCancelled = false;

                logger.Log_Trace("AddCalculation", "CalculateToolpaths.cs", 323, "fmHyperDent.Commands.CalculateToolpaths.Execute()");
                AddCalculation(cc, nCalcParts, runSynchron, screenDumpPathName, projPicturePathName, calcOrderedParts);

                hyperDENT.AutoCleanup();

                // Both branches only write a trace line; runSynchron changes nothing else here.
                if (runSynchron)
                {
                    logger.Log_Trace("Register CalculationsEndedEvent", "CalculateToolpaths.cs", 329, "fmHyperDent.Commands.CalculateToolpaths.Execute()");
                }
                else
                {
                    logger.Log_Trace("RunSynchron == false - FireCommandEnded", "CalculateToolpaths.cs", 334, "fmHyperDent.Commands.CalculateToolpaths.Execute()");
                }

                return true;
            }
            catch (Exception e)
            {
                LocString locTitle = new LocString("Msg_Title_Error", "Error");
                CustomMessageBox.ShowMessageBox(e.Message, locTitle.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
            }

            return false;
        }

        /// <summary>
        /// Prepares a fresh run: it resets the machine connect state, refuses to start when a run
        /// is active (unless multiple calculations are allowed), stores the parts and temp paths,
        /// then creates and starts the calculator through InitializeCalculations.
        /// </summary>
        public void AddCalculation(CommandContext cc, List<NestedPart> nCalcParts, bool runSynchron,
            string screenDumpPathName, string projDocPathName, List<NestedPart> calcOrderedParts)
        {
            // A new run starts without a calculation connect, and its first NC status event must
            // again start the machine connect handling.
            FirstNCStatusEvent = true;
            CurrentCalcConnect = null;

            // The old connection is destroyed and then cleared through the setter, which also
            // unhooks its events and disposes it.
            if (MachineConnect != null)
            {
                MachineConnect.Destroy();
                MachineConnect = null;
            }

            Logger logger = new Logger("fmHyperDent.CalculationOutputAdministrationControl.AddCalculation");

            logger.Log_Trace("Begin - AddCalculation", "CalculationOutputAdministrationControl.cs", 91, "fmHyperDent.CalculationOutputAdministrationControl.AddCalculation()");

            // With multiple calculations allowed there is no early return. The running calculator
            // is then replaced, since InitializeCalculations disposes it.
            if (!Globals.GetInstance().allowMultipleCalculations)
            {
                if (IsCalculating())
                {
                    return;
                }
                logger.Log_Trace("AddCalculation:RemoveCalculation", "CalculationOutputAdministrationControl.cs", 139, "fmHyperDent.CalculationOutputAdministrationControl.AddCalculation()");
                RemoveCalculation();
            }

            // Stored before initialization because StartCalculations, DeleteTempFiles and the
            // status handler read these fields later.
            mSelectedParts = nCalcParts;
            mScreenDumpPathName = screenDumpPathName;
            mProjPicturePathName = projDocPathName;

            try
            {
                logger.Log_Trace("Begin - AddCalculation: InitializeCalculations", "CalculationOutputAdministrationControl.cs", 148, "fmHyperDent.CalculationOutputAdministrationControl.AddCalculation()");
                bool initialized = InitializeCalculations(cc, mScreenDumpPathName, mProjPicturePathName, calcOrderedParts);
                logger.Log_Trace("End - AddCalculation: InitializeCalculations", "CalculationOutputAdministrationControl.cs", 150, "fmHyperDent.CalculationOutputAdministrationControl.AddCalculation()");
                // A false result covers an empty selection, a dialog that was not confirmed, a
                // context without blanks and a failed blank check. In each case the administration
                // is only made closable.
                if (!initialized)
                {
                    logger.Log_Trace("Begin - AddCalculation: SetAdministrationClosableEvent", "CalculationOutputAdministrationControl.cs", 195, "fmHyperDent.CalculationOutputAdministrationControl.AddCalculation()");
                    SetAdministrationClosableEvent?.Invoke(true);
                }
                else
                {
                    // Shows the localized initialization text at 0 percent until the first
                    // progress event comes in.
                    CalculationProgressChangedEvent?.Invoke(fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Form_Output_CalcToolPaths_Status_Init", "Initialization"), 0);
                }
            }
            catch (Exception ex)
            {
                logger.Log_Trace("Catch -> Dispose", "CalculationOutputAdministrationControl.cs", 225, "fmHyperDent.CalculationOutputAdministrationControl.AddCalculation()");

                // Any exception during initialization cancels the calculator, if one exists, and
                // closes the administration before the message box shows the error.
                CancelCalculationsAndClose();

                fmInterfaceBase.Globals.ShowMessageBox(ex.Message, "hyperDENT", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            logger.Log_Trace("End - AddCalculation", "CalculationOutputAdministrationControl.cs", 233, "fmHyperDent.CalculationOutputAdministrationControl.AddCalculation()");
        }

        private void RemoveCalculation()
        {
            ResetProgress();
        }

        /// <summary>
        /// Returns true only after the calculator was created, confirmed and checked, its events
        /// hooked and the run started. Every other exit returns false without starting anything.
        /// </summary>
        private bool InitializeCalculations(CommandContext cc, string screenDumpPathName, string projDocPathName, List<NestedPart> calcOrderedParts)
        {
            // Handlers are removed before the old calculator is disposed, so nothing it raises
            // later reaches this handler.
            if (mCalculator != null)
            {
                DisconnectFromCalculatorEvents();
                mCalculator.Dispose();
                mCalculator = null;
            }

            // With no selected parts, this returns before a new calculator is created, so any
            // previous calculator is already gone.
            if (mSelectedParts == null || mSelectedParts.Count == 0)
            {
                return false;
            }

            // The ordered parts are handed over as an array, or as null when none were given.
            mCalculator = new ModelCalculator(cc.Model, screenDumpPathName, projDocPathName, (calcOrderedParts != null) ? calcOrderedParts.ToArray() : null);
            if (mCalculator == null)
            {
                return false;
            }
            // The Slicing flag is copied once; changing it later has no effect on this calculator.
            mCalculator.Slicing = Slicing;

            // The dialog is shown only when the calculator offers parameters of type Properties.
            // Its position and size are restored and saved under the key "preCalcParamsDialog",
            // with -1, -1 asking for the default place.
            if (mCalculator.PreCalculationParams != null)
            {
                Properties precalcProps = mCalculator.PreCalculationParams as Properties;
                if (precalcProps != null)
                {
                    fmHyperDent.PropertyGridDialog propGridDialog = new fmHyperDent.PropertyGridDialog(precalcProps, "", mCalculator.PreCalculationParamsLabel);

                    using (System.Windows.Forms.Form myPropForm = propGridDialog)
                    {
                        DialogUtil.InitDialogPositionAndSize("preCalcParamsDialog", myPropForm,
                            -1, -1, fmInterfaceBase.Globals.StandardBigDialogWidth, fmInterfaceBase.Globals.StandardBigDialogHeight);

                        DialogResult dlgresult = DialogUtil.ShowModalDialog(myPropForm);

                        DialogUtil.SaveDialogPositionAndSize("preCalcParamsDialog", myPropForm);

                        // Any result other than OK discards the new calculator, so a later run
                        // starts with a fresh one.
                        if (dlgresult != DialogResult.OK)
                        {
                            if (mCalculator != null)
                            {
                                mCalculator.Dispose();
                                mCalculator = null;
                            }
                            return false;
                        }
                    }
                }
            }

            if ((cc == null) || (cc.GetAllBlanks().Count == 0))
            {
                return false;
            }

            // Collects each distinct blank model once, so the check runs once per blank and not
            // once per part. For example, three parts nested in two blanks lead to two checks.
            List<BlankModel> calcModels = new List<BlankModel>();
            foreach (NestedPart np in mSelectedParts)
            {
                if (np != null)
                {
                    BlankModel localCalcModel = np.Model;
                    if ((localCalcModel != null) && (!calcModels.Contains(localCalcModel)))
                    {
                        calcModels.Add(localCalcModel);
                        if (localCalcModel != null)
                        {
                            string calculationCheckText;
                            // Each check gets all selected parts, not only those of this blank.
                            // The check text is not used, and the first failing blank stops the
                            // run.
                            if (!mCalculator.ExternalCanCalculateCheck(localCalcModel.GetBlank(), mSelectedParts.ToArray(), out calculationCheckText))
                            {
                                mCalculator.Dispose();
                                mCalculator = null;
                                return false;
                            }
                        }
                    }
                }
            }

            // Events are hooked before the start so the first status and progress reports are not
            // missed.
            ConnectToCalculatorEvents();
            StartCalculations(mCalculator);

            return true;
        }

        /// <summary>
        /// Hooks the status, progress, message and question callbacks; does nothing without a
        /// calculator.
        /// </summary>
        private void ConnectToCalculatorEvents()
        {
            if (mCalculator == null)
            {
                return;
            }

            mCalculator.CalculationStatusChanged += OnCalculationStatusChanged;
            mCalculator.ProgressOutput += OnProgressOutput;
            mCalculator.MessageOutput += OnMessageOutput;
            mCalculator.QuestionOutput += OnQuestionOutput;

            // NC status events are only subscribed when the internal machine connect is in use.
            // Unsubscribing below is done in every case, and removing a handler that was never
            // added has no effect in C#.
            if (Globals.GetInstance().UseInternalMachineConnect)
            {
                mCalculator.NCCalculationStatusChanged += OnNCCalculationStatusChanged;
            }
        }

        private void DisconnectFromCalculatorEvents()
        {
            if (mCalculator == null)
            {
                return;
            }

            mCalculator.CalculationStatusChanged -= OnCalculationStatusChanged;
            mCalculator.ProgressOutput -= OnProgressOutput;
            mCalculator.MessageOutput -= OnMessageOutput;
            mCalculator.QuestionOutput -= OnQuestionOutput;
            mCalculator.NCCalculationStatusChanged -= OnNCCalculationStatusChanged;
        }

        /// <summary>
        /// Locks each non-null part and lists its name as a "part" parameter of the start message,
        /// starts the calculator, marks the run as started and broadcasts the message. When
        /// mSelectedParts is null nothing at all happens.
        /// </summary>
        private void StartCalculations(ModelCalculator calculator)
        {
            if (mSelectedParts != null)
            {
                var pipeMsg = new StatusMessage("tpcalculationstart");

                foreach (NestedPart np in mSelectedParts)
                {
                    if (np != null && np.Part != null)
                    {
                        np.SetSystemLocked(true);

                        pipeMsg.AddParam("part", np.Part.Name);
                    }
                }
                // The array handed to the calculator holds all selected entries, null ones
                // included, although only non-null parts were locked.
                if (calculator != null)
                    calculator.StartCalculations(mSelectedParts.ToArray());

                mCalculationWasStarted = true;

                MacroHandler.GetInstance()?.PipeManager?.SendBroadcastMessage(pipeMsg.ToXML());
            }
        }

        /// <summary>
        /// Handles every status the calculator reports. Reports from senders that are not a
        /// ModelCalculator are ignored, while all others update CalcStatus, listeners and the
        /// machine connection. The status Choice marks the end of the run and starts the closing
        /// sequence.
        /// </summary>
        private void OnCalculationStatusChanged(object pSender, Sylenix.Dental.CalculationStatus cs)
        {
            ModelCalculator localCalculator = pSender as ModelCalculator;
            if (localCalculator == null)
            {
                return;
            }

            mCalcStatus = cs;
            CalculationStatusChangedEvent?.Invoke(cs);
            if (MachineConnect != null)
            {
                // The connection learns of each status change; success is reported only for
                // CalculationOK and only matters once the status has returned to Choice.
                bool calcEnd = cs == CalculationStatus.Choice;
                bool succ = (localCalculator != null) ? (localCalculator.Success == CalculationSuccess.CalculationOK) : false;
                MachineConnect.CalculationStatusChanged(calcEnd, succ);
            }

            // End of the run. Parts are unlocked, temp files deleted, the project saved and the
            // result read, then the ended event, sketch file, pipe messages, sound and machine
            // process follow in that order.
            if (cs == CalculationStatus.Choice)
            {
                // The context used for saving and for the sketch command is taken from the
                // globals, not from the one stored by RunCalculation.
                CommandContext cmdContext = Globals.GetInstance()?.GetCommandContext();

                foreach (NestedPart np in mSelectedParts)
                {
                    np.SetSystemLocked(false);
                }

                mCalculator.ExternalEndCalculationEvent();

                DeleteTempFiles();

                // Every result except CalculationOK is reported through HFConnector as an error,
                // including CalculationOKWithWarnings.
                if (mCalculator.Success != CalculationSuccess.CalculationOK)
                {
                    Globals.GetInstance()?.HFConnector?.ErrorCalculatingModel(cmdContext?.Model);
                }

                HandleProjectSave(cmdContext);

                // In autoexec output mode the calculation connect comes from the NC status events
                // instead, so the result folder is only read here in the other modes and after an
                // actual calculation.
                if ((localCalculator != null) && (localCalculator.Success != CalculationSuccess.NotCalculated) && (!ImmediateNCOutput))
                {
                    CalculationInstance curCalcInstance = null;

                    curCalcInstance = CalculationReader.ReadCalculationFromDateDirectory(mCalculator.CalculationPath, false);

                    // A folder that cannot be read leaves CurrentCalcConnect null;
                    // HandleMachineConnect then passes that null on to its listeners.
                    CurrentCalcConnect = (curCalcInstance != null) ? new CalculationConnect(curCalcInstance) : null;

                    HandleMachineConnect();
                }

                if (CalculationsEndedEvent != null)
                {
                    try
                    {
                        CalculationsEndedEvent(localCalculator);
                    }
                    catch (Exception)
                    { }
                }

                // A project sketch file is written for a calculation that ended OK, with or
                // without warnings.
                if (localCalculator.Success == CalculationSuccess.CalculationOK ||
                    localCalculator.Success == CalculationSuccess.CalculationOKWithWarnings)
                {
                    CreateProjectSketchFile createProjSketchCommand = new CreateProjectSketchFile(localCalculator.CalculationPath, SelectedParts);
                    if (createProjSketchCommand != null)
                    {
                        createProjSketchCommand.Execute(cmdContext);
                    }
                }

                // Send command progress
                PipeManager pipeManager = MacroHandler.GetInstance()?.PipeManager;
                // The final progress is always 100 of 100. Only CalculationOK gives a Success
                // status and "true"; CalculationOKWithWarnings is sent as Error and "false".
                var progressMessage = new ProgressMessage();
                progressMessage.MaxValue = 100;
                progressMessage.ProgressValue = 100;
                progressMessage.Status = (localCalculator.Success == CalculationSuccess.CalculationOK) ?
                    ProgressStatus.Success : ProgressStatus.Error;
                pipeManager?.SendBroadcastMessage(progressMessage.ToXML());

                var endMessage = new StatusMessage("tpcalculationend");
                endMessage.AddParam("success", 
                    (localCalculator.Success == CalculationSuccess.CalculationOK) ? "true" : "false");
                pipeManager?.SendBroadcastMessage(endMessage.ToXML());

                // Reads Calculator again, which here is the same object as mCalculator. Every
                // result except CalculationOK plays the problem sound.
                if (Calculator != null && Calculator.Success == CalculationSuccess.CalculationOK)
                {
                    fmHyperDent.AppLogic.SoundUtilities.PlaySound_CalculationComplete();
                }
                else
                {
                    fmHyperDent.AppLogic.SoundUtilities.PlaySound_CalculationProblem();
                }

                // Only a machine process that has already started gets this second end
                // notification, and a run without CalculationOK cancels that process.
                if (MachineConnect != null && MachineConnect.ProcessStarted)
                {
                    bool succ = (Calculator != null) && (Calculator.Success == CalculationSuccess.CalculationOK);
                    MachineConnect.CalculationStatusChanged(true, succ);
                    if (!succ)
                    {
                        MachineConnect.CancelProcess();
                    }
                }
            }

            // Runs after every status change, whether or not the run has ended.
            bool closable = true;
            SetAdministrationClosableEvent?.Invoke(closable);
        }

        /// <summary>
        /// Used only in autoexec output mode, where NC output is ready while the calculation runs.
        /// Each status file replaces CurrentCalcConnect with what could be read from it. Any
        /// exception is shown as an error box and not passed on.
        /// </summary>
        private void OnNCCalculationStatusChanged(object pSender, bool finalEvent, string statusfile)
        {
            if (!ImmediateNCOutput)
            {
                return;
            }

            try
            {
                CalculationInstance calcInst = null;

                CalculationReader.ReadNCOutput(statusfile, out calcInst, false);

                CurrentCalcConnect = (calcInst != null) ? new CalculationConnect(calcInst) : null;

                // The first event of a run starts the machine connect handling, and the connection
                // does not get this event forwarded. Each later event goes to the connection.
                if (FirstNCStatusEvent)
                {
                    FirstNCStatusEvent = false;
                    HandleMachineConnect();
                }
                else if (MachineConnect != null)
                {
                    MachineConnect.NCCalculationStatusChanged(finalEvent, statusfile);
                }

                // Listeners get every event, the first one included.
                NCCalculationStatusChangedEvent?.Invoke(finalEvent, statusfile);
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowMessageBox(ex.Message,
                    fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"),
                    InformationBoxButtons.OK, InformationBoxIcon.Error);
            }
        }

        /// <summary>
        /// Forwards each calculator message to the listeners and broadcasts it. Serious messages
        /// get Error severity and all others Information.
        /// </summary>
        private void OnMessageOutput(object pSender, string msg, bool overwriteLast, bool serious)
        {
            if (CalculationMessageOutEvent != null)
                CalculationMessageOutEvent(msg, overwriteLast, serious);

            var pipeMsg = new TextMessage();
            pipeMsg.Text = msg;
            pipeMsg.Severity = serious ? MsgSeverity.Error : MsgSeverity.Information;
            pipeMsg.OverwriteLast = overwriteLast;
            MacroHandler.GetInstance()?.PipeManager?.SendBroadcastMessage(pipeMsg.ToXML());
        }

        /// <summary>
        /// Answers calculator questions with a message box. YesNo makes Yes the default button.
        /// YesNoDefaultCancel shows the same two buttons with No as default. Any other button set
        /// gets DefaultBehavior without a dialog.
        /// </summary>
        private Answer OnQuestionOutput(object pSender, string msg, Buttons buttons)
        {
            if (buttons == Buttons.YesNo)
            {
                if (CustomMessageBox.ShowMessageBox(msg, AppGlobals.Instance().AppName(),
                    InformationBoxButtons.YesNo, InformationBoxIcon.Question, InformationBoxDefaultButton.Button1) == InformationBoxResult.Yes)
                {
                    return Answer.Yes;
                }
                else
                {
                    // Every result other than Yes counts as No, including closing the box.
                    return Answer.No;
                }
            }
            else if (buttons == Buttons.YesNoDefaultCancel)
            {
                if (CustomMessageBox.ShowMessageBox(msg, AppGlobals.Instance().AppName(),
                    InformationBoxButtons.YesNo, InformationBoxIcon.Question, InformationBoxDefaultButton.Button2) == InformationBoxResult.Yes)
                {
                    return Answer.Yes;
                }
                else
                {
                    return Answer.No;
                }
            }

            return Answer.DefaultBehavior;
        }

        /// <summary>
        /// Read again on every call, so a change of the "ppoutmode" setting takes effect at the
        /// next check. Only the exact, case-sensitive value "autoexec" gives true. An absent value
        /// gives false, and a value that is not a string makes the cast throw.
        /// </summary>
        private bool ImmediateNCOutput
        {
            get
            {
                string ppOutMode = string.Empty;
                Properties appProps = AppGlobals.Instance();
                if (appProps != null)
                {
                    object o = appProps.GetValue("ppoutmode");
                    if (o != null)
                    {
                        ppOutMode = (string)o;
                    }
                }

                if (!string.IsNullOrEmpty(ppOutMode) && ppOutMode == "autoexec")
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Last job total reported by any calculator, written before the sender check in
        /// OnProgressOutput.
        /// </summary>
        public int JobCount { get; private set; }

        /// <summary>
        /// nth counts from 1, so finished jobs are nth - 1. For example, nth = 3 and nall = 4 sends
        /// 2 of 4 over the pipe and asks GetProgressBarValue for the value of 2 of 4. Reports from
        /// other calculators only update JobCount.
        /// </summary>
        private void OnProgressOutput(object pSender, int nth, int nall)
        {
            JobCount = nall;

            if (pSender as ModelCalculator == mCalculator)
            {
                LocString locProgressMessage = new LocString("Form_Output_CalcToolPaths_Status_SingleStrategy", "Calculating job [p1] of [p2]");
                locProgressMessage.InsertParameter("p1", nth.ToString());
                locProgressMessage.InsertParameter("p2", nall.ToString());

                CalculationProgressChangedEvent?.Invoke(locProgressMessage.GetString(), fmInterfaceBase.Globals.GetProgressBarValue(nth - 1, nall));
                // The first job marks the change from initialization to running for listeners,
                // even though CalcStatus itself is not changed here.
                if (nth == 1)
                {
                    CalculationStatusChangedEvent?.Invoke(CalculationStatus.Running);
                }

                var pipeMsg = new ProgressMessage();
                pipeMsg.MaxValue = nall;
                pipeMsg.ProgressValue = nth - 1;
                MacroHandler.GetInstance()?.PipeManager?.SendBroadcastMessage(pipeMsg.ToXML());
            }
        }

        /// <summary>
        /// Without a calculator this does nothing, so neither the progress reset nor the close
        /// event happen. Otherwise it tells the calculator to cancel without waiting for it to
        /// stop.
        /// </summary>
        public void CancelCalculationsAndClose()
        {
            Logger logger = new Logger("fmHyperDent.CalculationOutputAdministrationControl.CancelCalculationsAndClose");

            logger.Log_Trace("Begin - CancelCalculationsAndClose", "CalculationOutputAdministrationControl.cs", 91, "fmHyperDent.CalculationOutputAdministrationControl.CancelCalculationsAndClose()");

            if (mCalculator == null)
            {
                return;
            }

            mCalculator.CancelCalculations();
            RemoveCalculation();

            CloseAdministrationEvent?.Invoke();
            logger.Log_Trace("End - CancelCalculationsAndClose", "CalculationOutputAdministrationControl.cs", 122, "fmHyperDent.CalculationOutputAdministrationControl.CancelCalculationsAndClose()");
        }

        /// <summary>
        /// Deletes the screen dump file and then the contents of the project picture folder, each
        /// only when its path is set and exists. Errors from the folder are shown in a localized
        /// error box.
        /// </summary>
        private void DeleteTempFiles()
        {
            Logger logger = new Logger("bridaLia.AppLogic.CalculationHandler.DeleteTempFiles");

            logger.Log_Trace("Begin of method", "CalculationHandler.cs", 802, "DeleteTempFiles()");

            if ((mScreenDumpPathName != null) && (!mScreenDumpPathName.Equals(string.Empty)))
            {
                if (System.IO.File.Exists(mScreenDumpPathName))
                {
                    logger.Log_Trace("Call File.Delete ScreenDump", "CalculationHandler.cs", 810, "DeleteTempFiles()");
                    System.IO.File.Delete(mScreenDumpPathName);
                }
            }

            if ((mProjPicturePathName != null) && (!mProjPicturePathName.Equals(string.Empty)))
            {
                if (System.IO.Directory.Exists(mProjPicturePathName))
                {
                    try
                    {
                        logger.Log_Trace("Call System.IO.Directory.Delete", "CalculationHandler.cs", 641, "DeleteTempFiles()");
                        FileSystemUtil.DeleteDirectoryContent(mProjPicturePathName);
                    }
                    catch (Exception e)
                    {
                        logger.Log_Trace("Catch block reached: " + e.Message, "CalculationHandler.cs", 646, "DeleteTempFiles()");
                        LocString locTitle = new LocString("Msg_Title_Error", "Error");
                        CustomMessageBox.Show(e.Message, locTitle.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
                    }
                }
            }

            logger.Log_Trace("End of method", "CalculationHandler.cs", 651, "DeleteTempFiles()");
        }

        #region MachineConnect

        /// <summary>
        /// Raised with CurrentCalcConnect, which may be null when no calculation result could be
        /// read.
        /// </summary>
        public delegate void MachineConnectRequiredHandler(CalculationConnect calcConnect);
        public event MachineConnectRequiredHandler MachineConnectRequired;

        /// <summary>
        /// Set from the read result at the end of a run, from each NC status event in autoexec
        /// mode, from RequestMachineConnect with a path and from ShowMachineConnect. It is cleared
        /// at the start of each AddCalculation.
        /// </summary>
        public CalculationConnect CurrentCalcConnect { get; private set; }

        public delegate void MachineStatusChangedHandler(MachineConnect machStatus);
        public event MachineStatusChangedHandler MachineStatusChanged;

        public delegate void MachineProgressChangedHandler(string message, string jobName, int partIdx, TimeSpan timePassed, TimeSpan timeRemain, uint percentCompleted);
        public event MachineProgressChangedHandler MachineProgressChanged;


        /// <summary>
        /// The "savemodelauto" setting must hold an int; values above 0 and an absent setting save,
        /// 0 or less does not. The save also needs a calculation that ran and a ProjectSave command
        /// that can run in this context.
        /// </summary>
        private void HandleProjectSave(CommandContext cc)
        {
            bool saveAuto = true;
            object val = AppGlobals.Instance()?.GetValue("savemodelauto");
            if (val != null)
            {
                saveAuto = ((int)val > 0);
            }

            if ((saveAuto) &&
                (Calculator != null) && (Calculator.Success != CalculationSuccess.NotCalculated) &&
                (ProjectSave.CanBeExecuted(cc)))
            {
                CommandHandler.GetInstance()?.CommandExe(new ProjectSave());
            }
        }

        /// <summary>
        /// Does nothing unless the "ppstartmachineconnect" setting is a true bool. An absent
        /// setting counts as false, and a value of another type makes the cast throw. Otherwise the
        /// running process is reset before listeners are asked for a connection.
        /// </summary>
        private void HandleMachineConnect()
        {
            bool startConnectProcess = false;
            Properties appProps = AppGlobals.Instance();
            if (appProps != null)
            {   // Get command line property
                object o = appProps.GetValue("ppstartmachineconnect");
                if (o != null)
                {
                    startConnectProcess = (bool)o;
                }
            }

            if (!startConnectProcess)
            {
                return;
            }

            if (MachineConnect != null)
            {
                MachineConnect.ResetProcess();
            }

            MachineConnectRequired?.Invoke(CurrentCalcConnect);
        }

        /// <summary>
        /// Machine connect asked for by the user: for the calculation in the given folder, or for
        /// the last calculation when no folder is given. The command's context gives the machine
        /// API when no calculation ran before.
        /// </summary>
        public void RequestMachineConnect(CommandContext cc, string calculationPath)
        {
            // A context stored by an earlier run is kept, so the passed one is only used before
            // any calculation ran.
            mCmdContext = mCmdContext ?? cc;

            // Without a path the last CurrentCalcConnect is passed on unchanged; with an
            // unreadable path it becomes null.
            if (!string.IsNullOrEmpty(calculationPath))
            {
                CalculationInstance calcInst = CalculationReader.ReadCalculationFromDateDirectory(calculationPath, false);
                CurrentCalcConnect = (calcInst != null) ? new CalculationConnect(calcInst) : null;
            }

            MachineConnectRequired?.Invoke(CurrentCalcConnect);
        }

        /// <summary>
        /// Opens the machine connect window for the calculation's machine and makes its connection
        /// the current one. Closing the window hands the setup result to
        /// MachineConnectSetupFinished. Returns false when the calculation has no machine.
        /// </summary>
        public bool ShowMachineConnect(CalculationConnect calcConnect, Window owner)
        {
            // Stored even when the method then returns false for lack of a machine.
            CurrentCalcConnect = calcConnect;
            MillMachineConnect machineConnect = calcConnect?.MachineItem?.MachineConnect;
            if (machineConnect == null)
            {
                return false;
            }

            // The setter disposes the connection it replaces, so the same one is not set again.
            if (MachineConnect != machineConnect)
            {
                MachineConnect = machineConnect;
            }

            // Shown without blocking, so the setup result arrives later through the Closed
            // handler.
            MachineConnectWindow mcWnd = new MachineConnectWindow(machineConnect.MachineName);
            mcWnd.Owner = owner;
            mcWnd.Closed += OnMachineConnectWindowClosed;
            mcWnd.Show();
            return true;
        }

        /// <summary>
        /// Unsubscribes from the window that closed and passes on its confirmation, which counts as
        /// false when the window has no view model.
        /// </summary>
        private void OnMachineConnectWindowClosed(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            MachineConnectWindow mcWnd = sender as MachineConnectWindow;
            if (mcWnd == null)
            {
                return;
            }

            mcWnd.Closed -= OnMachineConnectWindowClosed;

            bool setupConfirmed = (mcWnd.ViewModel != null) ? mcWnd.ViewModel.SetupConfirmed : false;
            MachineConnectSetupFinished(setupConfirmed);
        }

        /// <summary>
        /// A confirmed setup with a calculation connect puts the connection on the machine and
        /// starts the process with the calculation's info file; without a connection nothing
        /// happens then. Any other case cancels a running calculation, or clears the toolpath and
        /// user-lock flags of the parts that are not deleted, then acts as if the machine reported
        /// the end of a command.
        /// </summary>
        public void MachineConnectSetupFinished(bool setupConfirmed)
        {
            if (setupConfirmed && CurrentCalcConnect != null)
            {
                if (MachineConnect != null)
                {
                    MachineConnect.IsOnMachine = true;
                    MachineConnect.StartProcess(CurrentCalcConnect.InfoFilePath);
                }
            }
            else
            {
                // Because the constructor is private, Instance is this same object.
                CalculationHandler calcHandler = Instance;
                if (calcHandler != null)
                {
                    if (calcHandler.Calculator != null && calcHandler.Calculator.IsRunning)
                    {
                        calcHandler.Calculator.CancelCalculations();
                    }
                    else if (calcHandler.SelectedParts != null)
                    {
                        foreach (NestedPart np in calcHandler.SelectedParts)
                        {
                            if (np != null && !np.IsDeleted())
                            {
                                if (np.GetToolPathsExist())
                                    np.SetToolPathsExist(false);
                                if (np.GetUserLocked())
                                    np.SetUserLocked(false);
                            }
                        }
                    }
                }

                //Triggers same handling as the user sets up the machine and sends "cancel process"
                OnMachineStatusChanged(this, Sylenix.Dental.MachineConnect.MachineCommandEnd);
            }
        }

        /// <summary>
        /// Does nothing without a connection; it is called by the setter after each replacement and
        /// at the end of every machine status change.
        /// </summary>
        private void ConnectToMachineConnectEvents()
        {
            if (mMachineConnect == null)
            {
                return;
            }

            mMachineConnect.MachineDataChanged += OnMachineDataChanged;
            mMachineConnect.MachineStatusChanged += OnMachineStatusChanged;
            mMachineConnect.MachineProgressChanged += OnMachineProgressChanged;
        }

        private void DisconnectFromMachineConnectEvents()
        {
            if (mMachineConnect == null)
            {
                return;
            }

            mMachineConnect.MachineDataChanged -= OnMachineDataChanged;
            mMachineConnect.MachineStatusChanged -= OnMachineStatusChanged;
            mMachineConnect.MachineProgressChanged -= OnMachineProgressChanged;
        }

        /// <summary>
        /// Called for each machine data change while a connection exists; passes the module log
        /// folder, the connection and the machine API to the logging check.
        /// </summary>
        private void OnMachineDataChanged(object sender)
        {
            if (MachineConnect != null)
            {
                bridaLia.Machine.VirtualAPI.Instance.CheckLogging(Sylenix.Utils.LogSettings.GetLogAppModuleDirPath(),
                    MachineConnect, MachineAPI);
            }
        }

        /// <summary>
        /// The connection's events are unhooked while this runs and hooked again in the finally
        /// block. A status change raised by its own calls, such as CancelProcess, therefore does
        /// not start it a second time. Listeners always get the status first.
        /// </summary>
        private void OnMachineStatusChanged(object sender, MachineConnect machStatus)
        {
            try
            {
                DisconnectFromMachineConnectEvents();

                Logger logger = new Logger("bridaLia.AppLogic.CalculationHandler.OnMachineStatusChanged");

                logger.Log_Trace("Begin of method", "CalculationHandler.cs", 1077, "OnMachineStatusChanged()");

                MachineStatusChanged?.Invoke(machStatus);

                // Without a started process, only a fatal error or a command end leads to
                // cancelling the process and the calculation; all other statuses end the handling
                // here.
                if (MachineConnect == null || !MachineConnect.ProcessStarted)
                {
                    if (machStatus == Sylenix.Dental.MachineConnect.MachineFatal ||
                        machStatus == Sylenix.Dental.MachineConnect.MachineCommandEnd)
                    {
                        if (MachineConnect != null)
                        {
                            MachineConnect.CancelProcess();
                        }

                        TryCancelCalculation();
                    }

                    return;
                }

                // While the connection waits for a machine error to be solved, a further error
                // keeps the box open. Any other status means the error is solved, and the box is
                // closed without cancelling the process.
                if (MachineConnect.WaitForErrorSolved)
                {
                    if (machStatus == Sylenix.Dental.MachineConnect.MachineError)
                    {
                        return;
                    }

                    try
                    {
                        logger.Log_Debug("A detected error has been solved", "MachineConnectProcess.cs", 574, "bridaLia.Machine.MachineConnectProcess.OnMachineStatusChanged()");
                        // Cleared while the box is released so OnNonModalWndClosed does not see a
                        // user close; the finally block sets it back even if the release throws.
                        mCancelProcessOnMsgBoxClosed = false;

                        var nonModalWnds = CustomMessageBox.NonModalWnds;
                        Window mbWnd = ((nonModalWnds != null && nonModalWnds.Count > 0) ? nonModalWnds[0] : null);
                        if (mbWnd != null)
                        {
                            CustomMessageBox.ReleaseNonModalWnd(mbWnd);
                        }
                    }
                    finally
                    {
                        mCancelProcessOnMsgBoxClosed = true;
                    }
                }

                switch (machStatus)
                {
                    case Sylenix.Dental.MachineConnect.MachineError:
                        // Joins the non-empty error texts with ", ". For example, "A", "" and "B"
                        // give "A, B".
                        List<string> fatals = MachineConnect.MachineErrorToString();
                        StringBuilder machineErrStrBuilder = new StringBuilder();
                        if (fatals != null)
                        {
                            foreach (string f in fatals)
                            {
                                if (!string.IsNullOrEmpty(f))
                                {
                                    if (machineErrStrBuilder.Length > 0)
                                    {
                                        machineErrStrBuilder.Append(", ");
                                    }
                                    machineErrStrBuilder.Append(f);
                                }
                            }
                        }

                        logger.Log_Debug(string.Format("Error reported from machine: {0}", machineErrStrBuilder.ToString()),
                            "MachineConnectProcess.cs", 634, "bridaLia.Machine.MachineConnectProcess.OnMachineStatusChanged()");

                        var nonModalWnds = CustomMessageBox.NonModalWnds;
                        Window mbWnd = ((nonModalWnds != null && nonModalWnds.Count > 0) ? nonModalWnds[0] : null);
                        // Only one non-modal box is shown at a time; when one is already open,
                        // this error adds nothing.
                        if (mbWnd != null)
                        {
                            return;
                        }

                        // The only button is the cancel-process option. Closing the box by any
                        // means reaches OnNonModalWndClosed, which decides whether to cancel.
                        CustomMessageBox.ShowMessageBox(fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Form_MachConnect_Setup_MachineError", "Please fix the machine error to continue.") + "\n" + machineErrStrBuilder.ToString(),
                                Globals.GetInstance().TranslatedAppName,
                                new string[] { MultiLanguageUtil.TranslateStringID("Form_MachConnect_Option_CancelProcess", "Cancel process") },
                                InformationBoxButtons.User1, InformationBoxIcon.Error, CustomMessageBox.ShowStyle.NonModal);

                        // The list is read again after the call, so the box that was just opened
                        // can be hooked.
                        Window mbWndNew = ((nonModalWnds != null && nonModalWnds.Count > 0) ? nonModalWnds[0] : null);
                        if (mbWndNew != null)
                        {
                            mbWndNew.Closed += OnNonModalWndClosed;
                        }
                        break;

                    case Sylenix.Dental.MachineConnect.MachineFatal:
                        // A fatal error first shows a modal box and only then cancels the process
                        // and the calculation.
                        CustomMessageBox.ShowMessageBox(fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Form_MachConnect_Setup_FatalError", "Fatal error occured on machine. Process is being cancelled."),
                            Globals.GetInstance().TranslatedAppName,
                            InformationBoxButtons.OK, InformationBoxIcon.Error);

                        MachineConnect.CancelProcess();

                        TryCancelCalculation();
                        break;

                    case Sylenix.Dental.MachineConnect.MachineCommandExternal:
                        if (MachineConnect != null)
                        {
                            MachineConnect.IsOnMachine = false;
                        }
                        break;

                    // A command end before the process finished asks the user; any answer but Yes
                    // cancels the process and the calculation. The connection is marked off the
                    // machine in either case.
                    case Sylenix.Dental.MachineConnect.MachineCommandEnd:
                        if (MachineConnect != null)
                        {
                            if (!MachineConnect.IsFinished)
                            {
                                if (CustomMessageBox.ShowMessageBox(fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Form_MachConnect_Setup_CancelQuestion", "Job was cancelled on machine. Do you wish to continue the process?"),
                                        Globals.GetInstance().TranslatedAppName,
                                        InformationBoxButtons.YesNo, InformationBoxIcon.Warning) != InformationBoxResult.Yes)
                                {
                                    MachineConnect.CancelProcess();

                                    TryCancelCalculation();
                                }
                            }

                            // The property is read again here before the connection is marked off
                            // the machine.
                            if (MachineConnect != null)
                            {
                                MachineConnect.IsOnMachine = false;
                            }
                        }
                        break;
                }
            }
            finally
            {
                ConnectToMachineConnectEvents();
            }
        }

        /// <summary>
        /// Releases a closed error box. It cancels the process only when the connection still waits
        /// for the error to be solved and the box was not closed by the solved-error path in
        /// OnMachineStatusChanged.
        /// </summary>
        private void OnNonModalWndClosed(object sender, EventArgs e)
        {
            Logger logger = new Logger("bridaLia.Machine.MachineConnectProcess");

            logger.Log_Debug("OnNonModalWndClosed begin", "MachineConnectProcess.cs", 780, "bridaLia.Machine.MachineConnectProcess.OnNonModalWndClosed()");

            Window mbWnd = (sender != null) ? sender as Window : null;
            if (mbWnd == null)
            {
                return;
            }
            mbWnd.Closed -= OnNonModalWndClosed;

            CustomMessageBox.ReleaseNonModalWnd(mbWnd);

            if (MachineConnect != null && MachineConnect.WaitForErrorSolved && mCancelProcessOnMsgBoxClosed)
            {
                MachineConnect.CancelProcess();
            }
        }

        /// <summary>
        /// Forwards the machine's progress to the listeners without change.
        /// </summary>
        private void OnMachineProgressChanged(object sender, string message, string jobName, int partIdx,
                                    TimeSpan timePassed, TimeSpan timeRemain, uint percentCompleted)
        {
            if (MachineProgressChanged != null)
                MachineProgressChanged(message, jobName, partIdx, timePassed, timeRemain, percentCompleted);
        }

        /// <summary>
        /// Marks a user cancel, asks the calculator to stop and then loops until IsRunning is
        /// false, which blocks the calling thread meanwhile. After that, it clears the toolpath and
        /// user-lock flags of every part that is not deleted.
        /// </summary>
        private void TryCancelCalculation()
        {
            if (Calculator == null)
            {
                return;
            }

            IsUserCancelled = true;

            if (Calculator.IsRunning)
            {
                Calculator.CancelCalculations();
            }

            while (Calculator.IsRunning) { }

            // release user selected nested parts
            if (mSelectedParts != null)
            {
                foreach (NestedPart np in mSelectedParts)
                {
                    if (np != null && !np.IsDeleted())
                    {
                        if (np.GetToolPathsExist())
                            np.SetToolPathsExist(false);
                        if (np.GetUserLocked())
                            np.SetUserLocked(false);
                    }
                }
            }
        }

        #endregion MachineConnect

        /// <summary>
        /// Unlike TryCancelCalculation, this neither waits for the calculator to stop nor touches
        /// the parts.
        /// </summary>
        public void CancelCalculations()
        {
            if (Calculator == null)
            {
                return;
            }

            IsUserCancelled = true;

            Calculator.CancelCalculations();
        }

        /// <summary>
        /// Cleared by RunCalculation and set by both cancel methods, so it tells whether the
        /// current run was cancelled through this handler.
        /// </summary>
        public bool IsUserCancelled { get; private set; }

        #region IDisposable Members
        /// <summary>
        /// Same as Dispose, under the name the other handler objects here use.
        /// </summary>
        public void Destroy()
        {
            Dispose();
        }

        /// <summary>
        /// Disposal from the finalizer takes the false path, which only sets the disposed flag.
        /// </summary>
        ~CalculationHandler() { Dispose(false); }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;
        /// <summary>
        /// Runs its body only once. With disposing true, it unhooks the machine connection and
        /// calculator and then removes every subscriber from the nine calculation events. The
        /// machine events MachineConnectRequired, MachineStatusChanged and MachineProgressChanged
        /// keep their subscribers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // The connection itself is not disposed here; only this handler's
                    // subscriptions are removed.
                    if (mMachineConnect != null)
                    {
                        DisconnectFromMachineConnectEvents();
                    }
                    DisconnectFromCalculatorEvents();

                    // The invocation list is a copy taken before the loop, so removing each
                    // delegate while looping is allowed and leaves the event null at the end. The
                    // blocks below repeat this for each event.
                    if (CalculationStartedEvent != null)
                    {
                        Delegate[] list = CalculationStartedEvent.GetInvocationList();
                        if (list != null)
                        {
                            foreach (Delegate d in list)
                            {
                                if (d != null)
                                {
                                    CalculationStarted cs = d as CalculationStarted;
                                    if (cs != null)
                                    {
                                        CalculationStartedEvent -= cs;
                                    }
                                }
                            }
                        }
                    }

                    if (CalculationsEndedEvent != null)
                    {
                        Delegate[] list = CalculationsEndedEvent.GetInvocationList();
                        if (list != null)
                        {
                            foreach (Delegate d in list)
                            {
                                if (d != null)
                                {
                                    CalculationsEnded cs = d as CalculationsEnded;
                                    if (cs != null)
                                    {
                                        CalculationsEndedEvent -= cs;
                                    }
                                }
                            }
                        }
                    }

                    if (CloseAdministrationEvent != null)
                    {
                        Delegate[] list = CloseAdministrationEvent.GetInvocationList();
                        if (list != null)
                        {
                            foreach (Delegate d in list)
                            {
                                if (d != null)
                                {
                                    CloseAdministration cs = d as CloseAdministration;
                                    if (cs != null)
                                    {
                                        CloseAdministrationEvent -= cs;
                                    }
                                }
                            }
                        }
                    }

                    if (SetAdministrationClosableEvent != null)
                    {
                        Delegate[] list = SetAdministrationClosableEvent.GetInvocationList();
                        if (list != null)
                        {
                            foreach (Delegate d in list)
                            {
                                if (d != null)
                                {
                                    SetAdministrationClosable cs = d as SetAdministrationClosable;
                                    if (cs != null)
                                    {
                                        SetAdministrationClosableEvent -= cs;
                                    }
                                }
                            }
                        }
                    }

                    if (ResetCalculationInformationEvent != null)
                    {
                        Delegate[] list = ResetCalculationInformationEvent.GetInvocationList();
                        if (list != null)
                        {
                            foreach (Delegate d in list)
                            {
                                if (d != null)
                                {
                                    ResetCalculationInformation cs = d as ResetCalculationInformation;
                                    if (cs != null)
                                    {
                                        ResetCalculationInformationEvent -= cs;
                                    }
                                }
                            }
                        }
                    }

                    if (CalculationProgressChangedEvent != null)
                    {
                        Delegate[] list = CalculationProgressChangedEvent.GetInvocationList();
                        if (list != null)
                        {
                            foreach (Delegate d in list)
                            {
                                if (d != null)
                                {
                                    CalculationProgressChanged cs = d as CalculationProgressChanged;
                                    if (cs != null)
                                    {
                                        CalculationProgressChangedEvent -= cs;
                                    }
                                }
                            }
                        }
                    }

                    if (CalculationStatusChangedEvent != null)
                    {
                        Delegate[] list = CalculationStatusChangedEvent.GetInvocationList();
                        if (list != null)
                        {
                            foreach (Delegate d in list)
                            {
                                if (d != null)
                                {
                                    CalculationStatusChanged cs = d as CalculationStatusChanged;
                                    if (cs != null)
                                    {
                                        CalculationStatusChangedEvent -= cs;
                                    }
                                }
                            }
                        }
                    }

                    if (NCCalculationStatusChangedEvent != null)
                    {
                        Delegate[] list = NCCalculationStatusChangedEvent.GetInvocationList();
                        if (list != null)
                        {
                            foreach (Delegate d in list)
                            {
                                if (d != null)
                                {
                                    NCCalculationStatusChanged cs = d as NCCalculationStatusChanged;
                                    if (cs != null)
                                    {
                                        NCCalculationStatusChangedEvent -= cs;
                                    }
                                }
                            }
                        }
                    }

                    if (CalculationMessageOutEvent != null)
                    {
                        Delegate[] list = CalculationMessageOutEvent.GetInvocationList();
                        if (list != null)
                        {
                            foreach (Delegate d in list)
                            {
                                if (d != null)
                                {
                                    CalculationMessageOut cs = d as CalculationMessageOut;
                                    if (cs != null)
                                    {
                                        CalculationMessageOutEvent -= cs;
                                    }
                                }
                            }
                        }
                    }
                }
                // Set on both paths, so a later Dispose or a run of the finalizer does nothing.
                disposed = true;
            }
        }
        #endregion
    }
}
