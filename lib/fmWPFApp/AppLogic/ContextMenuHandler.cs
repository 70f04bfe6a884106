using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using fmInterfaceBase.Commands;
using fmWPFApp.Commands;
using fmWPFApp.UserInterface;
using fmWPFBase.Utilities;

namespace fmWPFApp.AppLogic
{
    /// <summary>
    /// Builds the context menus of the user interface description (one menu object per id). When the
    /// product uses the base settings menu (Globals.UsesBaseMenuSettings), the entry of the general
    /// settings (the first command of the menu SettingsMenuID) becomes a submenu with all settings pages.
    /// </summary>
    public class ContextMenuHandler
    {
        /// <summary>The description's menu of the settings pages, the general settings first.</summary>
        public const string SettingsMenuID = "settingsMenu";

        private static ContextMenuHandler sInstance;
        private readonly Dictionary<string, ContextMenu> mMenus = new Dictionary<string, ContextMenu>(StringComparer.OrdinalIgnoreCase);

        public static ContextMenuHandler Instance => sInstance ?? (sInstance = new ContextMenuHandler());

        /// <summary>The menu with the id, or null when the description has none.</summary>
        public ContextMenu GetContextMenuFromID(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            if (!mMenus.TryGetValue(id, out ContextMenu menu))
            {
                menu = Build(UserInterfaceBuilder.GetInstance().FindElement("ContextMenu", id));
                // A menu asked for before the description is loaded is built again once it is.
                if (menu != null)
                {
                    mMenus[id] = menu;
                }
            }
            return menu;
        }

        /// <summary>The menu marked main="true" in the description, or null.</summary>
        public ContextMenu GetMainMenu()
        {
            XElement main = UserInterfaceBuilder.GetInstance().Elements("ContextMenu").FirstOrDefault(e => (bool?)e.Attribute("main") == true);
            return main != null ? GetContextMenuFromID((string)main.Attribute("id")) : null;
        }

        private static ContextMenu Build(XElement description)
        {
            if (description == null)
            {
                return null;
            }
            ContextMenu menu = new ContextMenu();
            Fill(menu, description);
            return menu;
        }

        private static void Fill(ItemsControl menu, XElement description)
        {
            XElement settingsMenu = Globals.GetInstance()?.UsesBaseMenuSettings == true ? UserInterfaceBuilder.GetInstance().FindElement("ContextMenu", SettingsMenuID) : null;
            string generalSettings = (string)settingsMenu?.Element("Command")?.Attribute("id");
            foreach (XElement item in description.Elements())
            {
                if (item.Name == "Separator")
                {
                    menu.Items.Add(new Separator());
                    continue;
                }
                if (description != settingsMenu && generalSettings != null && string.Equals((string)item.Attribute("id"), generalSettings, StringComparison.OrdinalIgnoreCase))
                {
                    MenuItem settings = new MenuItem { Header = MultiLanguageUtil.TranslateStringID("Menu_Settings", (string)settingsMenu.Attribute("caption") ?? "Settings") };
                    Fill(settings, settingsMenu);
                    menu.Items.Add(settings);
                    continue;
                }
                CommandEntry entry = CommandEntryBuilder.Instance.FindCommandEntry((string)item.Attribute("id"));
                if (entry != null)
                {
                    AppCommand command = WPFCommandUtil.GetAppCommand(entry);
                    menu.Items.Add(new MenuItem
                    {
                        Header = entry.GetLabel(Globals.GetInstance()?.GetCommandContext())?.GetString() ?? entry.ID,
                        Command = command,
                        InputGestureText = UserInterfaceBuilder.GetInstance().GetShortcutText(command),
                    });
                }
            }
        }

        internal void Clear()
        {
            mMenus.Clear();
        }
    }
}
