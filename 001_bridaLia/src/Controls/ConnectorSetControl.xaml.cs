/*
 * Hosts the connector-set page. At construction it fills a container with the page's toolbar
 * groups from the shared interface builder, then binds a new ConnectorSetViewModel as the data
 * context. The first Loaded event, closing and release are each forwarded to that view model. The
 * basic toolbar is fetched from the same builder under the same page key only when it is first
 * requested. All view-model calls go through the DataContext cast, so a data context of another
 * type turns them into no-ops.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using fmWPFApp.Controls;
using fmWPFApp.UserInterface;

namespace bridaLia.Controls
{
    /// <summary>
    /// Interaction logic for ConnectorSetControl.xaml
    /// </summary>
    public partial class ConnectorSetControl : UserControl, bridaLia.Operation.IToolbarProvider
    {
        /// <summary>
        /// Page key passed to the builder for both the grouped toolbars and the basic toolbar, so
        /// both lookups resolve against the same page.
        /// </summary>
        private const string SEL_ID = "ConnectorSet";
        private FrameworkElement mToolbar = null;


        public ConnectorSetControl()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it fills toolbarContainer, which exists only
            // once the XAML has been loaded.
            this.InitializeToolbars();
            this.DataContext = new ConnectorSetViewModel();
            this.Loaded += OnLoadedFirst;
        }

        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            // Unsubscribing itself makes the view model's first-load setup run once, even if the
            // control is removed from the visual tree and loaded again.
            this.Loaded -= OnLoadedFirst;
            this.ViewModel?.OnLoadedFirst();
        }

        public ConnectorSetViewModel ViewModel
        {
            get
            {
                return this.DataContext as ConnectorSetViewModel;
            }
        }

        private void InitializeToolbars()
        {
            UserInterfaceBuilder builder = UserInterfaceBuilder.GetInstance();
            if (builder != null)
            {
                // Only ToolbarGroupBox elements are used; other element types are skipped. A group
                // with no visible element is not added and collapses the container while it is still
                // empty. A null builder or list leaves the container empty.
                List<UIElement> elementList = builder.GetToolbarsForPage(SEL_ID);
                if (elementList != null)
                {
                    foreach (UIElement el in elementList)
                    {
                        ToolbarGroupBox gb = el as ToolbarGroupBox;
                        if (gb != null)
                        {
                            //go through each toolbar and show/hide it depending on VisibilityCondition
                            if (gb.CheckHasVisibleElements())
                            {
                                this.toolbarContainer.Visibility = Visibility.Visible;
                                this.toolbarContainer.Children.Add(el);
                            }
                            else if (this.toolbarContainer.Children.Count == 0)
                            {
                                this.toolbarContainer.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
        }

        public FrameworkElement Toolbar
        {
            get
            {
                // A null result is not cached, so a missing builder or toolbar is asked for again
                // on the next read.
                if (mToolbar == null)
                {
                    mToolbar = UserInterfaceBuilder.GetInstance()?.GetBasicToolbar(SEL_ID);
                }
                return mToolbar;
            }
        }

        public void OnClosing()
        {
            // Detaching here covers a control that closes before it was ever loaded, so the
            // first-load setup cannot run after closing.
            this.Loaded -= OnLoadedFirst;            
            this.ViewModel?.OnClosing();
        }

        public void OnRelease()
        {
            this.ViewModel?.OnRelease();
        }
    }
}
