/*
 * Hosts a pontic browsing view backed by its own PonticViewModel, passing the load and close
 * lifecycle and the previous, next and new buttons on to it. The view model's OnLoaded runs at
 * most once for this control, and Destroy detaches the load handler and closes the view model.
 */
using Sylenix.Dental;

using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using fmInterfaceBase.Interaction.Operation;

using bridaLia.DataBinding;
using fmWPFBase.Interfaces;

namespace bridaLia.Controls
{
    public partial class PonticControl : UserControl, IDestroyable
    {
        public PonticControl()
        {
            InitializeComponent();

            DataContext = new PonticViewModel();
            Loaded += OnLoaded;
        }

        public void Destroy()
        {
            // Detaching here covers a control that is destroyed before it was ever loaded, where
            // the handler is still attached.
            Loaded -= OnLoaded;

            ViewModel?.OnClosing();
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The handler removes itself so the view model is not initialized again when the
            // control is reloaded.
            Loaded -= OnLoaded;

            ViewModel?.OnLoaded();
        }

        public PonticViewModel ViewModel
        {
            get { return (DataContext as PonticViewModel); }
        }

        void OnPreviousClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.SelectPreviousPontic();
        }
        void OnNextClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.SelectNextPontic();
        }
        void OnNewClick(object sender, RoutedEventArgs e)
        {
            // Choosing the empty item selects the whole part, and it can switch the view model to
            // its pontic-creation command.
            ViewModel?.UnselectPontic();
        }
    }
}
