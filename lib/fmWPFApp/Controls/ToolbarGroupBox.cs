using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using fmInterfaceBase.Commands;
using fmWPFApp.Commands;
using fmWPFBase.Controls.UserControls;

namespace fmWPFApp.Controls
{
    /// <summary>A captioned group of command buttons of a toolbar; a button is shown while the workflow allows its command.</summary>
    public class ToolbarGroupBox : GroupBox
    {
        private readonly WrapPanel mPanel = new WrapPanel();
        private readonly List<CommandButton> mButtons = new List<CommandButton>();

        public ToolbarGroupBox(string caption)
        {
            Header = caption;
            Content = mPanel;
        }

        /// <summary>Adds a button for the entry (nothing for a missing entry).</summary>
        public CommandButton AddCommand(CommandEntry entry, string imageName)
        {
            if (entry == null)
            {
                return null;
            }
            CommandButton button = new CommandButton
            {
                CommandName = entry.CmdType.Name,
                // Looked up by this name (e.g. "SetViewTopButton" by the view toolbar's highlighting).
                Name = entry.CmdType.Name + "Button",
                Label = entry.GetLabel(Globals.GetInstance()?.GetCommandContext())?.GetString() ?? entry.ID,
                Command = WPFCommandUtil.GetAppCommand(entry),
                UsedInToolbar = true,
            };
            imageName = string.IsNullOrEmpty(imageName) ? entry.GetIconName(Globals.GetInstance()?.GetCommandContext()) : imageName;
            if (!string.IsNullOrEmpty(imageName))
            {
                button.ImageSrc = imageName;
            }
            mButtons.Add(button);
            mPanel.Children.Add(button);
            return button;
        }

        public List<CommandButton> GetAllButtons()
        {
            return new List<CommandButton>(mButtons);
        }

        /// <summary>The button of the command with the given class name, or null.</summary>
        public CommandButton TryFindButton(string commandName)
        {
            return mButtons.Find(b => b.CommandName == commandName);
        }

        /// <summary>Shows the button when the workflow allows its command, hides it otherwise; returns the result.</summary>
        public bool CanBaseCmdBeShown(CommandButton button)
        {
            if (button == null)
            {
                return false;
            }
            AppCommand command = button.Command as AppCommand;
            bool show = command?.CmdEntry?.CmdType == null || ExeCommandUtil.GetInstance().CommandCanBeExecuted(command.CmdEntry.CmdType);
            button.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            return show;
        }

        /// <summary>Updates the buttons' visibility; true when at least one is shown (the group hides itself otherwise).</summary>
        public bool CheckHasVisibleElements()
        {
            bool any = false;
            foreach (CommandButton button in mButtons)
            {
                any |= CanBaseCmdBeShown(button);
            }
            Visibility = any ? Visibility.Visible : Visibility.Collapsed;
            return any;
        }
    }
}
