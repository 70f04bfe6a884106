/*
 * Holds the state of a dialog that asks for a part name, and checks that name. Apply and Cancel
 * each set ResultApplied and then Close, and a window listening to these turns them into its
 * dialog result and closes. Apply is enabled only while PartName is non-empty, and each change to
 * PartName re-announces PartNameValid and the command's can-execute state. PartNameValidationRule
 * applies the same non-empty test to a bound value.
 */
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using fmWPFBase.Utilities;
using fmWPFBase.Commands;

#pragma warning disable CS1591

// ReSharper disable once CheckNamespace
namespace bridaLia.Controls.PartProperties
{
    public class PartNameViewModel : INotifyPropertyChanged
    {
        #region construction
        public PartNameViewModel()
        {
            // Apply has a can-execute check, while Cancel is always allowed.
            ApplyCommand = new RelayCommand(Execute_Apply, CanExecute_Apply);
            CancelCommand = new RelayCommand(Execute_Cancel);
        }
        #endregion

        #region data-bound properties
        public RelayCommand ApplyCommand { get; set; }
        /// <summary>
        /// ResultApplied is set before Close so that a listener has the result before the close
        /// request arrives.
        /// </summary>
        void Execute_Apply()
        {
            // Inform the window about the result of the dialog.
            ResultApplied = true;
            // Close the window.
            Close = true;
        }
        bool CanExecute_Apply()
        {
            return PartNameValid;
        }

        public RelayCommand CancelCommand { get; set; }
        /// <summary>
        /// ResultApplied starts false, so on Cancel its setter normally raises nothing and the
        /// listener receives only Close.
        /// </summary>
        void Execute_Cancel()
        {
            // Inform the window about the result of the dialog.
            ResultApplied = false;
            // Close the window.
            Close = true;
        }

        private bool mResultApplied;
        public bool ResultApplied
        {
            get
            {
                return mResultApplied;
            }
            set
            {
                if (mResultApplied != value)
                {
                    mResultApplied = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private bool mClose;
        public bool Close
        {
            get
            {
                return mClose;
            }
            set
            {
                // Setters notify only on a real change. Once Close is true it stays true, and
                // setting it to true again raises nothing.
                if (mClose != value)
                {
                    mClose = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string mPartName = string.Empty;
        public string PartName
        {
            get
            {
                return mPartName;
            }
            set
            {
                if (mPartName != value)
                {
                    mPartName = value;
                    NotifyPropertyChanged();
                    // PartNameValid has no setter, so its change is announced here.
                    // RaiseCanExecuteChanged makes bound Apply controls re-query CanExecute_Apply.
                    NotifyPropertyChanged( nameof(PartNameValid) );
                    ApplyCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public bool PartNameValid
        {
            get
            {
                // Only null or "" fail, so a name made of spaces, such as " ", counts as valid.
                return !string.IsNullOrEmpty(PartName);
            }
        }
        #endregion
        
        //implement INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name. A null or empty name is ignored
        /// rather than raised.
        /// </summary>
        private void NotifyPropertyChanged( [CallerMemberName] string propertyName = null )
        {
            if( string.IsNullOrEmpty( propertyName ) )
                return;
            this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }
    }

    public class PartNameValidationRule : ValidationRule
    {
        /// <summary>
        /// Accepts either the raw string or a BindingExpression whose DataItem is a
        /// PartNameViewModel, in which case that model's PartName is checked. WPF passes a
        /// BindingExpression when the rule runs at the updated-value steps. Null, any other type,
        /// or an empty name is invalid.
        /// </summary>
        public override ValidationResult Validate( object value, CultureInfo cultureInfo )
        {
            if( value != null )
            {
                string partName = string.Empty;
                if( value is string partNameStr )
                {
                    partName = partNameStr;
                }
                else if( value is BindingExpression bindingExpression )
                {
                    if( bindingExpression.DataItem is PartNameViewModel dataItem )
                    {
                        partName = dataItem.PartName;
                    }
                }

                if( !string.IsNullOrEmpty( partName ) )
                {
                    return ValidationResult.ValidResult;
                }
            }

            // The error text comes from MultiLanguageUtil.TranslateStringID, called with the ID
            // "ComponentAdmin_NameNeeded" and the English text as its second argument.
            return new ValidationResult(false, MultiLanguageUtil.TranslateStringID("ComponentAdmin_NameNeeded", "Name can't be empty.") );
        }
    }
}
