/*
 * Hosts the connector settings view: the constructor makes its own view model the DataContext, the
 * first Loaded event triggers a one-time profile load in that view model, and the OK button,
 * OnClosing and OnRelease each forward to the matching view model method. OnClosing also detaches
 * the load and unload handlers.
 */
using System.Windows;
using System.Windows.Controls;

namespace bridaLia.Controls
{
    public partial class ConnectorSettingsControl : UserControl
    {
        #region Constructors

        public ConnectorSettingsControl()
        {
            InitializeComponent();

            DataContext = new ConnectorSettingsViewModel();

            Loaded += new RoutedEventHandler(OnLoadedFirst);
            Loaded += new RoutedEventHandler(OnLoaded);
            Unloaded += new RoutedEventHandler(OnUnloaded);
        }

        void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            // Unsubscribing itself makes the profile load run once, even if Loaded fires again
            // when the control is re-added to the visual tree.
            Loaded -= new RoutedEventHandler(OnLoadedFirst);

            ViewModel.OnLoaded();
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {

        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        public ConnectorSettingsViewModel ViewModel
        {
            get
            {
                if (DataContext == null)
                {
                    return null;
                }

                // Null if DataContext was replaced with an object of another type.
                return (DataContext as ConnectorSettingsViewModel);
            }
        }

        void OnOKClick(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.OnOK();
            }
        }

        public void OnClosing()
        {
            Loaded -= new RoutedEventHandler(OnLoadedFirst);
            Loaded -= new RoutedEventHandler(OnLoaded);
            Unloaded -= new RoutedEventHandler(OnUnloaded);

            if (ViewModel != null)
            {
                ViewModel.OnClosing();
            }
        }

        public void OnRelease()
        {
            if (ViewModel != null)
            {
                ViewModel.OnRelease();
            }
        }
    }
}
