/*
 * A WPF user control that fills a toolbar panel with group boxes the user interface builder
 * supplies for one fixed page id, and hands its model and selected objects to a view model that
 * becomes its data context. Each time it is loaded, it subscribes to the shared command handler
 * and rebuilds the toolbars if the builder reports changes. It tracks each command that starts
 * until that command ends, and forwards both events to the view model. Clicks, model updates,
 * closing and release are passed on to the view model as well. OnClosing detaches the load
 * handlers and runs the unload cleanup itself, so the command handler no longer holds this control
 * through its event.
 */
using Sylenix.Dental;
using fmInterfaceBase.Commands;
using fmWPFApp.UserInterface;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using fmWPFApp.Controls;
using fmWPFBase.Controls.UserControls;

namespace bridaLia.Controls
{
    /// <summary>
    /// Interaction logic for ImplantInterfaceSelectionPrepareControl.xaml
    /// </summary>
    public partial class ImplantInterfaceSelectionPrepareControl : UserControl
    {
        /// <summary>
        /// Page id used for three builder calls: fetching this page's toolbars, fetching the basic
        /// toolbar, and asking whether this page's toolbars changed.
        /// </summary>
        private const string SEL_ID = "ImplantInterfaceSelectionPrepare";
        /// <summary>
        /// Filled on the first get of Toolbar; if no builder is available it stays null and the
        /// lookup is tried again on the next get.
        /// </summary>
        private FrameworkElement mToolbar = null;
        /// <summary>
        /// Stays null until UpdateToolbars first finds buttons; after that it is reused, and
        /// clearing the container does not reset it.
        /// </summary>
        private List<CommandButton> mCommandButtons = null;
        private ToolbarGroupBox mToolbarGroupBox = null;

        /// <summary>
        /// Commands reported as running that have not ended yet; each one has OnCommandEnded
        /// attached, and OnUnloaded detaches it.
        /// </summary>
        private List<Command> commandRunning = new List<Command>();

        // ----------------------------------------------------------------------------
        #region Constructor

        public ImplantInterfaceSelectionPrepareControl(BlankModel model, List<object> selectedObjects)
        {
            this.InitializeComponent();

            // Runs after InitializeComponent because it adds children to toolbarContainer, which
            // the markup creates.
            InitializeToolbars();
            this.DataContext = new ImplantInterfaceSelectionPrepareViewModel(model, selectedObjects);

            // OnLoadedFirst removes itself, so the view model's OnLoaded runs once, while OnLoaded
            // runs on every Loaded and pairs with OnUnloaded.
            this.Loaded += OnLoadedFirst;
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        // ----------------------------------------------------------------------------
        public void UpdateFromModel(BlankModel model, List<object> selectedObjects)
        {
            // The view model is updated first, then every gathered toolbar button is checked
            // again.
            this.ViewModel?.UpdateFromModel(model, selectedObjects);
            UpdateToolbars();
        }

        // ----------------------------------------------------------------------------
        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnLoadedFirst;

            this.ViewModel?.OnLoaded();
        }

        // ----------------------------------------------------------------------------
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Subscribed on each load and removed on unload; removing a new delegate instance
            // works because delegates compare equal by target and method.
            var commandHandler = fmInterfaceBase.Commands.CommandHandler.GetInstance();
            if (commandHandler != null)
                commandHandler.CommandRunningEvent += new CommandHandler.CommandRunning(OnCommandRunning);
            // The toolbars are rebuilt only when the builder reports changes for this page.
            CheckToolbarChanges();
        }

        // ----------------------------------------------------------------------------
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            var commandHandler = fmInterfaceBase.Commands.CommandHandler.GetInstance();
            if (commandHandler != null)
                commandHandler.CommandRunningEvent -= new CommandHandler.CommandRunning(OnCommandRunning);

            // Only the CommandEnded handlers are detached here; the command handler subscription
            // was removed above.
            if (this.commandRunning != null)
            {
                foreach (var command in this.commandRunning)
                {
                    if (command != null)
                        command.CommandEnded -= new Command.CommandEndedHandler(OnCommandEnded);
                }
            }
        }

        #endregion

        // ----------------------------------------------------------------------------
        #region Properties

        public ImplantInterfaceSelectionPrepareViewModel ViewModel
        {
            get
            {
                return this.DataContext as ImplantInterfaceSelectionPrepareViewModel;
            }
        }

        // ----------------------------------------------------------------------------
        public FrameworkElement Toolbar
        {
            get
            {
                if (this.mToolbar == null)
                {
                    // If GetInstance returns null, the null-conditional leaves mToolbar null
                    // rather than throwing.
                    this.mToolbar = UserInterfaceBuilder.GetInstance()?.GetBasicToolbar(SEL_ID);
                }

                return this.mToolbar;
            }
        }

        #endregion

        // ----------------------------------------------------------------------------
        #region Toolbars

        private void InitializeToolbars()
        {
            var builder = UserInterfaceBuilder.GetInstance();
            if (builder != null)
            {
                var elements = builder.GetToolbarsForPage(SEL_ID);
                if (elements != null)
                {
                    foreach (UIElement element in elements)
                    {
                        // Elements that are not ToolbarGroupBox are skipped, and group boxes with
                        // nothing visible are not added.
                        if (element is ToolbarGroupBox toolbar)
                        {
                            if (toolbar.CheckHasVisibleElements() == true)
                            {
                                this.toolbarContainer.Visibility = Visibility.Visible;
                                this.toolbarContainer.Children.Add(element);
                            }
                            else
                            {
                                // The container is collapsed only while no group box has been added.
                                if (this.toolbarContainer.Children.Count == 0)
                                    this.toolbarContainer.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
        }

        // ----------------------------------------------------------------------------
        private void CheckToolbarChanges()
        {
            var builder = UserInterfaceBuilder.GetInstance();
            if (builder != null && builder.HasChangesToolbarsForPage(SEL_ID))
            {
                // Clearing first keeps the rebuild from adding the same group boxes twice.
                this.toolbarContainer.Children.Clear();

                InitializeToolbars();
            }
        }

        // ----------------------------------------------------------------------------
        private void UpdateToolbars()
        {
            // Buttons are gathered only on the first call that finds any; later calls reuse the
            // list.
            if (this.mCommandButtons == null)
            {
                if (this.toolbarContainer != null && this.toolbarContainer.Children != null)
                {
                    foreach (var element in this.toolbarContainer.Children)
                    {
                        if (element is ToolbarGroupBox toolbar)
                        {
                            var buttons = toolbar.GetAllButtons();
                            if (buttons != null && buttons.Count > 0)
                            {
                                if (this.mCommandButtons == null)
                                {
                                    this.mCommandButtons = new List<CommandButton>();
                                }
                                this.mCommandButtons.AddRange(buttons);
                            }

                            // With several group boxes, the last one found is kept, while the
                            // buttons of all of them are gathered.
                            this.mToolbarGroupBox = toolbar;
                        }
                    }
                }
            }

            // mCommandButtons is only filled inside the loop that also sets mToolbarGroupBox, so
            // the group box is non-null here.
            if (this.mCommandButtons != null)
            {
                foreach (var button in this.mCommandButtons)
                {
                    if (button != null)
                    {
                        this.mToolbarGroupBox.CanBaseCmdBeShown(button);
                    }
                }
            }
        }

        #endregion

        // ----------------------------------------------------------------------------
        #region Commands

        private void OnCommandRunning(Command command)
        {
            if (command != null)
            {
                // If the same command is reported twice, it is added twice and gets two end
                // handlers.
                this.commandRunning.Add(command);
                command.CommandEnded += new Command.CommandEndedHandler(OnCommandEnded);

                this.ViewModel?.OnCommandRunning(command);
            }
        }

        // ----------------------------------------------------------------------------
        private void OnCommandEnded(Command which)
        {
            if (which != null)
            {
                // The handler is detached before removal so the command no longer calls back;
                // List.Remove drops only the first matching entry.
                which.CommandEnded -= new Command.CommandEndedHandler(OnCommandEnded);
                this.commandRunning.Remove(which);

                this.ViewModel?.OnCommandEnded(which);
            }
        }

        #endregion

        // ----------------------------------------------------------------------------
        #region Events

        private void OnCADInfoCopyToClipboardClick(object sender, RoutedEventArgs e)
        {
            // Copying to the clipboard is left entirely to the view model.
            this.ViewModel?.OnCADInfoCopyToClipboard();
        }

        // ----------------------------------------------------------------------------
        public void OnViewFileClick(object sender, RoutedEventArgs e)
        {
            // Opening the file is left entirely to the view model.
            this.ViewModel?.ViewExternalFile();
        }

        #endregion

        // ----------------------------------------------------------------------------
        #region Closing / Releasing

        public void OnClosing()
        {
            // Detached so a later Loaded cannot subscribe to the command handler again after
            // closing.
            this.Loaded -= OnLoadedFirst;
            this.Loaded -= OnLoaded;
            this.Unloaded -= OnUnloaded;
            // Called directly with null event args, which OnUnloaded does not read, so cleanup
            // happens even if Unloaded never fires.
            OnUnloaded(this, null);

            this.ViewModel?.OnClosing();
        }

        // ----------------------------------------------------------------------------
        public void OnRelease()
        {
            // Only the view model is released; event cleanup is done by OnClosing.
            this.ViewModel?.OnRelease();
        }

        #endregion
    }
}
