/*
 * Hosts the sinter pin panel around a SinterpinViewModel and keeps its child profile row in step
 * with the view model. On the control's first load, and again whenever the StartSetSinterpin mode
 * starts, the view model is re-initialised and the sinter pin command started. The EndSetSinterpin
 * mode ends all commands and collapses the control. Changes to the view model's Collection and
 * SelectedItem are copied into the row named SinterpinProfileRow.
 */
using System.Windows;
using System.Windows.Controls;
using fmInterfaceBase.Commands;
using fmWPFApp.Controls;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;

namespace bridaLia.Controls
{
    public partial class SinterpinControl : UserControl, IDestroyable
    {
        public SinterpinControl()
        {
            // init frontend
            InitializeComponent();

            // data context
            DataContext = new SinterpinViewModel();
            // Subscribed right after the view model is created so its notifications reach the
            // profile row; Destroy removes it.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // attach events
            Loaded += SinterpinControl_Loaded;
        }

        public SinterpinViewModel ViewModel
        {
            get
            {
                if (DataContext == null)
                {
                    return null;
                }

                return DataContext as SinterpinViewModel;
            }
        }

        private void SinterpinControl_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= SinterpinControl_Loaded;

            // OnStartMode makes the same two calls, so a control that is loaded and then enters
            // StartSetSinterpin initialises twice.
            ViewModel.OnLoaded();

            // trigger the command
            ViewModel.SetSinterpinCommandExe();
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Collection")
            {
                // The row is found by name in the visual tree; if it does not exist yet, nothing
                // is copied. It receives a new collection holding a copy of the current items, so
                // later changes inside the view model's collection reach it only through another
                // Collection notification.
                SingleChoiceControlRow sinterpinProfileRow = VisualUtil.FindChild<SingleChoiceControlRow>(this, "SinterpinProfileRow");
                if (sinterpinProfileRow != null)
                {
                    sinterpinProfileRow.ViewModel.Collection = new System.Collections.ObjectModel.ObservableCollection<object>(ViewModel.Collection);
                }
            }
            else if (e.PropertyName == "SelectedItem")
            {
                SingleChoiceControlRow sinterpinProfileRow = VisualUtil.FindChild<SingleChoiceControlRow>(this, "SinterpinProfileRow");
                if (sinterpinProfileRow != null)
                {
                    sinterpinProfileRow.ViewModel.SelectedItem = ViewModel.SelectedItem;
                }
            }
        }

        public void OnStartMode(CommandContext cc, string modeKey, params object[] pars)
        {
            // Other mode keys are ignored.
            if (modeKey == "StartSetSinterpin")
            {
                ViewModel.OnLoaded();

                // trigger the command
                ViewModel.SetSinterpinCommandExe();

                Visibility = System.Windows.Visibility.Visible;
            }
        }

        public void OnEndMode(CommandContext cc, string modeKey, params object[] pars)
        {
            if (modeKey == "EndSetSinterpin")
            {
                // trigger the command
                try
                {
                    // Exceptions from ending the commands are swallowed, so the control is still
                    // collapsed.
                    CommandHandler.GetInstance().EndAllCommands();
                }
                catch (System.Exception)
                {
                    // do nothing
                }

                Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        public void Destroy()
        {
            // detach events
            Loaded -= SinterpinControl_Loaded;

            if (ViewModel != null)
            {
                // close view model
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                ViewModel.Destroy();
            }
        }
    }
}
