/*
 * Code-behind for the part tag selection control: it builds the page's toolbars, sets a
 * PartTagSelectionViewModel as DataContext and forwards lifecycle calls to it. The first Loaded
 * event runs the view model's OnLoaded once and then detaches itself. Every Loaded event checks
 * whether the toolbars for the page changed and rebuilds them. OnClosing removes all three
 * handlers before closing the view model.
 */
using System.Collections.Generic;
using Sylenix.Dental;
using fmWPFApp.UserInterface;
using System.Windows;
using System.Windows.Controls;
using bridaLia.Operation;
using fmWPFApp.Controls;
using fmWPFBase.Utilities;

namespace bridaLia.Controls

{
    /// <summary>
    /// Interaction logic for PartTagSelectionControl.xaml
    /// </summary>
    public partial class PartTagSelectionControl : UserControl, IToolbarProvider
    {
        #region Contructor
        /// <summary>
        /// Page id used both to look up the toolbars for the container and to fetch the basic
        /// toolbar.
        /// </summary>
        private const string SEL_ID = "PartTagSelection";

        private FrameworkElement mToolbar;

        /// <summary>
        /// Toolbars are built before the DataContext is set, so the toolbar setup does not depend
        /// on the view model.
        /// </summary>
        public PartTagSelectionControl(DomainModel model, List<object> selectedObjects)
        {
            InitializeComponent();

            InitializeToolbars();

            this.DataContext = new PartTagSelectionViewModel(model, selectedObjects);
            Loaded += OnLoadedFirst;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public void UpdateFromModel(DomainModel model, List<object> selectedObjects)
        {
            this.ViewModel?.UpdateFromModel(model, selectedObjects);
        }

        /// <summary>
        /// Detaching itself means the view model's OnLoaded runs only on the first load, even if
        /// the control is loaded again.
        /// </summary>
        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoadedFirst;
            this.ViewModel?.OnLoaded();
        }


        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            //Fix for the toolbars that can be changed outside of normal way
            CheckToolbarChanges();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion


        #region Properties

        /// <summary>
        /// Returns null if DataContext was replaced by anything other than a
        /// PartTagSelectionViewModel, which is why callers use ?.
        /// </summary>
        public PartTagSelectionViewModel ViewModel
        {
            get { return this.DataContext as PartTagSelectionViewModel; }
        }

        /// <summary>
        /// Toolbar of the part tag selection
        /// </summary>
        public FrameworkElement Toolbar
        {
            get 
            {
                // Fetched lazily and cached, apart from the group boxes placed in
                // toolbarContainer.
                if (mToolbar == null)
                {
                    mToolbar = UserInterfaceBuilder.GetInstance()?.GetBasicToolbar(SEL_ID);
                }
                return mToolbar;
            }
        }

        /// <summary>
        /// Only ToolbarGroupBox instances with visible elements are added, and the container
        /// becomes visible once one is added.
        /// </summary>
        private void InitializeToolbars()
        {
            var instance = UserInterfaceBuilder.GetInstance();
            if (instance != null)
            {
                var toolbars = instance.GetToolbarsForPage(SEL_ID);
                if (toolbars != null)
                {
                    foreach (var toolbar in toolbars)
                    {
                        var groupBox = toolbar as ToolbarGroupBox;
                        if (groupBox != null)
                        {
                            if (groupBox.CheckHasVisibleElements())
                            {
                                toolbarContainer.Visibility = Visibility.Visible;
                                toolbarContainer.Children.Add(toolbar);
                            }
                            else if (toolbarContainer.Children.Count == 0)
                            {
                                // Collapsing only while the container is still empty keeps an
                                // earlier visible box from being hidden by a later empty one.
                                toolbarContainer.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
        }

        private void CheckToolbarChanges()
        {
            var instance = UserInterfaceBuilder.GetInstance();
            if (instance?.HasChangesToolbarsForPage(SEL_ID) == true)
            {
                // Clearing first stops the rebuild from adding the same group boxes twice.
                toolbarContainer.Children.Clear();
                InitializeToolbars();
            }
        }

        #region Events


        private void OnPartTagFontTypeClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.EditFontType();
        }
        #endregion


        /// <summary>
        /// Called when the control will be closed
        /// </summary>
        public void OnClosing()
        {
            Loaded -= OnLoadedFirst;
            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;
            this.ViewModel?.OnClosing();
        }

        /// <summary>
        /// Called when the control will be released
        /// </summary>
        public void OnRelease()
        {
            this.ViewModel?.OnRelease();
        }
        #endregion
    }
}
