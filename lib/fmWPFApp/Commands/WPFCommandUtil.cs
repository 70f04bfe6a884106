using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using fmInterfaceBase.Commands;
using fmWPFApp.UserInterface;

namespace fmWPFApp.Commands
{
    /// <summary>Connects command entries to WPF: one AppCommand per entry and the keyboard shortcuts of the main window.</summary>
    public static class WPFCommandUtil
    {
        private static readonly Dictionary<CommandEntry, AppCommand> sCommands = new Dictionary<CommandEntry, AppCommand>();

        /// <summary>The WPF command of the entry (the same object for the same entry).</summary>
        public static AppCommand GetAppCommand(CommandEntry cmdEntry)
        {
            if (cmdEntry == null)
            {
                return null;
            }
            if (!sCommands.TryGetValue(cmdEntry, out AppCommand command))
            {
                command = new AppCommand(cmdEntry);
                sCommands[cmdEntry] = command;
            }
            return command;
        }

        /// <summary>
        /// Adds the entry's shortcut from the user interface description to the main window's input
        /// bindings; returns the new binding, or null when the entry has no shortcut or there is no window.
        /// </summary>
        public static KeyBinding AddInputBinding(CommandEntry cmdEntry)
        {
            KeyGesture gesture = UserInterfaceBuilder.GetInstance().GetKeyGesture(cmdEntry);
            System.Windows.Window window = Globals.GetInstance()?.GetMainAppWindow() ?? Application.Current?.MainWindow;
            if (gesture == null || window == null)
            {
                return null;
            }
            KeyBinding binding = new KeyBinding(GetAppCommand(cmdEntry), gesture);
            window.InputBindings.Add(binding);
            return binding;
        }

        /// <summary>
        /// Runs the command that the command trigger dialog bound to the key combination (a command
        /// class name); false when none is bound or the command can't be executed now.
        /// </summary>
        public static bool RunCommandTrigger(System.Windows.Forms.Keys keyData)
        {
            if (!fmInterfaceBase.Windows.Dialogs.CommandTriggerDialog.Triggers.TryGetValue(keyData.ToString(), out string cmdName))
            {
                return false;
            }
            AppCommand command = GetAppCommand(CommandEntryBuilder.Instance.FindCommandEntry(cmdName));
            if (command == null || !command.CanExecute(null))
            {
                return false;
            }
            command.Execute(null);
            return true;
        }

        internal static void Clear()
        {
            sCommands.Clear();
        }
    }
}
