/*
 * Hosts the blank rotation panel and relays its lifecycle events and button clicks to a
 * RotateBlankViewModel held in DataContext. First load, every load and every unload are forwarded
 * separately, which keeps one-time setup apart from per-load work. OnClosing detaches all three
 * handlers before letting the view model close. Each call goes through the ViewModel cast and does
 * nothing if the data context is not that type.
 */
using System.Windows;
using System.Windows.Controls;

namespace bridaLia.Controls
{
    /// <summary>
    /// Interaction logic for RotateBlankControl.xaml
    /// </summary>
    public partial class RotateBlankControl : UserControl
    {
        public RotateBlankControl()
        {
            InitializeComponent();   
            this.DataContext = new RotateBlankViewModel(); //load dummy Model to avoid exceptions with unresolved bindings in the XAML when jumping into designer
            this.Loaded += OnLoadedFirst;
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            // Removing the handler keeps the view model's one-time setup from running on later
            // loads, while OnLoaded still runs each time.
            this.Loaded -= OnLoadedFirst;
            this.ViewModel?.OnLoadedFirst();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel?.OnLoaded();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel?.OnUnloaded();
        }

        public RotateBlankViewModel ViewModel
        {
            get
            {
                return this.DataContext as RotateBlankViewModel;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // scrollViewer is a named XAML element; ApplyTemplate is forced so that its template
            // is built before the shared styling helper works on it.
            if (scrollViewer != null)
            {
                scrollViewer.ApplyTemplate();
                fmWPFBase.Themes.StyleGlobals.HandleScrollViewer(scrollViewer);
            }
        }

        #region UI Events
        private void OnApplyClick(object sender, RoutedEventArgs e)
        {
            this.ViewModel?.Apply();
        }

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            this.ViewModel?.OnOK();
        }
        #endregion

        public void OnClosing()
        {
            // Unhooking all three handlers stops a closed control from calling into the view model
            // if it is loaded or unloaded again.
            this.Loaded -= OnLoadedFirst;
            this.Loaded -= OnLoaded;
            this.Unloaded -= OnUnloaded;
            this.ViewModel?.OnClosing();
        }

        public void OnRelease()
        {
            this.ViewModel?.OnRelease();
        }
    }
}
