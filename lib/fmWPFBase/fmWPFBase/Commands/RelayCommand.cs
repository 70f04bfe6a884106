using System;
using System.Windows.Input;

namespace fmWPFBase.Commands
{
    /// <summary>A command that runs the given action, when the optional condition allows.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action mExecute;
        private readonly Func<bool> mCanExecute;

        public RelayCommand(Action execute) : this(execute, null) {
        }

        public RelayCommand(Action execute, Func<bool> canExecute) {
            mExecute = execute ?? throw new ArgumentNullException(nameof(execute));
            mCanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) {
            return mCanExecute == null || mCanExecute();
        }

        public void Execute(object parameter) {
            if (CanExecute(parameter))
                mExecute();
        }

        /// <summary>Tells bound controls to ask CanExecute again (sender: the command when not given).</summary>
        public void RaiseCanExecuteChanged(object sender = null) {
            CanExecuteChanged?.Invoke(sender ?? this, EventArgs.Empty);
        }
    }
}
