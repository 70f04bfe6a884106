using System;
using System.Windows.Input;
using fmInterfaceBase.Commands;

namespace fmWPFApp.Commands
{
    /// <summary>
    /// WPF command of a command entry: it can execute when the product's workflow and the command's
    /// own check allow it in the current context, and executing runs a new command (made by its
    /// parameterless constructor) in the handler.
    /// </summary>
    public class AppCommand : ICommand
    {
        public AppCommand(CommandEntry cmdEntry)
        {
            CmdEntry = cmdEntry;
        }

        public CommandEntry CmdEntry { get; }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            Type type = CmdEntry?.CmdType;
            if (type == null || type.GetConstructor(Type.EmptyTypes) == null || !ExeCommandUtil.GetInstance().CommandCanBeExecuted(type))
            {
                return false;
            }
            CommandHandler handler = CommandHandler.GetInstance();
            return handler != null && handler.CommandCanBeExecutedInContext(type, Globals.GetInstance()?.GetCommandContext());
        }

        public void Execute(object parameter)
        {
            if (!CanExecute(parameter))
            {
                return;
            }
            Command cmd = Activator.CreateInstance(CmdEntry.CmdType) as Command;
            if (cmd != null)
            {
                CommandHandler.GetInstance().CommandExe(cmd);
            }
        }
    }
}
