/*
 * WPF command that asks its owning PartItem to mark the part's height in the blank as evaluated.
 * It is always enabled and does nothing when built without a parent.
 */
using System;
using System.Windows.Input;

namespace bridaLia.DataBinding
{
    public class HeightInBlankCommand : ICommand
    {
        private PartItem mParent;
        public HeightInBlankCommand(PartItem parent)
        {
            mParent = parent;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }
        /// <summary>
        /// Forwarding to CommandManager.RequerySuggested lets WPF query CanExecute again on its
        /// usual triggers.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            if (mParent != null)
            {
                mParent.EvaluateHeightInBlank();
            }
        }
    }
}
