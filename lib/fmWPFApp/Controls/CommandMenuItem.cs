using System;
using System.Windows.Controls;
using fmInterfaceBase.Commands;
using fmWPFApp.Commands;

namespace fmWPFApp.Controls
{
    /// <summary>Menu item of a command named by its class name (as in the user interface description): shows the command's label and runs it.</summary>
    public class CommandMenuItem : MenuItem
    {
        /// <summary>The class name of the command.</summary>
        public string CommandName { get; set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            CommandEntry entry = CommandEntryBuilder.Instance.FindCommandEntry(CommandName);
            Command = WPFCommandUtil.GetAppCommand(entry);
            Header = entry?.GetLabel(Globals.GetInstance()?.GetCommandContext())?.GetString() ?? CommandName;
        }
    }
}
