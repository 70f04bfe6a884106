/*
 * Hosts the sinter frame settings panel on top of a SinterframeViewModel created as its data
 * context. On the first load, the view model reads the stored frame parameters and starts the
 * sinter frame command. The OK button raises the view model's OKClose event. Destroy, or
 * OnClosing, has the view model save its parameters and end all commands.
 */
using System.Windows;
using System.Windows.Controls;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;

namespace bridaLia.Controls
{
    public partial class SinterframeControl : UserControl, IDestroyable
    {
        public SinterframeControl()
        {
            // init frontend
            InitializeComponent();

            // data context
            DataContext = new SinterframeViewModel();
            
            // attach events
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Returns null when the data context has been replaced by something other than a
        /// SinterframeViewModel.
        /// </summary>
        public SinterframeViewModel ViewModel
        {
            get
            {
                if (DataContext == null)
                {
                    return null;
                }

                return DataContext as SinterframeViewModel;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detaches itself, so the parameters are loaded and the command started only on the
            // first load.
            Loaded -= OnLoaded;

            if (ViewModel != null)
            {
                ViewModel.OnLoaded();
            }
        }

        private void OnAdjustClick(object sender, RoutedEventArgs e)
        {
            if (sender == null || ViewModel == null)
            {
                return;
            }

            FrameworkElement senderElement = sender as FrameworkElement;
            if (senderElement == null)
            {
                return;
            }

            object tag = senderElement.Tag;
            if (tag == null)
            {
                return;
            }
        }

        private void OnDirectionClick(object sender, RoutedEventArgs e)
        {
            if (sender == null || ViewModel == null)
            {
                return;
            }

            FrameworkElement senderElement = sender as FrameworkElement;
            if (senderElement == null)
            {
                return;
            }

            object tag = senderElement.Tag;
            if (tag == null)
            {
                return;
            }
        }

        /// <summary>
        /// Only raises OKClose; saving and ending the command happen later, in OnClosing.
        /// </summary>
        void OnOKClick(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.OnOK();
            }
        }

        /// <summary>
        /// Called by the sinter frame set mode when it ends; closes as Destroy does.
        /// </summary>
        public void OnClosing()
        {
            Destroy();
        }

        /// <summary>
        /// Called by the sinter frame set mode after OnClosing; the mode has already let go of OKClose.
        /// </summary>
        public void OnRelease()
        {
        }

        public void Destroy()
        {
            // detach events
            Loaded -= OnLoaded;

            if (ViewModel != null)
            {
                // close view model
                ViewModel.OnClosing();
            }
        }
    }
}
