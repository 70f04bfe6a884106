/*
 * Hosts a hole selection view model, fills its toolbar area from the shared interface builder, and
 * passes command start and end events on to the view model. The constructor builds the toolbars,
 * sets the DataContext and attaches the load handlers. The first Loaded event runs the view
 * model's one-time OnLoaded. Every Loaded subscribes to the command handler and rebuilds the
 * toolbars if the builder reports changes. Each running command is tracked until it ends, so
 * Unloaded can detach from the handler and from every command still tracked. OnClosing removes the
 * load handlers and runs the unload cleanup directly before notifying the view model.
 */
using Sylenix.Dental;
using bridaLia.Controls;
using fmInterfaceBase.Commands;
using fmWPFApp.Controls;
using fmWPFApp.UserInterface;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace bridaLia.Controls
{
    /// <summary>
    /// Interaction logic for HoleSelectionControl.xaml
    /// </summary>
    public partial class HoleSelectionControl : UserControl, bridaLia.Operation.IToolbarProvider
    {
        /// <summary>
        /// Page key used to fetch the page's toolbar groups and its basic toolbar, and to ask the
        /// builder whether they changed.
        /// </summary>
        private const string SEL_ID = "HoleSelection";

        /// <summary>
        /// Filled lazily on the first read of Toolbar.
        /// </summary>
        private FrameworkElement mToolbar = null;

        /// <summary>
        /// Commands reported as running whose CommandEnded has not fired yet; kept so unloading can
        /// unsubscribe from each one.
        /// </summary>
        private List<Command> commandRunning = new List<Command>();

        public HoleSelectionControl(DomainModel model, List<object> selectedObjects)
        {
            InitializeComponent();
            InitializeToolbars();
            DataContext = new HoleSelectionViewModel(model, selectedObjects);

            // Both handlers listen to Loaded: OnLoadedFirst removes itself and so runs only once,
            // while OnLoaded runs on every load of the control.
            this.Loaded += OnLoadedFirst;
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Server side wants to update data
        /// </summary>
        public void UpdateFromModel(DomainModel model, List<object> selectedObjects)
        {
            ViewModel?.UpdateFromModel(model, selectedObjects);
        }

        /// <summary>
        /// Useful to execute some code Only the "first time" this window is opened
        /// </summary>
        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnLoadedFirst;

            ViewModel?.OnLoaded();
        }

        /// <summary>
        /// on loaded
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            CommandHandler handler = CommandHandler.GetInstance();
            if (handler != null)
            {
                // Added on every Loaded and removed on Unloaded, so the handler is not stacked
                // when Loaded and Unloaded alternate.
                handler.CommandRunningEvent += OnCommandRunning;
            }

            CheckToolbarChanges();
            // deal with update of the toolbar if some changes available
        }

        /// <summary>
        /// on unloaded
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            CommandHandler handler = CommandHandler.GetInstance();
            if (handler != null)
            {
                handler.CommandRunningEvent -= OnCommandRunning;
            }

            if (commandRunning != null)
            {
                foreach (Command command in commandRunning)
                {
                    if (command != null)
                    {
                        command.CommandEnded -= OnCommandEnded;
                    }
                }
            }
        }

        public HoleSelectionViewModel ViewModel
        {
            get
            {
                // Null when the DataContext holds anything other than a HoleSelectionViewModel,
                // which is why every caller uses ?.
                return DataContext as HoleSelectionViewModel;
            }
        }

        /// <summary>
        /// return the toolbar associated to the ui
        /// </summary>
        public FrameworkElement Toolbar
        {
            get
            {
                // If the builder is unavailable the field stays null, and the lookup is tried
                // again on the next read.
                if (mToolbar == null)
                {
                    mToolbar = UserInterfaceBuilder.GetInstance()?.GetBasicToolbar(SEL_ID);
                }

                return mToolbar;
            }
        }

        /// <summary>
        /// create the toolbar
        /// </summary>
        private void InitializeToolbars()
        {
            UserInterfaceBuilder builder = UserInterfaceBuilder.GetInstance();
            if (builder != null)
            {
                List<UIElement> toolbarList = builder.GetToolbarsForPage(SEL_ID);
                if (toolbarList != null)
                {
                    foreach (UIElement child in toolbarList)
                    {
                        ToolbarGroupBox groupBox;
                        // Only ToolbarGroupBox children are used. A group with visible elements is
                        // added and shows the container. An empty group collapses the container
                        // only if nothing was added before it. So groups [empty, visible] end
                        // visible, and [visible, empty] stay visible.
                        if ((groupBox = child as ToolbarGroupBox) != null)
                        {
                            if (groupBox.CheckHasVisibleElements() == true)
                            {
                                toolbarContainer.Visibility = Visibility.Visible;
                                toolbarContainer.Children.Add(child);
                            }
                            else if (toolbarContainer.Children.Count == 0)
                            {
                                toolbarContainer.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// check if toolbars have changed
        /// </summary>
        private void CheckToolbarChanges()
        {
            UserInterfaceBuilder builder = UserInterfaceBuilder.GetInstance();
            if (builder != null && builder.HasChangesToolbarsForPage(SEL_ID) == true)
            {
                // Clearing first keeps InitializeToolbars from adding a second copy of the
                // existing groups.
                toolbarContainer.Children.Clear();
                InitializeToolbars();
            }
        }

        /// <summary>
        /// on command running
        /// </summary>
        /// <param name="command">running command</param>
        private void OnCommandRunning(Command command)
        {
            if (command == null)
            {
                return;
            }

            commandRunning.Add(command);
            // Paired with the removal in OnCommandEnded, so each command keeps this control's
            // handler only while it runs.
            command.CommandEnded += OnCommandEnded;
            ViewModel?.OnCommandRunning(command);
        }

        /// <summary>
        /// on command ended
        /// </summary>
        /// <param name="which">command ended</param>
        private void OnCommandEnded(Command which)
        {
            if (which == null)
            {
                return;
            }

            // Detaches before dropping the command from tracking and before the view model reacts.
            which.CommandEnded -= OnCommandEnded;
            commandRunning.Remove(which);
            ViewModel?.OnCommandEnded(which);
        }

        /// <summary>
        /// on closing parent window
        /// </summary>
        public void OnClosing()
        {
            this.Loaded -= OnLoadedFirst;
            this.Loaded -= OnLoaded;
            this.Unloaded -= OnUnloaded;
            // Runs the unload cleanup directly because the Unloaded handler was just removed and
            // will not fire; the null event args are never read.
            OnUnloaded(this, null);

            ViewModel?.OnClosing();
        }

        /// <summary>
        /// when the window is really released
        /// </summary>
        public void OnRelease()
        {
            ViewModel?.OnRelease();
        }

    }
}
