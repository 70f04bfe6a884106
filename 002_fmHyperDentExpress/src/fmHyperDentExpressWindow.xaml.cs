/*
 * Sets up the Express main window. The constructor loads the user interface, registers the project
 * assemblies used for command lookup, and subscribes to the model view handler before initializing
 * it. Each change of scene view moves the new model view into the view grid. When the current
 * wizard step shows operations, the scene view's operation view goes into the operation grid.
 * Loading wires up the menu bars, shortcuts and information line, then hands the window to the
 * wizard step manager, which is told again once the window is ready. A stack of graphical info ids
 * keeps the info text in step with nested show and hide calls.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using bridaLia;
using bridaLia.AppLogic;
using fmHyperDentExpress.Companion;

namespace fmHyperDentExpress
{
    /// <summary>
    /// Main window of the Express program: model views, navigation and the operation panel of the
    /// current wizard step.
    /// </summary>
    public sealed partial class fmHyperDentExpressWindow : bridaLiaWindow
    {
        /// <summary>Graphical infos shown over the view; the last one is visible.</summary>
        private readonly Stack<string> mGraphicalInfoIDs = new Stack<string>();

        public fmHyperDentExpressWindow()
        {
            InitializeComponent();
            InitializeUIComponent();
            // The description's commands are looked up in the project assemblies.
            SetAssemblies();
            LoadUserInterface();
            // Both handlers are attached before Intialize is called, so any event it raises
            // reaches this window.
            ModelViewHandler.Instance.ModelViewIntializeEvent += OnModelViewIntialize;
            ModelViewHandler.Instance.ModelViewChangedEvent += OnModelViewChanged;
            ModelViewHandler.Instance.Intialize();
        }

        private void OnModelViewIntialize()
        {
            // The handler removes itself, so the wizard step manager initializes the model views
            // only on the first initialization event.
            ModelViewHandler.Instance.ModelViewIntializeEvent -= OnModelViewIntialize;
            WizardStepManager.Instance.OnInitializeModelViews();
        }

        /// <summary>Shows the model view of the new scene view and, if the step shows operations, its operation panel.</summary>
        private void OnModelViewChanged(SceneView sceneView, bool isFirstUse)
        {
            if (sceneView?.ModelView is UIElement modelView)
            {
                // The view grid holds only the current model view. A model view still inside
                // another panel is taken out of it first, because a WPF element can have only one
                // visual parent.
                viewsGrid.Children.Clear();
                (System.Windows.Media.VisualTreeHelper.GetParent(modelView) as Panel)?.Children.Remove(modelView);
                viewsGrid.Children.Add(modelView);
            }
            bool showOperations = WizardStepManager.Instance.WizardStep_Current?.ShowOperations ?? false;
            // On every change the header is hidden and the old operation view is removed. A new
            // one is added only when a current step exists, that step shows operations, and the
            // scene view has an operation view.
            operationHeaderGrid.Visibility = Visibility.Collapsed;
            operationGrid.Children.Clear();
            if (showOperations && sceneView?.OperationView is UIElement operationView)
            {
                (System.Windows.Media.VisualTreeHelper.GetParent(operationView) as Panel)?.Children.Remove(operationView);
                operationGrid.Children.Add(operationView);
            }
        }

        public override void OnLoad()
        {
            base.OnLoad();
            fmInterfaceBase.Commands.CommandContext.CommandInfoText.UpdateTextFromType += OnCommandUpdateTextFromType;
            // The menu bars offer the application commands of the description's toolbars of the same names.
            mainMenuBar.Content = fmWPFApp.UserInterface.UserInterfaceBuilder.GetInstance().GetBasicToolbar("MainMenuBar");
            closeMenuBar.Content = fmWPFApp.UserInterface.UserInterfaceBuilder.GetInstance().GetBasicToolbar("CloseMenuBar");
            // The shortcuts of the description and the shortcut files become the window's key bindings, as in the compact program.
            foreach (string command in fmWPFApp.UserInterface.UserInterfaceBuilder.GetInstance().GetShortcutCommands())
                fmWPFApp.Commands.WPFCommandUtil.AddInputBinding(fmWPFApp.Commands.CommandEntryBuilder.Instance.FindCommandEntry(command));
            // The wizard step manager gets the window only after the menu bars and key bindings
            // are in place.
            WizardStepManager.Instance.OnMainWindowLoad(this);
        }

        protected override void Dispose(bool disposing)
        {
            // Only a disposing call detaches the information-line handler that OnLoad subscribed.
            base.Dispose(disposing);
            if (disposing)
                fmInterfaceBase.Commands.CommandContext.CommandInfoText.UpdateTextFromType -= OnCommandUpdateTextFromType;
        }

        /// <summary>Shows the text of the application's information line (command and step messages).</summary>
        private void OnCommandUpdateTextFromType(string infoText, fmInterfaceBase.Commands.CommandMessage.MessageTypeEnum messageType)
        {
            messageTextBlock.Text = infoText;
        }

        private void SetAssemblies()
        {
            // Replaces any earlier list. CommandEntryBuilder searches only these assemblies, and
            // falls back to all loaded assemblies only when the list is null or empty.
            Globals.GetInstance().ProjectAssemblies = new List<System.Reflection.Assembly>
            {
                System.Reflection.Assembly.GetExecutingAssembly(),
                System.Reflection.Assembly.GetAssembly(typeof(bridaLiaWindow)),
                System.Reflection.Assembly.GetAssembly(typeof(fmWPFApp.fmAppWindow)),
                System.Reflection.Assembly.GetAssembly(typeof(fmHyperDent.fmHyperDentForm)),
                System.Reflection.Assembly.GetAssembly(typeof(fmInterfaceBase.fmInterfaceBaseForm)),
            };
        }

        public override void OnPostLoad()
        {
            base.OnPostLoad();
            WizardStepManager.Instance.OnMainWindowReady(this);
        }

        protected override void CheckEnvironment()
        {
            CheckLicenseExpiration();
            CheckSystemPaths();
            CheckSystemSettings();
            base.CheckEnvironment();
        }

        public override UIElementCollection GetMainContainer()
        {
            return appWindowGrid.Children;
        }

        public override UIElementCollection GetTopBarContainer()
        {
            return mainMenuBarGrid.Children;
        }

        public override UIElement GetViewContainer()
        {
            return viewsGrid;
        }

        public override UIElement GetOperationContainer()
        {
            return operationBaseGrid;
        }

        public override UIElement GetTopControlContainer()
        {
            return topWindowGrid;
        }

        public override UIElement GetBaseControlContainer()
        {
            return baseWindowGrid;
        }

        public override Grid OperationGrid => operationGrid;

        public override Border OperationHeaderGrid => operationHeaderGrid;

        public override TextBlock OperationTextBlock => operationTextBlock;

        public override Image OperationImage => operationImage;

        public override void AddVolatileToolbar(FrameworkElement toolbar)
        {
            // A null toolbar is ignored, and nothing happens while the navigation view control is
            // absent.
            if (toolbar != null)
                navViewControl?.AddVolatileToolbar(toolbar);
        }

        public override void RemoveVolatileToolbar(FrameworkElement toolbar)
        {
            if (toolbar != null)
                navViewControl?.RemoveVolatileToolbar(toolbar);
        }

        public void ShowGraphicalInfo(string id)
        {
            // An id is pushed even if it is already on the stack, so it can appear more than once.
            // The newest entry is the one shown.
            mGraphicalInfoIDs.Push(id);
            UpdateGraphicalInfo();
        }

        /// <summary>Hides the given info and every info shown after it.</summary>
        public void HideGraphicalInfo(string id)
        {
            // An id that is not on the stack leaves everything unchanged. Otherwise entries are
            // popped down to and including the newest occurrence: with A, B, C shown (C on top),
            // hiding B leaves only A.
            if (!mGraphicalInfoIDs.Contains(id))
                return;
            while (mGraphicalInfoIDs.Pop() != id)
            {
            }
            UpdateGraphicalInfo();
        }

        private void UpdateGraphicalInfo()
        {
            // Translates "GraphicalInfo_" plus the top id, with the bare id as the fallback text.
            // An empty stack clears the text.
            graphicalInfoTextBlock.Text = mGraphicalInfoIDs.Count > 0
                ? fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("GraphicalInfo_" + mGraphicalInfoIDs.Peek(), mGraphicalInfoIDs.Peek())
                : string.Empty;
        }

        /// <summary>Places a file dialog at the operation panel when that panel is on the left.</summary>
        public override void SetOpenDialogPosition(System.Windows.Forms.Control control)
        {
            // A null control, or an operation panel not aligned left, leaves the dialog where it
            // was.
            if (control == null || Globals.GetInstance().OperationAlignment != HorizontalAlignment.Left)
                return;
            // The panel's top-left corner is mapped to screen coordinates and back into this
            // window's coordinates, then truncated to whole pixels for the Windows Forms control.
            Point ptWindow = PointFromScreen(operationBaseGrid.PointToScreen(new Point(0.0, 0.0)));
            control.Left = (int)ptWindow.X;
            control.Top = (int)ptWindow.Y;
        }
    }
}
