using System;
using System.Collections.Generic;

namespace fmHyperDentExpress.Companion
{
    // Both programs run the wizard: the globals and the main window are those of the running program.
    using Globals = bridaLia.Globals;

    /// <summary>Overview of the loaded parts and blanks; the step the workflow returns to.</summary>
    public sealed class WizardStep_CheckUp : WizardStep
    {
        private static WizardStep_CheckUp mInstance;

        public static string ID => "checkUp";
        public override string StepID => ID;
        public static WizardStep_CheckUp Instance => mInstance ?? (mInstance = new WizardStep_CheckUp());

        WizardStep_CheckUp()
        {
        }

        public override void StepBegin()
        {
            HasEnded = false;
            HandleContentWasLoaded();
            // A calculation just started keeps its view, with its progress, until it is closed
            // (CloseCalculationOperation).
            if (!(bridaLia.AppLogic.CalculationHandler.Instance?.IsCalculating() ?? false))
                bridaLia.AppLogic.ModelViewHandler.Instance?.UseCheckUpView();
        }
    }

    /// <summary>Request from the check-up to calculate the toolpaths (handled by the manager).</summary>
    public sealed class WizardStep_CheckUp_CalculateToolpaths : WizardStep
    {
        private static WizardStep_CheckUp_CalculateToolpaths mInstance;

        public static string ID => "checkUpCalculateToolpaths";
        public override string StepID => ID;
        public static WizardStep_CheckUp_CalculateToolpaths Instance => mInstance ?? (mInstance = new WizardStep_CheckUp_CalculateToolpaths());

        WizardStep_CheckUp_CalculateToolpaths()
        {
        }
    }

    /// <summary>Request from the check-up to send the blanks to the batch calculation (handled by the manager).</summary>
    public sealed class WizardStep_CheckUp_SendToBatch : WizardStep
    {
        private static WizardStep_CheckUp_SendToBatch mInstance;

        public static string ID => "checkUpSendToBatch";
        public override string StepID => ID;
        public static WizardStep_CheckUp_SendToBatch Instance => mInstance ?? (mInstance = new WizardStep_CheckUp_SendToBatch());

        WizardStep_CheckUp_SendToBatch()
        {
        }
    }

    /// <summary>Request from the check-up to calculate the slicing (handled by the manager).</summary>
    public sealed class WizardStep_CheckUp_CalculateSlicing : WizardStep
    {
        private static WizardStep_CheckUp_CalculateSlicing mInstance;

        public static string ID => "checkUpCalculateSlicing";
        public override string StepID => ID;
        public static WizardStep_CheckUp_CalculateSlicing Instance => mInstance ?? (mInstance = new WizardStep_CheckUp_CalculateSlicing());

        WizardStep_CheckUp_CalculateSlicing()
        {
        }
    }

    /// <summary>Base of the steps that show a running calculation in the calculation view.</summary>
    public abstract class CalculationViewStep : WizardStep
    {
        public override void StepBegin()
        {
            HasEnded = false;
            bridaLia.AppLogic.ModelViewHandler.Instance?.UseCalculationView();
        }

        /// <summary>Leaves the calculation view for the check-up view.</summary>
        public void CloseCalculationOperation()
        {
            bridaLia.AppLogic.ModelViewHandler handler = bridaLia.AppLogic.ModelViewHandler.Instance;
            if (handler != null && handler.CurrentSceneView == handler.CalculationSceneView)
                handler.UseCheckUpView();
        }
    }

    /// <summary>Shows the running toolpath calculation.</summary>
    public sealed class WizardStep_Calculate : CalculationViewStep
    {
        private static WizardStep_Calculate mInstance;

        public static string ID => "calculate";
        public override string StepID => ID;
        public static WizardStep_Calculate Instance => mInstance ?? (mInstance = new WizardStep_Calculate());

        WizardStep_Calculate()
        {
        }
    }

    /// <summary>Shows the consistency check that runs before the blanks are sent to the batch calculation.</summary>
    public sealed class WizardStep_ConsistencyCheck : CalculationViewStep
    {
        private static WizardStep_ConsistencyCheck mInstance;

        public static string ID => "consistencyCheck";
        public override string StepID => ID;
        public static WizardStep_ConsistencyCheck Instance => mInstance ?? (mInstance = new WizardStep_ConsistencyCheck());

        WizardStep_ConsistencyCheck()
        {
        }
    }

    /// <summary>Shows the running slicing calculation.</summary>
    public sealed class WizardStep_Slicing : CalculationViewStep
    {
        private static WizardStep_Slicing mInstance;

        public static string ID => "slicing";
        public override string StepID => ID;
        public static WizardStep_Slicing Instance => mInstance ?? (mInstance = new WizardStep_Slicing());

        WizardStep_Slicing()
        {
        }
    }

    /// <summary>
    /// Overlay step in which a blank is loaded for the parts focused when it begins: in the blank
    /// view, the program's blank load command runs (where the program makes one), else the view's
    /// panel loads it. The step goes back to the step it lies over when the load ends.
    /// </summary>
    public sealed class WizardStep_LoadBlank : WizardStep
    {
        private static WizardStep_LoadBlank mInstance;

        public delegate fmInterfaceBase.Commands.Command CreateLoadBlankCommandHandler(List<Sylenix.Dental.NestedPart> focusedParts);

        /// <summary>Makes the program's blank load command for the focused parts.</summary>
        public static event CreateLoadBlankCommandHandler CreateLoadBlankCommand;

        private fmInterfaceBase.Commands.Command mCommand;

        public static string ID => "loadBlank";
        public override string StepID => ID;
        public static WizardStep_LoadBlank Instance => mInstance ?? (mInstance = new WizardStep_LoadBlank());

        WizardStep_LoadBlank()
        {
        }

        /// <summary>The parts focused when the step began; they go into the blank.</summary>
        public List<Sylenix.Dental.NestedPart> FocusedParts { get; private set; } = new List<Sylenix.Dental.NestedPart>();

        public override void StepBegin()
        {
            HasEnded = false;
            WizardStepManager.Instance.GetFocusedParts(false, out List<Sylenix.Dental.NestedPart> parts);
            FocusedParts = parts ?? new List<Sylenix.Dental.NestedPart>();
            mCommand = CreateLoadBlankCommand?.Invoke(FocusedParts);
            bridaLia.AppLogic.ModelViewHandler.Instance?.UseBlankView();
            fmInterfaceBase.Commands.CommandHandler handler = fmInterfaceBase.Commands.CommandHandler.GetInstance();
            if (mCommand == null || handler == null)
                return;
            handler.CommandEndedEvent += OnCommandEnded;
            handler.CommandExe(mCommand);
            // A command refused before it started raises no end.
            if (mCommand != null && !handler.CurrentCommands.Contains(mCommand))
                OnCommandEnded(mCommand);
        }

        private void OnCommandEnded(fmInterfaceBase.Commands.Command cmd)
        {
            if (cmd == null || cmd != mCommand)
                return;
            Release();
            HasEnded = true;
            // Afterwards, and only if no other step was chosen meanwhile (which ends the command too).
            WizardStep stepBelow = WizardStepManager.Instance.WizardStep_Current;
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                if (WizardStepManager.Instance.WizardStep_Current == stepBelow)
                    EndStep();
            }));
        }

        private void Release()
        {
            fmInterfaceBase.Commands.CommandHandler handler = fmInterfaceBase.Commands.CommandHandler.GetInstance();
            if (handler != null)
                handler.CommandEndedEvent -= OnCommandEnded;
            mCommand = null;
        }

        /// <summary>Ends the step and goes back to the step it lies over.</summary>
        public void EndStep()
        {
            HasEnded = true;
            WizardStepManager.Instance.RestoreCachedStep();
        }

        /// <summary>Ends the step without loading a blank.</summary>
        public void CancelStep()
        {
            HasEnded = true;
            Release();
            fmInterfaceBase.Commands.CommandHandler.GetInstance()?.EndAllCommands();
        }
    }

    /// <summary>Overlay step in which the blank of the parts is changed.</summary>
    public sealed class WizardStep_ChangeBlank : WizardStep
    {
        private static WizardStep_ChangeBlank mInstance;

        public static string ID => "changeBlank";
        public override string StepID => ID;
        public static WizardStep_ChangeBlank Instance => mInstance ?? (mInstance = new WizardStep_ChangeBlank());

        WizardStep_ChangeBlank()
        {
        }

        public override void StepBegin()
        {
            HasEnded = false;
            bridaLia.AppLogic.ModelViewHandler.Instance?.UseBlankView();
        }
    }

    /// <summary>Overlay step in which a saved blank is opened.</summary>
    public sealed class WizardStep_OpenBlank : WizardStep
    {
        private static WizardStep_OpenBlank mInstance;

        public static string ID => "openBlank";
        public override string StepID => ID;
        public static WizardStep_OpenBlank Instance => mInstance ?? (mInstance = new WizardStep_OpenBlank());

        WizardStep_OpenBlank()
        {
        }

        public override void StepBegin()
        {
            HasEnded = false;
            bridaLia.AppLogic.ModelViewHandler.Instance?.UseBlankView();
        }
    }

    /// <summary>Overlay step in which the focused parts are loaded into an existing blank.</summary>
    public sealed class WizardStep_LoadPartsIntoBlank : WizardStep
    {
        private static WizardStep_LoadPartsIntoBlank mInstance;

        public static string ID => "loadPartsIntoBlank";
        public override string StepID => ID;
        public static WizardStep_LoadPartsIntoBlank Instance => mInstance ?? (mInstance = new WizardStep_LoadPartsIntoBlank());

        WizardStep_LoadPartsIntoBlank()
        {
        }

        /// <summary>
        /// Moves the focused parts (put into the tray for the step) into the blank the user chose, else into the
        /// first blank that takes them, and nests them there; the step then ends in the check-up.
        /// </summary>
        public override void StepBegin()
        {
            HasEnded = true;
            bridaLia.AppLogic.LoadObjectHandler handler = bridaLia.AppLogic.LoadObjectHandler.Instance;
            Sylenix.Dental.DomainModel model = bridaLia.AppLogic.ModelViewHandler.Instance?.NestingSceneView?.Model;
            Sylenix.Dental.BlankModel blankModel = handler?.BlankModelUserFocused;
            for (uint i = 0; handler != null && model != null && !handler.CanLoadIntoExistingBlank(blankModel) && i < model.CountBlankmodels(); i++)
                blankModel = model.GetBlankmodelAt(i);
            handler?.ReleaseModel_UserFocused();
            MovePartsIntoBlank(model, blankModel, bridaLia.AppLogic.ModelViewHandler.Instance?.TraySceneView?.Model?.GetParts() ?? new Sylenix.Dental.NestedPart[0]);
            WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
        }

        /// <summary>
        /// Moves the parts out of their models (the tray) into the blank as far as it takes them, nests them there
        /// and names the parts left out.
        /// </summary>
        public static void MovePartsIntoBlank(Sylenix.Dental.DomainModel model, Sylenix.Dental.BlankModel blankModel, IEnumerable<Sylenix.Dental.NestedPart> parts)
        {
            bridaLia.AppLogic.LoadObjectHandler handler = bridaLia.AppLogic.LoadObjectHandler.Instance;
            List<Sylenix.Dental.NestedPart> added = new List<Sylenix.Dental.NestedPart>();
            List<string> notLoaded = new List<string>();
            foreach (Sylenix.Dental.NestedPart part in parts)
            {
                if (part?.Part == null || part.Model == blankModel)
                    continue;
                // A single-element blank takes one part.
                if (handler == null || !handler.CanLoadIntoExistingBlank(blankModel))
                {
                    notLoaded.Add(part.Part.Name);
                    continue;
                }
                part.Model?.UnlinkNestedPart(part);
                added.Add(blankModel.AddPart(part.Part));
            }
            bridaLia.AppLogic.ModelViewHandler.Instance?.TraySceneView?.ResetModel();
            if (added.Count > 0)
            {
                fmHyperDent.AppLogic.AutoNester.NestPartsInBlank(blankModel, added, Sylenix.Dental.NestingLocation.PartsInBlank, false, true);
                model?.GetUndoManager()?.ClearTransactions();
                fmWPFApp.AppLogic.AppEvents.GetInstance()?.RaiseBlankModelChanged(blankModel);
            }
            EvaluatePartsNotLoaded(notLoaded);
        }

        /// <summary>Tells the user which parts could not be loaded into the blank.</summary>
        public static void EvaluatePartsNotLoaded(List<string> partNames)
        {
            if (partNames == null || partNames.Count == 0)
                return;

            string text = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Msg_PartsNotLoadedIntoBlank", "These parts could not be loaded into the blank:")
                + Environment.NewLine + string.Join(Environment.NewLine, partNames);
            InfoBox.CustomMessageBox.ShowMessageBox(text, Globals.GetInstance()?.TranslatedAppName, InfoBox.InformationBoxButtons.OK, InfoBox.InformationBoxIcon.Information);
        }
    }

    /// <summary>Overlay step in which a project is chosen and opened (a modified one is offered for saving first); it ends at once, in the check-up after an opened project.</summary>
    public sealed class WizardStep_OpenModel : WizardStep
    {
        private static WizardStep_OpenModel mInstance;

        public static string ID => "openModel";
        public override string StepID => ID;
        public static WizardStep_OpenModel Instance => mInstance ?? (mInstance = new WizardStep_OpenModel());

        WizardStep_OpenModel()
        {
        }

        public override void StepBegin()
        {
            HasEnded = false;
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Filter_ProjectFiles", "Projects") + " (*.hdproj;*.hdprojz)|*.hdproj;*.hdprojz";
            dlg.InitialDirectory = Sylenix.Dental.ModelDatabaseManager.Folder;
            bridaLia.bridaLiaWindow wnd = Globals.GetInstance()?.GetMainAppWindow() as bridaLia.bridaLiaWindow;
            bool opened = wnd != null && dlg.ShowDialog(wnd) == true && WizardStepManager.Instance.OpenProjectFile(dlg.FileName);
            HasEnded = true;
            if (opened)
                WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
        }
    }

    /// <summary>Prepares the focused parts of the in-queue before they are loaded.</summary>
    public sealed class WizardStep_PrepareInqueue : WizardStep
    {
        private static WizardStep_PrepareInqueue mInstance;

        public static string ID => "prepareInqueue";
        public override string StepID => ID;
        public static WizardStep_PrepareInqueue Instance => mInstance ?? (mInstance = new WizardStep_PrepareInqueue());

        WizardStep_PrepareInqueue()
        {
        }

        public override void StepBegin()
        {
            HasEnded = false;
            HandleContentWasLoaded();
            bridaLia.AppLogic.ModelViewHandler.Instance?.UsePreparePartView();
        }

        public override void StepEnd()
        {
            if (HasEnded)
                return;
            HasEnded = true;
            // The mask a cancel without loaded content leaves goes when the next step begins.
            (Globals.GetInstance()?.GetMainAppWindow() as fmWPFBase.Window.ExtendedWindow)?.ShowDeactivationMask(false);
            fmInterfaceBase.Commands.CommandHandler.GetInstance()?.EndAllCommands();
            // The prepared parts are saved (as the compact prepare panel saves them on closing): the in-queue
            // hands them on from their files. Parts a cancel deleted keep their files as they were.
            foreach (Sylenix.Dental.NestedPart part in mParts)
                if (!part.IsDeleted())
                    new Sylenix.Dental.PartSaver(part).DoAutosave();
        }

        private List<Sylenix.Dental.NestedPart> mParts = new List<Sylenix.Dental.NestedPart>();

        /// <summary>Puts the parts to prepare into the prepare view's collection (in place of the ones prepared before) and hands them to its panel.</summary>
        public void SetParts(List<Sylenix.Dental.NestedPart> nParts)
        {
            Sylenix.Dental.BlankModel collection = bridaLia.AppLogic.ModelViewHandler.Instance?.PreparePartSceneView?.Model;
            if (nParts == null || collection == null)
                return;
            mParts = new List<Sylenix.Dental.NestedPart>();
            foreach (Sylenix.Dental.NestedPart oldPart in collection.GetParts())
                collection.UnlinkNestedPart(oldPart);
            foreach (Sylenix.Dental.NestedPart nPart in nParts)
            {
                // The parts move out of the tray: confirmed, the prepared parts go back there to be loaded on.
                if (nPart != null && nPart.Part != null)
                {
                    nPart.Model?.UnlinkNestedPart(nPart);
                    mParts.Add(collection.AddPart(nPart.Part));
                }
            }
            HandPartsToPanel();
        }

        /// <summary>
        /// Puts the prepared parts back into the tray when they go on into a blank (as the compact prepare panel does
        /// on closing); the step that loads them takes the tray's parts.
        /// </summary>
        public void PutPartsIntoTray()
        {
            Sylenix.Dental.BlankModel trayBlank = bridaLia.AppLogic.ModelViewHandler.Instance?.TraySceneView?.Model?.GetBlankmodelAt(0);
            if (trayBlank == null || !WizardStep_PreparePartInqueue_OK.Instance.PartsLoadIntoBlank)
                return;
            foreach (Sylenix.Dental.NestedPart nPart in mParts)
                trayBlank.AddPart(nPart.Part);
            WizardStep_PreparePartInqueue_OK.Instance.PartsInTray = true;
        }

        /// <summary>Hands the parts put into the collection last to the view model of the prepare view's panel.</summary>
        public void HandPartsToPanel()
        {
            System.Windows.FrameworkElement panel = bridaLia.AppLogic.ModelViewHandler.Instance?.PreparePartSceneView?.OperationView as System.Windows.FrameworkElement;
            (panel?.DataContext as bridaLia.Controls.IPrepareOperationViewModel)?.SetFixedParts(mParts);
        }
    }

    /// <summary>Ends the in-queue preparation; remembers whether the parts go on into a blank and by which step.</summary>
    public sealed class WizardStep_PreparePartInqueue_OK : WizardStep
    {
        private static WizardStep_PreparePartInqueue_OK mInstance;

        public static string ID => "preparePartInqueueOK";
        public override string StepID => ID;
        public static WizardStep_PreparePartInqueue_OK Instance => mInstance ?? (mInstance = new WizardStep_PreparePartInqueue_OK());

        WizardStep_PreparePartInqueue_OK()
        {
        }

        /// <summary>Whether the prepared parts are loaded into a blank afterwards.</summary>
        public bool PartsLoadIntoBlank { get; private set; }

        /// <summary>Step that loads them (LoadBlank or LoadPartsIntoBlank).</summary>
        public string NextStepID { get; private set; }

        /// <summary>Whether the prepared parts were put back into the tray, from where they go on (dropped parts are not in the in-queue).</summary>
        public bool PartsInTray { get; set; }

        public void SetPartsLoadIntoBlank(bool loadIntoBlank, string nextStepID = null)
        {
            PartsLoadIntoBlank = loadIntoBlank;
            NextStepID = loadIntoBlank ? nextStepID : null;
            PartsInTray = false;
        }
    }

    /// <summary>Confirms the current preparation (handled by the manager).</summary>
    public sealed class WizardStep_OK : WizardStep
    {
        private static WizardStep_OK mInstance;

        public static string ID => "ok";
        public override string StepID => ID;
        public static WizardStep_OK Instance => mInstance ?? (mInstance = new WizardStep_OK());

        WizardStep_OK()
        {
        }

        /// <summary>OK may be given when every focused part of the current step is valid.</summary>
        public static bool IsOkStepPermitted
        {
            get
            {
                WizardStepManager manager = WizardStepManager.Instance;
                return manager.GetFocusedParts(true, out List<Sylenix.Dental.NestedPart> parts) && parts != null && parts.Count > 0;
            }
        }
    }

    /// <summary>Cancels the in-queue preparation (handled by the manager).</summary>
    public sealed class WizardStep_Cancel : WizardStep
    {
        private static WizardStep_Cancel mInstance;

        public static string ID => "cancel";
        public override string StepID => ID;
        public static WizardStep_Cancel Instance => mInstance ?? (mInstance = new WizardStep_Cancel());

        WizardStep_Cancel()
        {
        }
    }

    /// <summary>Shows the panel of a set mode in the operation area.</summary>
    public sealed class WizardStep_SetOperation : WizardStep
    {
        private static WizardStep_SetOperation mInstance;

        public static string ID => "setOperation";
        public override string StepID => ID;
        public static WizardStep_SetOperation Instance => mInstance ?? (mInstance = new WizardStep_SetOperation());

        WizardStep_SetOperation()
        {
        }
    }

    /// <summary>Closes the set mode panel (handled by the manager).</summary>
    public sealed class WizardStep_SetOperation_OK : WizardStep
    {
        private static WizardStep_SetOperation_OK mInstance;

        public static string ID => "setOperationOK";
        public override string StepID => ID;
        public static WizardStep_SetOperation_OK Instance => mInstance ?? (mInstance = new WizardStep_SetOperation_OK());

        WizardStep_SetOperation_OK()
        {
        }
    }

    /// <summary>Base of the environment steps: the step's panel over the views; closing it returns to the step before.</summary>
    public abstract class EnvironmentViewStep : WizardStep
    {
        private bridaLia.Controls.EnvironmentStepControl mControl;

        /// <summary>The step's panel; it calls close when the user leaves it.</summary>
        protected abstract bridaLia.Controls.EnvironmentStepControl CreateControl(Action close);

        public override void StepBegin()
        {
            HasEnded = false;
            mControl = CreateControl(() => WizardStepManager.Instance.SetToWizardStep(WizardStep_OK.ID));
            (Globals.GetInstance()?.GetMainAppWindow() as bridaLia.bridaLiaWindow)?.ShowTopControl(mControl, true);
            // While the panel is open the operation panel is disabled (as the environment commands do), so no step
            // is chosen over it: the step below would be forgotten and OK would not close the panel.
            EnableOperation(false);
        }

        public override void StepEnd()
        {
            HasEnded = true;
            if (mControl == null)
                return;
            (Globals.GetInstance()?.GetMainAppWindow() as bridaLia.bridaLiaWindow)?.ShowTopControl(mControl, false);
            EnableOperation(true);
            mControl.Destroy();
            mControl = null;
        }

        private static void EnableOperation(bool enable)
        {
            System.Windows.UIElement operation = (Globals.GetInstance()?.GetMainAppWindow() as bridaLia.bridaLiaWindow)?.GetOperationContainer();
            if (operation != null)
                operation.IsEnabled = enable;
        }
    }

    /// <summary>Selection of the machine and the fixture (shown by the EnvMachineFixture command).</summary>
    public sealed class WizardStep_EnvMachineFixture : EnvironmentViewStep
    {
        private static WizardStep_EnvMachineFixture mInstance;

        public static string ID => "envMachineFixture";
        public override string StepID => ID;
        public static WizardStep_EnvMachineFixture Instance => mInstance ?? (mInstance = new WizardStep_EnvMachineFixture());

        WizardStep_EnvMachineFixture()
        {
        }

        protected override bridaLia.Controls.EnvironmentStepControl CreateControl(Action close)
        {
            var control = new bridaLia.Controls.EnvironmentMachineFixtureControl();
            control.CloseStepEvent += (success, c) => close();
            return control;
        }
    }

    /// <summary>Selection of the hybrid (sintering and milling) process (shown by the EnvProcess command).</summary>
    public sealed class WizardStep_EnvProcess : EnvironmentViewStep
    {
        private static WizardStep_EnvProcess mInstance;

        public static string ID => "envProcess";
        public override string StepID => ID;
        public static WizardStep_EnvProcess Instance => mInstance ?? (mInstance = new WizardStep_EnvProcess());

        WizardStep_EnvProcess()
        {
        }

        protected override bridaLia.Controls.EnvironmentStepControl CreateControl(Action close)
        {
            var control = new bridaLia.Controls.EnvironmentProcessControl();
            control.CloseStepEvent += (success, c) => close();
            return control;
        }
    }

}