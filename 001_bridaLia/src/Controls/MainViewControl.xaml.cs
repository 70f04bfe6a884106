/*
 * Code-behind for a view-switching toolbar whose buttons are declared in its own XAML. It creates
 * its own NavViewModel as DataContext and listens to its change notifications. Whenever one of the
 * six IsIn...View flags changes, it swaps the matching button's image between its plain and
 * highlighted source. On first load it asks the view model to hook the current scene and evaluate
 * the flags at once, and Destroy undoes the subscriptions and releases the view model.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using fmWPFBase.Interfaces;

namespace bridaLia.Controls
{
    /// <summary>
    /// Interaction logic for MainViewControl.xaml
    /// </summary>
    public partial class MainViewControl : UserControl, IDestroyable
    {
        public MainViewControl()
        {
            InitializeComponent();

            this.DataContext = new NavViewModel();
            // Subscribed right after the view model is created, so the handler also sees the flag
            // changes from the check that runs on first load.
            ViewModel.PropertyChanged += OnPropertyChanged;

            this.Loaded += OnLoadedFirst;
        }

        public NavViewModel ViewModel => this.DataContext as NavViewModel;

        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            // Detached at once because Loaded fires again each time the control re-enters the
            // visual tree, and the scene must be hooked only once.
            this.Loaded -= OnLoadedFirst;

            // Passing true makes the view model compute the flags now, so the buttons show the
            // right images before the controller draws again.
            ViewModel?.OnLoadedFirst(true);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsInTopView")
            {
                SetViewTopButton.ImageSrc = ViewModel.IsInTopView ? "SetViewTopHighlight_48" : "SetViewTop_48";
            }
            else if (e.PropertyName == "IsInBottomView")
            {
                SetViewBottomButton.ImageSrc = ViewModel.IsInBottomView ? "SetViewBottomHighlight_48" : "SetViewBottom_48";
            }
            else if (e.PropertyName == "IsInFrontView")
            {
                SetViewFrontButton.ImageSrc = ViewModel.IsInFrontView ? "SetViewFrontHighlight_48" : "SetViewFront_48";
            }
            else if (e.PropertyName == "IsInBackView")
            {
                SetViewBackButton.ImageSrc = ViewModel.IsInBackView ? "SetViewBackHighlight_48" : "SetViewBack_48";
            }
            else if (e.PropertyName == "IsInLeftView")
            {
                SetViewLeftButton.ImageSrc = ViewModel.IsInLeftView ? "SetViewLeftHighlight_48" : "SetViewLeft_48";
            }
            else if (e.PropertyName == "IsInRightView")
            {
                SetViewRightButton.ImageSrc = ViewModel.IsInRightView ? "SetViewRightHighlight_48" : "SetViewRight_48";
            }
        }

        public void Destroy()
        {
            // Removed here as well, to cover a control that is destroyed before it was ever
            // loaded.
            this.Loaded -= OnLoadedFirst;

            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= OnPropertyChanged;

                ViewModel.OnRelease();
            }
        }
    }
}
