using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using fmInterfaceBase.Commands;
using Sylenix.Utils;

namespace bridaLia.Controls
{
    public partial class ProjectManagerControl
    {
        /// <summary>
        /// The menu of the listed projects (resource "ItemContextMenu"): move to archive and delete. Its items
        /// share the list's view model, from which the commands read the selected project.
        /// </summary>
        private ContextMenu CreateItemContextMenu()
        {
            ContextMenu menu = new ContextMenu();
            menu.SetBinding(FrameworkElement.DataContextProperty, new Binding("PlacementTarget.DataContext") { RelativeSource = RelativeSource.Self });
            AddItemCommand(menu, MoveProjectToArchive.GetLabel(null), item => new MoveProjectToArchive { MItem = item });
            AddItemCommand(menu, DeleteProjectItem.GetLabel(null), item => new DeleteProjectItem { MItem = item });
            return menu;
        }

        internal static void AddItemCommand(ContextMenu menu, LocString label, Func<MenuItem, Command> create)
        {
            MenuItem item = new MenuItem { Header = label.GetString() };
            item.Click += (s, e) => CommandHandler.GetInstance()?.CommandExe(create(item));
            menu.Items.Add(item);
        }
    }
}
