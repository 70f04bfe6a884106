/*
 * Drives a step-by-step wizard through one shared, lazily created instance. Step-ID strings from
 * wizard buttons, drop handlers and other callers go to SetToWizardStep, which dispatches to a
 * SetStep_ method. Most SetStep_ methods end running commands, replace the current step through
 * the WizardStep_Current setter (ending the old step and beginning the new one), refill the shared
 * Prev/Next lists and raise WizardStepChangedEvent. Overlay steps such as LoadBlank or OpenModel
 * begin without replacing the current step and update only WizardStep_CurrentInclusive. A cached
 * step records where OK, Cancel or closing an operation returns to. Dropped project and part files
 * are loaded here, and the constructor, OnInitializeModelViews, OnMainWindowLoad and Destroy
 * attach and detach the event handlers that feed all of this.
 */
using fmHyperDentExpress.Controls;
using bridaLia;
using bridaLia.AppLogic;
using fmInterfaceBase.AppLogic;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Graphics;
using fmUtilities;
using fmWPFApp.Commands;
using Sylenix.Dental;
using fmWPFBase.Image;
using fmWPFBase.Process;
using fmWPFBase.Utilities;
using fmWPFBase.Window;
using Sylenix.Utils;
using InfoBox;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Windows.Controls;
using bridaLia.Operation;
using System.Windows.Controls.Primitives;
using fmWPFApp;

namespace fmHyperDentExpress.Companion
{
    // Both programs run the wizard: the globals and the main window are those of the running program.
    using Globals = bridaLia.Globals;

    /// <summary>
    /// Construction happens only through Instance, since the constructor is private; the instance
    /// lives until Destroy removes its handlers from the static button events it subscribes to.
    /// </summary>
    public sealed class WizardStepManager : fmWPFBase.Interfaces.IDestroyable
    {
        /// <summary>
        /// Subscribers hand back the parts a step should work on. With more than one subscriber, a
        /// multicast delegate returns the last handler's result and out value. OnDropFileObject
        /// attaches its own handler only while it loads dropped parts.
        /// </summary>
        public delegate bool GetFocusedPartsInStepHandler(bool onlyValidParts, out List<NestedPart> parts);
        public event GetFocusedPartsInStepHandler? GetFocusedPartsInStep;
        /// <summary>
        /// Receives the manager's own WizardSteps_Prev and WizardSteps_Next lists, not copies, so a
        /// subscriber that keeps them sees them cleared and refilled on the next change. Overlay
        /// steps raise it with null for both lists.
        /// </summary>
        public delegate void WizardStepChangedHandler(WizardStep currentStep, List<WizardStep> prevSteps, List<WizardStep> nextSteps);
        public event WizardStepChangedHandler? WizardStepChangedEvent;

        /// <summary>
        /// Written only by the WizardStep_Current setter, which moves the outgoing step here; read
        /// by IsPreviousNestingContext.
        /// </summary>
        private WizardStep? mWizardStep_Previous;
        private WizardStep? mWizardStep_Current;
        /// <summary>
        /// Public lists that are mutated in place: every main-step change clears both and adds that
        /// step's neighbours before the change event is raised.
        /// </summary>
        public List<WizardStep> WizardSteps_Prev = new List<WizardStep>();
        public List<WizardStep> WizardSteps_Next = new List<WizardStep>();

        /// <summary>
        /// Compares StepID values rather than instances. It is true only when the step replaced by
        /// the last assignment to WizardStep_Current was CheckUp or Calculate, and false before any
        /// step has been replaced.
        /// </summary>
        public bool IsPreviousNestingContext
        {
            get
            {
                if (mWizardStep_Previous == null)
                    return false;

                if (mWizardStep_Previous.StepID == WizardStep_CheckUp.ID
                    || mWizardStep_Previous.StepID == WizardStep_Calculate.ID)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// The setter ends the outgoing step unless it already reports HasEnded, shifts it into the
        /// previous slot, resets WizardStep_CurrentInclusive, and then begins the new step.
        /// Assigning the same instance again ends and re-begins it and makes the previous step
        /// equal the current one. Assigning null ends the current step and begins nothing.
        /// </summary>
        public WizardStep? WizardStep_Current 
        {
            get { return mWizardStep_Current; }
            set 
            { 
                if ((mWizardStep_Current != null) && (!mWizardStep_Current.HasEnded))
                    mWizardStep_Current.StepEnd();

                mWizardStep_Previous = mWizardStep_Current;
                mWizardStep_Current = value;
                WizardStep_CurrentInclusive = value;

                if (mWizardStep_Current != null)
                    mWizardStep_Current.StepBegin();
            }
        }

        /// <summary>
        /// Follows overlay steps as well: overlay SetStep_ methods set it to the overlay step
        /// without touching WizardStep_Current, and the next main-step assignment resets it.
        /// </summary>
        public WizardStep? WizardStep_CurrentInclusive { get; private set; }

        private Sylenix.Dental.DomainModel? mModel;
        private Sylenix.Dental.DomainModel? mTrayModel;
        /// <summary>
        /// Created on first read of Instance, with no locking around the null check.
        /// </summary>
        private static WizardStepManager? mInstance;

        public static WizardStepManager Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new WizardStepManager();

                return mInstance;
            }
        }

        /// <summary>
        /// The button events are static, so every WizardStepButton and WizardStepCommandButton
        /// reports to this one instance.
        /// </summary>
        private WizardStepManager() 
        {
            IntializeSteps();

            fmWPFApp.Controls.WizardStepButton.WizardStepRequestEvent += OnWizardStepRequest;
            fmWPFApp.Controls.WizardStepButton.WizardStepCanExeEvent += OnWizardStepCanExe;

            fmWPFApp.Controls.WizardStepCommandButton.WizardStepRequestEvent += OnWizardStepRequest;
            fmWPFApp.Controls.WizardStepCommandButton.WizardStepCanExeEvent += OnWizardStepCanExe;

            // If no CommandHandler exists yet when the instance is built, the context check is
            // never attached.
            var cmdHandler = CommandHandler.GetInstance();
            if (cmdHandler != null)
            {
                cmdHandler.CommandCanExeInContextEvent += OnCommandCanExeInContext;
            }
        }

        private void IntializeSteps()
        {
        }

        /// <summary>
        /// This is the central dispatcher. The key is compared against each step's ID string, and
        /// the optional parameters are read only by the LoadParts, PreparePartNested and
        /// SetOperation branches. A null or empty key returns at once. An unknown key changes
        /// nothing but still reaches the requery at the end.
        /// </summary>
        public void SetToWizardStep(String modeKey, params object[] paramObjs)
        {
            if (String.IsNullOrEmpty(modeKey))
                return;

            if (modeKey == WizardStep_LoadParts.ID)
            {
                // Every parameter that is a List<string> overwrites the previous one, so the last
                // list wins. For example, parameters ("a", listA, listB) queue the files of listB.
                // Other parameter types are ignored.
                List<string>? partFilePaths = null;
                if (paramObjs != null)
                {
                    foreach (object obj in paramObjs)
                    {
                        List<string>? parts = obj as List<String>;
                        if (parts != null)
                            partFilePaths = parts;
                    }
                }

                SetStep_LoadParts(partFilePaths);
            }
            else if (modeKey == WizardStep_LoadParts_OK.ID)
            {
                // Confirming the load step leads straight to CheckUp.
                SetStep_CheckUp();
            }
            else if (modeKey == WizardStep_LoadBlank.ID)
            {
                SetStep_LoadBlank();
            }
            else if (modeKey == WizardStep_ChangeBlank.ID)
            {
                SetStep_ChangeBlank();
            }
            else if (modeKey == WizardStep_LoadPartsIntoBlank.ID)
            {
                SetStep_LoadPartsIntoBlank();
            }
            else if (modeKey == WizardStep_OpenBlank.ID)
            {
                SetStep_OpenBlank();
            }
            else if (modeKey == WizardStep_Prepare.ID)
            {
                SetStep_Prepare();
            }
            else if (modeKey == WizardStep_PreparePartNested.ID)
            {
                // The step is cached before switching so that a later OK can return to it.
                // SetStep_PrepareCollection may still decline to switch, but the cache has already
                // been overwritten by then.
                CacheCurrentStep();
                // Only the first parameter is looked at. If it is missing or is not a
                // List<object>, null is passed, which makes SetStep_PrepareCollection require a
                // selected free part instead.
                object? paramObj = (paramObjs != null && paramObjs.Length > 0 ? paramObjs[0] : null);
                List<Object>? paramObjList = (paramObj != null ? (paramObj as List<object>) : null);
                SetStep_PrepareCollection(paramObjList);
            }
            else if (modeKey == WizardStep_PreparePartNested_OK.ID)
            {
                // Reuses the OK branch below, which with a non-queue current step restores the
                // cached step.
                SetToWizardStep(WizardStep_OK.ID);
            }
            else if (modeKey == WizardStep_PrepareInqueue.ID)
            {
                SetStep_PreparePart();
            }
            else if (modeKey == WizardStep_PreparePartInqueue_OK.ID)
            {
                // When the queued parts are meant to go into a blank, the flow switches to
                // LoadParts and attaches the load-part operation control to the focused parts. It
                // then begins the overlay step named by NextStepID, clears the flag and detaches.
                // The control is therefore attached only while that overlay step begins. A
                // NextStepID other than LoadBlank or LoadPartsIntoBlank begins no overlay.
                if (WizardStep_PreparePartInqueue_OK.Instance!.PartsLoadIntoBlank)
                {
                    SetStep_LoadParts();

                    bridaLia.Controls.ILoadPartOperationControl? loadPartOperationControl = ModelViewHandler.Instance?.LoadPartSceneView?.OperationView as bridaLia.Controls.ILoadPartOperationControl;
                    loadPartOperationControl?.AttachToFocusedParts();

                    if (WizardStep_PreparePartInqueue_OK.Instance.NextStepID == WizardStep_LoadBlank.ID)
                    {
                        SetStep_LoadBlank();
                    }
                    else if (WizardStep_PreparePartInqueue_OK.Instance.NextStepID == WizardStep_LoadPartsIntoBlank.ID)
                    {
                        SetStep_LoadPartsIntoBlank();
                    }

                    // Clearing the flag here means the next confirmation does not send parts into
                    // a blank again unless the flag is set anew.
                    WizardStep_PreparePartInqueue_OK.Instance.SetPartsLoadIntoBlank(false);

                    loadPartOperationControl?.DetachFromFocusedParts();
                }
                else
                {
                    SetStep_LoadParts();
                }
            }
            else if (modeKey == WizardStep_OpenModel.ID)
            {
                SetStep_OpenModel();
            }
            else if (modeKey == WizardStep_CheckUp.ID)
            {
                SetStep_CheckUp();
            }
            else if (modeKey == WizardStep_CheckUp_CalculateToolpaths.ID)
            {
                SetStep_RunCalculation();
            }
            else if (modeKey == WizardStep_CheckUp_SendToBatch.ID)
            {
                SetStep_SendToBatch();
            }
            else if (modeKey == WizardStep_CheckUp_CalculateSlicing.ID)
            {
                SetStep_RunSlicing();
            }
            else if (modeKey == WizardStep_Calculate.ID)
            {
                SetStep_Calculate();
            }
            else if (modeKey == WizardStep_ConsistencyCheck.ID)
            {
                SetStep_ConsistencyCheck();
            }
            else if (modeKey == WizardStep_Slicing.ID)
            {
                SetStep_Slicing();
            }
            else if (modeKey == WizardStep_EnvMachineFixture.ID)
            {
                // Cached so that OK or closing the environment step can return to the step the
                // user came from.
                CacheCurrentStep();
                SetStep_EnvMachineFixture();
            }
            else if (modeKey == WizardStep_EnvProcess.ID)
            {
                // Same caching as for the machine and fixture environment step.
                CacheCurrentStep();
                SetStep_EnvProcess();
            }
            else if (modeKey == WizardStep_OK.ID)
            {
                // OK from the queue preparation step repeats the PreparePartInqueue_OK handling.
                // From any other step it returns to the cached step, which may leave the current
                // step unchanged (see RestoreCachedStep).
                if (WizardStep_Current != null && WizardStep_Current is WizardStep_PrepareInqueue)
                {
                    if (WizardStep_PreparePartInqueue_OK.Instance!.PartsLoadIntoBlank)
                    {
                        SetStep_LoadParts();

                        bridaLia.Controls.ILoadPartOperationControl? loadPartOperationControl = ModelViewHandler.Instance?.LoadPartSceneView?.OperationView as bridaLia.Controls.ILoadPartOperationControl;
                        loadPartOperationControl?.AttachToFocusedParts();

                        if (WizardStep_PreparePartInqueue_OK.Instance.NextStepID == WizardStep_LoadBlank.ID)
                        {
                            SetStep_LoadBlank();
                        }
                        else if (WizardStep_PreparePartInqueue_OK.Instance.NextStepID == WizardStep_LoadPartsIntoBlank.ID)
                        {
                            SetStep_LoadPartsIntoBlank();
                        }

                        WizardStep_PreparePartInqueue_OK.Instance.SetPartsLoadIntoBlank(false);

                        loadPartOperationControl?.DetachFromFocusedParts();
                    }
                    else
                    {
                        SetStep_LoadParts();
                    }
                }
                else
                {
                    RestoreCachedStep();
                }
            }
            else if (modeKey == WizardStep_Cancel.ID)
            {
                // Cancel acts only while the queue preparation step is current; from any other
                // step this branch does nothing.
                if (WizardStep_Current != null && WizardStep_Current is WizardStep_PrepareInqueue)
                {
                    var cmdHandler = CommandHandler.GetInstance();
                    cmdHandler?.EndAllCommands();

                    // The cancelled parts go into no blank (as the prepare panel's own cancel does).
                    WizardStep_PreparePartInqueue_OK.Instance!.SetPartsLoadIntoBlank(false);

                    // deselect all nestings in prepare operation
                    ExtendedWindow? extendedWindow = Globals.GetInstance().GetMainAppWindow() as bridaLiaWindow;
                    if (extendedWindow != null)
                    {
                        // Searches the main window's visual tree for the prepare panel so that its
                        // mode can be reset and no nesting stays selected.
                        PrepareInqueueOperationControl? prepOperationControl = VisualUtil.FindChild<PrepareInqueueOperationControl>(extendedWindow);
                        prepOperationControl?.SetNoMode();
                    }

                    // clear collection
                    var prepareInqueueSceneView = ModelViewHandler.Instance?.PreparePartSceneView;
                    var blankModel = prepareInqueueSceneView?.Model;
                    NestedPart?[]? nestings = blankModel?.GetParts();
                    // The selection is cleared before the parts are disposed, so it no longer
                    // holds them when they go.
                    if (prepareInqueueSceneView != null) prepareInqueueSceneView.ObjectSelection?.Clear();
                    if (nestings != null)
                    {
                        foreach (NestedPart? nesting in nestings)
                        {
                            if (nesting != null)
                            {
                                // Each part is unlinked from the blank model first, then marked
                                // deleted, then disposed, so the model never lists a disposed
                                // part.
                                blankModel!.UnlinkNestedPart(nesting);
                                nesting.SetDeleted();
                                nesting.Dispose();
                            }
                        }
                    }

                    // finish view
                    if (!WizardStep_Current.ContentWasLoaded)
                    {
                        // If the step's content never finished loading, the view waits for
                        // rendering and the deactivation mask is shown, with the current step left
                        // as is. Otherwise the wizard returns to CheckUp.
                        WindowUtil.WaitForRendering();
                        if (extendedWindow != null)
                            extendedWindow.ShowDeactivationMask(true);
                    }
                    else
                    {
                        SetStep_CheckUp();
                    }
                }
            }
            else if (modeKey == WizardStep_SetOperation.ID)
            {
                // The parameters are scanned in order. The first FrameworkElement is kept. The
                // first non-empty string, or the text of the first LocString, becomes the label.
                // The next non-empty string after that becomes the icon name. For example,
                // (element, "Drill", "drill") gives label "Drill" and icon "drill". A string that
                // sets the label in one pass cannot also set the icon, because of the else-if.
                FrameworkElement? frameworkElement = null;
                string label = string.Empty;
                string iconName = string.Empty;
                if (paramObjs != null)
                {
                    foreach (object? paramObj in paramObjs)
                    {
                        if (paramObj != null)
                        {
                            FrameworkElement? frameworkElement1 = paramObj as FrameworkElement;
                            if (frameworkElement1 != null && frameworkElement == null)
                                frameworkElement = frameworkElement1;

                            if (String.IsNullOrEmpty(label))
                            {
                                string? label1 = paramObj as string;
                                if (!String.IsNullOrEmpty(label1))
                                    label = label1;

                                LocString? locLabel = paramObj as LocString;
                                if (locLabel != null)
                                    label = locLabel.GetString();
                            }
                            else if (String.IsNullOrEmpty(iconName))
                            {
                                string? icon = paramObj as string;
                                if (!String.IsNullOrEmpty(icon))
                                    iconName = icon;
                            }
                        }
                    }
                }

                // Without a FrameworkElement, SetStep_SetOperation returns at once and the step
                // does not change.
                SetStep_SetOperation(frameworkElement, label, iconName);
            }
            else if (modeKey == WizardStep_SetOperation_OK.ID)
            {
                SetStep_CheckUp();
            }

            // Makes WPF re-run CanExecute on commands, so buttons reflect the step that was
            // entered.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// An operation step is never cached, so after one operation opens another, the step to
        /// return to is still the one that was current before the first. Any other current step,
        /// null included, overwrites the cache.
        /// </summary>
        public void CacheCurrentStep()
        {
            if (WizardStep_Current is WizardStep_SetOperation)
                return;

            mCachedWizardStep = WizardStep_Current;
        }

        /// <summary>
        /// Each branch calls a SetStep_ method, which ends running commands itself. The cache is
        /// not cleared afterwards, so restoring twice returns to the same step.
        /// </summary>
        public void RestoreCachedStep()
        {
            if (mCachedWizardStep == null)
                return;

            // Only Prepare, the two part preparations, LoadParts, CheckUp and Calculate can be
            // restored, and a cached LoadParts restores to CheckUp. Any other cached step leaves
            // the current step unchanged.
            if (mCachedWizardStep == WizardStep_Prepare.Instance)
            {
                SetStep_Prepare();
                return;
            }
            else if (mCachedWizardStep == WizardStep_PreparePartNested.Instance)
            {
                SetStep_PrepareCollection(null);
                return;
            }
            else if (mCachedWizardStep == WizardStep_PrepareInqueue.Instance)
            {
                // The parts are still in the prepare view's collection; its new panel gets them again.
                WizardStepEnded();
                // Mirrors SetStep_PreparePart's list setup, with OK and Cancel as next steps, but
                // skips the focused-parts query and SetParts, because the parts are still held by
                // the prepare view.
                WizardSteps_Prev.Clear();
                WizardSteps_Next.Clear();
                WizardSteps_Next.Add(WizardStep_OK.Instance!);
                WizardSteps_Next.Add(WizardStep_Cancel.Instance!);
                WizardStep_Current = WizardStep_PrepareInqueue.Instance;
                WizardStep_PrepareInqueue.Instance.HandPartsToPanel();
                WizardStepChangedEvent?.Invoke(WizardStep_Current, WizardSteps_Prev, WizardSteps_Next);
                return;
            }
            else if (mCachedWizardStep == WizardStep_LoadParts.Instance)
            {
                SetStep_CheckUp();
                return;
            }
            else if (mCachedWizardStep == WizardStep_CheckUp.Instance)
            {
                SetStep_CheckUp();
                return;
            }
            else if (mCachedWizardStep == WizardStep_Calculate.Instance)
            {
                SetStep_Calculate();
                return;
            }
        }

        /// <summary>
        /// Wizard buttons pass only the mode key. LoadParts therefore queues no files,
        /// PreparePartNested falls back to the selection check, and SetOperation gets no element
        /// and does nothing.
        /// </summary>
        private void OnWizardStepRequest(ProgressItem? progressItem)
        {
            if (progressItem == null) return;

            SetToWizardStep(progressItem.ModeKey);
        }

        /// <summary>
        /// The progress item is ignored. Steps are blocked while a calculation runs or while the
        /// machine connection is running. Without a CalculationHandler, every step is allowed.
        /// </summary>
        private bool OnWizardStepCanExe(ProgressItem? progressItem)
        {
            CalculationHandler? calculationHandler = CalculationHandler.Instance;
            if (calculationHandler != null)
            {
                if (calculationHandler.IsCalculating())
                {
                    return false;
                }
                if (calculationHandler.MachineConnect != null && calculationHandler.MachineConnect.IsRunning)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Enters the first step before hooking selection on the CheckUp scene's controller, so
        /// selections made during start-up do not switch steps.
        /// </summary>
        public void OnMainWindowLoad(Window wnd)
        {
            StartWorkflow();

            IController? controller = ModelViewHandler.Instance?.CheckUpSceneView?.ModelView?.Controller;
            if (controller != null)
            {
                controller.ObjectSelected += OnObjectSelected;
            }
        }

        /// <summary>
        /// Each Invoke of an empty delegate at ApplicationIdle priority blocks until the dispatcher
        /// has worked through all higher-priority items. Repeating it until no macro is pending
        /// lets queued macro work run before rendering is awaited. The loop ends only when
        /// IsMacroPending turns false.
        /// </summary>
        public void OnMainWindowReady(Window wnd)
        {
            MacroHandler? macroHandler = MacroHandler.GetInstance();
            if (macroHandler != null)
            {
                while (macroHandler.IsMacroPending)
                {
                    Application.Current.Dispatcher.Invoke(delegate { }, DispatcherPriority.ApplicationIdle);
                }
            }

            WindowUtil.WaitForRendering();
        }

        /// <summary>
        /// When raised from a thread other than the UI thread, it re-enters itself through the
        /// application dispatcher and waits for that call to finish.
        /// </summary>
        private void OnObjectAdded(Object parent, Object sender)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    OnObjectAdded(parent, sender);
                });

                return;
            }
        }

        /// <summary>Opens a project file as a dropped one is opened: a modified project is offered for saving first.</summary>
        public bool OpenProjectFile(string file) => OnDropFileProject(this, new List<string> { file }, out _);

        /// <summary>
        /// Only the first file counts. The method returns false for anything that is not a project
        /// file, for a calculation or machine run in progress, and for a declined save prompt.
        /// isProjectExtension tells the caller whether the file was a project type even when
        /// loading was refused. In threaded mode, true means loading has started rather than
        /// finished.
        /// </summary>
        private bool OnDropFileProject(Object sender, List<string> files, out bool isProjectExtension)
        {
            isProjectExtension = false;

            if (files == null || files.Count == 0)
            {
                isProjectExtension = false;
                return false;
            }

            string filePath = files[0];

            if (String.IsNullOrEmpty(filePath))
            {
                return false;
            }

            String realPath = String.Empty;
            // When the path is a shortcut that resolves, the target replaces it; a shortcut
            // resolving to an empty path is rejected.
            if (FileSystemUtil.ResolveShortcutFile(filePath, ref realPath))
            {
                filePath = realPath;
                if (String.IsNullOrEmpty(filePath))
                {
                    return false;
                }
            }

            string extension = Path.GetExtension(filePath);
            // Path.GetExtension includes the dot, for example ".hdmultiproj", and that form is
            // what the project-extension check and the multi-project test below receive.
            if (Globals.GetInstance().IsValidProjectExtension(extension))
            {
                isProjectExtension = true;
            }
            else
            {
                return false;
            }

            // if there is a calculation, do not execute any project loading
            CalculationHandler? calcHandler = CalculationHandler.Instance;
            if (calcHandler != null)
            {
                if (calcHandler.IsCalculating())
                {
                    return false;
                }
                if (calcHandler.MachineConnect != null && calcHandler.MachineConnect.IsRunning)
                {
                    return false;
                }
            }

            CommandContext? cc = Globals.GetInstance()?.GetCommandContext();
            DomainModel? model = cc?.Model;
            // With at least one blank, the prompt offers Yes, No and Cancel. Yes saves, and a
            // failed save aborts the load; No loads without saving; Cancel or closing the box
            // aborts. Without blanks, the prompt offers only Yes or No, and only Yes continues.
            if (model != null && model.IsModified)
            {
                int blankCount = cc!.GetAllBlanks().Count;
                if (blankCount > 0)
                {
                    InformationBoxResult savePromptResult =
                        CustomMessageBox.ShowMessageBox(fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Form_HyperDent_Project_NotSaved", "Current project has been modified. Save changes?"),
                        Sylenix.Dental.AppGlobals.Instance().AppName(),
                        InformationBoxButtons.YesNoCancel,
                        InformationBoxIcon.Question,
                        new InformationBoxDecisionStyle[]
                        {
                            new InformationBoxDecisionStyle { Decision = InformationBoxResult.Yes, IsAction = true },
                            new InformationBoxDecisionStyle { Decision = InformationBoxResult.No, IsAction = false },
                            new InformationBoxDecisionStyle { Decision = InformationBoxResult.Cancel, IsAction = false }
                        });
                    if (savePromptResult == InformationBoxResult.Yes)
                    {
                        bridaLiaWindow? hyperDentWindow = Globals.GetInstance().GetMainAppWindow() as bridaLiaWindow;
                        if (hyperDentWindow != null)
                        {
                            if (!hyperDentWindow.DoSaveModel())
                            {
                                return false;
                            }
                        }
                    }
                    else if (savePromptResult != InformationBoxResult.No)
                    {
                        return false;
                    }
                }
                else
                {
                    InformationBoxResult savePromptResult =
                        CustomMessageBox.ShowMessageBox(fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Form_HyperDent_Project_NotSavedCont", "Current project has been modified. Continue?"),
                        Sylenix.Dental.AppGlobals.Instance().AppName(),
                        InformationBoxButtons.YesNo,
                        InformationBoxIcon.Question,
                        new InformationBoxDecisionStyle[]
                        {
                            new InformationBoxDecisionStyle { Decision = InformationBoxResult.Yes, IsAction = true },
                            new InformationBoxDecisionStyle { Decision = InformationBoxResult.No, IsAction = false }
                        });
                    if (savePromptResult != InformationBoxResult.Yes)
                    {
                        return false;
                    }
                }
            }

            // If the main window is not the expected window type, nothing is loaded and false is
            // returned.
            bridaLiaWindow? mainWnd = Globals.GetInstance().GetMainAppWindow() as bridaLiaWindow;
            if (mainWnd != null)
            {
                bool success = false;

                // Multi-project files take their own path, which handles both threaded and
                // single-threaded loading.
                if (extension == ".hdmultiproj")
                {
                    return LoadMultiProject(mainWnd, filePath);
                }
                else
                {
                    // In threaded mode, the window loads the project and later calls
                    // finishProjectLoadingThread with itself as the argument. Otherwise the load
                    // runs under a progress panel, and a successful load is followed by a ZoomAll
                    // command so the whole model is in view.
                    if (Multithreaded)
                    {
                        // delegate loading single project to self-threaded function in main window instance
                        return mainWnd.StartSingleProjectLoading(filePath, new threadFinishedCallback(finishProjectLoadingThread), mainWnd);
                    }
                    else
                    {
                        // needs a process.. because loading takes time
                        using (new ProcessPanel((Globals.GetInstance()?.GetMainAppWindow() as fmAppWindow)?.GetBaseControlContainer() as FrameworkElement))
                        {
                            success = mainWnd.OpenModelWithoutZoomOut(filePath);
                        }

                        if (success)
                        {
                            CommandHandler? commandHandler = CommandHandler.GetInstance();
                            if (commandHandler != null)
                            {
                                commandHandler.CommandExe(new ZoomAll());
                            }
                        }

                        return success;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The first slot is opened as the project, and every further slot is loaded as a blank at
        /// its stored position. For three slots: OpenModel(s0), LoadBlank(s1, pos1), LoadBlank(s2,
        /// pos2). Loading stops with false at the first failure. True is returned when the file
        /// yields no slot data, and in threaded mode as soon as loading has started.
        /// </summary>
        private bool LoadMultiProject(bridaLiaWindow mainWnd, string filePath)
        {
            MultiDatabase.LoadMultiModel(filePath, out List<SlotDBData>? slotDBData);

            if (slotDBData != null)
            {
                if (Multithreaded)
                {
                    // delegate loading multi project to self-threaded function in main window instance
                    mainWnd.StartMultiProjectLoading(slotDBData,
                        new threadFinishedCallback(finishProjectLoadingThread), mainWnd);
                }
                else
                {
                    // needs a process.. because loading takes time (in threaded mode, a similar construct is used)
                    using (new ProcessPanel(mainWnd?.GetBaseControlContainer() as FrameworkElement))
                    {
                        bool firstElem = true;

                        foreach (SlotDBData slotData in slotDBData)
                        {
                            if (firstElem)
                            {
                                firstElem = false;

                                var success_projectLoad = mainWnd!.OpenModel(slotData.Path);
                                if (!success_projectLoad)
                                    return false;
                            }
                            else
                            {
                                var success_blankLoad = mainWnd!.LoadBlank(slotData.Path, slotData.Pos);
                                if (!success_blankLoad)
                                    return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Read from the application properties on every access. The unboxing cast requires the
        /// stored "multithreaded" value to be a boxed bool.
        /// </summary>
        bool Multithreaded
        {
            get
            {
                var appProperties = Sylenix.Dental.AppGlobals.Instance();
                return appProperties != null && (bool)appProperties.GetValue("multithreaded");
            }
        }

        /// <summary>
        /// arg is the object passed when loading was started (the main window); result and
        /// finishedOk come from the loading thread.
        /// </summary>
        public delegate void threadFinishedCallback(object arg, object result, bool finishedOk);

        /// <summary>
        /// Forwards the loader's result to the window passed as arg when loading started.
        /// </summary>
        private static void finishProjectLoadingThread(object arg, object result, bool finishedOk) 
        { 
            (arg as bridaLiaWindow).OnProjectLoadingFinished(result, finishedOk); 
        }

        /// <summary>
        /// Dropped parts are refused during any of the three prepare steps. With "multistock"
        /// enabled, every dropped file is used; otherwise only the first. Shortcuts are resolved,
        /// already-nested parts are confirmed with the user, the wizard moves to CheckUp, the parts
        /// are loaded into the tray, and a blank is chosen for them.
        /// </summary>
        private bool OnDropFileObject(Object sender, List<string> files)
        {
            if (WizardStep_Current == WizardStep_Prepare.Instance ||
                WizardStep_Current == WizardStep_PrepareInqueue.Instance ||
                WizardStep_Current == WizardStep_PreparePartNested.Instance)
            {
                return false;
            }

            if (files == null || files.Count == 0)
                return false;                        

            bool loadMulti = Sylenix.Dental.hyperDENT.cl("multistock");

            List<string?> filepaths;
            if (loadMulti)
            {
                filepaths = new List<string?>(files.Count);
                // Only the true branch reads realPath, and ResolveShortcutFile writes it whenever
                // it returns true, so sharing one variable across iterations does not carry a
                // stale target forward.
                String realPath = string.Empty;
                foreach (string file in files)
                {
                    if (FileSystemUtil.ResolveShortcutFile(file, ref realPath))
                    {
                        filepaths.Add(realPath);
                    }
                    else
                    {
                        filepaths.Add(file);
                    }
                }
            }
            else
            {
                filepaths = new List<string?>(1);
                String realPath = string.Empty;
                string file = files[0];
                if (FileSystemUtil.ResolveShortcutFile(file, ref realPath))
                {
                    filepaths.Add(realPath);
                }
                else
                {
                    filepaths.Add(file);
                }
            }

            // For each part that has been nested before, the blanks holding it are listed in one
            // warning, for example "File is already nested / machined in blank(s):\n    - A\n    -
            // B\n". Cancel aborts the whole drop before anything is loaded. If no blank names come
            // back, no warning is shown and the part is accepted.
            var pst_Manager = new PartStatusManager();
            if (pst_Manager.PartTrackingEnabled)
            {
                foreach (string path in filepaths.WhereNotNull())
                {
                    PartFileStatus partStatus = pst_Manager.GetPartFileStatus(path);
                    if (partStatus != PartFileStatus.HASNEVERBEENNESTED)
                    {
                        String message = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Form_Dialog_DropPart_Nested", "File is already nested / machined in blank(s)");
                        message = message + ":\n";
                        string[]? nestlist = pst_Manager.GetPartNestingBlankNames(path);
                        if (nestlist != null)
                        {
                            foreach (string nestname in nestlist)
                            {
                                message = message + "    - " + nestname + "\n";
                            }
                            var result = CustomMessageBox.ShowMessageBox(message, fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Msg_Title_Warning", "Warning"), InformationBoxButtons.OKCancel, InformationBoxIcon.Warning,
                                new InformationBoxDecisionStyle[]
                                {
                                    new InformationBoxDecisionStyle { Decision = InformationBoxResult.OK, IsAction = true },
                                    new InformationBoxDecisionStyle { Decision = InformationBoxResult.Cancel, IsAction = false }
                                });

                            if (result != InformationBoxResult.OK)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            
            // check point
            SetToWizardStep(WizardStep_CheckUp.ID);


            // The switch to CheckUp just above has already happened, so it stays in effect even if
            // nothing loads below.
            try
            {
                // While parts load, steps and callers of GetFocusedParts receive the tray's parts
                // through this handler. The finally block removes it on every exit, including
                // early returns and exceptions.
                GetFocusedPartsInStep += OnGetFocusedPartsInStep;

                bool allPartsValid = true;

                var trayView = ModelViewHandler.Instance?.TraySceneView;
                // The tray is emptied first, so it holds only the parts of this drop.
                if (trayView != null)
                    trayView.ClearParts();

                List<NestedPart> nestings = new List<NestedPart>(filepaths.Count);
                foreach (string filepath in filepaths)
                {
                    if (!string.IsNullOrEmpty(filepath))
                    {
                        // Empty paths and files that fail to load are skipped. A single part
                        // carrying an error message marks the whole drop as not valid.
                        NestedPart? nestedPart = trayView?.ModelView?.LoadObject(filepath, null);
                        if (nestedPart != null)
                        {
                            nestings.Add(nestedPart);
                            if (nestedPart.Part.HasErrorMessage())
                                allPartsValid = false;
                        }
                    }
                }

                // If no part loaded, false is returned; the finally block still detaches the
                // handler.
                if (nestings.Count == 0)
                    return false;

                String errorText = String.Empty;
                // The part-count limit is checked against the current blank first. Then the parts
                // go into the current blank if it can take them. If not, they go to the existing
                // blanks when those can take them and no more blanks may be loaded. Otherwise a
                // new blank is suggested when more are allowed. If none of these apply, or the
                // limit check fails and its message is shown, true is still returned.
                LoadObjectHandler? loadObjHandler = LoadObjectHandler.Instance;
                if (loadObjHandler != null)
                {
                    CheckUpSceneView? checkUpSceneView = ModelViewHandler.Instance?.CheckUpSceneView;
                    BlankModel? currBlMod = checkUpSceneView?.CommandContext?.GetBlankModelFromContext(true);
                    if (loadObjHandler.CanLoad_CheckForPartCountLimit(currBlMod, nestings.Count, out errorText))
                    {
                        bool hasAutoFeaturedDetected = HasAutoFeatureDetectedParts(nestings);

                        if (loadObjHandler.CanLoadIntoExistingBlank(currBlMod))
                        {
                            loadObjHandler.LoadIntoBlank(currBlMod, nestings.Count, allPartsValid, hasAutoFeaturedDetected);
                        }
                        else if (loadObjHandler.CanLoadIntoExistingBlanks(nestings.Count) && !loadObjHandler.CanLoadMoreBlanks)
                        {
                            loadObjHandler.LoadIntoBlank(currBlMod, nestings.Count, allPartsValid, hasAutoFeaturedDetected);
                        }
                        else if (loadObjHandler.CanLoadMoreBlanks)
                        {
                            loadObjHandler.SuggestBlank(currBlMod, nestings.Count, allPartsValid, hasAutoFeaturedDetected);
                        }
                    }
                    else
                    {
                        CustomMessageBox.ShowMessageBox(errorText, Globals.GetInstance()!.TranslatedAppName,
                            InformationBoxButtons.OK, InformationBoxIcon.Exclamation);             
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception during loading is shown as an error box, and the method falls
                // through to return false.
                CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance()!.TranslatedAppName,
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            finally
            {
                GetFocusedPartsInStep -= OnGetFocusedPartsInStep;
            }

            return false;
        }

        /// <summary>
        /// Returns every part in the tray whatever onlyValidParts says, and always reports success.
        /// A missing tray gives an empty list.
        /// </summary>
        private bool OnGetFocusedPartsInStep(bool onlyValidParts, out List<NestedPart> focusedParts)
        {
            NestedPart[]? parts = ModelViewHandler.Instance?.TraySceneView?.Model?.GetParts();

            focusedParts = (parts != null ? new List<NestedPart>(parts) : new List<NestedPart>(0));
            return true;
        }

        /// <summary>
        /// Stops at the first part whose Part reports automatic feature detection; a part with a
        /// null Part counts as not detected.
        /// </summary>
        private bool HasAutoFeatureDetectedParts(List<NestedPart> parts)
        {
            if (parts == null)
                return false;

            foreach (NestedPart? part in parts.WhereNotNull())
            {
                if (part.Part?.IsAutoFeatureDetected == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Must run after the model views exist and before drops can be handled, since it attaches
        /// the drop handlers to the nesting view's controller. Destroy reads the same models and
        /// controller again to detach them.
        /// </summary>
        public void OnInitializeModelViews()
        {
            if (ModelViewHandler.Instance != null)
            {
                ModelViewHandler.Instance.UseNestingView();
                ModelViewHandler.Instance.UsePrepareView();
                ModelViewHandler.Instance.UseBlankView();
                ModelViewHandler.Instance.UseCheckUpView();
            }

            NestingSceneView? nestSV = ModelViewHandler.Instance?.NestingSceneView;

            mModel = nestSV?.Model;
            if (mModel != null)
               mModel.ObjectAdded += new ObjectAddedHandler(OnObjectAdded);

            IController? controller = nestSV?.ModelView?.Controller;
            if (controller != null)
            {
                controller.DropFileProject += this.OnDropFileProject;
                controller.DropFileObject += this.OnDropFileObject;
            }

            var trayView = ModelViewHandler.Instance?.TraySceneView;
            mTrayModel = trayView?.Model;
            if (mTrayModel != null)
                mTrayModel.ObjectAdded += new ObjectAddedHandler(OnObjectAdded);
        }

        /// <summary>
        /// Commands without an entry or a type are always allowed; otherwise ExeCommandUtil
        /// decides, and its absence allows the command.
        /// </summary>
        private bool OnCommandCanExeInContext(CommandEntry cmdEntry, CommandContext cc)
        {
            if (cmdEntry == null
                || cmdEntry.CmdType == null)
                return true;

            ExeCommandUtil exeCommandUtil = ExeCommandUtil.GetInstance();
            if (exeCommandUtil != null && !exeCommandUtil.CommandCanBeExecuted(cmdEntry.CmdType))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty list, or one holding only nulls, is ignored. Any real selection while LoadParts
        /// or Calculate is current moves the wizard to CheckUp; other steps are left alone.
        /// </summary>
        private void OnObjectSelected(Object sender, List<Object> selObjs)
        {
            if (selObjs == null)
                return;

            bool atleastOneObjIsSelected = false;
            foreach (Object? selObj in selObjs)
            {
                if (selObj != null)
                {
                    atleastOneObjIsSelected = true;
                    break;
                }
            }

            if (atleastOneObjIsSelected)
            {
                if (WizardStep_Current == WizardStep_LoadParts.Instance ||
                    WizardStep_Current == WizardStep_Calculate.Instance)
                {
                    SetStep_CheckUp();
                }
            }
        }

        private void SetStep_LoadParts()
        {
            SetStep_LoadParts(null);
        }
        /// <summary>
        /// LoadParts is a main step with empty Prev and Next lists. The change event is raised
        /// before the nested preparation step's comparison is ended, so subscribers see the new
        /// step first. Files are queued only when the current scene view after the switch is a
        /// load-part view that has an operation control.
        /// </summary>
        private void SetStep_LoadParts(List<String>? partFilePaths)
        {
            WizardStepEnded();

            WizardSteps_Prev.Clear();
            WizardSteps_Next.Clear();

            WizardStep? lastStep = WizardStep_Current;

            WizardStep_Current = WizardStep_LoadParts.Instance;
            WizardStepChangedEvent?.Invoke(WizardStep_Current, WizardSteps_Prev, WizardSteps_Next);

            if (lastStep != null && lastStep == WizardStep_PreparePartNested.Instance)
            {
                WizardStep_PreparePartNested.Instance.EndComparable();
            }

            if (partFilePaths != null && partFilePaths.Count > 0)
            {
                var currentSceneView = ModelViewHandler.Instance.CurrentSceneView;
                LoadPartSceneView? loadPartSceneView = currentSceneView as LoadPartSceneView;
                if (loadPartSceneView != null)
                {
                    bridaLia.Controls.ILoadPartOperationControl? loadPartOperationControl = loadPartSceneView.OperationView as bridaLia.Controls.ILoadPartOperationControl;
                    if (loadPartOperationControl != null)
                    {
                        loadPartOperationControl.PartInqueue?.AddPartsToInqueue(partFilePaths);
                    }
                }
            }
        }

        /// <summary>
        /// Overlay step: commands end and the main step is cached, but WizardStep_Current is not
        /// replaced. If StepBegin ends the step at once (HasEnded), no event is raised and
        /// WizardStep_CurrentInclusive keeps its old value.
        /// </summary>
        private void SetStep_LoadBlank()
        {
            WizardStepEnded();
            CacheCurrentStep();

            if (WizardStep_LoadBlank.Instance != null)
            {
                WizardStep_LoadBlank.Instance.StepBegin();
                if (WizardStep_LoadBlank.Instance.HasEnded)
                    return;
            }

            WizardStepChangedEvent?.Invoke(WizardStep_LoadBlank.Instance, null, null);
            WizardStep_CurrentInclusive = WizardStep_LoadBlank.Instance;
        }

        private void SetStep_ChangeBlank()
        {
            // Like LoadBlank, this caches the main step. It checks no HasEnded flag, so the event
            // is always raised.
            WizardStepEnded();
            CacheCurrentStep();

            if (WizardStep_ChangeBlank.Instance != null)
            {
                WizardStep_ChangeBlank.Instance.StepBegin();
            }

            WizardStepChangedEvent?.Invoke(WizardStep_ChangeBlank.Instance, null, null);
            WizardStep_CurrentInclusive = WizardStep_ChangeBlank.Instance;
        }

        /// <summary>
        /// Unlike LoadBlank, this does not cache the current step. The focused-parts handler is
        /// called before StepBegin, and an immediately ended step raises no event.
        /// </summary>
        private void SetStep_LoadPartsIntoBlank()
        {
            WizardStepEnded();

            if (WizardStep_LoadPartsIntoBlank.Instance != null)
            {
                List<NestedPart>? parts;
                if (GetFocusedPartsInStep != null)
                    GetFocusedPartsInStep(false, out parts);

                WizardStep_LoadPartsIntoBlank.Instance.StepBegin();
                if (WizardStep_LoadPartsIntoBlank.Instance.HasEnded)
                    return;
            }

            WizardStepChangedEvent?.Invoke(WizardStep_LoadPartsIntoBlank.Instance, null, null);
            WizardStep_CurrentInclusive = WizardStep_LoadPartsIntoBlank.Instance;
        }

        /// <summary>
        /// Overlay step without caching and without an immediate-end check, so the event is always
        /// raised after StepBegin.
        /// </summary>
        private void SetStep_OpenBlank()
        {
            WizardStepEnded();

            if (WizardStep_OpenBlank.Instance != null)
            {
                WizardStep_OpenBlank.Instance.StepBegin();
            }

            WizardStepChangedEvent?.Invoke(WizardStep_OpenBlank.Instance, null, null);
            WizardStep_CurrentInclusive = WizardStep_OpenBlank.Instance;
        }

        /// <summary>
        /// The Prev list holds LoadParts as the step to go back to, and Next stays empty.
        /// </summary>
        private void SetStep_Prepare()
        {
            WizardStepEnded();

            WizardSteps_Prev.Clear();
            WizardSteps_Next.Clear();

            WizardStep_Current = WizardStep_Prepare.Instance;

            WizardSteps_Prev.Add(WizardStep_LoadParts.Instance!);

            WizardStepChangedEvent?.Invoke(WizardStep_Current, WizardSteps_Prev, WizardSteps_Next);
        }

        /// <summary>
        /// An attached handler, such as the one OnDropFileObject sets during loading, decides the
        /// result. Without one, all tray parts are returned and the result is true.
        /// </summary>
        public bool GetFocusedParts(bool onlyValidParts, out List<NestedPart> focusedParts)
        {
            if (GetFocusedPartsInStep != null)
                return GetFocusedPartsInStep(onlyValidParts, out focusedParts);

            NestedPart[]? parts = ModelViewHandler.Instance?.TraySceneView?.Model?.GetParts();

            focusedParts = (parts != null ? new List<NestedPart>(parts) : new List<NestedPart>(0));
            return true;
        }

        /// <summary>
        /// Running commands are ended before the selection check, so they stay ended even when the
        /// step is not entered. When no objects are passed, the step is entered only if at least
        /// one free NestedPart is selected or no CommandContext exists.
        /// </summary>
        private void SetStep_PrepareCollection(List<object>? featureDataObjects)
        {
            WizardStepEnded();

            // make sure we actually want to go to the new wizard step, so return if no objects were clicked on
            if (featureDataObjects == null) 
            {
                CommandContext? commandContext = Globals.GetInstance().GetCommandContext();
                if (commandContext != null && !commandContext.IsAtLeastOneFreeObjectSelected<NestedPart>())
                {
                    return;
                }
            }

            WizardSteps_Prev.Clear();
            WizardSteps_Next.Clear();

            // OK is the only way onward from nested preparation.
            WizardSteps_Next.Add(WizardStep_OK.Instance!);

            WizardStep_Current = WizardStep_PreparePartNested.Instance;
            
            var preparePartsView = ModelViewHandler.Instance?.PrepareCollectionSceneView;
            BlankModel? blankModel = preparePartsView?.Model;
            NestedPart?[]? nestings = blankModel?.GetParts();
            if (nestings != null)
            {
                (WizardStep_Current as WizardStep_PreparePartNested)?.SetParts(nestings.ToList()); 
            }

            WizardStepChangedEvent?.Invoke(WizardStep_Current, WizardSteps_Prev, WizardSteps_Next);
        }

        /// <summary>
        /// Entering needs a focused-parts handler that returns true together with a non-empty list.
        /// Without a handler, focusedParts stays null and the step is not entered, although running
        /// commands have already been ended.
        /// </summary>
        private void SetStep_PreparePart()
        {
            WizardStepEnded();

            List<NestedPart>? focusedParts = null;
            if (GetFocusedPartsInStep != null)
            {
                if (!GetFocusedPartsInStep(false, out focusedParts))
                {
                    return;
                }
            }

            // make sure we actually want to go to the new wizard step, so return if no objects were clicked on
            
            if (focusedParts == null || focusedParts.Count == 0)
                return;

            WizardSteps_Prev.Clear();
            WizardSteps_Next.Clear();

            WizardSteps_Next.Add(WizardStep_OK.Instance!);
            WizardSteps_Next.Add(WizardStep_Cancel.Instance!);

            // The setter begins the queue step before SetParts hands it the focused parts, and OK
            // and Cancel are its only next steps.
            WizardStep_Current = WizardStep_PrepareInqueue.Instance;

            (WizardStep_Current as WizardStep_PrepareInqueue)?.SetParts(focusedParts);

            WizardStepChangedEvent?.Invoke(WizardStep_Current, WizardSteps_Prev, WizardSteps_Next);
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Moves the last part of the prepare collection out of that collection and into the first
        /// blank of the tray model, then opens the LoadBlank overlay through the dispatcher.
        /// </summary>
        private void SetStep_BlanksFromPreparePart()
        {
            WizardStepEnded();

            CommandHandler.GetInstance().EndAllCommands();

            PrepareInqueueSceneView? prepareInqueueSceneView = ModelViewHandler.Instance?.PreparePartSceneView;
            BlankModel? collectionModel = prepareInqueueSceneView?.Model;

            TraySceneView? traySceneView = ModelViewHandler.Instance?.TraySceneView;
            DomainModel? traycollectionModel = traySceneView?.Model;
            if (traySceneView != null) traySceneView.ObjectSelection?.Clear();

            NestedPart? lastnesting = null;

            if (collectionModel != null)
            {
                NestedPart?[]? nestings = collectionModel.GetParts();
                if (nestings != null && nestings.Length > 0)
                {
                    lastnesting = nestings[nestings.Length - 1];
                    if (lastnesting != null) collectionModel.UnlinkNestedPart(lastnesting);
                }
            }

            // Index 0 is the tray model's first blank. Without a blank or without a part, nothing
            // is added, but the LoadBlank overlay is still requested.
            BlankModel? bm = traycollectionModel!.GetBlankmodelAt(0);

            if (bm != null && lastnesting != null)
                bm.AddPart(lastnesting.Part);
                     
            SetToWizardStep(WizardStep_LoadBlank.ID);
        }

        /// <summary>
        /// Overlay step handled like LoadBlank: the main step is cached, and an immediately ended
        /// step raises no event.
        /// </summary>
        private void SetStep_OpenModel()
        {
            WizardStepEnded();
            CacheCurrentStep();

            if (WizardStep_OpenModel.Instance != null) 
            {
                WizardStep_OpenModel.Instance.StepBegin();
                if (WizardStep_OpenModel.Instance.HasEnded)
                    return;
            }

            WizardStepChangedEvent?.Invoke(WizardStep_OpenModel.Instance, null, null);
            WizardStep_CurrentInclusive = WizardStep_OpenModel.Instance;
        }

        /// <summary>
        /// CheckUp lists nested preparation as its previous step. Leaving nested preparation ends
        /// its comparison after the change event, the same order used in Calculate and Slicing.
        /// </summary>
        private void SetStep_CheckUp()
        {
            WizardStepEnded();

            WizardSteps_Prev.Clear();
            WizardSteps_Next.Clear();

            WizardStep? lastWizardStep = WizardStep_Current;

            WizardStep_Current = WizardStep_CheckUp.Instance;

            WizardSteps_Prev.Add(WizardStep_PreparePartNested.Instance!);
            WizardStepChangedEvent?.Invoke(WizardStep_Current, WizardSteps_Prev, WizardSteps_Next);

            if (lastWizardStep != null && lastWizardStep == WizardStep_PreparePartNested.Instance)
            {
                WizardStep_PreparePartNested.Instance.EndComparable();
            }
        }

        /// <summary>
        /// Runs only when the toolpath command can execute. The window is masked and a progress
        /// panel shown, the wizard enters Calculate, the command runs, and the wizard returns to
        /// CheckUp. A false result closes the calculation operation first. The finally block
        /// removes the mask even when the command could not run or an exception escapes.
        /// </summary>
        private void SetStep_RunCalculation()
        {
            bridaLiaWindow? mainAppWindow = Globals.GetInstance().GetMainAppWindow() as bridaLiaWindow;
            if (mainAppWindow != null)
            {
                try
                {
                    if (bridaLia.Commands.RunCalculateToolpaths.CanBeExecuted(Globals.GetInstance().GetCommandContext()))
                    {
                        mainAppWindow.ShowDeactivationMask(true);

                        using (new ProcessPanel(mainAppWindow.GetBaseControlContainer() as FrameworkElement))
                        {
                            SetToWizardStep(WizardStep_Calculate.ID);
                            // Comparing the nullable result with false treats a missing
                            // CommandHandler (null) as success; only an explicit false counts as
                            // failure.
                            bool runNestingResult = CommandHandler.GetInstance()?.CommandExe(new bridaLia.Commands.RunCalculateToolpaths()) != false;
                            if (!runNestingResult)
                            {
                                WizardStep_Calculate.Instance!.CloseCalculationOperation();
                            }
                            SetToWizardStep(WizardStep_CheckUp.ID);
                        }
                    }
                }
                finally
                {
                    mainAppWindow.ShowDeactivationMask(false);
                }
            }
        }

        /// <summary>
        /// Same sequence as the toolpath calculation, but the batch command runs while the
        /// ConsistencyCheck step is shown.
        /// </summary>
        private void SetStep_SendToBatch()
        {
            bridaLiaWindow? mainAppWindow = Globals.GetInstance().GetMainAppWindow() as bridaLiaWindow;
            if (mainAppWindow != null)
            {
                try
                {
                    if (bridaLia.Commands.RunCalculateToolpathsInBatchManager.CanBeExecuted(Globals.GetInstance().GetCommandContext()))
                    {
                        mainAppWindow.ShowDeactivationMask(true);

                        using (new ProcessPanel(mainAppWindow.GetBaseControlContainer() as FrameworkElement))
                        {
                            SetToWizardStep(WizardStep_ConsistencyCheck.ID);
                            bool runNestingResult = CommandHandler.GetInstance()?.CommandExe(new bridaLia.Commands.RunCalculateToolpathsInBatchManager()) != false;
                            if (!runNestingResult)
                            {
                                WizardStep_ConsistencyCheck.Instance!.CloseCalculationOperation();
                            }
                            SetToWizardStep(WizardStep_CheckUp.ID);
                        }
                    }
                }
                finally
                {
                    mainAppWindow.ShowDeactivationMask(false);
                }
            }
        }

        /// <summary>
        /// Same sequence for slicing, with the Slicing step shown while the command runs.
        /// </summary>
        private void SetStep_RunSlicing()
        {
            bridaLiaWindow? mainAppWindow = Globals.GetInstance().GetMainAppWindow() as bridaLiaWindow;
            if (mainAppWindow != null)
            {
                try
                {
                    if (bridaLia.Commands.RunCalculateSlicing.CanBeExecuted(Globals.GetInstance().GetCommandContext()))
                    {
                        mainAppWindow.ShowDeactivationMask(true);

                        using (new ProcessPanel(mainAppWindow.GetBaseControlContainer() as FrameworkElement))
                        {
                            SetToWizardStep(WizardStep_Slicing.ID);
                            bool runSlicingResult = CommandHandler.GetInstance()?.CommandExe(new bridaLia.Commands.RunCalculateSlicing()) != false;
                            if (!runSlicingResult)
                            {
                                WizardStep_Slicing.Instance!.CloseCalculationOperation();
                            }
                            SetToWizardStep(WizardStep_CheckUp.ID);
                        }
                    }
                }
                finally
                {
                    mainAppWindow.ShowDeactivationMask(false);
                }
            }
        }

        /// <summary>
        /// Calculate has empty Prev and Next lists; on leaving nested preparation, its comparison
        /// is ended after the event.
        /// </summary>
        private void SetStep_Calculate()
        {
            WizardStepEnded();

            WizardSteps_Prev.Clear();
            WizardSteps_Next.Clear();

            WizardStep? lastWizardStep = WizardStep_Current;
            WizardStep_Current = WizardStep_Calculate.Instance;

            WizardStepChangedEvent?.Invoke(WizardStep_Current, WizardSteps_Prev, WizardSteps_Next);

            if (lastWizardStep != null && lastWizardStep == WizardStep_PreparePartNested.Instance)
            {
                WizardStep_PreparePartNested.Instance.EndComparable();
            }
        }

        /// <summary>
        /// Shown while a batch calculation is sent; empty Prev and Next lists.
        /// </summary>
        private void SetStep_ConsistencyCheck()
        {
            WizardStepEnded();

            WizardSteps_Prev.Clear();
            WizardSteps_Next.Clear();

            WizardStep_Current = WizardStep_ConsistencyCheck.Instance;

            WizardStepChangedEvent?.Invoke(WizardStep_Current, WizardSteps_Prev, WizardSteps_Next);
        }

        private void SetStep_Slicing()
        {
            WizardStepEnded();

            WizardSteps_Prev.Clear();
            WizardSteps_Next.Clear();

            WizardStep? lastWizardStep = WizardStep_Current;
            WizardStep_Current = WizardStep_Slicing.Instance;

            WizardStepChangedEvent?.Invoke(WizardStep_Current, WizardSteps_Prev, WizardSteps_Next);

            if (lastWizardStep != null && lastWizardStep == WizardStep_PreparePartNested.Instance)
            {
                WizardStep_PreparePartNested.Instance.EndComparable();
            }
        }

        /// <summary>
        /// Environment steps have empty Prev and Next lists; the dispatcher caches the previous
        /// step before calling this.
        /// </summary>
        private void SetStep_EnvMachineFixture()
        {
            WizardStepEnded();

            WizardSteps_Prev.Clear();
            WizardSteps_Next.Clear();

            WizardStep_Current = WizardStep_EnvMachineFixture.Instance;

            WizardStepChangedEvent?.Invoke(WizardStep_Current, WizardSteps_Prev, WizardSteps_Next);
        }

        /// <summary>
        /// Same shape as the machine and fixture environment step.
        /// </summary>
        private void SetStep_EnvProcess()
        {
            WizardStepEnded();

            WizardSteps_Prev.Clear();
            WizardSteps_Next.Clear();

            WizardStep_Current = WizardStep_EnvProcess.Instance;

            WizardStepChangedEvent?.Invoke(WizardStep_Current, WizardSteps_Prev, WizardSteps_Next);
        }

        /// <summary>
        /// A null element leaves everything unchanged, including running commands. The step is
        /// cached only when the cache does not already hold an operation step, so opening one
        /// operation from inside another keeps the original step to return to. The element is
        /// inserted after the change event.
        /// </summary>
        private void SetStep_SetOperation(FrameworkElement? frameworkElement, String? label, String? iconName)
        {
            if (frameworkElement == null)
                return;

            WizardStepEnded();
            if ( mCachedWizardStep == null || !(mCachedWizardStep is WizardStep_SetOperation))
            {
                CacheCurrentStep();
            }

            WizardSteps_Prev.Clear();
            WizardSteps_Next.Clear();

            WizardStep_Current = WizardStep_SetOperation.Instance;

            WizardStepChangedEvent?.Invoke(WizardStep_Current, WizardSteps_Prev, WizardSteps_Next);

            InsertOperationElement(frameworkElement, label, iconName);
        }

        /// <summary>
        /// Looks up MacroHandler's first file to load, if any, and checks it with File.Exists, then
        /// enters CheckUp. MacroHandler.GetInstance is assumed to return an instance.
        /// </summary>
        private void StartWorkflow()
        {
            string? fileName = null;
            if (MacroHandler.GetInstance()!.LoadFiles != null && MacroHandler.GetInstance()!.LoadFiles!.Count > 0)
            {
                fileName = MacroHandler.GetInstance()!.LoadFiles![0];
            }

            if (!String.IsNullOrEmpty(fileName))
            {
                var fileExists = File.Exists(fileName);
                
                SetToWizardStep(WizardStep_CheckUp.ID);
            }
            else
            {
                SetToWizardStep(WizardStep_CheckUp.ID);
            }
        }

        /// <summary>
        /// Cancel or End Command, that are bound to specific steps.
        /// </summary>
        private void WizardStepEnded()
        {
            // Ends every running command, not only those tied to a step; it is called at the start
            // of nearly every SetStep_ method so commands do not carry over into the next step.
            // With no CommandHandler it does nothing.
            CommandHandler cmdHandl = CommandHandler.GetInstance();
            if (cmdHandl != null)
            {
                cmdHandl.EndAllCommands(); 
            }
        }

        /// <summary>
        /// Written only by CacheCurrentStep and never cleared; RestoreCachedStep and
        /// SetStep_SetOperation read it.
        /// </summary>
        WizardStep? mCachedWizardStep;

        /// <summary>
        /// The header text is shown only when the header text block exists. The icon is looked up
        /// as the name plus "_24", so "drill" becomes "drill_24". An empty icon name leaves the
        /// image visible with no source. The grid is emptied, so the element becomes its only
        /// child, and a toolbar provider's toolbar is added as a volatile toolbar.
        /// </summary>
        private void InsertOperationElement(FrameworkElement frameworkElement, String? label, String? iconName)
        {
            if (frameworkElement == null)
                return;

            Window? wnd = Globals.GetInstance().GetMainAppWindow();
            bridaLiaWindow? mainWnd = (wnd != null ? wnd as bridaLiaWindow : null);
            if (mainWnd == null)
                return;

            // set header
            if (mainWnd.OperationTextBlock != null)
            {
                mainWnd.OperationHeaderGrid.Visibility = System.Windows.Visibility.Visible;
                mainWnd.OperationTextBlock.Text = label;
            }
            if (mainWnd.OperationImage != null)
            {
                mainWnd.OperationImage.Visibility = System.Windows.Visibility.Visible;
                ImageSource? imageSource = (String.IsNullOrEmpty(iconName) ? null : ImageHandler.GetImage(iconName + "_24"));
                mainWnd.OperationImage.Source = imageSource;
            }

            mainWnd.OperationGrid.Children.Clear();
            mainWnd.OperationGrid.Children.Add(frameworkElement);

            IToolbarProvider? toolbarProvider = frameworkElement as IToolbarProvider;
            if (toolbarProvider != null)
            {
                mainWnd.AddVolatileToolbar(toolbarProvider.Toolbar);
            }
        }

        /// <summary>
        /// Empties the whole operation grid and removes the element's toolbar. Only a parent
        /// operation returns to the cached step; closing a nested one leaves the step as it is.
        /// </summary>
        public void CloseOperation(FrameworkElement frameworkElement, bool isParentOperation)
        {
            if (frameworkElement == null)
                return;

            Window? wnd = Globals.GetInstance().GetMainAppWindow();
            bridaLiaWindow? mainWnd = (wnd != null ? wnd as bridaLiaWindow : null);
            if (mainWnd == null)
                return;

            mainWnd.OperationGrid.Children.Clear();

            IToolbarProvider? toolbarProvider = frameworkElement as IToolbarProvider;
            if (toolbarProvider != null)
            {
                mainWnd.RemoveVolatileToolbar(toolbarProvider.Toolbar);
            }

            if (isParentOperation)
            {
                RestoreCachedStep();
            }
        }

        /// <summary>
        /// Reverses the subscriptions made by the constructor, OnInitializeModelViews and
        /// OnMainWindowLoad. Delegates compare by target and method, so the freshly created
        /// ObjectAddedHandler instances remove the ones added earlier. The models and controller
        /// are fetched again from ModelViewHandler rather than taken from the stored fields.
        /// </summary>
        public void Destroy()
        {
            fmWPFApp.Controls.WizardStepButton.WizardStepRequestEvent -= OnWizardStepRequest;
            fmWPFApp.Controls.WizardStepButton.WizardStepCanExeEvent -= OnWizardStepCanExe;

            fmWPFApp.Controls.WizardStepCommandButton.WizardStepRequestEvent -= OnWizardStepRequest;
            fmWPFApp.Controls.WizardStepCommandButton.WizardStepCanExeEvent -= OnWizardStepCanExe;

            var cmdHandler = CommandHandler.GetInstance();
            if (cmdHandler != null)
            {
                cmdHandler.CommandCanExeInContextEvent -= OnCommandCanExeInContext;
            }

            NestingSceneView? nestSV = ModelViewHandler.Instance?.NestingSceneView;

            mModel = nestSV?.Model;
            if (mModel != null)
                mModel.ObjectAdded -= new ObjectAddedHandler(OnObjectAdded);

            IController? controller = nestSV?.ModelView?.Controller;
            if (controller != null)
            {
                controller.DropFileProject -= this.OnDropFileProject;
                controller.DropFileObject -= this.OnDropFileObject;
                controller.ObjectSelected -= OnObjectSelected;
            }

            var trayView = ModelViewHandler.Instance?.TraySceneView;
            mTrayModel = trayView?.Model;
            if (mTrayModel != null)
                mTrayModel.ObjectAdded -= new ObjectAddedHandler(OnObjectAdded);
        }
    }
}
