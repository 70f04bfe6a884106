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

        protected void AddStepButton(string textID, string text, string stepID)
        {
            Button button = new Button { Content = MultiLanguageUtil.TranslateStringID(textID, text), Margin = new Thickness(2) };
            button.Click += (s, e) => WizardStepManager.Instance.SetToWizardStep(stepID);
            mPanel.Children.Add(button);
        }

        /// <summary>Ends the running prepare mode.</summary>
        public void SetNoMode()
        {
            CommandHandler.GetInstance()?.EndAllCommands();
        }

        public virtual void Unload()
        {
            SetNoMode();
        }
    }

    /// <summary>Check-up panel: the parts in their blanks and the next steps.</summary>
    public sealed class CheckUpOperationControl : ExpressOperationControl
    {
        public CheckUpOperationControl() : base("CheckUp")
        {
            DataContext = new CheckUpOperationViewModel();
            ListBox parts = new ListBox { DisplayMemberPath = "Name", MinHeight = 100 };
            parts.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("PartBlankCollection"));
            mPanel.Children.Add(parts);
            AddStepButton("Form_Workflow_LoadParts", "Load parts", WizardStep_LoadParts.ID);
            AddStepButton("Form_Output_CalcToolPaths", "Calculate toolpaths", WizardStep_CheckUp_CalculateToolpaths.ID);
            AddStepButton("Form_Output_CalcToolPathsInBatch", "Send to batch calculation", WizardStep_CheckUp_SendToBatch.ID);
            Loaded += OnLoadedFirst;
            Loaded += (s, e) => ViewModel?.OnLoaded();
            Unloaded += (s, e) => ViewModel?.OnUnloaded();
        }

        public CheckUpOperationViewModel ViewModel => DataContext as CheckUpOperationViewModel;

        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoadedFirst;
            ViewModel?.OnLoadedFirst();
        }

        public override void Unload()
        {
            base.Unload();
            ViewModel?.OnClosing();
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
            Loaded += (s, e) => AttachToFocusedParts();
            Unloaded += (s, e) => DetachFromFocusedParts();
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
            TraySceneView tray = ModelViewHandler.Instance?.TraySceneView;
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
            }
            else if (mManager.SelectedProject != null)
            {
                loaded = (Globals.GetInstance().GetMainAppWindow() as bridaLia.bridaLiaWindow)?.LoadBlank(mManager.SelectedProject.DatabaseFile, (uint)slot) ?? false;
            }
            BlankModel blankModel = loaded ? cc.Model.GetBlankmodelAt(slot) : null;
            if (blankModel == null)
                return;

            List<NestedPart> added = new List<NestedPart>();
            foreach (NestedPart part in WizardStep_LoadBlank.Instance.FocusedParts.Where(p => p?.Part != null && p.Model != blankModel))
            {
                part.Model?.UnlinkNestedPart(part);
                NestedPart nestedPart = blankModel.AddPart(part.Part);
                if (nestedPart != null)
                    added.Add(nestedPart);
            }
            ModelViewHandler.Instance?.TraySceneView?.ResetModel();
            fmHyperDent.AppLogic.AutoNester.NestPartsInBlank(blankModel, added, NestingLocation.PartsInBlank, false, true);
            cc.Model.GetUndoManager()?.ClearTransactions();
            fmWPFApp.AppLogic.AppEvents.GetInstance()?.RaiseBlankModelChanged(blankModel);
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
            AddStepButton("General_OK", "OK", WizardStep_OK.ID);
            AddStepButton("General_Cancel", "Cancel", WizardStep_Cancel.ID);
        }
    }

    /// <summary>Prepare panel for parts already nested in a blank.</summary>
    public sealed class PrepareNestedOperationControl : ExpressOperationControl
    {
        public PrepareNestedOperationControl() : base("PrepareNested")
        {
            DataContext = new PrepareNestedViewModel();
            AddStepButton("General_OK", "OK", WizardStep_PreparePartNested_OK.ID);
        }

        public PrepareNestedViewModel ViewModel => DataContext as PrepareNestedViewModel;
    }

    /// <summary>View model of the nested prepare panel: the parts being prepared.</summary>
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
