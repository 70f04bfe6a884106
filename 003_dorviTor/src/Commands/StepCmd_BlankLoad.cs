/*
 * Runs the interactive blank-loading wizard as one command. It may first ask for a machine, then
 * shows a blank manager step where the user creates a new blank or loads one from a project. That
 * step can be followed by a fixture chooser or a 3D slot chooser. Each step is a control shown in
 * the main window, and its CloseStepEvent calls back into this class, so control moves through
 * event handlers rather than one method. Fields carry the user's choices from one step to the
 * next, and mCc holds the context the handlers need. When the load completes, PostExecute moves
 * the parts focused at construction into the blank recorded as last loaded. On abort, a machine or
 * fixture added during the wizard is removed again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction;
using fmHyperDent.Commands;
using fmHyperDent.AppLogic;
using bridaLia.Controls;
using InfoBox;
using bridaLia.DataBinding;
using fmWPFApp.AppLogic;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Diagnostics;
using System.IO;
using Xceed.Wpf.Toolkit;
using System.Linq;
using Sylenix.Dental;
using Sylenix.Utils;
using fmWPFBase.Process;
using fmHyperDentExpress.Companion;

using CreationMode = bridaLia.Controls.BlankManagerStepControl.CreationMode;
using ModelViewHandler = bridaLia.AppLogic.ModelViewHandler;
using LoadObjectHandler = bridaLia.AppLogic.LoadObjectHandler;

using fmWPFBase.Utilities;
using fmWPFBase;

namespace dorviTor.Commands
{
    /// <summary>
    /// A command that stays active across several user-driven steps. Execute only opens the first
    /// step, and FireCommandEnded is called from whichever handler finishes or abandons the wizard.
    /// </summary>
    public sealed class StepCmd_BlankLoad : Command
    {
        /// <summary>
        /// Progress marker read by PostExecute and exposed through LoadStep. Parts are transferred
        /// and the prefab association runs only when it reaches BlankLoadComplete.
        /// </summary>
        public enum BlankLoadStep
        {
            None,
            BlankLoadComplete,
        };

        /// <summary>
        /// The step controls currently open. Each is non-null only while its step exists, and
        /// PostExecute closes, releases and clears any that are still set.
        /// </summary>
        private MachineStepControl          mMachStepControl        = null;
        private FixtureStepControl          mFixStepControl         = null;
        private BlankManagerStepControl     mBlankStepControl       = null;
        private SlotStep3DControl           mSlotStepControl        = null;
        /// <summary>
        /// Set to BlankLoadComplete by OnBlankLoadCloseStep, by OnSlotCloseStep when the load
        /// succeeds, and by the SLM branch of the machine chooser.
        /// </summary>
        private BlankLoadStep               mBlankLoadStep          = BlankLoadStep.None;

        /// <summary>
        /// Snapshot taken in the constructor. On abort, OnBlankLoadCloseStep uses it to decide
        /// whether to clear the machine the wizard may have set. If there was no model at
        /// construction, it stays false.
        /// </summary>
        public bool MachineLoadedBefore { get; private set; }
        /// <summary>
        /// Same snapshot for the fixture, so a fixture chosen in the fixture step is removed again
        /// if the wizard is aborted.
        /// </summary>
        public bool FixtureLoadedBefore { get; private set; }

        /// <summary>
        /// The parts focused when the command was built. It may be null, and every use checks for
        /// that. PostExecute moves these parts into the loaded blank, and Step_Machine passes them
        /// to the machine suggestion.
        /// </summary>
        private readonly List<NestedPart>   mPartsBefore            = null;

        public BlankLoadStep LoadStep
        {
            get { return mBlankLoadStep; }
        }

        /// <summary>
        /// Shared by all instances and created on the first GetLabel call.
        /// </summary>
        private static LocString            mLabel  = null;

        /// <summary>
        /// Filter that Step_BlankLoad passes into the blank manager parameters. It must be set
        /// through AllowedPageIDs before Execute to have an effect.
        /// </summary>
        private List<string>                    mAllowedPageIDs     = null;

        // Data shared between step
        private BlankManagerStepControl.CreationMode    mCreationMode       = BlankManagerStepControl.CreationMode.pick;
        /// <summary>
        /// These four fields copy the blank step's choices in Step_SlotSelection, so
        /// OnSlotCloseStep can create or load the blank after the slot chooser closes.
        /// </summary>
        private NewBlankViewModel               mBlankViewModel     = null;
        private BlankTypeItem                   mBlankTypeItem      = null;
        private ProjectItem                     mProjectItem        = null;
        private string mProjectFilePath = string.Empty;

        private DomainModel Model
        {
            get
            {
                // Every link in the chain is null-conditional, so this is null when there is no
                // handler, scene view, model view or model. Callers check for that.
                return ModelViewHandler.Instance?.CurrentSceneView?.ModelView?.Model;
            }
        }
        

        /// <summary>
        /// Takes the parts the current wizard step has focused (those of the tray outside a step).
        /// </summary>
        public StepCmd_BlankLoad()
            : this(FocusedPartsInStep())
        {
        }

        /// <summary>
        /// Returns null when there is no wizard step manager, because the out variable keeps its
        /// initial null when the call is skipped.
        /// </summary>
        private static List<NestedPart> FocusedPartsInStep()
        {
            List<NestedPart> focusedParts = null;
            WizardStepManager.Instance?.GetFocusedParts(false, out focusedParts);
            return focusedParts;
        }

        /// <summary>
        /// Stores the parts, sets the inherited interruption flags and records which environment
        /// objects already existed, before any step can change the model.
        /// </summary>
        public StepCmd_BlankLoad(List<NestedPart> focusedParts)
        {
            mPartsBefore                = focusedParts;

            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;

            // PostExecute reads BlankModelLastBlankLoaded to find the target blank. Clearing it
            // here keeps a blank recorded by an earlier run from being taken as this run's result.
            LoadObjectHandler.Instance?.Clear_LastBlankLoaded();

            DomainModel model = Model;
            if (model != null)
            {
                MachineLoadedBefore = (model.GetMachinetool() != null);
                FixtureLoadedBefore = (model.GetFixture() != null);
            }
        }

        /// <summary>
        /// Creates the localized label once and returns the cached instance from then on.
        /// </summary>
        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
                mLabel = new LocString("Form_Dialog_LoadBlank", "Load blank");

            return mLabel;
        }

        /// <summary>
        /// Places no condition on the context, so the command can be started from anywhere.
        /// </summary>
        public static bool CanBeExecuted(CommandContext cc)
        {
            return true;
        }

        /// <summary>
        /// Adds the commands that may run while this one is active. CreateNewBlank itself runs
        /// LoadBlank through the command handler, so that command has to be in this list.
        /// </summary>
        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            List<Type> validCmds = base.GetValidCommandsInContext(cc);

            validCmds.Add(typeof(MovePart));
            validCmds.Add(typeof(NestPartsInBlank));
            validCmds.Add(typeof(LoadBlank));
            validCmds.Add(typeof(bridaLia.Commands.BlankModelSelect));

            return validCmds;
        }

        /// <summary>
        /// Reports failure to the blank-step close handler. That handler removes a machine or
        /// fixture not present at construction and then ends the command.
        /// </summary>
        public override void CancelCommand()
        {
            OnBlankLoadCloseStep(false, null, null);
            FireCommandEnded();
        }

        /// <summary>
        /// Stores the context in mCc, because the step event handlers receive none. It also
        /// disables the main window's operation container until PostExecute turns it on again.
        /// </summary>
        public override bool PreExecute(CommandContext cc)
        {
            mCc = cc;

            dorviTorWindow mainWin = Globals.GetInstance().GetMainAppWindow() as dorviTorWindow;

            var container = mainWin?.GetOperationContainer();
            if (container != null)
            {
                container.IsEnabled = false;
            }

            return base.PreExecute(cc);
        }
        

        /// <summary>
        /// Runs when the command ends, whether or not a blank was loaded. The part transfer is
        /// guarded by LoadStep, while the step teardown and re-enabling of the operation container
        /// happen in every case.
        /// </summary>
        public override void PostExecute(CommandContext cc)
        {
            // The wait cursor covers only the part transfer below. It is disposed before the step
            // controls are torn down.
            WaitCursor wc = new WaitCursor();

            dorviTorWindow mainWin = Globals.GetInstance().GetMainAppWindow() as dorviTorWindow;

            List<NestedPart> vNewParts = new List<NestedPart>();
            
            BlankModel lastBlankLoaded = LoadObjectHandler.Instance.BlankModelLastBlankLoaded;
            // Needs a completed load, a recorded target blank and the parts list. Otherwise
            // vNewParts stays empty for the later calls.
            if (LoadStep == BlankLoadStep.BlankLoadComplete && lastBlankLoaded != null && mPartsBefore != null)
            {
                // First pass: each part is removed from the prepare view's selection. It is
                // unlinked from its old model when that model is not the target blank, so it can
                // be added to the target below.
                foreach (var part in mPartsBefore)
                {
                    if (part != null && part.Part != null && part.Model != null)
                    {
                        //PreparePartSceneView specific
                        bridaLia.AppLogic.ModelViewHandler.Instance?.PreparePartSceneView?.ObjectSelection?.Remove(part);
                        //Different model so remove it from its old model
                        if (part.Model != lastBlankLoaded)
                        {
                            part.Model.UnlinkNestedPart(part);
                        }
                    }
                }

                // The tray view is reset after the parts have been unlinked from their old models.
                ModelViewHandler.Instance.TraySceneView?.ResetModel();

                // single element blanks can take only one part
                BlankType lastBlankType = lastBlankLoaded.GetBlank()?.Type;
                BlankGeometry blankGeom = lastBlankType?.Geom;
                // Single-element and prefab abutment blanks count as blanks that accept only one
                // part.
                bool isSingleElementBlank = blankGeom != null && (blankGeom.IsSingleElementBlank || blankGeom.IsPrefabAbutmentBlank);

                // Editing existing, exclude part loading
                var lIgnoreList = new List<NestedPart>();

                foreach (var part in mPartsBefore)
                {
                    if (part != null && part.Part != null)
                    {
                        // Parts already in the target blank are left alone, which covers editing
                        // an existing blank. Only parts from other models are added.
                        if (part.Model != lastBlankLoaded)
                        {
                            // Read for each part, with a null parts array counting as zero. For
                            // example, a single-element blank that already holds a part sends
                            // every incoming part to the ignore list.
                            var existingParts = lastBlankLoaded.GetParts()?.Length ?? 0;
                            if (isSingleElementBlank && existingParts > 0)
                            {
                                lIgnoreList.Add(part);
                                continue;
                            }
                            // AddPart can return null. Only parts it actually created are
                            // collected for the drop, connector and prefab calls.
                            NestedPart nestedPart = lastBlankLoaded.AddPart(part.Part);
                            if (nestedPart != null)
                            {
                                vNewParts.Add(nestedPart);
                            }
                        }
                    }
                }

                // Ignored parts are reported by name through the same routine the wizard step uses
                // for parts that were not loaded.
                if (lIgnoreList.Count > 0)
                {
                    var names = new List<string>();
                    foreach (var part in lIgnoreList)
                    {
                        if (part != null && part.Part != null)
                            names.Add(part.Part.Name);
                    }
                    WizardStep_LoadPartsIntoBlank.EvaluatePartsNotLoaded(names);
                }

                if (mainWin != null)
                {
                    // Only the newly created nested parts are passed to the window, not the
                    // original focused ones.
                    mainWin.ObjectsDropped(vNewParts);
                }

                // Connector suggestions are computed for the new parts in the target blank.
                ConnectorOperations.DoConnectorSuggestion(lastBlankLoaded, vNewParts);

                // Clear undo redo
                if (mainWin != null)
                {
                    // The undo history is cleared after the transfer, so earlier transactions
                    // cannot be undone across the new blank state.
                    mainWin.Model?.GetUndoManager()?.ClearTransactions();
                }

                // Listeners are notified only after the parts have been added.
                fmWPFApp.AppLogic.AppEvents.GetInstance()?.RaiseBlankModelChanged(lastBlankLoaded);
            }
            
            // done with the context wait cursor
            wc?.Dispose();

            // The blank step is hidden, both handlers are unsubscribed, and OnClosing is called
            // before OnRelease. The same teardown order is used for the other step controls below.
            if (mBlankStepControl != null)
            {
                if (mainWin != null)
                    mainWin.ShowTopControl(mBlankStepControl, false);

                // Stops forwarding part requests, because this command's event should not be
                // reached through a released control.
                mBlankStepControl.UpdateFromParts -= OnUpdateFromParts;                

                mBlankStepControl.CloseStepEvent -= OnBlankLoadCloseStep;
                mBlankStepControl.OnClosing();
                mBlankStepControl.OnRelease();
                mBlankStepControl = null;
            }

            // The slot chooser was shown in the focus area rather than as a top control, so it is
            // hidden there.
            if (mSlotStepControl != null)
            {
                if (mainWin != null)
                    mainWin.ShowFocusAreaControl(mSlotStepControl, false);
                mSlotStepControl.OnClosing();
                mSlotStepControl.OnRelease();
                mSlotStepControl = null;
            }

            // The fixture and machine controls are hidden by their own close handlers, so here
            // they are only closed and released.
            if (mFixStepControl != null)
            {
                mFixStepControl.OnClosing();
                mFixStepControl.OnRelease();
                mFixStepControl = null;
            }

            if (mMachStepControl != null)
            {
                mMachStepControl.OnClosing();
                mMachStepControl.OnRelease();
                mMachStepControl = null;
            }

            // Re-enables the container that PreExecute disabled.
            if (mainWin != null)
            {
                var container = mainWin.GetOperationContainer();
                if (container != null)
                {
                    container.IsEnabled = true;
                }
            }

            // Releases the user-focused blank model for every outcome.
            LoadObjectHandler.Instance.ReleaseModel_UserFocused();

            // Runs after the UI teardown with the same target blank and new parts. vNewParts is
            // empty if the transfer block above did not run.
            if (LoadStep == BlankLoadStep.BlankLoadComplete)
            {
                LoadObjectHandler.Instance.HandlePrefabAssociation(lastBlankLoaded, vNewParts);
            }

            base.PostExecute(cc);
        }

        /// <summary>
        /// Returns true when a step control was opened and the command now waits for its events.
        /// When no step applies, or starting one throws, the command ends at once and the error is
        /// shown.
        /// </summary>
        public override bool Execute(CommandContext cc)
        {
            try
            {
                if (!Step_Begin(cc))
                {
                    // Skip this command completely
                    FireCommandEnded();
                    return false;
                }
            }
            catch (Exception e)
            {
                // The exception message goes in the box body, under a localized error title.
                LocString error = new LocString("Msg_Title_Error", "Error");
                CustomMessageBox.ShowMessageBox(e.Message, error.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
                FireCommandEnded();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lets the caller limit the pages the blank manager offers. It is read when Step_BlankLoad
        /// builds the control.
        /// </summary>
        public List<string> AllowedPageIDs
        {
            get
            {
                return mAllowedPageIDs;
            }
            set
            {
                mAllowedPageIDs = value;
            }
        }

        /// <summary>
        /// The machine step comes first. If it opens a chooser, the blank step starts later from
        /// OnMachStepCloseStep. Otherwise the machine is already known or was set automatically,
        /// and the blank step opens at once.
        /// </summary>
        private bool Step_Begin(CommandContext cc)
        {
            // Choose machine
            if (Step_Machine(cc))
                return true;

            // BlankLoad step
            if (Step_BlankLoad(cc))
                return true;

            return false;
        }


        #region Step Machine

        /// <summary>
        /// Returns true only when it has opened the machine chooser. A missing model or an existing
        /// machine skips the step, and zero or one possible machine is resolved without asking.
        /// </summary>
        private bool Step_Machine(CommandContext cc)
        {
            // If we have no command context/model (empty blank?), we have nothing to do here!
            if (cc == null || cc.Model == null)
                return false;

            // If we already have a machine, we have nothing to do here!
            if (cc.Model.GetMachinetool() != null)
                return false;

            // Get a list of all machines
            Machinetool[] availMachines = MachinetoolSet.GetMachinetools();

            // Use the suggest machine algorithm to get a list of possible machines
            SuggestMachinetool suggestMach = new SuggestMachinetool();
            // A null machine list is not passed on. The suggestion then works without an explicit
            // set of available machines.
            if (availMachines != null)
                suggestMach.SetAvailableMachinetools(availMachines);

            // The focused parts narrow the suggestion. Null entries are filtered out before their
            // Part objects are collected.
            if (mPartsBefore != null)
            {
                var parts = new List<Part>();
                foreach (var nPart in mPartsBefore.WhereNotNull())
                    parts.Add(nPart.Part);

                suggestMach.SetSelectedParts(parts.ToArray());
            }

            // More than one possible machine means the user must choose. For example, two
            // candidates open the chooser, while one or none falls through to the suggested
            // machine.
            Machinetool[] possMachines = suggestMach.GetPossibleMachinetools();

            // More than one machine possible: let the user choose
            if (possMachines != null && possMachines.Length > 1)
            {

                ShowMachineStepControl(possMachines);
                return true;
            }

            // Otherwise set the machine and continue
            else
            {
                // The suggestion may be null, and then no machine is set. The method still returns
                // false, so the blank step opens next.
                Machinetool sugMach = suggestMach.GetSuggestedMachinetool();
                if (sugMach != null && cc.Model != null)
                    cc.Model.SetMachinetool(sugMach);

                return false;
            }
        }

        /// <summary>
        /// Shows the machine chooser as a top control and lays it out to match the operation area.
        /// </summary>
        private void ShowMachineStepControl(Machinetool[] machines)
        {
            dorviTorWindow mainWin = Globals.GetInstance().GetMainAppWindow() as dorviTorWindow;

            if (mainWin != null)
            {
                mMachStepControl = new MachineStepControl(machines);
                mMachStepControl.CloseStepEvent += OnMachStepCloseStep;
                mainWin.ShowTopControl(mMachStepControl, true);
                Grid g = mainWin.operationBaseGrid;
                if (g != null)
                {
                    // Buttons get half the grid's current width, for example 400 for an 800-wide
                    // grid. The column on the alignment side collapses to zero and the other takes
                    // the remaining space.
                    mMachStepControl.ViewModel.ButtonWidth = g.ActualWidth / 2;
                    HorizontalAlignment align = Globals.GetInstance().OperationAlignment;
                    if (align == HorizontalAlignment.Left)
                    {
                        mMachStepControl.ViewModel.LeftColumnWidth = new GridLength(0);
                        mMachStepControl.ViewModel.RightColumnWidth = new GridLength(1, GridUnitType.Star);
                    }
                    else if (align == HorizontalAlignment.Right)
                    {
                        mMachStepControl.ViewModel.LeftColumnWidth = new GridLength(1, GridUnitType.Star);
                        mMachStepControl.ViewModel.RightColumnWidth = new GridLength(0);
                    }
                }

                // An empty action at ContextIdle priority waits until the dispatcher has handled
                // higher-priority work such as layout and rendering, so the control is on screen
                // before the method returns.
                Application.Current.Dispatcher.Invoke(() => { }, DispatcherPriority.ContextIdle);
            }
        }

        /// <summary>
        /// Handles the machine chooser result. The chosen project type decides whether the wizard
        /// goes on to the blank step or is finished from a hybrid process.
        /// </summary>
        private void OnMachStepCloseStep(bool success, MachineStepControl control)
        {
            if (control != null)
                control.CloseStepEvent -= OnMachStepCloseStep;

            dorviTorWindow mainWin = Globals.GetInstance()?.GetMainAppWindow() as dorviTorWindow;
            if (mainWin != null)
            {
                mainWin.ShowTopControl(control, false);

                if (success && control != null)
                {
                    // Raised with true before the project type and environment change, and with
                    // false after the switch completes.
                    fmHyperDent.AppLogic.AppEvents.GetInstance().RaiseEnvironmentLoad(true);
                    switch (control.ViewModel.ProjType)
                    {
                        // Intraoral: sets the project type and chosen machine, then opens the
                        // blank step under a process panel. If that step cannot start, the command
                        // ends.
                        case ProjectType.Intraoral:
                            mCc?.Model.SetProjectType(ProjectType.Intraoral);
                            mainWin.ProjectTypeChanged(ProjectType.Intraoral);
                            var machItem = control.ViewModel?.SelectedMachineItem;
                            mCc?.Model?.SetMachinetool(machItem?.Machine);

                            using (ProcessPanel mainWindowProcessPanel = new ProcessPanel(mainWin.GetBaseControlContainer() as FrameworkElement))
                            {
                                if (!Step_BlankLoad(mCc))
                                {
                                    // Skip this command completely
                                    FireCommandEnded();
                                }
                            }
                            break;
                        // SLM: no blank step follows. The chosen hybrid process sets up the laser
                        // machine and fixture.
                        case ProjectType.SLM:
                            mCc?.Model.SetProjectType(ProjectType.SLM);
                            mainWin.ProjectTypeChanged(ProjectType.SLM);
                            var processItem = control.ViewModel?.SelectedProcessItem;

                            using (ProcessPanel mainWindowProcessPanelSlm = new ProcessPanel(mainWin.GetBaseControlContainer() as FrameworkElement))
                            {
                                if (SetFromHybridProcess(processItem?.Process))
                                {
                                    // The first blank model of the command context's model becomes
                                    // the last loaded blank, and the step is marked complete, so
                                    // PostExecute moves the focused parts into it.
                                    LoadObjectHandler.Instance.SetModel_LastBlankLoaded(mCc?.Model.GetBlankmodelAt(0));
                                    mBlankLoadStep = BlankLoadStep.BlankLoadComplete;
                                    // Skip this command completely
                                    FireCommandEnded();
                                }
                                else
                                {
                                    // show step again
                                    control.CloseStepEvent += OnMachStepCloseStep;
                                    // When the process cannot be applied, the handler is
                                    // subscribed again and the chooser is shown again, so the user
                                    // can pick another process. The method returns before the
                                    // closing environment events.
                                    mainWin.ShowTopControl(control, true);
                                    return;
                                }
                            }
                            break;
                    }

                    // Refreshes the view for the new project type, then ends the environment-load
                    // bracket opened above.
                    fmHyperDent.AppLogic.EventResponses.ReupdateCurrentProjectTypeView();
                    fmHyperDent.AppLogic.AppEvents.GetInstance().RaiseEnvironmentLoad(false);
                }
                else
                {
                    // Skip this command completely
                    FireCommandEnded();
                }
            }
        }

        /// <summary>
        /// Applies a hybrid process to the model held by the global command context. A null process
        /// returns false.
        /// </summary>
        private bool SetFromHybridProcess(LSMillHybridProcessType processType)
        {
            if (processType == null)
                return false;

            DomainModel model = Globals.GetInstance()?.GetCommandContext()?.Model;
            try
            {
                if (processType.LSMachineType != null)
                {
                    // The laser machine is created from the process's type, stored as the current
                    // machine and initialized. This step is skipped when the process has no laser
                    // machine type.
                    fmHyperDent.AppLogic.EventResponses.CurrentLSMachine = new LSMachine(processType.LSMachineType);
                    fmHyperDent.AppLogic.EventResponses.InitializeSLM(fmHyperDent.AppLogic.EventResponses.CurrentLSMachine);
                }
                // Unlike the laser machine, the fixture is always overwritten. A process without a
                // fixture type clears the model's fixture.
                if (processType.FixtureType != null)
                {
                    var fixture = new Fixture(processType.FixtureType);
                    model?.SetFixture(fixture);
                }
                else
                {
                    model?.SetFixture(null);
                }
            }
            catch (Exception e)
            {
                // Any exception is shown to the user and reported as false, which makes the caller
                // show the machine chooser again.
                CustomMessageBox.ShowMessageBox(e.Message, MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"), InformationBoxButtons.OK, InformationBoxIcon.Error);
                return false;
            }
            return true;
        }

        #endregion Step Machine

        #region Step Fixture

        /// <summary>
        /// Returns true only when it has opened the fixture chooser, which makes
        /// OnBlankLoadCloseStep stop and wait for it.
        /// </summary>
        private bool Step_Fixture(CommandContext cc)
        {
            // if we already have selected fixture type, we have nothing to do here
            if (mFixStepControl != null && mFixStepControl.ViewModel != null && mFixStepControl.ViewModel.SelectedItem != null)
                return false;

            if (cc == null || cc.Model == null)
                return false;

            // If we have the model fixture info, we have nothing to do here!
            if (cc.Model.GetFixture() != null)
                return false;

            // Get the fixture types            
            SuggestFixtureType suggFix = new SuggestFixtureType();

            // If gathering the inputs throws, the error is shown and the suggestion continues with
            // whatever inputs were set before the exception.
            try
            {
                FixtureType[] fixtypes = FixtureTypeSet.GetAll();

                // The suggestion is narrowed by the model's machine and by the blank type selected
                // in the blank step, when each is present.
                var machine = cc.Model.GetMachinetool();
                if (machine != null)
                    suggFix.SetSelectedMachinetool(machine);

                if (mBlankStepControl != null && mBlankStepControl.SelectedBlankType != null && mBlankStepControl.SelectedBlankType.BlankType != null)
                    suggFix.SetSelectedBlankType(mBlankStepControl.SelectedBlankType.BlankType);

                if (fixtypes != null)
                    suggFix.SetAvailableFixtureTypes(fixtypes);
            }
            catch (Exception e)
            {
                CustomMessageBox.ShowMessageBox(e.Message, MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"), InformationBoxButtons.OK, InformationBoxIcon.Error);
            }

            // With no possible fixture types the method returns false and leaves the model without
            // a fixture.
            FixtureType[] possFixTypes = suggFix.GetPossibleFixtureTypes();
            if (possFixTypes != null && possFixTypes.Length > 0)
            {
                bool multiFixes = possFixTypes.Length > 1;
                FixtureType sugFix = suggFix.GetSuggestedFixtureType();

                // Instance names come from the suggested type, or from the first possible type
                // when there is no suggestion.
                string[] availables = sugFix?.GetAvailableInstances() ?? possFixTypes[0]?.GetAvailableInstances();
                // Any instance name at all counts. So one type with one instance still opens the
                // chooser, so the instance can be confirmed.
                bool multiInstances = availables != null && availables.Length > 0;
                bool setAvailableInstances = false;
                if (multiFixes || multiInstances)
                {
                    dorviTorWindow mainWin = Globals.GetInstance().GetMainAppWindow() as dorviTorWindow;
                    if (mainWin != null)
                    {
                        // The blank step is locked while the fixture chooser is open.
                        // OnFixStepCloseStep unlocks it on cancel.
                        mBlankStepControl?.EnableInteraction(false);
                        // The preselected type is the suggestion if one exists. Without one, a
                        // single type that has instances is preselected, and several types leave
                        // nothing preselected.
                        FixtureType fixInit = multiFixes ? null : multiInstances ? possFixTypes[0] : null;
                        if (sugFix != null)
                            fixInit = sugFix;
                        mFixStepControl = new FixtureStepControl(possFixTypes.ToList(), fixInit);
                        mFixStepControl.CloseStepEvent += OnFixStepCloseStep;
                        mainWin.ShowTopControl(mFixStepControl, true);
                        Grid g = mainWin.operationBaseGrid;
                        if (g != null)
                        {
                            // Uses the same half-width button and alignment-dependent column
                            // layout as the machine chooser.
                            mFixStepControl.ViewModel.ButtonWidth = g.ActualWidth / 2;
                            HorizontalAlignment align = Globals.GetInstance().OperationAlignment;
                            if (align == HorizontalAlignment.Left)
                            {
                                mFixStepControl.ViewModel.LeftColumnWidth = new GridLength(0);
                                mFixStepControl.ViewModel.RightColumnWidth = new GridLength(1, GridUnitType.Star);
                            }
                            else if (align == HorizontalAlignment.Right)
                            {
                                mFixStepControl.ViewModel.LeftColumnWidth = new GridLength(1, GridUnitType.Star);
                                mFixStepControl.ViewModel.RightColumnWidth = new GridLength(0);
                            }
                        }

                        Application.Current.Dispatcher.Invoke(() => { }, DispatcherPriority.ContextIdle);
                    }
                    setAvailableInstances = true;
                }
                else
                {
                    // A single type without instances needs no choice, so its fixture is set
                    // directly and the blank close handler continues.
                    Fixture suggestedFix = new Fixture(possFixTypes[0]);
                    cc.Model.SetFixture(suggestedFix);
                }

                return setAvailableInstances;
            }

            return false;
        }

        /// <summary>
        /// Handles the fixture chooser result. On success the fixture is set and the blank close
        /// handler runs again, now without stopping at the fixture step.
        /// </summary>
        private void OnFixStepCloseStep(bool success, FixtureStepControl control)
        {
            if (mFixStepControl != null)
                mFixStepControl.CloseStepEvent -= OnFixStepCloseStep;

            dorviTorWindow mainWin = Globals.GetInstance()?.GetMainAppWindow() as dorviTorWindow;
            if (mainWin != null)
            {
                mainWin.ShowTopControl(control, false);

                if (success && control != null)
                {
                    FixtureTypeItem fixItem = control.ViewModel?.SelectedItem;
                    if (fixItem != null && fixItem.FixtureType != null && mCc != null && mCc.Model != null)
                    {
                        Fixture fix = new Fixture(fixItem.FixtureType);
                        FixtureInstanceItem instItem = control.ViewModel?.SelectedInstanceItem;
                        // An instance is stored only when the user picked one with a non-empty
                        // name. Otherwise the fixture keeps its default instance.
                        if (instItem != null && !(string.IsNullOrEmpty(instItem.FixtureInstance)))
                            fix.InstanceId = instItem.FixtureInstance;

                        mCc.Model.SetFixture(fix);
                    }
                    // The project item is passed as null, but this path is only reached in create
                    // mode, where the project item is not used.
                    OnBlankLoadCloseStep(true, null, mBlankStepControl?.ViewModel);
                }
                else
                {
                    // On cancel, the user returns to the blank step if it is still open. Without
                    // it, the command ends.
                    if (mBlankStepControl != null)
                    {
                        mBlankStepControl?.EnableInteraction(true);
                    }
                    else
                    {
                        // Skip this command completely
                        FireCommandEnded();
                    }
                }
            }
        }
        #endregion Step Fixture

        #region Step BlankLoad

        /// <summary>
        /// Opens the blank manager step. Returns false when the context has no model view, and the
        /// caller then ends the command.
        /// </summary>
        private bool Step_BlankLoad(CommandContext cc)
        {
            if (cc != null && cc.ModelView != null)
            {
                var traySceneView = ModelViewHandler.Instance.TraySceneView;

                // The tray scene view's model view is preferred over the context's own.
                var mv = traySceneView != null && traySceneView.ModelView != null ? traySceneView.ModelView : cc.ModelView;
                if (mv == null)
                    return false;

                BlankModel blankModelTray = null;
                // The type pattern fails when Instance is null, which leaves the context model
                // null.
                if (ModelViewHandler.Instance is ModelViewHandler viewHandler)
                {
                    blankModelTray = viewHandler.TraySceneView?.Model?.GetBlankmodelAt(0);
                }
                
                // The first blank model of the tray is given to the manager as its context model.
                mBlankStepControl = new BlankManagerStepControl(new ProjectManagerStepControl.ProjectManagerParams()
                {
                    UseProjectManager = true,
                    HideManagerIfEmpty = false,
                    TypeDefault = BlankTypeDefault.Default,
                    PreSelectedPageID = PreSelectedBlankPageID,
                    AllowedPageIDs = AllowedPageIDs,
                    ContextModel = blankModelTray
                });

                // The control's requests for parts are forwarded to this command's own
                // UpdateFromParts event.
                mBlankStepControl.UpdateFromParts += OnUpdateFromParts;

                mBlankStepControl.CloseStepEvent += OnBlankLoadCloseStep;

                dorviTorWindow mainWin = Globals.GetInstance().GetMainAppWindow() as dorviTorWindow;
                if (mainWin != null)
                {
                    mainWin.ShowDeactivationMask(false);
                    mainWin.ShowTopControl(mBlankStepControl, true);
                    if (mainWin.operationBaseGrid is Grid g)
                    {
                        // One width is shared by both view models, because either page of the
                        // manager may be on screen.
                        double width = g.ActualWidth / 2;

                        ProjectManagerViewModel pmvm = mBlankStepControl.ViewModel;
                        if (pmvm != null)
                        {
                            pmvm.ButtonWidth = width;
                            HorizontalAlignment align = Globals.GetInstance().OperationAlignment;
                            if (align == HorizontalAlignment.Left)
                            {
                                pmvm.LeftColumnWidth = new GridLength(0);
                                pmvm.RightColumnWidth = new GridLength(1, GridUnitType.Star);
                            }
                            else if (align == HorizontalAlignment.Right)
                            {
                                pmvm.LeftColumnWidth = new GridLength(1, GridUnitType.Star);
                                pmvm.RightColumnWidth = new GridLength(0);
                            }
                        }

                        NewBlankViewModel nbvm = mBlankStepControl.BlankViewModel;
                        if (nbvm != null)
                        {
                            nbvm.ButtonWidth = width;
                            HorizontalAlignment align = Globals.GetInstance().OperationAlignment;
                            if (align == HorizontalAlignment.Left)
                            {
                                nbvm.LeftColumnWidth = new GridLength(0);
                                nbvm.RightColumnWidth = new GridLength(1, GridUnitType.Star);
                            }
                            else if (align == HorizontalAlignment.Right)
                            {
                                nbvm.LeftColumnWidth = new GridLength(1, GridUnitType.Star);
                                nbvm.RightColumnWidth = new GridLength(0);
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lets the owner of this command supply parts when the blank step asks for them.
        /// </summary>
        public delegate List<NestedPart> UpdateFromPartsHandler();

        public event UpdateFromPartsHandler UpdateFromParts;

        /// <summary>
        /// Returns null when nobody has subscribed.
        /// </summary>
        private List<NestedPart> OnUpdateFromParts()
        {
            return UpdateFromParts?.Invoke();
        }

        /// <summary>
        /// Central close handler for the blank step, also reached from CancelCommand and after the
        /// fixture chooser. On success it may stop for the fixture or slot step, then creates or
        /// loads the blank and ends the command. On failure it reverts the environment.
        /// </summary>
        private void OnBlankLoadCloseStep(bool success, ProjectItem projectItem, ProjectManagerViewModel viewModel)
        {
            if (success && mBlankStepControl != null)
            {
                if (mBlankStepControl.Creation == bridaLia.Controls.BlankManagerStepControl.CreationMode.create)
                {
                    // Only newly created blanks need a fixture check. A true result means the
                    // fixture chooser is open, so the handler returns and is called again when the
                    // chooser closes.
                    if (Step_Fixture(mCc))
                        return;
                }

                BlankModel userFocusedModelView = LoadObjectHandler.Instance.BlankModelUserFocused;
                int slot = 0;
                // The slot chooser is skipped when the user already focused a blank model with no
                // blank in it. In every other case where the control asks for a slot, it opens,
                // and this handler stops.
                if (mBlankStepControl.IsSlotSelectionNeeded(out slot))
                {
                    if (!(userFocusedModelView != null && userFocusedModelView.GetBlank() == null))
                    {
                        if (Step_SlotSelection(mCc))
                            return;
                    }
                }

                // Get the slot index for the load command
                int slotIndex = mBlankStepControl.SelectedSlotIdx;
                // A negative selected slot falls back to 0.
                if (slotIndex < 0)
                    slotIndex = 0;

                // The focused blank model overrides the selected slot with its own index in the
                // domain model. For example, if it is the third blank model, slotIndex becomes 2.
                // The comparison is by reference.
                if (userFocusedModelView != null)
                {
                    DomainModel domainModel = Model;
                    if (domainModel != null)
                    {
                        for (uint i = 0; i < domainModel.CountBlankmodels(); i++)
                        {
                            BlankModel bm = domainModel.GetBlankmodelAt(i);
                            if (bm != null)
                            {
                                if (bm == userFocusedModelView)
                                    slotIndex = (int)i;
                            }
                        }
                    }
                }

                switch (mBlankStepControl.Creation)
                {
                    case BlankManagerStepControl.CreationMode.create:
                        BlankTypeItem selectedBlankItem = mBlankStepControl.SelectedBlankType;
                        NewBlankViewModel vm = mBlankStepControl.BlankViewModel;

                        if (selectedBlankItem != null && vm != null)
                        {
                            // A process panel covers the main window while the blank is created.
                            using (ProcessPanel mainWindowProcessPanel = new ProcessPanel(((Globals.GetInstance())?.GetMainAppWindow() as fmWPFApp.fmAppWindow)?.GetBaseControlContainer() as FrameworkElement))
                            {
                                // Missing scale factors default to 1 on each axis.
                                bool bOk = CreateNewBlank(Model, (uint)slotIndex, selectedBlankItem.BlankType, (double)(selectedBlankItem.ScalingX ?? 1), (double)(selectedBlankItem.ScalingY ?? 1), (double)(selectedBlankItem.ScalingZ ?? 1), vm.NameIdentification, vm.ExternalID, vm.Charge);
                                // Failure keeps the blank step open and usable, so the user can
                                // retry without the command ending.
                                if (!bOk)
                                {
                                    // Dont close the step dialog, otherwise we run into an endless exception loop
                                    mBlankStepControl.EnableInteraction(true);
                                    return;
                                }
                            }
                        }
                        break;
                    case BlankManagerStepControl.CreationMode.@using:
                        {
                            // A project passed in by the control takes precedence over the one
                            // currently selected in it.
                            ProjectItem selectedProject = projectItem ?? mBlankStepControl.SelectedProject;

                            // Checks whether a single-element blank is possible, but only when the
                            // project already has parts and there are focused parts waiting to be
                            // moved.
                            if (selectedProject != null && selectedProject.PartCollection.Count > 0 && mPartsBefore != null && mPartsBefore.Count > 0)
                            {
                                // If we know, that the user will not load a full blank, tell him to first load the parts...
                                try
                                {
                                    // First find the selected blank type that is related to the project item
                                    BlankTypeSet set = new BlankTypeSet();
                                    BlankType[] blankTypes = set.GetAll();
                                    BlankType selectedBlankType = null;
                                    foreach (BlankType blankType in blankTypes)
                                    {
                                        // The project's blank type is found by comparing names
                                        // with the project's original blank type name. The first
                                        // match is used.
                                        if (blankType != null && blankType.Name == selectedProject.OriginalBlankTypeName)
                                        {
                                            selectedBlankType = blankType;
                                            break;
                                        }
                                    }

                                    // If we have the blank type and if it is a single element blank, show a message that all parts must be loaded into the blank first and abort
                                    BlankGeometry blankGeom = selectedBlankType?.Geom;
                                    // Such a blank accepts only one part, so the project's parts
                                    // are reported as not loaded and the handler returns with the
                                    // step still open.
                                    if (blankGeom != null && (blankGeom.IsSingleElementBlank || blankGeom.IsPrefabAbutmentBlank))
                                    {
                                        var list = new List<string>(selectedProject.PartCollection.Count);
                                        foreach (string item in selectedProject.PartCollection)
                                            list.Add(item);

                                        WizardStep_LoadPartsIntoBlank.EvaluatePartsNotLoaded(list);

                                        return;
                                    }
                                }
                                catch (System.Exception e)
                                {
                                    // A lookup error is shown, and loading then continues.
                                    CustomMessageBox.ShowMessageBox(e.Message, MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"), InformationBoxButtons.OK, InformationBoxIcon.Error);
                                }
                            }

                            // A file path from the manager's view model takes precedence over the
                            // selected project's database file.
                            var filePath = mBlankStepControl.ViewModel != null ? mBlankStepControl.ViewModel.FilePath : string.Empty;
                            if (!string.IsNullOrEmpty(filePath))
                            {
                                dorviTorWindow mainWin = Globals.GetInstance().GetMainAppWindow() as dorviTorWindow;
                                if (mainWin != null)
                                {
                                    using (ProcessPanel mainWindowProcessPanel = new ProcessPanel(((Globals.GetInstance())?.GetMainAppWindow() as fmWPFApp.fmAppWindow)?.GetBaseControlContainer() as FrameworkElement))
                                    {
                                        // A failed load returns with the step open, so the command
                                        // does not end.
                                        if (!mainWin.LoadBlank(filePath, (uint)slotIndex))
                                        {
                                            // Dont close the step dialog, otherwise we run into an endless exception loop
                                            return;
                                        }
                                    }
                                }
                            }
                            else if (selectedProject != null && File.Exists(selectedProject.DatabaseFile))
                            {
                                dorviTorWindow mainWin = Globals.GetInstance().GetMainAppWindow() as dorviTorWindow;
                                if (mainWin != null)
                                {
                                    using (ProcessPanel mainWindowProcessPanel = new ProcessPanel(((Globals.GetInstance())?.GetMainAppWindow() as fmWPFApp.fmAppWindow)?.GetBaseControlContainer() as FrameworkElement))
                                    {
                                        if (!mainWin.LoadBlank(selectedProject.DatabaseFile, (uint)slotIndex))
                                        {
                                            // Dont close the step dialog, otherwise we run into an endless exception loop
                                            return;
                                        }
                                    }
                                }
                            }

                        }
                        break;
                    // Pick mode loads nothing here but still counts as complete.
                    case BlankManagerStepControl.CreationMode.pick:
                    default:
                        break;
                }

                // The handler is unsubscribed after success, so later close events from the
                // control do not run the load again.
                mBlankLoadStep = BlankLoadStep.BlankLoadComplete;
                mBlankStepControl.CloseStepEvent -= OnBlankLoadCloseStep;
            }
            else
            {
                // Reset changes made to model if the load blank commands are aborted.
                DomainModel domainModel = Model;
                // On abort, only objects that were absent at construction are cleared. A machine
                // or fixture that existed before is kept.
                if (domainModel != null)
                {
                    if (!MachineLoadedBefore)
                        domainModel.SetMachinetool(null);
                    if (!FixtureLoadedBefore)
                        domainModel.SetFixture(null);
                }
            }

            // Skip this command completely
            FireCommandEnded();
        }

        #region Step BlankLoad - Slot selection PreShow

        /// <summary>
        /// Hides the blank step and shows a 3D slot chooser in the focus area. The blank step's
        /// choices are copied into fields so OnSlotCloseStep can finish the load. Returns false
        /// only when the context has no model view.
        /// </summary>
        private bool Step_SlotSelection(CommandContext cc)
        {
            if (cc != null && cc.ModelView != null)
            {
                dorviTorWindow mainWin = Globals.GetInstance().GetMainAppWindow() as dorviTorWindow;
                if (mainWin != null)
                {
                    if (mBlankStepControl != null)
                    {
                        mBlankStepControl.EnableInteraction(false);
                        mainWin.ShowTopControl(mBlankStepControl, false);
                    }

                    mSlotStepControl = new SlotStep3DControl(cc, BlankModelChooseMode.DisplayBlankModels, null, 0);
                    mSlotStepControl.CloseStepEvent += OnSlotCloseStep;

                    mainWin.ShowDeactivationMask(false);
                    mainWin.ShowFocusAreaControl(mSlotStepControl, true);
                    Application.Current.Dispatcher.Invoke(() => { }, DispatcherPriority.ContextIdle);

                    if (mBlankStepControl != null)
                    {
                        // The snapshot is taken after the dispatcher flush, from the
                        // still-existing but hidden blank step control.
                        mCreationMode = mBlankStepControl.Creation;
                        mBlankViewModel = mBlankStepControl.BlankViewModel;
                        mBlankTypeItem = mBlankStepControl.SelectedBlankType;
                        mProjectItem = mBlankStepControl.SelectedProject;
                        mProjectFilePath = mBlankStepControl.ViewModel.FilePath;
                    }

                    // Zooms to fit so every slot can be seen in the chooser.
                    CommandHandler.GetInstance()?.CommandExe(new fmInterfaceBase.Commands.ZoomAll());
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles the slot chooser result. Success creates or loads the blank at the chosen index.
        /// Cancel or failure returns the user to the blank step.
        /// </summary>
        private void OnSlotCloseStep(bool success, int blankModelIdx, BlankModel blankModel, fmInterfaceBase.Interaction.Point cursorPos)
        {
            dorviTorWindow mainWin = Globals.GetInstance().GetMainAppWindow() as dorviTorWindow;
            if (mainWin == null)
                return;
            if (mSlotStepControl != null)
                mSlotStepControl.CloseStepEvent -= OnSlotCloseStep;

            UIElement mainWindowContainer = mainWin.GetBaseControlContainer();

            // bKeep means the wizard stays open and the blank step is shown again.
            bool bKeep = false;

            if (success)
            {
                int slotIndex = blankModelIdx;
                // A negative chosen index falls back to slot 0.
                if (slotIndex < 0)
                    slotIndex = 0;

                bool bOk = false;

                switch (mCreationMode)
                {
                    case CreationMode.create:
                        if (mBlankTypeItem != null && mBlankViewModel != null)
                        {
                            using (ProcessPanel mainWindowProcessPanel = new ProcessPanel(mainWindowContainer as FrameworkElement))
                            {
                                var domainModel = Model;
                                bOk = CreateNewBlank(domainModel, (uint)slotIndex, mBlankTypeItem.BlankType, (double)(mBlankTypeItem.ScalingX ?? 1), (double)(mBlankTypeItem.ScalingY ?? 1), (double)(mBlankTypeItem.ScalingZ ?? 1), mBlankViewModel.NameIdentification, mBlankViewModel.ExternalID, mBlankViewModel.Charge);
                                if (!bOk)
                                {
                                    bKeep = true;
                                }                            
                            }
                        }
                        break;
                    case CreationMode.@using:
                        // The copied file path takes precedence over the project's database file,
                        // the same order used in OnBlankLoadCloseStep.
                        var filePath = mProjectFilePath;
                        if (!string.IsNullOrEmpty(filePath))
                        {
                            using (ProcessPanel mainWindowProcessPanel = new ProcessPanel(mainWindowContainer as FrameworkElement))
                            {
                                bOk = mainWin.LoadBlank(filePath, (uint)slotIndex);
                                if (!bOk)
                                {
                                    bKeep = true;
                                }
                            }

                        }
                        else if (mProjectItem != null && File.Exists(mProjectItem.DatabaseFile))
                        {
                            using (ProcessPanel mainWindowProcessPanel = new ProcessPanel(mainWindowContainer as FrameworkElement))
                            {
                                bOk = mainWin.LoadBlank(mProjectItem.DatabaseFile, (uint)slotIndex);
                                if (!bOk)
                                {
                                    bKeep = true;
                                }
                            }
                        }
                        
                        break;
                    case CreationMode.pick:
                    default:
                        break;
                }

                // Ending without bOk still ends the command, just without completion. For example,
                // pick mode, or create mode without a stored blank type, ends the command with
                // nothing for PostExecute to transfer.
                if (!bKeep)
                {
                    // The blank step's close handler is detached, so closing that control later
                    // does not start another load.
                    mBlankStepControl.CloseStepEvent -= OnBlankLoadCloseStep;
                    if (bOk)
                        mBlankLoadStep = BlankLoadStep.BlankLoadComplete;
                    // Skip this command
                    FireCommandEnded();
                }
            }
            else
                bKeep = true;

            // The slot chooser is removed and the blank step reappears, interactive again, for
            // another attempt.
            if (bKeep)
            {
                if (mSlotStepControl != null)
                {
                    mainWin.ShowFocusAreaControl(mSlotStepControl, false);
                    mSlotStepControl.OnClosing();
                    mSlotStepControl.OnRelease();
                    mSlotStepControl = null;
                }
                if (mBlankStepControl != null)
                {
                    mainWin.ShowTopControl(mBlankStepControl, true);
                    mBlankStepControl.EnableInteraction(true);
                }
            }
        }

        #endregion

        /// <summary>
        /// Creates a blank by running the LoadBlank command at the given slot. On success it
        /// records the new blank model as last loaded, announces it, remembers the blank type and
        /// advances the naming index. Returns false when there is no model or main window, or when
        /// the command fails.
        /// </summary>
        private bool CreateNewBlank(DomainModel model, uint slotIdx, BlankType type, double scalingX, double scalingY, double scalingZ, string name, string extID, string charge)
        {
            if (model == null)
                return false;

            // Cleared first, so a failed creation leaves no last loaded blank recorded.
            LoadObjectHandler.Instance?.Clear_LastBlankLoaded();

            // Start the load blank command (blank command is used for the ecompact use case)

            dorviTorWindow mainWin = Globals.GetInstance().GetMainAppWindow() as dorviTorWindow;
            if (mainWin != null)
            {
                // ZoomOut is turned off, so the view does not change while the wizard continues.
                LoadBlank comLoadBlank = new LoadBlank(scalingX, scalingY, scalingZ, type, name, extID, charge, slotIdx)
                { ZoomOut = false };
                // A missing command handler counts as failure.
                bool bOk = CommandHandler.GetInstance()?.CommandExe(comLoadBlank) ?? false;
                if (!bOk)
                {
                    // Dont close the step dialog, otherwise we run into an endless exception loop
                    return false;
                }

                // Reads the blank model at the same slot index the command was given.
                LoadObjectHandler.Instance.SetModel_LastBlankLoaded(model.GetBlankmodelAt(slotIdx));
                fmWPFApp.AppLogic.AppEvents.GetInstance()?.RaiseBlankModelChanged(model.GetBlankmodelAt(slotIdx));

                // Remember the last loaded block type.
                AppGlobals.Instance()?.SetValue("lastUsedBlankTypeID", (object)type.ID);
                

                //How Increment indices
                var IsAutoNamingSequential = (Boolean)Sylenix.Dental.AppGlobals
                   .Instance()
                   .GetValue("savedBlanks_AutoNamingParams_Indexing_Sequential");

                // Both settings are unboxed directly, so each must hold a bool, and the index
                // setting below must hold an int.
                var isIndexed = (Boolean)Sylenix.Dental.AppGlobals
                  .Instance()
                  .GetValue("savedBlanks_AutoNamingParams_Indexing");

                // The stored index grows only when both indexing and sequential naming are on. For
                // example, 41 becomes 42.
                if (isIndexed && IsAutoNamingSequential)            //No increment in case of Random Index mechanism
                {
                    var LastUsedIndex = (int)Sylenix.Dental.AppGlobals
                    .Instance()
                    .GetValue("savedBlank_LastIndex");
                    LastUsedIndex++;
                    Sylenix.Dental.AppGlobals
                    .Instance()
                    .SetValue("savedBlank_LastIndex", LastUsedIndex);
                }
                return true;
            }
            return false;
        }

        #endregion Step BlankLoad

        private bool IsPageAllowed(string pageID)
        {
            if (mAllowedPageIDs == null || mAllowedPageIDs.Count == 0)
                return true;

            if (string.IsNullOrEmpty(pageID))
                return false;

            return mAllowedPageIDs.Contains(pageID);
        }

        /// <summary>
        /// Fixed page identifier handed to the blank manager as the page to open with.
        /// </summary>
        private string PreSelectedBlankPageID
        {
            get
            {
                return "evaluateManagerOrNew";
            }
        }

        /// <summary>
        /// Passes an update request on to the blank step control if one is open. Otherwise it does
        /// nothing.
        /// </summary>
        public void UpdateNeeded()
        {
            mBlankStepControl?.UpdateNeeded();
        }
    }
}
