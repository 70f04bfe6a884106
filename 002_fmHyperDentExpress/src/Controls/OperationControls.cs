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

        /// <summary>
        /// Shows above the step buttons the tool panel of the feature command run from the toolbar:
        /// the preparation line, pontic or feature curve panel.
        /// </summary>
        protected void HostPrepareToolPanels()
        {
            ContentControl tool = new ContentControl();
            mPanel.Children.Insert(mPanel.Children.OfType<UIElement>().TakeWhile(c => !(c is Button)).Count(), tool);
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
        /// <summary>The machine and fixture of the model, shown above the parts.</summary>
        private readonly EnvironmentViewModel mEnvironment = new EnvironmentViewModel();

        public CheckUpOperationControl() : base("CheckUp")
        {
            DataContext = new CheckUpOperationViewModel();
            AddEnvironmentInfo("General_Machine", "Machine", "MachineToolName");
            AddEnvironmentInfo("General_Fixture", "Fixture", "FixtureName");
            AddStepButton("General_Environment", "Environment", WizardStep_EnvMachineFixture.ID);
            AddStepButton("LaserSintering_SelectProcess", "Select process", WizardStep_EnvProcess.ID);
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

    /// <summary>Prepare panel for the parts taken from the in-queue.</summary>
    public sealed class PrepareInqueueOperationControl : ExpressOperationControl
    {
        public PrepareInqueueOperationControl() : base("PrepareInqueue")
        {
            AddStepButton("General_OK", "OK", WizardStep_OK.ID);
            AddStepButton("General_Cancel", "Cancel", WizardStep_Cancel.ID);
            HostPrepareToolPanels();
        }
    }

    /// <summary>Prepare panel for parts already nested in a blank.</summary>
    public sealed class PrepareNestedOperationControl : ExpressOperationControl
    {
        public PrepareNestedOperationControl() : base("PrepareNested")
        {
            DataContext = new PrepareNestedViewModel();
            AddStepButton("General_OK", "OK", WizardStep_PreparePartNested_OK.ID);
            HostPrepareToolPanels();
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
