/*
 * Defines the steps of a part-loading and part-preparation wizard, each a lazily created singleton
 * derived from an abstract base that holds default flags, empty begin/end hooks and two queries
 * over the blank models of the domain model. The load-parts step decides from the part in-queue
 * setting which scene view to use. Unless the prepared parts are being handed on, it shows a part
 * file dialog, loads the chosen files into the tray and passes them to the load-object handler.
 * The prepare-nested step records per-blank comparables of its parts when it begins. EndComparable
 * compares them with the current state and re-nests blanks whose tilt must change. The steps that
 * override StepBegin reset HasEnded there, and StepEnd sets it, so their end work runs once per
 * begin.
 */
using System;
using System.Collections.Generic;
using fmInterfaceBase;

namespace fmHyperDentExpress.Companion
{
    // Both programs run the wizard: the globals and the main window are those of the running program.
    using Globals = bridaLia.Globals;

    public abstract class WizardStepUtils
    {
        /// <summary>
        /// Asks each of the three calculation-related steps to close its calculation operation; a
        /// step whose Instance is null is skipped through the null-conditional call.
        /// </summary>
        public static void ReleaseCalculationOperations()
        {
            WizardStep_Calculate.Instance?.CloseCalculationOperation();
            WizardStep_ConsistencyCheck.Instance?.CloseCalculationOperation();
            WizardStep_Slicing.Instance?.CloseCalculationOperation();
        }
    }

    /// <summary>
    /// Base of every wizard step. The virtual properties give the defaults a step keeps unless it
    /// overrides them: an empty StepID, executable, not automated, not ending on previous, and
    /// showing operations.
    /// </summary>
    public abstract class WizardStep
    {
        /// <summary>
        /// Plain backing fields for the public flags. mHasEnded is cleared by a step's StepBegin
        /// and set by its first StepEnd call, which lets a later StepEnd return at once.
        /// </summary>
        private bool mWasExecutedBefore;
        private bool mHasEnded;

        /// <summary>
        /// Concrete steps return their static ID here, so the same string serves as the key for
        /// switching steps, as in SetToWizardStep(WizardStep_CheckUp.ID).
        /// </summary>
        public virtual string StepID
        {
            get { return string.Empty; }
        }
        public virtual bool CanBeExecuted
        {
            get { return true; }
        }
        public virtual bool IsAutomated
        {
            get { return false; }
        }
        public virtual bool StepEndOnPrevious
        {
            get { return false; }
        }
        public virtual bool ShowOperations
        {
            get { return true; }
        }
        public bool WasExecutedBefore
        {
            get { return mWasExecutedBefore; }
            set { mWasExecutedBefore = value; }
        }
        public bool HasEnded
        {
            get { return mHasEnded; }
            set { mHasEnded = value; }
        }
        /// <summary>
        /// The base hooks are empty, so a step that does not override StepBegin, StepEnd or
        /// UpdateNeeded does nothing at those points.
        /// </summary>
        public virtual void StepBegin()
        {
        }
        public virtual void StepEnd()
        {
        }
        public virtual void UpdateNeeded()
        {
        }

        /// <summary>
        /// Written only by HandleContentWasLoaded, so it stays false until a step calls that
        /// method, and it is not refreshed later unless the method runs again.
        /// </summary>
        public bool ContentWasLoaded { get; private set; }

        /// <summary>
        /// Sets ContentWasLoaded to true as soon as one blank model of the command-context model
        /// either has a blank or holds at least one non-null entry in its parts array. Example:
        /// blank model 0 has no blank and parts [null], and blank model 1 has a blank; model 0 does
        /// not count, model 1 does, and the result is true. A missing context or model gives false.
        /// </summary>
        protected void HandleContentWasLoaded()
        {
            bool loaded = false;
            // Uses the command context's model, whereas FreeBlankSlots reads the current scene
            // view's model; both can differ if the views do not share a model.
            Sylenix.Dental.DomainModel model = Globals.GetInstance()?.GetCommandContext()?.Model;
            if (model != null)
            {
                for (uint i = 0; i < model.CountBlankmodels(); i++)
                {
                    Sylenix.Dental.BlankModel blankModel = model.GetBlankmodelAt(i);
                    if (blankModel != null)
                    {
                        if (blankModel.GetBlank() != null)
                        {
                            loaded = true;
                            // Leaves the blank-model loop; the first hit already decides the
                            // result.
                            break;
                        }

                        Sylenix.Dental.NestedPart[] parts = blankModel.GetParts();
                        if (parts != null)
                        {
                            // We try to avoid the "count" function.
                            for (int p = 0; p < parts.Length; p++)
                            {
                                if (parts[p] != null)
                                {
                                    loaded = true;
                                    // This break leaves only the parts loop; the check below
                                    // carries it out of the blank-model loop too.
                                    break;
                                }
                            }
                            if (loaded)
                                break;
                        }
                    }
                }
            }
            ContentWasLoaded = loaded;
        }

        /// <summary>
        /// Gets the amount of blanks which do not contain any parts.
        /// </summary>
        protected uint FreeBlankSlots
        {
            // Counts blank models that have no blank and whose parts array is null or empty. A
            // blank model with a blank is not counted even if it holds no parts. Example: three
            // blank models, the first without a blank and with parts [], the second without a
            // blank and with one part, the third with a blank; the result is 1. No current scene
            // view, model view or model gives 0.
            get
            {
                uint freeSlotCount = 0;
                bridaLia.AppLogic.SceneView view = bridaLia.AppLogic.ModelViewHandler.Instance?.CurrentSceneView;
                Sylenix.Dental.DomainModel model = (view != null && view.ModelView != null) ? view.ModelView.Model : null;
                if (model != null)
                {
                    for (uint i = 0; i < model.CountBlankmodels(); i++)
                    {
                        Sylenix.Dental.BlankModel blankModel = model.GetBlankmodelAt(i);
                        if (blankModel != null && blankModel.GetBlank() == null)
                        {
                            Sylenix.Dental.NestedPart[] parts = blankModel.GetParts();
                            if (parts == null || parts.Length == 0)
                            {
                                freeSlotCount++;
                            }
                        }
                    }
                }
                return freeSlotCount;
            }
        }
    }

    /// <summary>
    /// First wizard step. StepBegin picks the scene view and selects its blank model, then, when
    /// the in-queue view is not in use and parts are not being handed on, asks for part files and
    /// hands the loaded parts to the load-object handler.
    /// </summary>
    public sealed class WizardStep_LoadParts : WizardStep
    {
        #region Singleton

        /// <summary>
        /// Created on the first read of Instance; the private constructor leaves that property as
        /// the only way to get a step object.
        /// </summary>
        private static WizardStep_LoadParts mInstance;

        /// <summary>
        /// Static so other code can refer to the step's key without an instance; StepID returns the
        /// same string.
        /// </summary>
        public static string ID
        {
            get
            {
                return "loadParts";
            }
        }
        public override string StepID
        {
            get
            {
                return ID;
            }
        }

        public override bool ShowOperations
        {
            get
            {
                return true;
            }
        }

        public static WizardStep_LoadParts Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_LoadParts();
                }
                return mInstance;
            }
        }

        WizardStep_LoadParts()
        {
        }

        #endregion

        public override bool CanBeExecuted
        {
            get
            {
                // It's always possible to begin this step
                return true;
            }
        }

        public override bool StepEndOnPrevious
        {
            get { return false; }
        }
        /// <summary>
        /// Order matters. HasEnded is reset first so a StepEnd during this begin, such as on a
        /// failed load, is not skipped. ContentWasLoaded is refreshed before any parts are added.
        /// The blank model is selected before the dialog because it is the target passed to the
        /// load-object handler afterwards.
        /// </summary>
        public override void StepBegin()
        {
            // Without this reset, a StepEnd from a previous run would make every later StepEnd
            // return early.
            HasEnded = false;

            HandleContentWasLoaded();

            // The settings object may be null; every read below goes through ?. so missing
            // settings fall back to defaults.
            Sylenix.Dental.AppGlobals appSettings = Sylenix.AppBase.Application.Instance?.AppSettings;
            object lastUsedSetting = null;

            // The load-part view with the part in-queue takes the place of the file dialog while the
            // in-queue is used: setting "partstatinqueue", read as the prepare panel reads it on close.
            bool visible = !(appSettings?.GetInfo("partstatinqueue")?.IsDisabled ?? true) && !(appSettings?.GetValue("partstatinqueue") is bool useInqueue && !useInqueue);

            // visible is true only when the partstatinqueue info exists and is not disabled, and
            // its value is not the bool false. Examples: info missing gives IsDisabled null, the
            // ?? turns that into true, and visible is false. Info enabled with value true, null or
            // a non-bool gives visible true. Info enabled with value false gives visible false.
            if (visible)
            {
                // Show blank view because the tilt might have changed in step before.
                bridaLia.AppLogic.ModelViewHandler.Instance.UseLoadPartView();
            }

            // Before we show the dialog to the user, make sure that the view is big enough so that the
            // user see the whole part without probing it.
            bridaLia.AppLogic.SceneView loadPartView = null;
            // With the in-queue in use the load-part view is the target; otherwise the check-up
            // view is used and the file dialog below may run.
            if (visible)
            {
                loadPartView = bridaLia.AppLogic.ModelViewHandler.Instance?.LoadPartSceneView;
            }
            else
            {
                loadPartView = bridaLia.AppLogic.ModelViewHandler.Instance?.CheckUpSceneView;
            }

            // blankModel may be null here; it is still passed to the load-object handler further
            // down, which then decides with a null blank.
            Sylenix.Dental.BlankModel blankModel = loadPartView?.CommandContext?.GetBlankModelFromContext(true);
            Sylenix.Dental.ObjectSelection objSelection = loadPartView?.ObjectSelection;
            // The selection is cleared and set to the blank model only when both exist.
            // EnableSelectionChangedEvent is off during Clear and Add, and the finally block turns
            // it back on even if either call throws.
            if (blankModel != null && objSelection != null)
            {
                try
                {
                    objSelection.EnableSelectionChangedEvent = false;
                    objSelection.Clear();
                    objSelection.Add(blankModel);
                }
                finally
                {
                    objSelection.EnableSelectionChangedEvent = true;
                }
            }

            // File names of parts to load in; none are asked for when the step is entered again to
            // hand the prepared parts (still in the tray) on into a blank.
            if (!visible && !WizardStep_PreparePartInqueue_OK.Instance.PartsLoadIntoBlank)
            {
                // The try covers the whole dialog and load sequence. Any exception is shown in an
                // error message box, and the finally block removes the handler added below, also
                // on the early return after a failed load.
                try
                {
                    // Subscribe to the event to get changes in selection
                    WizardStepManager.Instance.GetFocusedPartsInStep += OnGetFocusedPartsInStep;

                    // Both the dialog and the icon made for it are disposed by their using blocks
                    // when the dialog closes.
                    using (bridaLia.Controls.PartFileDialog partOpenDlg = new bridaLia.Controls.PartFileDialog(null, null, null, false))
                    {
                        using (System.Drawing.Icon folderIcon = fmUtilities.GraphicsUtil.ImageToIcon(fmInterfaceBase.Globals.GetOverlayBitmap("folder_24", true)))
                        {
                            partOpenDlg.Icon = folderIcon;

                            partOpenDlg.StartLocation = CustomControls.Controls.AddonWindowLocation.ParentRight;
                            partOpenDlg.DefaultViewMode = CustomControls.OS.FolderViewMode.Icon;
                            partOpenDlg.OpenDialog.Multiselect = true;

                            // A stored folder that is not a string becomes null through as, and
                            // then counts as empty below.
                            lastUsedSetting = appSettings?.GetValue("lastUsedPartFolder");
                            string initialDirectory = (lastUsedSetting != null) ? lastUsedSetting as string : string.Empty;

                            // The last folder is used only if it still exists. Otherwise a
                            // testData\Objects folder two levels above the program's base
                            // directory is tried, and then the base directory itself.
                            if (!string.IsNullOrEmpty(initialDirectory) && System.IO.Directory.Exists(initialDirectory))
                            {
                                partOpenDlg.OpenDialog.InitialDirectory = initialDirectory;
                            }
                            else
                            {
                                string basePath = System.AppDomain.CurrentDomain.BaseDirectory;
                                string testData = fmUtilities.PathUtil.GetCombinedPath(basePath, @"..\..\testData\Objects");
                                if (testData != null && System.IO.Directory.Exists(testData))
                                    partOpenDlg.OpenDialog.InitialDirectory = testData;
                                else
                                    partOpenDlg.OpenDialog.InitialDirectory = basePath;
                            }

                            partOpenDlg.OpenDialog.AddExtension = true;
                            partOpenDlg.OpenDialog.Filter = Globals.GetInstance().PartFileFilter(true);
                            // The stored filter index is reused when present; otherwise the first
                            // filter (index 1) is selected.
                            if (appSettings?.GetValue("lastUsedPartFilter") != null)
                            {
                                lastUsedSetting = appSettings?.GetValue("lastUsedPartFilter");
                                partOpenDlg.OpenDialog.FilterIndex = (lastUsedSetting != null) ? (int)lastUsedSetting : 1;
                            }
                            else
                            {
                                partOpenDlg.OpenDialog.FilterIndex = 1;
                            }

                            // If the main window is not a bridaLiaWindow, the dialog is not
                            // positioned and focus is not handed back with Activate after the
                            // modal dialog returns.
                            bridaLia.bridaLiaWindow mainWindow = Globals.GetInstance().GetMainAppWindow() as bridaLia.bridaLiaWindow;
                            mainWindow?.SetOpenDialogPosition(partOpenDlg);
                            fmInterfaceBase.Windows.Dialogs.DialogUtil.ShowModalDialog(partOpenDlg, null);
                            mainWindow?.Activate();

                            // On OK the folder and filter are remembered for the next dialog. On
                            // cancel the wizard switches to the check-up step instead of loading
                            // anything.
                            if (partOpenDlg.FileOK)
                            {
                                appSettings?.SetValue("lastUsedPartFolder", System.IO.Path.GetDirectoryName(partOpenDlg.OpenDialog.FileName));
                                appSettings?.SetValue("lastUsedPartFilter", partOpenDlg.OpenDialog.FilterIndex);

                                // When this check returns false, only FileName is loaded even if
                                // several files were picked. Example: a.stl and b.stl are
                                // selected; with the check true both names are used, with it false
                                // only the dialog's single FileName is used.
                                bool multiStockLicensed = Sylenix.Dental.hyperDENT.cl("multistock");

                                string[] fileNames = (partOpenDlg.OpenDialog.FileNames != null && multiStockLicensed) ? partOpenDlg.OpenDialog.FileNames : new string[] { partOpenDlg.OpenDialog.FileName };

                                if (fileNames != null)
                                {
                                    // The dialog's own Part gets the type, material, colour name
                                    // and machine chosen in the dialog, each only when set. The
                                    // machine is also applied only when its field is visible. The
                                    // part is then autosaved through a PartSaver that is disposed
                                    // right after.
                                    Sylenix.Dental.Part part = partOpenDlg.Part;
                                    if (part != null)
                                    {
                                        if (partOpenDlg.PartType != null)
                                        {
                                            part.Type = partOpenDlg.PartType;
                                        }
                                        if (partOpenDlg.Material != null)
                                        {
                                            part.IntendedMaterial = partOpenDlg.Material;
                                        }
                                        if (partOpenDlg.ColorDef != null)
                                        {
                                            part.IntendedColor = partOpenDlg.ColorDef.Name;
                                        }
                                        if (partOpenDlg.IsMachineVisible && partOpenDlg.Machine != null)
                                        {
                                            part.IntendedMachine = partOpenDlg.Machine;
                                        }

                                        using (Sylenix.Dental.PartSaver partSaver = new Sylenix.Dental.PartSaver(part))
                                        {
                                            partSaver.DoAutosave();
                                        }
                                    }

                                    // Becomes false if any loaded part reports an error message;
                                    // the flag is passed to the load handler, and loading is not
                                    // stopped by it.
                                    bool partsAreValid = true;

                                    bridaLia.AppLogic.TraySceneView traySceneView = bridaLia.AppLogic.ModelViewHandler.Instance?.TraySceneView;
                                    // The tray is emptied first, so after the loop it holds only
                                    // the files of this dialog.
                                    traySceneView?.ClearParts();

                                    List<Sylenix.Dental.NestedPart> nesteParts;
                                    nesteParts = new List<Sylenix.Dental.NestedPart>(fileNames.Length);

                                    // Empty names are skipped. A file that LoadObject cannot load
                                    // ends the step and returns before the load handler runs;
                                    // parts loaded earlier in the loop stay in the tray.
                                    foreach (string partFileName in fileNames)
                                    {
                                        if (!string.IsNullOrEmpty(partFileName))
                                        {
                                            var part2 = traySceneView?.ModelView?.LoadObject(partFileName, null);
                                            if (part2 != null)
                                            {
                                                nesteParts.Add(part2);

                                                if (part2.Part.HasErrorMessage())
                                                    partsAreValid = false;
                                            }
                                            else
                                            {
                                                StepEnd();
                                                return;
                                            }
                                        }
                                    }

                                    string cannotLoadMessage;

                                    // The part-count limit is checked first, and its message is
                                    // shown when it fails. After that the first matching case
                                    // wins: load into the selected blank; load into existing
                                    // blanks, only when no more blanks can be added; suggest a new
                                    // blank; or report that no space is left. Example: the
                                    // selected blank cannot take the parts, existing blanks could,
                                    // and more blanks can be added; the second case fails on
                                    // !CanLoadMoreBlanks, so SuggestBlank runs.
                                    bridaLia.AppLogic.LoadObjectHandler loadObjectHandler = bridaLia.AppLogic.LoadObjectHandler.Instance;
                                    if (loadObjectHandler != null)
                                    {
                                        if (loadObjectHandler.CanLoad_CheckForPartCountLimit(blankModel, nesteParts.Count, out cannotLoadMessage))
                                        {
                                            bool hasAutoFeatureParts = HasAutoFeatureDetectedParts(nesteParts);

                                            if (loadObjectHandler.CanLoadIntoExistingBlank(blankModel))
                                            {
                                                loadObjectHandler.LoadIntoBlank(blankModel, nesteParts.Count, partsAreValid, hasAutoFeatureParts);
                                            }
                                            else if (loadObjectHandler.CanLoadIntoExistingBlanks(nesteParts.Count) && !loadObjectHandler.CanLoadMoreBlanks) // special case in 2D mode
                                            {
                                                loadObjectHandler.LoadIntoBlank(blankModel, nesteParts.Count, partsAreValid, hasAutoFeatureParts);
                                            }
                                            else if (loadObjectHandler.CanLoadMoreBlanks)
                                            {
                                                loadObjectHandler.SuggestBlank(blankModel, nesteParts.Count, partsAreValid, hasAutoFeatureParts);
                                            }
                                            else
                                            {
                                                // The text is looked up by string ID, with the
                                                // English text as fallback.
                                                InfoBox.CustomMessageBox.ShowMessageBox(fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Compact_NoSpaceLeft", "No space left to load part(s) into blank"),
                                                                                        Globals.GetInstance().TranslatedAppName,
                                                                                        InfoBox.InformationBoxButtons.OK,
                                                                                        InfoBox.InformationBoxIcon.Exclamation);
                                            }
                                        }
                                        else
                                        {
                                            InfoBox.CustomMessageBox.ShowMessageBox(cannotLoadMessage,
                                                                                    Globals.GetInstance().TranslatedAppName,
                                                                                    InfoBox.InformationBoxButtons.OK,
                                                                                    InfoBox.InformationBoxIcon.Exclamation);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    InfoBox.CustomMessageBox.ShowMessageBox(ex.Message,
                                                            Globals.GetInstance().TranslatedAppName,
                                                            System.Windows.Forms.MessageBoxButtons.OK,
                                                            System.Windows.Forms.MessageBoxIcon.Error);
                }
                finally
                {
                    // Unsubscribe from previous events
                    WizardStepManager.Instance.GetFocusedPartsInStep -= OnGetFocusedPartsInStep;
                }
            }
        }

        /// <summary>
        /// Answers the manager's focused-parts request while the dialog is open with every part of
        /// the tray model, as a new list, or an empty list when there is no tray or model.
        /// onlyValidParts is not used, and the result is always true.
        /// </summary>
        private bool OnGetFocusedPartsInStep(bool onlyValidParts, out List<Sylenix.Dental.NestedPart> focusedParts)
        {
          bridaLia.AppLogic.TraySceneView traySceneView = bridaLia.AppLogic.ModelViewHandler.Instance?.TraySceneView;
          Sylenix.Dental.NestedPart[] nestedParts = traySceneView?.Model?.GetParts();
          focusedParts = (nestedParts != null) ? new List<Sylenix.Dental.NestedPart>(nestedParts) : new List<Sylenix.Dental.NestedPart>(0);
          return true;
    }

        /// <summary>
        /// Returns true on the first part whose Part reports IsAutoFeatureDetected. It returns
        /// false for a null or empty list, or when no part does. A part with a null Part counts as
        /// not detected.
        /// </summary>
        private bool HasAutoFeatureDetectedParts(List<Sylenix.Dental.NestedPart> parts)
        {
            if (parts == null)
                return false;

            foreach (var part in parts.WhereNotNull())
            {
                if (part.Part?.IsAutoFeatureDetected == true)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Runs its work once per begin. The first call after StepBegin sets HasEnded and ends all
        /// commands; later calls return at once. StepBegin itself calls it when a file fails to
        /// load.
        /// </summary>
        public override void StepEnd()
        {
            if (HasEnded)
            {
                return;
            }
            HasEnded = true;

            // End all commands
            fmInterfaceBase.Commands.CommandHandler.GetInstance().EndAllCommands();
        }

    }

    /// <summary>
    /// Follow-up step of part loading. It only supplies its ID and fixed flags, which equal the
    /// base defaults, and keeps the empty base hooks.
    /// </summary>
    public sealed class WizardStep_LoadParts_OK : WizardStep
    {
        #region Singleton

        private static WizardStep_LoadParts_OK mInstance;

        public static string ID
        {
            get
            {
                return "loadPartsOK";
            }
        }
        public override string StepID
        {
            get
            {
                return ID;
            }
        }

        public override bool ShowOperations
        {
            get
            {
                return true;
            }
        }

        public static WizardStep_LoadParts_OK Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_LoadParts_OK();
                }
                return mInstance;
            }
        }

        WizardStep_LoadParts_OK()
        {
        }

        #endregion

        public override bool CanBeExecuted
        {
            get
            {
                // It's always possible to begin this step
                return true;
            }
        }

        public override bool StepEndOnPrevious
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Switches to the prepare view on begin; StepEnd ends all commands once per begin, guarded by
    /// HasEnded.
    /// </summary>
    public sealed class WizardStep_Prepare : WizardStep
    {
        #region Singleton

        private static WizardStep_Prepare mInstance;

        public static string ID
        {
            get
            {
                return "prepare";
            }
        }
        public override string StepID
        {
            get
            {
                return ID;
            }
        }

        public static WizardStep_Prepare Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_Prepare();
                }
                return mInstance;
            }
        }

        WizardStep_Prepare()
        {
        }

        #endregion

        public override bool StepEndOnPrevious
        {
            get { return false; }
        }
        public override void StepBegin()
        {
            HasEnded = false;
            bridaLia.AppLogic.ModelViewHandler.Instance.UsePrepareView();
        }

        public override void StepEnd()
        {
            if (HasEnded)
            {
                return;
            }
            HasEnded = true;

            // End all commands
            fmInterfaceBase.Commands.CommandHandler.GetInstance().EndAllCommands();
        }
    }

    /// <summary>
    /// Step for preparing selected parts or feature objects. Its begin records blank comparables
    /// for the parts in the mode and switches to the prepare-collection view. SetParts fills the
    /// operation view, and EndComparable re-nests blanks whose tilt must change.
    /// </summary>
    public sealed class WizardStep_PreparePartNested : WizardStep
    {
        #region Singleton

        private static WizardStep_PreparePartNested mInstance;

        public static string ID
        {
            get
            {
                return "preparePartNested";
            }
        }
        public override string StepID
        {
            get
            {
                return ID;
            }
        }

        public static WizardStep_PreparePartNested Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_PreparePartNested();
                }
                return mInstance;
            }
        }

        WizardStep_PreparePartNested()
        {
        }

        #endregion


        public override bool CanBeExecuted
        {
            get
            {
                // Checked in this order: a running calculation or a running machine connection
                // blocks the step. Feature data on the prepare-collection view allows it. A
                // missing command context blocks it. Otherwise at least one free NestedPart must
                // be selected. Example: no calculation, no feature data and two free parts
                // selected gives true.
                bridaLia.AppLogic.CalculationHandler calcHandler = bridaLia.AppLogic.CalculationHandler.Instance;
                // It's not possible to begin this step when it
                // is currently calculating
                if (calcHandler != null)
                {
                    if (calcHandler.IsCalculating())
                        return false;

                    if (calcHandler.MachineConnect != null && calcHandler.MachineConnect.IsRunning)
                        return false;
                }

                // If we were called from a feature mode it is possible in this special case
                // to have "PrepareCollectionSceneView" with valid featureDataObjects even it is not the current scene view.
                bridaLia.AppLogic.PrepareNestedSceneView prepareNestedSceneView = bridaLia.AppLogic.ModelViewHandler.Instance?.PrepareCollectionSceneView;
                if (prepareNestedSceneView != null && prepareNestedSceneView.FeatureDataObjects != null)
                {
                    return true;
                }

                // Not allowed to start the prepare nested mode when there is no part or no part is selected.
                fmInterfaceBase.Commands.CommandContext commandContext = Globals.GetInstance().GetCommandContext();
                if (commandContext == null)
                    return false;

                return commandContext.IsAtLeastOneFreeObjectSelected<Sylenix.Dental.NestedPart>();
            }
        }

        public override bool StepEndOnPrevious
        {
            get { return false; }
        }

        /// <summary>
        /// Order matters. BeginComparable reads the current scene view's model before
        /// UsePrepareCollectionView changes the view, so the before state is taken from the view
        /// that was active.
        /// </summary>
        public override void StepBegin()
        {
            //The BeginComparable function, must be called before the camera rotation logic,
            //because snapshots must be still active in all views (including your tilt).
            BeginComparable();
            HasEnded = false;
            // FeatureDataObjects may be null here; BeginComparable has then taken the mode part
            // from the current selection.
            bridaLia.AppLogic.ModelViewHandler.Instance.UsePrepareCollectionView(FeatureDataObjects);
        }

        /// <summary>
        /// Besides ending commands once, it marks part messages for refresh and clears
        /// FeatureDataObjects, so the next begin falls back to the selection unless new feature
        /// data is set. EndComparable is not called here.
        /// </summary>
        public override void StepEnd()
        {
            if (HasEnded)
            {
                return;
            }
            HasEnded = true;

            // End all commands
            fmInterfaceBase.Commands.CommandHandler.GetInstance().EndAllCommands();

            bridaLia.Controls.PartMessagesViewModel.InvalidatePartMessagesSuggested();
            FeatureDataObjects = null;
        }

        /// <summary>
        /// A null list is ignored. The view model, if the operation view is a FrameworkElement
        /// whose DataContext implements the interface, gets the parts as fixed parts at once.
        /// Zooming waits for the control's next LayoutUpdated. The handler removes itself first, so
        /// the zoom, the command requery and the info text update run only once.
        /// </summary>
        public void SetParts(List<Sylenix.Dental.NestedPart> nParts)
        {
            if (nParts == null)
                return;

          // PrepareCollectionSceneView is dereferenced without a null check; only the view model
          // of the operation control is tested.
          System.Windows.UIElement element = bridaLia.AppLogic.ModelViewHandler.Instance.PrepareCollectionSceneView.OperationView;
          System.Windows.FrameworkElement control = element as System.Windows.FrameworkElement;
          bridaLia.Controls.IPrepareOperationViewModel viewModel = control?.DataContext as bridaLia.Controls.IPrepareOperationViewModel;
          if (viewModel != null)
          {
            viewModel.SetFixedParts(nParts);
            EventHandler onLayoutUpdated = null;
            onLayoutUpdated = (ds, de) => {
              control.LayoutUpdated -= onLayoutUpdated;
              viewModel.ZoomToParts(bridaLia.AppLogic.ModelViewHandler.Instance?.PrepareCollectionSceneView?.ModelView);

              System.Windows.Input.CommandManager.InvalidateRequerySuggested();
              fmInterfaceBase.Commands.CommandContext.CommandInfoText?.Update();
            };
            control.LayoutUpdated += onLayoutUpdated;
          }
        }

        /// <summary>
        /// Objects the mode was opened with; when set, BeginComparable maps each DomainObject among
        /// them to its nested part. It is cleared by StepEnd.
        /// </summary>
        public List<object> FeatureDataObjects { get; set; }


        /// <summary>
        /// The parts the mode works on, rebuilt by BeginComparable and emptied at the end of
        /// EndComparable. Both methods test these parts against each blank's parts by reference
        /// equality.
        /// </summary>
        private List<Sylenix.Dental.NestedPart> mPartsInMode;
        /// <summary>
        /// One entry per blank model, in blank-index order, with null for blanks holding none of
        /// mPartsInMode. This keeps index i aligned with blank i when EndComparable pairs it with
        /// the after list.
        /// </summary>
        private List<Sylenix.Dental.BlankModelComparable> mComparablesBefore;

        /// <summary>
        /// Collects the mode parts from FeatureDataObjects, through FindPartOf on the current
        /// model, or else from exactly one selected free part. It then replaces the stored
        /// comparables with fresh ones, one per blank, built only from the mode parts that blank
        /// holds.
        /// </summary>
        private void BeginComparable()
        {
            Sylenix.Dental.DomainModel model = bridaLia.AppLogic.ModelViewHandler.Instance?.CurrentSceneView?.ModelView?.Model;

            if (FeatureDataObjects != null)
            {

                if (mPartsInMode == null)
                {
                    mPartsInMode = new List<Sylenix.Dental.NestedPart>();
                }
                else
                {
                    mPartsInMode.Clear();
                }

                foreach (var obj in FeatureDataObjects)
                {
                    if (obj != null)
                    {
                        Sylenix.Dental.DomainObject d = obj as Sylenix.Dental.DomainObject;
                        if (d != null)
                        {
                            Sylenix.Dental.NestedPart p = model?.FindPartOf(d);
                            if (p != null)
                            {
                                mPartsInMode.Add(p);
                            }
                        }
                    }
                }
            }
            else
            {
                fmInterfaceBase.Commands.CommandContext context = Globals.GetInstance()?.GetCommandContext();
                if (context != null)
                {

                    if (mPartsInMode == null)
                    {
                        mPartsInMode = new List<Sylenix.Dental.NestedPart>();
                    }
                    else
                    {
                        mPartsInMode.Clear();
                    }

                    // Only a non-null result is added, so with no matching selection the list
                    // stays empty and every blank gets a null comparable.
                    Sylenix.Dental.NestedPart part = context.ExactlyOneFreeObjectSelected<Sylenix.Dental.NestedPart>();
                    if (part != null)
                    {
                        mPartsInMode.Add(part);
                    }
                }
            }


            if (mComparablesBefore == null)
            {
                mComparablesBefore = new List<Sylenix.Dental.BlankModelComparable>();
            }

            // Comparables left from an earlier begin are disposed before the list is cleared, so
            // none is dropped while still holding its resources.
            foreach (Sylenix.Dental.BlankModelComparable comparable in mComparablesBefore)
            {
                if (comparable != null)
                {
                    comparable.Dispose();
                }
            }

            mComparablesBefore.Clear();

            if (model != null)
            {
                // A null placeholder is added for every blank first and replaced only when the
                // blank holds mode parts. Two passes over the parts count the matches and then
                // fill an array of that size in mode-part order. Example: mode parts [A, C], blank
                // parts [A, B, C]; the count is 2 and the comparable is built from [A, C].
                for (uint i = 0; i < model.CountBlankmodels(); ++i)
                {
                    Sylenix.Dental.BlankModel blankModel = model.GetBlankmodelAt(i);
                    mComparablesBefore.Add(null);
                    if (blankModel != null)
                    {
                        int partsInBlankCount = 0;
                        Sylenix.Dental.NestedPart[] partsInBlankactual = blankModel.GetParts();

                        foreach (Sylenix.Dental.NestedPart p1 in mPartsInMode)
                        {
                            foreach (Sylenix.Dental.NestedPart p2 in partsInBlankactual)
                            {
                                if (p1 == p2)
                                {
                                    partsInBlankCount++;
                                    break;
                                }
                            }
                        }

                        if (partsInBlankCount > 0)
                        {
                            int bufferIndex = 0;
                            Sylenix.Dental.NestedPart[] partsSelectedInBlank = new Sylenix.Dental.NestedPart[partsInBlankCount];
                            foreach (Sylenix.Dental.NestedPart p1 in mPartsInMode)
                            {
                                foreach (Sylenix.Dental.NestedPart p2 in partsInBlankactual)
                                {
                                    if (p1 == p2)
                                    {
                                        partsSelectedInBlank[bufferIndex] = p2;
                                        bufferIndex++;
                                        break;
                                    }
                                }
                            }

                            mComparablesBefore[mComparablesBefore.Count - 1] = Sylenix.Dental.BlankModelComparable.CreateComparableFromBlankModel(blankModel, partsSelectedInBlank);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds after comparables the same way BeginComparable built the before ones. For each
        /// blank index where both exist and TiltChangeRequired reports true, it re-nests that
        /// blank's mode parts. Afterwards it empties the mode parts, disposes both comparable lists
        /// and, if any blank needed a tilt change, zooms the scene out.
        /// </summary>
        public void EndComparable()
        {
            bool hasChosenTiltChanges = false;
            List<Sylenix.Dental.NestedPart> rotStarParts = null;

            // If BeginComparable never ran, the before list is empty, every pair has a null side,
            // and nothing is re-nested.
            if (mComparablesBefore == null)
            {
                mComparablesBefore = new List<Sylenix.Dental.BlankModelComparable>();
            }
            List<Sylenix.Dental.BlankModelComparable> afterComparables = new List<Sylenix.Dental.BlankModelComparable>();

            fmInterfaceBase.Interaction.Graphics.IModelView modelView = bridaLia.AppLogic.ModelViewHandler.Instance?.CurrentSceneView?.ModelView;

            Sylenix.Dental.DomainModel model = modelView?.Model;
            if (model != null)
            {
                for (uint i = 0; i < model.CountBlankmodels(); ++i)
                {
                    Sylenix.Dental.BlankModel blankModel = model.GetBlankmodelAt(i);
                    afterComparables.Add(null);
                    if (blankModel != null)
                    {
                        int partsInBlankCount = 0;
                        Sylenix.Dental.NestedPart[] partsInBlankactual = blankModel.GetParts();
                        foreach (Sylenix.Dental.NestedPart p1 in mPartsInMode)
                        {
                            foreach (Sylenix.Dental.NestedPart p2 in partsInBlankactual)
                            {
                                if (p1 == p2)
                                {
                                    partsInBlankCount++;
                                    break;
                                }
                            }
                        }

                        if (partsInBlankCount > 0)
                        {
                            int bufferIndex = 0;
                            Sylenix.Dental.NestedPart[] partsSelectedInBlank = new Sylenix.Dental.NestedPart[partsInBlankCount];
                            foreach (Sylenix.Dental.NestedPart p1 in mPartsInMode)
                            {
                                foreach (Sylenix.Dental.NestedPart p2 in partsInBlankactual)
                                {
                                    if (p1 == p2)
                                    {
                                        partsSelectedInBlank[bufferIndex] = p2;
                                        bufferIndex++;
                                        break;
                                    }
                                }
                            }

                            afterComparables[afterComparables.Count - 1] = Sylenix.Dental.BlankModelComparable.CreateComparableFromBlankModel(blankModel, partsSelectedInBlank);
                        }
                    }
                }

                // Blanks with an index past the before list, such as ones added since the begin,
                // get a null before value and are skipped.
                for (uint i = 0; i < model.CountBlankmodels(); ++i)
                {
                    // Before and after lists hold one entry per blank, null for blanks without
                    // mode parts, so index i pairs the comparables of blank i.
                    Sylenix.Dental.BlankModelComparable beforeComparable = i < mComparablesBefore.Count ? mComparablesBefore[(int)i] : null;
                    Sylenix.Dental.BlankModelComparable afterComparable = i < afterComparables.Count ? afterComparables[(int)i] : null;
                    if ((beforeComparable != null) && (afterComparable != null))
                    {
                        if (Sylenix.Dental.BlankModelComparable.TiltChangeRequired(beforeComparable, afterComparable))
                        {
                            hasChosenTiltChanges = true;

                            // Zoom out to ful world #tilt
                            Sylenix.Dental.BlankModel blankModel = model.GetBlankmodelAt(i);
                            if (blankModel != null)
                            {
                                if (mPartsInMode != null && mPartsInMode.Count > 0)
                                {
                                    // rotStarParts becomes the same list object as mPartsInMode.
                                    // The Clear further down therefore empties it too, but the
                                    // final zoom only tests that the reference is non-null.
                                    rotStarParts = mPartsInMode;
                                }
                                else
                                {
                                    rotStarParts = new List<Sylenix.Dental.NestedPart>(blankModel.GetParts());
                                }

                                // The process panel is shown over the main window's base control
                                // container while the blank is nested and is disposed when nesting
                                // returns.
                                using (new fmWPFBase.Process.ProcessPanel((Globals.GetInstance()?.GetMainAppWindow() as fmWPFApp.fmAppWindow)?.GetBaseControlContainer() as System.Windows.FrameworkElement))
                                {
                                    fmHyperDent.AppLogic.AutoNester.NestPartsInBlank(blankModel, rotStarParts, Sylenix.Dental.NestingLocation.Enum_RecoverKeepView, true, false);
                                }
                            }
                        }
                    }
                }
            }

            if (mPartsInMode != null)
            {
                mPartsInMode.Clear();
            }

            foreach (Sylenix.Dental.BlankModelComparable comparable in mComparablesBefore)
            {
                if (comparable != null)
                {
                    comparable.Dispose();
                }
            }
            foreach (Sylenix.Dental.BlankModelComparable comparable in afterComparables)
            {
                if (comparable != null)
                {
                    comparable.Dispose();
                }
            }
            mComparablesBefore.Clear();

            // Zooming out happens once after all blanks are handled, and only when at least one
            // blank needed a tilt change. The comparables are already disposed at this point, so
            // returning on a null scene skips only the zoom.
            if (hasChosenTiltChanges && rotStarParts != null)
            {
                Sylenix.Dental.ModelScene3d scene = modelView?.Controller?.Scene;
                if (scene == null)
                    return;

                scene.ZoomOut();
            }
        }
    }

    /// <summary>
    /// Follow-up step of the prepare-nested step. It only supplies its ID and fixed flags, which
    /// equal the base defaults, and keeps the empty base hooks.
    /// </summary>
    public sealed class WizardStep_PreparePartNested_OK : WizardStep
    {
        #region Singleton

        private static WizardStep_PreparePartNested_OK mInstance;

        public static string ID
        {
            get
            {
                return "preparePartNestedOK";
            }
        }
        public override string StepID
        {
            get
            {
                return ID;
            }
        }

        public override bool ShowOperations
        {
            get
            {
                return true;
            }
        }

        public static WizardStep_PreparePartNested_OK Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new WizardStep_PreparePartNested_OK();
                }
                return mInstance;
            }
        }

        WizardStep_PreparePartNested_OK()
        {
        }

        #endregion

        public override bool CanBeExecuted
        {
            get
            {
                // It's always possible to begin this step
                return true;
            }
        }

        public override bool StepEndOnPrevious
        {
            get { return false; }
        }
    }
}
