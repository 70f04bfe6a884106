/*
 * Hosts a preparation line selection view model and the toolbar group boxes that a shared UI
 * builder supplies for one fixed page id. The constructor builds the toolbars, creates the view
 * model from the model and selected objects, and hooks Loaded and Unloaded. While loaded, the
 * control listens to the command handler, tracks each running command until it ends, and forwards
 * both events to the view model. Toolbar buttons and menu clicks forward to view model actions,
 * and OnClosing detaches the load handlers before the view model closes.
 */
using fmInterfaceBase.Commands;
using bridaLia.Operation;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace bridaLia.Controls
{
    public partial class PreparationLineSelectionPrepareControl : UserControl, IToolbarProvider
    {
        /// <summary>
        /// Page id for every toolbar request to the builder, both the basic toolbar and the page's
        /// group boxes.
        /// </summary>
        private const string SEL_ID = "PreparationLineSelectionPrepare";

        private System.Windows.FrameworkElement mToolbar;
        /// <summary>
        /// Stays null until UpdateToolbars finds a group box with buttons, so the scan is repeated
        /// on each update while nothing has been found.
        /// </summary>
        private List<fmWPFBase.Controls.UserControls.CommandButton> mCommandButtons;
        private fmWPFApp.Controls.ToolbarGroupBox mToolbarGroupBox;

        /// <summary>
        /// Looked up from resources on the first click and reused after that, so its placement
        /// target is the sender of that first click.
        /// </summary>
        private fmWPFBase.Controls.UserControls.CommandContextMenu mSetPrepTypeMenu;

        /// <summary>
        /// Commands whose CommandEnded event this control has subscribed to, kept so OnUnloaded can
        /// detach from them.
        /// </summary>
        private List<Command> commandRunning = new List<Command>();

        public PreparationLineSelectionPrepareControl(Sylenix.Dental.BlankModel model, List<object> selectedObjects)
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it fills toolbarContainer, which is created
            // from the XAML.
            InitializeToolbars();

            //Initialize view model
            DataContext = new PreparationLineSelectionPrepareViewModel(model, selectedObjects);
            // OnLoadedFirst is registered before OnLoaded, so on the first load the view model's
            // OnLoadedFirst runs before its OnLoaded.
            Loaded += OnLoadedFirst;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public void UpdateFromModel(Sylenix.Dental.BlankModel model, List<object> selectedObjects)
        {
            ViewModel?.UpdateFromModel(model, selectedObjects);
            // Runs after the view model update so button visibility reflects the new state.
            UpdateToolbars();
        }

        /// <summary>
        /// The method will be invoked when the control is displayed at the very first time
        /// </summary>
        void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            // Removing itself makes this handler one-shot; later Loaded events reach only
            // OnLoaded.
            Loaded -= OnLoadedFirst;
            ViewModel?.OnLoadedFirst();
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {

            CommandHandler theCommandHandler = CommandHandler.GetInstance();
            if (theCommandHandler != null)
            {
                // Matched by the removal in OnUnloaded, so commands are only observed while the
                // control is loaded.
                theCommandHandler.CommandRunningEvent += OnCommandRunning;
            }

            ViewModel?.OnLoaded();
            // The page's toolbars are rebuilt on load only when the builder reports changes for
            // this page id.
            CheckToolbarChanges();
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            CommandHandler theCommandHandler = CommandHandler.GetInstance();
            if (theCommandHandler != null)
            {
                theCommandHandler.CommandRunningEvent -= OnCommandRunning;
            }

            if (commandRunning != null)
            {
                // Detaches OnCommandEnded from every tracked command so commands ending after
                // unload no longer call back into this control.
                foreach (Command cc in commandRunning)
                {
                    if (cc != null)
                    {
                        cc.CommandEnded -= OnCommandEnded;
                    }
                }
            }
            ViewModel?.OnUnloaded();
        }
        public PreparationLineSelectionPrepareViewModel ViewModel => DataContext as PreparationLineSelectionPrepareViewModel;

        public FrameworkElement Toolbar
        {
            get
            {
                if (mToolbar == null)
                {
                    // If the builder is unavailable, the result is null and mToolbar stays null,
                    // so the next get tries again.
                    mToolbar = fmWPFApp.UserInterface.UserInterfaceBuilder.GetInstance()?.GetBasicToolbar(SEL_ID);
                }
                return mToolbar;
            }
        }


        private void InitializeToolbars()
        {
            fmWPFApp.UserInterface.UserInterfaceBuilder builder = fmWPFApp.UserInterface.UserInterfaceBuilder.GetInstance();
            if (builder != null)
            {
                List<UIElement> lElements = builder.GetToolbarsForPage(SEL_ID);
                if (lElements != null)
                {
                    foreach (UIElement element in lElements)
                    {
                        // Elements that are not group boxes are skipped. A group box without
                        // visible elements is not added, and it collapses the container only if
                        // nothing has been added yet.
                        if (element is fmWPFApp.Controls.ToolbarGroupBox box)
                        {
                            // The container is collapsed only while no group box has been added.
                            if (box.CheckHasVisibleElements())
                            {
                                toolbarContainer.Visibility = Visibility.Visible;
                                toolbarContainer.Children.Add(element);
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

        private void CheckToolbarChanges()
        {
            fmWPFApp.UserInterface.UserInterfaceBuilder builder = fmWPFApp.UserInterface.UserInterfaceBuilder.GetInstance();
            if (builder != null)
            {
                if (builder.HasChangesToolbarsForPage(SEL_ID))
                {
                    // Cleared first so the rebuilt group boxes are not added next to the old ones.
                    toolbarContainer.Children.Clear();
                    InitializeToolbars();
                }
            }
        }

        private void UpdateToolbars()
        {
            // The buttons are collected only once, while mCommandButtons is still null. With
            // several group boxes, the last one wins as mToolbarGroupBox, and mCommandButtons
            // gathers the buttons of all of them.
            if (mCommandButtons == null && toolbarContainer != null && toolbarContainer.Children != null)
            {
                foreach (object child in toolbarContainer.Children)
                {
                    if (child is fmWPFApp.Controls.ToolbarGroupBox groupbox)
                    {
                        List<fmWPFBase.Controls.UserControls.CommandButton> lMoreButtons = groupbox.GetAllButtons();
                        if (lMoreButtons != null && lMoreButtons.Count > 0)
                        {
                            if (mCommandButtons == null)
                            {
                                mCommandButtons = new List<fmWPFBase.Controls.UserControls.CommandButton>();
                            }
                            mCommandButtons.AddRange(lMoreButtons);
                        }

                        mToolbarGroupBox = groupbox;
                    }
                }
            }

            if (mCommandButtons != null)
            {
                foreach (fmWPFBase.Controls.UserControls.CommandButton but in mCommandButtons)
                {
                    if (but != null)
                    {
                        // Each collected button is checked through mToolbarGroupBox, which is the
                        // last group box found in the container.
                        mToolbarGroupBox.CanBaseCmdBeShown(but);
                    }
                }
            }
        }

        private void OnCommandRunning(Command command)
        {
            // A null command is ignored and is neither tracked nor forwarded.
            if (command == null)
            {
                return;
            }
            // Recorded so OnUnloaded can detach the CommandEnded handler if the command is still
            // running.
            commandRunning.Add(command);
            command.CommandEnded += OnCommandEnded;

            ViewModel?.OnCommandRunning(command);
        }

        private void OnCommandEnded(Command which)
        {
            if (which == null)
            {
                return;
            }

            // The handler is removed and the entry is dropped, so a command is tracked only from
            // its start to its end.
            which.CommandEnded -= OnCommandEnded;
            commandRunning.Remove(which);
            ViewModel?.OnCommandEnded(which);
        }

        public void OnSetPreplineTypeClick(object sender, RoutedEventArgs e)
        {
            if (mSetPrepTypeMenu == null)
            {
                // TryFindResource returns null when no resource with this key is reachable, and
                // the menu then stays null.
                object oMenu = TryFindResource("SetPreplineTypeMenu");
                if (oMenu != null)
                {
                    mSetPrepTypeMenu = oMenu as fmWPFBase.Controls.UserControls.CommandContextMenu;
                    if (mSetPrepTypeMenu != null)
                    {
                        mSetPrepTypeMenu.PlacementTarget = sender as UIElement;
                        // When the menu's FirstGroupLevelOpened flag is set,
                        // SetFirstGroupLevelOpened is called once, at the first lookup.
                        if (mSetPrepTypeMenu.FirstGroupLevelOpened)
                        {
                            mSetPrepTypeMenu.SetFirstGroupLevelOpened();
                        }
                    }
                }
            }
            if (mSetPrepTypeMenu != null)
            {
                // Opened on every click, whether the menu was just found or cached.
                mSetPrepTypeMenu.IsOpen = true;
            }
        }

        public void OnDirectionClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement theControl))
            {
                return;
            }

            // The direction comes from the clicked element's Tag. It must be a non-empty string
            // and is passed to the view model unchanged.
            if (!(theControl.Tag is string direction))
            {
                return;
            }
            if (string.IsNullOrEmpty(direction))
            {
                return;
            }
            ViewModel?.RotateDirection(direction);
        }

        public void OnAdjustClick(object sender, RoutedEventArgs e)
        {
            // Asks the view model to take the direction from the current view.
            ViewModel?.SetDirFromView();
        }

        public void OnAutoMinimizeUndercutsClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.AutoMinimizeUndercuts();
        }

        public void OnClosing()
        {
            // Removing OnLoadedFirst again is harmless if it has already removed itself, and no
            // further Loaded or Unloaded event reaches the view model after closing.
            this.Loaded -= OnLoadedFirst;
            this.Loaded -= OnLoaded;
            this.Unloaded -= OnUnloaded;

            ViewModel?.OnClosing();
        }

        public void OnRelease()
        {
            // Release is left entirely to the view model; the control's own subscriptions are
            // handled in OnUnloaded and OnClosing.
            ViewModel?.OnRelease();
        }
    }
}
