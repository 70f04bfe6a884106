/*
 * Shows a messages panel and passes its lifecycle to a view model it creates as DataContext: loads
 * and unloads are forwarded, visibility changes set IsShown, and the copy button asks the view
 * model to copy. Destroy detaches all three handlers before telling the view model it is closing.
 */
using System.Windows;
using System.Windows.Controls;
using fmWPFBase.Interfaces;

namespace dorviTor.Controls
{
    public sealed partial class PreparePartMessagesControl : IDestroyable
    {
        #region Construction and Destruction

        public PreparePartMessagesControl()
        {
            InitializeComponent();

            DataContext = new PreparePartMessagesViewModel();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            IsVisibleChanged += OnIsVisibleChanged;
        }

        #endregion

        #region Event handling

        /// <summary>
        /// This handler stays attached, so the view model is told of every load, including reloads
        /// after an unload.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnLoaded();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnUnloaded();
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                // NewValue holds a boxed bool, and a null value counts as hidden.
                ViewModel.IsShown = (e.NewValue != null && (bool) e.NewValue);
            }
        }

        #endregion

        #region ViewModel

        public PreparePartMessagesViewModel ViewModel
            => DataContext as PreparePartMessagesViewModel;

        #endregion

        #region UI Updaters

        private void OnCopyToClipboardClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnCopyToClipboard();
        }

        #endregion

        #region IDestroyable

        public void Destroy()
        {
            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;
            IsVisibleChanged -= OnIsVisibleChanged;

            ViewModel?.OnClosing();
        }

        #endregion
    }
}
