/*
 * Shows the part-name dialog and connects it to the PartNameViewModel held in DataContext. The
 * constructor fills in the name and listens for ResultApplied and Close, which become DialogResult
 * and closing the window, while Return and Escape act as keyboard shortcuts. Window placement is
 * restored when the source is initialized, and CloseAllContents releases it and detaches the
 * handlers.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using fmWPFBase.Settings;
using fmWPFBase.Window;

namespace bridaLia.Controls.PartProperties
{
    public partial class PartNameWindow : ExtendedWindow
	{
        public const string UserActionID = "PartNameWindow";

		public PartNameWindow( string partName )
		{
            InitializeComponent();

            // DataContext must hold a PartNameViewModel after InitializeComponent, or ViewModel is
            // null and this line throws.
            this.ViewModel.PartName = partName;
            this.ViewModel.PropertyChanged += OnPropertyChanged;
            this.Loaded += OnLoadedFirst;
        }
        /// <summary>
        /// Runs once. After the first layout it pins the height to its actual value, so the window
        /// cannot be resized vertically.
        /// </summary>
        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            this.Loaded -= this.OnLoadedFirst;
            this.MinHeight = this.ActualHeight;
            this.MaxHeight = this.ActualHeight;
        }

        /// <summary>
        /// Placement is restored here, once the window's handle exists.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            this.InitUserActionRecordings();
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Focusing and selecting all lets the user type over the given name at once.
            this.textBox.Focus();
            this.textBox.SelectAll();
        }
        
        public PartNameViewModel ViewModel
        {
            get
            {
                return this.DataContext as PartNameViewModel;
            }
        }

        private void OnKeyUp( object sender, KeyEventArgs e )
        {
            if( e.Key == Key.Return )
            {
                // Return applies only a valid name, and does nothing while the name is empty.
                if( ViewModel.ApplyCommand.CanExecute( null ) )
                {
                    this.ViewModel.ApplyCommand.Execute(null);
                }
            }
            else if( e.Key == Key.Escape )
            {
                // Escape closes without setting DialogResult, so ShowDialog returns false, as with
                // Cancel.
                this.Close();
            }
        }
        
        private void OnPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if( e.PropertyName == nameof( this.ViewModel.ResultApplied ) )
            {
                // nameof yields "ResultApplied", which matches the name the view model raises.
                this.DialogResult = ViewModel.ResultApplied;
            }
            if( e.PropertyName == nameof( this.ViewModel.Close ) )
            {
                if( this.ViewModel.Close )
                    this.Close();
            }
        }

        protected override void CloseAllContents()
        {
            this.Loaded -= this.OnLoadedFirst;
            // Detached so the view model no longer calls back into this window after it closes.
            this.ViewModel.PropertyChanged -= this.OnPropertyChanged;

            base.CloseAllContents();

            this.ReleaseUserActionRecordings();
        }

        private void InitUserActionRecordings()
        {
            // Use a recording...
            WindowStartupLocation = WindowStartupLocation.Manual;
            // ... to restore last known values.
            UserActionRecordings.InitWindowPlacement(UserActionID, this);
        }

        private void ReleaseUserActionRecordings()
        {
            UserActionRecordings.ReleaseWindowPlacement(UserActionID, this);
        }
    }
}
