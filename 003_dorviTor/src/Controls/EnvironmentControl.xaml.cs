/*
 * Hosts an environment panel whose view model is created in the constructor and reached through
 * the DataContext, so each call on it is skipped if the DataContext holds another type. Setup runs
 * on the first Loaded event only, and Destroy detaches that handler and lets the view model close.
 */
using System.Windows;
using System.Windows.Controls;
using fmWPFBase.Interfaces;
using fmHyperDentExpress.Controls;

namespace dorviTor.Controls
{
    public sealed partial class EnvironmentControl : IDestroyable
    {
        #region Construction and Destruction

        public EnvironmentControl()
        {
            InitializeComponent();

            // Set data context.
            DataContext = new EnvironmentViewModel();

            Loaded += OnLoaded;
        }

        #endregion

        #region Event handling

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detaching here makes the setup run only on the first load, even if the control is
            // later unloaded and loaded again.
            Loaded -= OnLoaded;

            ViewModel?.OnLoaded();

            // The edit button selects the machining when the environment is edited from this panel.
            fmInterfaceBase.Commands.CommandEntry entry = fmWPFApp.Commands.CommandEntryBuilder.Instance.FindCommandEntry("EnvMachineFixture");
            editMachiningButton.Command = fmWPFApp.Commands.WPFCommandUtil.GetAppCommand(entry);
            // If the entry is not found or yields no label, the ?. chain leaves the tooltip null.
            editMachiningButton.ToolTip = entry?.GetLabel(Globals.GetInstance()?.GetCommandContext())?.GetString();
            editMachiningButton.Visibility = (ViewModel?.UseSelectMachining ?? false) ? Visibility.Visible : Visibility.Collapsed;
            icon.Source = fmWPFBase.Image.ImageHandler.GetImage("settings_48");
        }

        #endregion

        #region ViewModel

        public EnvironmentViewModel ViewModel
            => DataContext as EnvironmentViewModel;

        #endregion

        #region Operations

        public void Initialize()
        {
            ViewModel?.Initialize();
        }

        public void SetEnabled(bool enabled)
        {
            // When machining selection is off, the button stays collapsed, so the call changes
            // nothing and IsEnabled keeps its last value.
            if ((ViewModel?.UseSelectMachining ?? false) && editMachiningButton != null)
            {
                editMachiningButton.IsEnabled = enabled;
            }
        }

        #endregion

        #region IDestroyable

        public void Destroy()
        {
            Loaded -= OnLoaded;

            ViewModel?.OnClosing();
        }

        #endregion
    }
}
