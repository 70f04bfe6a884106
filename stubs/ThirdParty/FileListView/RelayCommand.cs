// Stand-in for the file list view's command helper (FileListView.Command): an ICommand that runs an action.
using System;
using System.Windows.Input;

namespace FileListView.Command {
    public class RelayCommand : ICommand {
        private readonly Action mExecute;

        public RelayCommand(Action execute) {
            mExecute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => mExecute();
    }
}
