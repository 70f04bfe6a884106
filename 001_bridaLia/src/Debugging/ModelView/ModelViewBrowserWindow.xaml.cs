/*
 * Hosts the model view browser: the window creates its view model as DataContext, passes Loaded on
 * to its OnLoaded and Closing on to its OnClosing, each once.
 */
using System.Windows;
using System.Windows.Controls;

namespace bridaLia.Debugging.ModelView
{
    /// <summary>
    /// Interaction logic for ModelViewBrowserWindow.xaml
    /// </summary>
    public partial class ModelViewBrowserWindow : Window
    {
        public ModelViewBrowserWindow()
        {
            InitializeComponent();

            this.DataContext = new ModelViewBrowserViewModel();
            ViewModel.PropertyChanged += OnPropertyChanged;

            this.Loaded += OnLoaded;
            this.Closing += OnClosing;
        }

        public ModelViewBrowserViewModel ViewModel
        {
            // Null when DataContext is null or holds some other type.
            get { return DataContext == null ? null : DataContext as ModelViewBrowserViewModel; }
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes setup run only once, even if Loaded is raised again.
            Loaded -= OnLoaded;

            if (ViewModel != null)
            {
                ViewModel.OnLoaded();
            }
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unsubscribed first so the release runs once; the close itself is not cancelled here.
            Closing -= OnClosing;

            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= OnPropertyChanged;
                ViewModel.OnClosing();
            }
        }
    }
}
