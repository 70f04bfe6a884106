/*
 * Shows the pontic positions found among the selected objects, using a
 * PonticSelectionPrepareViewModel over a blank model. The view model is initialized on the first
 * load only, the host can replace the model and the selection through UpdateFromModel, and
 * OnClosing detaches the control's handlers before closing the view model.
 */
using Sylenix.Dental;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace bridaLia.Controls
{
    /// <summary>
    /// Interaction logic for PonticSelectionPrepareControl.xaml
    /// </summary>
    public partial class PonticSelectionPrepareControl : UserControl
    {
        public PonticSelectionPrepareControl(BlankModel model, List<Object> selectedObjects)
        {
            InitializeComponent();

            DataContext = new PonticSelectionPrepareViewModel(model, selectedObjects);
            Loaded += OnLoadedFirst;
            Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        public void UpdateFromModel(BlankModel model, List<Object> selectedObjects)
        {
            ViewModel?.UpdateFromModel(model, selectedObjects);
        }

        void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            // Removing itself makes this a one-shot initializer, while OnLoaded stays attached
            // until OnClosing.
            Loaded -= OnLoadedFirst;

            ViewModel?.OnLoaded();
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
        }
        void OnUnloaded(object sender, RoutedEventArgs e)
        {
        }

        public PonticSelectionPrepareViewModel ViewModel
        {
            get { return (DataContext as PonticSelectionPrepareViewModel); }
        }

        #region IOperationControl

        public void OnClosing()
        {
            // Detaching all three handlers here also covers a control that was never loaded, where
            // the one-shot handler is still attached.
            Loaded -= OnLoadedFirst;
            Loaded -= OnLoaded;
            this.Unloaded -= OnUnloaded;

            ViewModel?.OnClosing();
        }

        public void OnRelease()
        {
            ViewModel?.OnRelease();
        }

        #endregion
    }
}
