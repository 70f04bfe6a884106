/*
 * Puts a view model built from the nested parts list into DataContext. It hands the first Loaded
 * event and the copy button click on to that view model. Destroy removes the PropertyChanged
 * handler and tells the view model it is closing, so the owner should call it when the control is
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using bridaLia.Commands;
using Sylenix.Dental;
using fmWPFBase.Interfaces;

namespace bridaLia.Controls.Calculation
{
    public partial class PartMessageControl : UserControl, IDestroyable
    {
        public PartMessageControl(List<NestedPart> nParts)
        {
            this.InitializeComponent();

            this.DataContext = new PartMessageViewModel(nParts);

            this.ViewModel.PropertyChanged += OnPropertyChanged;
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(Object sender, RoutedEventArgs e)
        {
            // Unhooking here means the view model's OnLoaded runs only once, even if the control
            // is unloaded and later added to the visual tree again.
            this.Loaded -= OnLoaded;
            if (this.ViewModel != null)
            {
                this.ViewModel.OnLoaded();
            }
        }

        public PartMessageViewModel ViewModel
        {
            get { return this.DataContext as PartMessageViewModel; }
        }

        private void OnPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
        }

        private void OnCopyToClipboardClick(Object sender, RoutedEventArgs e)
        {
            // The null-conditional call does nothing if DataContext has been replaced by an object
            // of another type.
            this.ViewModel?.OnCopyToClipboard();
        }

        public void Destroy()
        {
            this.Loaded -= OnLoaded;

            if (this.ViewModel != null)
            {
                this.ViewModel.PropertyChanged -= OnPropertyChanged;
                this.ViewModel.OnClosing();
            }
        }
    }
}
