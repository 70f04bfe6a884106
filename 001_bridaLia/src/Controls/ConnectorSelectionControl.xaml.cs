/*
 * Hosts a connector-selection view model and a page-specific toolbar in a WPF user control. The
 * constructor builds the toolbars from the UserInterfaceBuilder singleton, sets a new view model
 * as DataContext and forwards the Loaded and Unloaded events to it. Each later load rebuilds the
 * toolbars when the builder reports changes for this page id. OnClosing detaches the event
 * handlers before notifying the view model.
 */
using bridaLia.Operation;
using fmWPFApp.UserInterface;
using Sylenix.Dental;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace bridaLia.Controls
{
    public partial class ConnectorSelectionControl : UserControl, IToolbarProvider
    {
        /// <summary>
        /// Page id used for the toolbar lookup, the basic toolbar and the change check.
        /// </summary>
        private const string SEL_ID = "ConnectorSelection";
        /// <summary>
        /// Filled lazily by the Toolbar getter; while the builder instance is null it stays null,
        /// so the getter retries on each call.
        /// </summary>
        private FrameworkElement mToolbar = null;

        public ConnectorSelectionControl(DomainModel model, List<object> selectedObjects)
        {
            InitializeComponent();
            InitializeToolbars();

            DataContext = new ConnectorSelectionViewModel(model, selectedObjects);

            // OnLoadedFirst removes itself, so the view model's OnLoadedFirst runs once, while
            // OnLoaded runs on every load.
            Loaded += OnLoadedFirst;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public void UpdateFromModel(DomainModel model, List<object> selectedObjects)
        {
            ViewModel?.UpdateFromModel(model, selectedObjects);
        }

        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoadedFirst;
            ViewModel?.OnLoadedFirst();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnLoaded();
            CheckToolbarChanges();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnUnloaded();
        }

        /// <summary>
        /// Null if DataContext holds another type; every forwarding call uses ?. and then does
        /// nothing.
        /// </summary>
        public ConnectorSelectionViewModel ViewModel => DataContext as ConnectorSelectionViewModel;

        #region IToolbarProvider 멤버

        public FrameworkElement Toolbar
        {
            get
            {
                if (mToolbar is null)
                {
                    mToolbar = UserInterfaceBuilder.GetInstance()?.GetBasicToolbar(SEL_ID);
                }
                return mToolbar;
            }
        }

        private void InitializeToolbars()
        {
            UserInterfaceBuilder instance = UserInterfaceBuilder.GetInstance();
            if (instance != null)
            {
                var toolbarGroupBoxes = instance.GetToolbarsForPage(SEL_ID);
                if (toolbarGroupBoxes != null)
                {
                    foreach (var toolbarGroupBox in toolbarGroupBoxes)
                    {
                        // Groups with visible elements are appended and show the container. A
                        // group with none collapses it only while nothing was added, so for
                        // [hidden, visible] the container ends visible with one child.
                        if (toolbarGroupBox is fmWPFApp.Controls.ToolbarGroupBox toolbarGroup)
                        {
                            if (toolbarGroup.CheckHasVisibleElements())
                            {
                                toolbarContainer.Visibility = Visibility.Visible;
                                toolbarContainer.Children.Add(toolbarGroupBox);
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
            UserInterfaceBuilder instance = UserInterfaceBuilder.GetInstance();
            if (instance != null && instance.HasChangesToolbarsForPage(SEL_ID))
            {
                // Clearing first keeps the rebuild from appending duplicate groups.
                toolbarContainer.Children.Clear();
                InitializeToolbars();
            }
        }

        #endregion

        public void OnClosing()
        {
            // Stops later Loaded/Unloaded events from reaching a closed view model; removing an
            // already-removed handler does nothing.
            Loaded -= OnLoadedFirst;
            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;

            ViewModel?.OnClosing();
        }

        public void OnRelease()
        {
            ViewModel?.OnRelease();
        }
    }
}
