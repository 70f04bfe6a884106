/*
 * Hosts the sinterpin selection view and fills its toolbar container from the shared
 * user-interface builder, handing model updates and lifecycle events to a
 * SinterpinSelectionViewModel that it sets as its DataContext. The constructor builds the toolbar
 * groups before attaching the view model, and each later load rebuilds them only when the builder
 * reports changes for this page. OnLoadedFirst detaches itself after one call, while OnLoaded and
 * OnUnloaded run on every load and unload. OnClosing removes all three handlers before passing the
 * call on.
 */
using Sylenix.Dental;
using fmHyperDent;
using fmInterfaceBase;
using fmUtilities;
using fmWPFApp;
using fmWPFBase;
using fmWPFBase.Controls;
using bridaLia.Operation;
using fmWPFApp.UserInterface;
using System.Windows.Interop;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace bridaLia.Controls
{
    /// <summary>
    /// SinterpinSelectionControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SinterpinSelectionControl : UserControl, IToolbarProvider
    {
        #region 변수(Variables)
        /// <summary>
        /// Page key used both to fetch this page's toolbar groups and to ask whether they have
        /// changed.
        /// </summary>
        private const string SEL_ID = @"SinterpinSelection";
        private FrameworkElement mToolbar;
        #endregion

        #region 생성자/소멸자(Constructor/Dispose)
        public SinterpinSelectionControl(DomainModel model, List<object> selectedObjects)
        {
            InitializeComponent();
            InitializeToolbars();
            DataContext = new SinterpinSelectionViewModel(model, selectedObjects);
            // OnLoadedFirst is added before OnLoaded, so on the first load it is meant to run
            // first.
            this.Loaded += OnLoadedFirst;
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        #endregion

        #region 속성(Properties)
        /// <summary>
        /// Yields null if DataContext is later replaced with another type, which is why every call
        /// through it uses the null-conditional operator.
        /// </summary>
        public SinterpinSelectionViewModel ViewModel { get { return DataContext as SinterpinSelectionViewModel; } }

        #endregion

        #region IToolbarProvider 구현
        public FrameworkElement Toolbar
        {
            get
            {
                // Cached after the first non-null result; if the builder instance is null the
                // toolbar stays null and is fetched again on the next read.
                if (mToolbar == null)
                {
                    mToolbar = fmWPFApp.UserInterface.UserInterfaceBuilder.GetInstance()?.GetBasicToolbar(SEL_ID);
                }
                return mToolbar;
            }
        }
        #endregion

        #region 함수(Methods)

        public void UpdateFromModel(DomainModel model, List<object> selectedObjects) 
        {
            ViewModel?.UpdateFromModel(model, selectedObjects);
        }

        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnLoadedFirst;
            ViewModel?.OnLoadedFirst();
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            CheckToolbarChanges();
            ViewModel?.OnLoaded();
        }
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnUnloaded();
        }


        private void InitializeToolbars()
        {
            var ui = fmWPFApp.UserInterface.UserInterfaceBuilder.GetInstance();
            if (ui != null)
            {
                var toolbarList = ui.GetToolbarsForPage(SEL_ID);
                if (toolbarList != null)
                {
                    foreach (var item in toolbarList)
                    {
                        // Only group boxes with visible elements are added. An empty group
                        // collapses the container only if nothing has been added yet, so [hidden,
                        // visible] ends visible with one child. An empty or null list leaves
                        // visibility unchanged.
                        if (item is fmWPFApp.Controls.ToolbarGroupBox toolbarControl)
                        {
                            if (toolbarControl.CheckHasVisibleElements())
                            {
                                toolbarContainer.Visibility = Visibility.Visible;
                                toolbarContainer.Children.Add(item);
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
            var ui = fmWPFApp.UserInterface.UserInterfaceBuilder.GetInstance();
            if (ui != null)
            {
                if (ui.HasChangesToolbarsForPage(SEL_ID))
                {
                    // Clearing first stops the rebuilt groups from being added alongside the old
                    // ones.
                    toolbarContainer.Children.Clear();
                    InitializeToolbars();
                }
            }
        }

        #endregion

        #region 생성자/소멸자(Constructor/Dispose)
        public void OnClosing()
        {
            this.Loaded -= OnLoadedFirst;
            this.Loaded -= OnLoaded;
            this.Unloaded -= OnUnloaded;
            ViewModel?.OnClosing();
        }

        public void OnRelease()
        {
            ViewModel?.OnRelease();
        }

        #endregion
    }
}
