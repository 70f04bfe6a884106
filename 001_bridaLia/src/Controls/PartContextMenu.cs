/*
 * Builds a part list's context menu anew each time it opens: the clicked element is traced to its
 * entry's part, and each menu item runs a newly created command for that part through the command
 * handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Sylenix.Dental;
using Sylenix.Utils;
using bridaLia.Commands;
using bridaLia.DataBinding;
using fmInterfaceBase.Commands;

namespace bridaLia.Controls
{
    /// <summary>
    /// Context menu of the part entries of a list (PartBlankItem): lock or unlock the part of the
    /// entry right-clicked (LockObject) and delete it (DeleteObject, which asks first when set so).
    /// </summary>
    public static class PartContextMenu
    {
        public static void Attach(ItemsControl list)
        {
            list.ContextMenu = new ContextMenu();
            list.ContextMenuOpening += (s, e) =>
            {
                DependencyObject container = ItemsControl.ContainerFromElement(list, e.OriginalSource as DependencyObject);
                NestedPart part = container == null ? null : (list.ItemContainerGenerator.ItemFromContainer(container) as PartBlankItem)?.Part;
                CommandContext cc = Globals.GetInstance()?.GetCommandContext();
                // Items are rebuilt on every opening, so the labels and enabled states reflect the
                // part under the click at that moment.
                list.ContextMenu.Items.Clear();
                // Setting Handled keeps the menu from opening when the click hit no entry, or hit
                // an entry that is not a PartBlankItem.
                if (part == null)
                {
                    e.Handled = true;
                    return;
                }
                list.ContextMenu.Items.Add(Item(LockObject.GetLabel(cc, part), LockObject.CanBeExecuted(cc, part), () => new LockObject(part)));
                list.ContextMenu.Items.Add(Item(DeleteObject.GetLabel(cc, part), DeleteObject.CanBeExecuted(cc, part), () => new DeleteObject(part)));
            };
        }

        private static MenuItem Item(LocString label, bool enabled, Func<Command> create)
        {
            MenuItem item = new MenuItem { Header = label.GetString(), IsEnabled = enabled };
            // create runs at click time, so each click hands the handler a fresh command.
            item.Click += (s, e) => CommandHandler.GetInstance()?.CommandExe(create());
            return item;
        }
    }
}
