using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Sylenix.Dental;
using bridaLia.AppLogic;
using bridaLia.Controls;
using bridaLia.DataBinding;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Graphics;
using fmHyperDentExpress.Companion;
using bridaLia.Commands;
using bridaLia.Operation;
using MultiLanguageUtil = fmWPFBase.Utilities.MultiLanguageUtil;

namespace fmHyperDentExpress.Controls
{
    /// <summary>
    /// Base of the Express operation panels: the toolbars of the panel's page over the step buttons.
    /// </summary>
    public abstract class ExpressOperationControl : UserControl
    {
        protected readonly StackPanel mPanel = new StackPanel { Margin = new Thickness(4) };

        protected ExpressOperationControl(string pageID)
        {
            List<UIElement> toolbars = fmWPFApp.UserInterface.UserInterfaceBuilder.GetInstance()?.GetToolbarsForPage(pageID);
            if (toolbars != null)
            {
                foreach (UIElement toolbar in toolbars.Where(t => t != null))
                    mPanel.Children.Add(toolbar);
            }
            Content = new ScrollViewer { Content = mPanel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        /// <summary>Adds a button that sets the step (after running before, when given).</summary>
        protected Button AddStepButton(string textID, string text, string stepID, Action before = null)
        {
            Button button = new Button { Content = MultiLanguageUtil.TranslateStringID(textID, text), Margin = new Thickness(2) };
            button.Click += (s, e) =>
            {
                before?.Invoke();
                WizardStepManager.Instance.SetToWizardStep(stepID);
            };
            mPanel.Children.Add(button);
            return button;
        }

        /// <summary>
        /// Shows below the toolbars the panel of the direction mode that runs: the occlusal
        /// direction for PrepareCmd_OccDir, the milling direction for PrepareCmd_MainDir. The
        /// panel runs the mode's command again when it is loaded, which keeps the same panel; when
        /// that run ends, the mode and its panel (which locks the selection) end.
        /// </summary>
        protected void HostDirectionPanels()
        {
            ContentControl host = new ContentControl();
            mPanel.Children.Add(host);
            Command mode = null;
            CommandHandler.CommandRunning onRunning = cmd =>
            {
                FrameworkElement panel = null;
                if (cmd is bridaLia.Commands.PrepareCmd_OccDir && !(host.Content is OcclusalDirectionControl))
                    panel = new OcclusalDirectionControl();
                else if (cmd is bridaLia.Commands.PrepareCmd_MainDir && !(host.Content is MillingDirectionControl))
                    panel = new MillingDirectionControl();
                else if (cmd is bridaLia.Commands.PrepareCmd_OccDir || cmd is bridaLia.Commands.PrepareCmd_MainDir)
                    mode = cmd;
                if (panel == null)
                    return;
                fmWPFBase.Interfaces.Destroyable.DestroyElement(host.Content);
                host.Content = panel;
            };
            CommandHandler.CommandEnded onEnded = cmd =>
            {
                if (cmd != mode)
                    return;
                mode = null;
                fmWPFBase.Interfaces.Destroyable.DestroyElement(host.Content);
                host.Content = null;
            };
            Loaded += (s, e) =>
            {
                CommandHandler.GetInstance().CommandRunningEvent += onRunning;
                CommandHandler.GetInstance().CommandEndedEvent += onEnded;
            };
            Unloaded += (s, e) =>
            {
                CommandHandler.GetInstance().CommandRunningEvent -= onRunning;
                CommandHandler.GetInstance().CommandEndedEvent -= onEnded;
                fmWPFBase.Interfaces.Destroyable.DestroyElement(host.Content);
                host.Content = null;
            };
        }

        /// <summary>
        /// Adds the panel that the selection operation manager gives for the objects selected in the
        /// view (its prepare panel in the prepare views); a panel with toolbars shows them in the window.
        /// </summary>
        protected void AddSelectionPanel(bool prepare)
        {
            ContentControl panel = new ContentControl();
            mPanel.Children.Add(panel);
            ObjectSelection selection = null;
            ChangedHandler update = sender => ShowSelectionPanel(panel, prepare);
            Loaded += (s, e) =>
            {
                selection = Globals.GetInstance()?.GetCommandContext()?.Selection;
                if (selection != null)
                    selection.Changed += update;
                update(selection);
            };
            Unloaded += (s, e) =>
            {
                if (selection != null)
                    selection.Changed -= update;
                SetSelectionPanel(panel, null);
            };
        }

        private static void ShowSelectionPanel(ContentControl panel, bool prepare)
        {
            CommandContext cc = Globals.GetInstance()?.GetCommandContext();
            List<object> selected = cc?.Selection?.GetObjects()?.ToList() ?? new List<object>();
            // The manager hands out the same panels again, so the old one leaves its place first.
            SetSelectionPanel(panel, null);
            SelectionOperationManager manager = SelectionOperationManager.Instance;
            SetSelectionPanel(panel, prepare ? manager?.GetSelectionPrepareControl(cc?.Model as BlankModel, selected) : manager?.GetSelectionOperationControl(cc?.Model, selected));
        }

        private static void SetSelectionPanel(ContentControl panel, FrameworkElement control)
        {
            bridaLia.bridaLiaWindow window = Globals.GetInstance()?.GetMainAppWindow() as bridaLia.bridaLiaWindow;
            if (panel.Content is IToolbarProvider shown)
                window?.RemoveVolatileToolbar(shown.Toolbar);
            panel.Content = control;
            if (control is IToolbarProvider provider)
                window?.AddVolatileToolbar(provider.Toolbar);
        }

        /// <summary>Adds the panel of the part type and part properties tools, shown while their prepare command runs.</summary>
        protected void AddPartToolPanel()
        {
            ContentControl tool = new ContentControl();
            mPanel.Children.Add(tool);
            CommandHandler.CommandRunning running = cmd =>
            {
                if (cmd is PrepareCmd_PartType)
                    tool.Content = new PartTypeControl();
                else if (cmd is PrepareCmd_PartProps)
                    tool.Content = new PartPropertiesControl();
            };
            CommandHandler.CommandEnded ended = cmd =>
            {
                if (!(cmd is PrepareCmd_PartType || cmd is PrepareCmd_PartProps))
                    return;
                fmWPFBase.Interfaces.Destroyable.DestroyElement(tool.Content as FrameworkElement);
                tool.Content = null;
            };
            Loaded += (s, e) =>
            {
                CommandHandler.GetInstance().CommandRunningEvent += running;
                CommandHandler.GetInstance().CommandEndedEvent += ended;
            };
            Unloaded += (s, e) =>
            {
                CommandHandler.GetInstance().CommandRunningEvent -= running;
                CommandHandler.GetInstance().CommandEndedEvent -= ended;
            };
        }

        /// <summary>Ends the running prepare mode.</summary>
        public void SetNoMode()
        {
            CommandHandler.GetInstance()?.EndAllCommands();
        }

        /// <summary>
        /// Shows the tool panel of the feature command run from the toolbar:
        /// the preparation line, pontic or feature curve panel.
        /// </summary>
        protected void HostPrepareToolPanels()
        {
            ContentControl tool = new ContentControl();
            mPanel.Children.Add(tool);
            CommandHandler.CommandRunning onRunning = cmd =>
            {
                Type type = cmd.GetType();
                FrameworkElement panel = null;
                if (type == typeof(bridaLia.Commands.FindPrepLine) && !(tool.Content is PreparationLineControl))
                    panel = new PreparationLineControl();
                else if (type == typeof(bridaLia.Commands.FindPontic) && !(tool.Content is PonticControl))
                    panel = new PonticControl();
                else if (type == typeof(bridaLia.Commands.FindFeatureCurve) && !(tool.Content is FeatureCurveControl))
                    panel = new FeatureCurveControl();
                if (panel == null)
                    return;
                object old = tool.Content;
                tool.Content = panel;
                // Closing a panel may end all commands (the pontic panel does); then the command runs again.
                fmWPFBase.Interfaces.Destroyable.DestroyElement(old);
                if (cmd.HasEnded)
                    CommandHandler.GetInstance().CommandExe((Command)Activator.CreateInstance(type));
            };
            Loaded += (s, e) => CommandHandler.GetInstance().CommandRunningEvent += onRunning;
            Unloaded += (s, e) =>
            {
                CommandHandler.GetInstance().CommandRunningEvent -= onRunning;
                fmWPFBase.Interfaces.Destroyable.DestroyElement(tool.Content);
                tool.Content = null;
            };
        }

        public virtual void Unload()
        {
            SetNoMode();
        }
    }

    /// <summary>Check-up panel: the parts in their blanks and the next steps.</summary>
    public sealed class CheckUpOperationControl : ExpressOperationControl
    {
        /// <summary>The machine, fixture and sintering machine of the model, shown above the parts.</summary>
        private readonly EnvironmentViewModel mEnvironment = new EnvironmentViewModel();

        public CheckUpOperationControl() : base("CheckUp")
        {
            DataContext = new CheckUpOperationViewModel();
            AddEnvironmentInfo("General_Machine", "Machine", "MachineToolName");
            AddEnvironmentInfo("General_Fixture", "Fixture", "FixtureName");
            AddEnvironmentInfo("LaserSintering_Machine", "Sintering machine", "LSMachineName");
            AddStepButton("General_Environment", "Environment", WizardStep_EnvMachineFixture.ID);
            AddStepButton("LaserSintering_SelectProcess", "Select process", WizardStep_EnvProcess.ID);
            ListBox parts = new ListBox { DisplayMemberPath = "Name", MinHeight = 100 };
            parts.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("PartBlankCollection"));
            PartContextMenu.Attach(parts);
            // The parts and blanks chosen in the list are selected (a blank can be chosen only here).
            parts.SelectionChanged += (s, e) => ViewModel?.SynchronizeObjectSelection(parts.SelectedItems);
            mPanel.Children.Add(parts);
            // The messages of the environment and the parts, grouped; choosing one selects its part.
            ListBox messages = new ListBox { DisplayMemberPath = "ItemText", MaxHeight = 200 };
            messages.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("RunCalculateMessages"));
            messages.GroupStyle.Add(FindResource("ListBoxGroupStyle_Details") as GroupStyle);
            messages.SelectionChanged += (s, e) => (messages.SelectedItem as MessageItemGroupedByParts)?.SelectPartCommand?.Execute(null);
            mPanel.Children.Add(messages);
            AddSelectionPanel(false);
            AddStepButton("Form_Workflow_LoadParts", "Load parts", WizardStep_LoadParts.ID);
            AddStepButton("Menu_File_Open", "Open project", WizardStep_OpenModel.ID);
            AddStepButton("Form_Output_CalcToolPaths", "Calculate toolpaths", WizardStep_CheckUp_CalculateToolpaths.ID);
            AddStepButton("Form_Output_CalcToolPathsInBatch", "Send to batch calculation", WizardStep_CheckUp_SendToBatch.ID);
            AddStepButton("Form_Output_CalcSlicing", "Calculate slicing", WizardStep_CheckUp_CalculateSlicing.ID);
            // A part already in a blank is prepared in the nested prepare step, offered while it can begin.
            AddStepButton("Form_Workflow_EditPart", "Edit part", WizardStep_PreparePartNested.ID).SetBinding(IsEnabledProperty, new Binding("IsEditPartAvailable"));
            Loaded += OnLoadedFirst;
            Loaded += (s, e) => ViewModel?.OnLoaded();
            Loaded += (s, e) => ViewModel?.OnMessagesUpdate();
            Unloaded += (s, e) => ViewModel?.OnUnloaded();
        }

        public CheckUpOperationViewModel ViewModel => DataContext as CheckUpOperationViewModel;

        private void AddEnvironmentInfo(string textID, string text, string property)
        {
            TextBlock info = new TextBlock { DataContext = mEnvironment, Margin = new Thickness(2) };
            info.SetBinding(TextBlock.TextProperty, new Binding(property) { StringFormat = MultiLanguageUtil.TranslateStringID(textID, text) + ": {0}" });
            mPanel.Children.Add(info);
        }

        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoadedFirst;
            ViewModel?.OnLoadedFirst();
            // The check-up view exists once its panel is loaded; the environment listens to its model.
            mEnvironment.Initialize();
        }

        public override void Unload()
        {
            base.Unload();
            ViewModel?.OnClosing();
            mEnvironment.OnClosing();
        }
    }

    /// <summary>Calculation panel: progress, stop, pause and resume, end state and messages of the calculation; Close returns to the check-up.</summary>
    public sealed class CalculationOperationControl : ExpressOperationControl
    {
        public CalculationOperationControl() : base("Calculation")
        {
            mPanel.Children.Add(new CalculationControl());
            Button close = new Button { Content = MultiLanguageUtil.TranslateStringID("General_Close", "Close"), Margin = new Thickness(2) };
            // Like the compact panel's Close, it leaves the view once the calculation has ended.
            close.Click += (s, e) =>
            {
                if (!CalculationHandler.Instance.IsCalculating())
                    WizardStepUtils.ReleaseCalculationOperations();
            };
            mPanel.Children.Add(close);
        }
    }

    /// <summary>Load part panel: the part in-queue; its selection is the focused parts of the step.</summary>
    public sealed class LoadPartOperationControl : ExpressOperationControl, ILoadPartOperationControl
    {
        public readonly PartInqueueControl partInqueueControl = new PartInqueueControl();

        public LoadPartOperationControl() : base("LoadPart")
        {
            mPanel.Children.Add(partInqueueControl);
            AddStepButton("Form_Workflow_PreparePart", "Prepare part", WizardStep_PrepareInqueue.ID);
            AddStepButton("Form_Workflow_LoadBlank", "Load blank", WizardStep_LoadBlank.ID);
            AddStepButton("Form_Workflow_CheckUp", "Check-up", WizardStep_CheckUp.ID);
            Loaded += OnLoadedFirst;
            Loaded += (s, e) => AttachToFocusedParts();
            Unloaded += (s, e) => DetachFromFocusedParts();
            partInqueueControl.ViewModel.PartCmdTypeFired += OnPartCmdTypeFired;
            partInqueueControl.ViewModel.PartInBlankTypeFired += OnPartInBlankTypeFired;
            partInqueueControl.BlankModelSelected += OnBlankModelSelected;
        }

        /// <summary>The in-queue lists its parts once it is shown.</summary>
        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoadedFirst;
            partInqueueControl.InitUserActionRecordings();
        }

        /// <summary>A part double-clicked in the in-queue is prepared.</summary>
        private void OnPartCmdTypeFired(PartInqueueViewModel.PartCmdType cmdType, List<PartItem> pItems)
        {
            if (cmdType == PartInqueueViewModel.PartCmdType.Prepare)
                WizardStepManager.Instance.SetToWizardStep(WizardStep_PrepareInqueue.ID);
        }

        /// <summary>Parts go into an existing blank when one can take them, else a new blank is suggested.</summary>
        private PartInqueueViewModel.PartInBlankType OnPartInBlankTypeFired(List<PartItem> pItems)
        {
            return LoadObjectHandler.Instance?.CanLoadIntoExistingBlanks(pItems.Count) == true ? PartInqueueViewModel.PartInBlankType.LoadIntoBlank : PartInqueueViewModel.PartInBlankType.SuggestBlank;
        }

        /// <summary>The selected parts dragged onto a slot go into its blank, or a blank is suggested for the slot.</summary>
        private void OnBlankModelSelected(int blankModelIdx, fmInterfaceBase.Interaction.Point cursorPos)
        {
            List<PartItem> items = partInqueueControl.ViewModel.SelectedItems.ToList();
            BlankModel blankModel = ModelViewHandler.Instance?.LoadPartSceneView?.Model?.GetBlankmodelAt(blankModelIdx);
            LoadObjectHandler handler = LoadObjectHandler.Instance;
            if (blankModel == null || handler == null || items.Count == 0 || handler.CheckAnyPartsAreBlocked(items, new PartStatusManager()))
                return;
            bool forcePrepare = items.Any(i => i.IsAutoFeatureDetected);
            if (handler.CanLoadIntoExistingBlank(blankModel))
                handler.LoadIntoBlank(blankModel, items.Count, handler.AllPartsValid(items), forcePrepare);
            else if (handler.CanLoadMoreBlanks)
                handler.SuggestBlank(blankModel, items.Count, handler.AllPartsValid(items), forcePrepare);
        }

        public PartInqueueControl PartInqueue => partInqueueControl;

        public void AttachToFocusedParts()
        {
            WizardStepManager.Instance.GetFocusedPartsInStep += OnGetFocusedPartsInStep;
        }

        public void DetachFromFocusedParts()
        {
            WizardStepManager.Instance.GetFocusedPartsInStep -= OnGetFocusedPartsInStep;
        }

        /// <summary>Loads the selected in-queue files into the emptied tray; they are the focused parts.</summary>
        private bool OnGetFocusedPartsInStep(bool onlyValidParts, out List<NestedPart> focusedParts)
        {
            focusedParts = new List<NestedPart>();
            // The panel stays attached until WPF unloads it; only the load-parts step takes its parts from the queue.
            if (WizardStepManager.Instance.WizardStep_Current != WizardStep_LoadParts.Instance)
                return true;
            TraySceneView tray = ModelViewHandler.Instance?.TraySceneView;
            // Prepared parts put back into the tray (a drop's parts among them) go on from there.
            if (WizardStep_PreparePartInqueue_OK.Instance.PartsInTray)
            {
                focusedParts.AddRange(tray?.Model?.GetParts() ?? new NestedPart[0]);
                return true;
            }
            IModelView modelView = tray?.ModelView;
            if (modelView == null)
                return false;
            tray.ClearParts();
            foreach (PartItem item in partInqueueControl.ViewModel.SelectedItems.Where(i => i != null && (!onlyValidParts || System.IO.File.Exists(i.PartFile))))
            {
                NestedPart part = modelView.LoadObject(item.PartFile, null);
                if (part == null)
                    return false;
                focusedParts.Add(part);
            }
            return true;
        }

        public override void Unload()
        {
            base.Unload();
            DetachFromFocusedParts();
            partInqueueControl.ViewModel.PartCmdTypeFired -= OnPartCmdTypeFired;
            partInqueueControl.ViewModel.PartInBlankTypeFired -= OnPartInBlankTypeFired;
            partInqueueControl.BlankModelSelected -= OnBlankModelSelected;
            partInqueueControl.ReleaseUserActionRecordings();
            partInqueueControl.Destroy();
        }
    }

    /// <summary>
    /// Load blank panel: a saved blank or a new blank of a type, put into a fixture slot (chosen
    /// in the slot step when the fixture has several free ones); the parts the load-blank step
    /// focused go into it and are nested.
    /// </summary>
    public sealed class BlankOperationControl : ExpressOperationControl
    {
        private readonly BlankManagerStepControl mManager;
        private SlotStep3DControl mSlotStep;

        public BlankOperationControl() : base("Blank")
        {
            mManager = new BlankManagerStepControl(new ProjectManagerStepControl.ProjectManagerParams { ContextModel = ModelViewHandler.Instance?.TraySceneView?.Model });
            mManager.CloseStepEvent += OnManagerClosed;
            mPanel.Children.Add(mManager);
        }

        private void OnManagerClosed(bool success, ProjectItem projectItem, ProjectManagerViewModel viewModel)
        {
            CommandContext cc = Globals.GetInstance()?.GetCommandContext();
            if (!success || cc?.Model == null)
            {
                WizardStep_LoadBlank.Instance.EndStep();
                return;
            }
            if (!mManager.IsSlotSelectionNeeded(out int slot))
            {
                Load(cc, slot);
                return;
            }
            mManager.EnableInteraction(false);
            mSlotStep = new SlotStep3DControl(cc, BlankModelChooseMode.DisplayBlankModels, null, 0);
            mSlotStep.CloseStepEvent += OnSlotClosed;
            mPanel.Children.Add(mSlotStep);
        }

        private void OnSlotClosed(bool success, int blankModelIdx, BlankModel blankModel, fmInterfaceBase.Interaction.Point cursorPos)
        {
            mSlotStep.CloseStepEvent -= OnSlotClosed;
            mSlotStep.Destroy();
            mPanel.Children.Remove(mSlotStep);
            mSlotStep = null;
            mManager.EnableInteraction(true);
            CommandContext cc = Globals.GetInstance()?.GetCommandContext();
            if (success && cc?.Model != null)
                Load(cc, blankModelIdx);
        }

        /// <summary>Creates or opens the blank in the slot and moves the focused parts into it; on failure the panel stays.</summary>
        private void Load(CommandContext cc, int slot)
        {
            bool loaded = false;
            BlankTypeItem type = mManager.SelectedBlankType;
            if (mManager.Creation == BlankManagerStepControl.CreationMode.create && type != null)
            {
                NewBlankViewModel vm = mManager.BlankViewModel;
                loaded = CommandHandler.GetInstance().CommandExe(new fmHyperDent.Commands.LoadBlank((double)(type.ScalingX ?? 1), (double)(type.ScalingY ?? 1), (double)(type.ScalingZ ?? 1),
                    type.BlankType, vm.NameIdentification, vm.ExternalID, vm.Charge, (uint)slot) { ZoomOut = false });
                if (loaded)
                    NewBlankViewModel.NameUsed();
            }
            else if (mManager.SelectedProject != null)
            {
                loaded = (Globals.GetInstance().GetMainAppWindow() as bridaLia.bridaLiaWindow)?.LoadBlank(mManager.SelectedProject.DatabaseFile, (uint)slot) ?? false;
            }
            BlankModel blankModel = loaded ? cc.Model.GetBlankmodelAt(slot) : null;
            if (blankModel == null)
                return;
            WizardStep_LoadPartsIntoBlank.MovePartsIntoBlank(cc.Model, blankModel, WizardStep_LoadBlank.Instance.FocusedParts);
            WizardStep_LoadBlank.Instance.EndStep();
        }

        public override void Unload()
        {
            base.Unload();
            mSlotStep?.Destroy();
            mManager.CloseStepEvent -= OnManagerClosed;
            mManager.Destroy();
        }
    }

    /// <summary>Prepare panel for the parts taken from the in-queue.</summary>
    public sealed class PrepareInqueueOperationControl : ExpressOperationControl
    {
        public PrepareInqueueOperationControl() : base("PrepareInqueue")
        {
            DataContext = new PrepareNestedViewModel();
            HostDirectionPanels();
            AddPartToolPanel();
            AddSelectionPanel(true);
            HostPrepareToolPanels();
            // The prepared parts go back into the tray before the step ends, so the step loading them into a blank finds them.
            AddStepButton("General_OK", "OK", WizardStep_OK.ID, WizardStep_PrepareInqueue.Instance.PutPartsIntoTray);
            AddStepButton("General_Cancel", "Cancel", WizardStep_Cancel.ID);
        }
    }

    /// <summary>Prepare panel for parts already nested in a blank.</summary>
    public sealed class PrepareNestedOperationControl : ExpressOperationControl
    {
        public PrepareNestedOperationControl() : base("PrepareNested")
        {
            DataContext = new PrepareNestedViewModel();
            HostDirectionPanels();
            AddPartToolPanel();
            AddSelectionPanel(true);
            HostPrepareToolPanels();
            AddStepButton("General_OK", "OK", WizardStep_PreparePartNested_OK.ID);
        }

        public PrepareNestedViewModel ViewModel => DataContext as PrepareNestedViewModel;
    }

    /// <summary>View model of the prepare panels: the parts being prepared.</summary>
    public sealed class PrepareNestedViewModel : IPrepareOperationViewModel
    {
        public List<NestedPart> FixedParts { get; private set; } = new List<NestedPart>();

        /// <summary>Sets the parts to prepare and selects them.</summary>
        public void SetFixedParts(List<NestedPart> parts)
        {
            FixedParts = parts?.Where(p => p != null).ToList() ?? new List<NestedPart>();
            ObjectSelection selection = Globals.GetInstance()?.GetCommandContext()?.Selection;
            if (selection == null)
                return;
            selection.Clear();
            foreach (NestedPart part in FixedParts)
                selection.Add(part);
        }

        /// <summary>Shows the whole prepare scene, so all fixed parts are in view.</summary>
        public void ZoomToParts(IModelView modelView)
        {
            modelView?.Controller?.Scene?.ZoomAllImmediate();
        }
    }
}
