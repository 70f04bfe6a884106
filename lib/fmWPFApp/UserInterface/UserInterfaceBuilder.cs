using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using fmInterfaceBase.Commands;
using fmWPFApp.Commands;
using fmWPFApp.Controls;

namespace fmWPFApp.UserInterface
{
    /// <summary>
    /// Builds toolbars, context menus, mode bars, message links and shortcuts from the product's user
    /// interface description, the file fmUserInterface.xml in config\UIComponentPath:
    /// &lt;UserInterface&gt; with &lt;Toolbar id&gt;&lt;Group caption&gt;&lt;Command id image/&gt;,
    /// &lt;ContextMenu id main&gt;&lt;Command id/&gt;&lt;Separator/&gt;, &lt;ModeBar id&gt;&lt;Mode key label image/&gt;,
    /// &lt;Link message command/&gt; and &lt;Shortcut command gesture/&gt;.
    /// </summary>
    public class UserInterfaceBuilder
    {
        public const string FileName = "fmUserInterface.xml";
        private static UserInterfaceBuilder sInstance;
        private readonly List<ToolbarGroupBox> mBuiltGroups = new List<ToolbarGroupBox>();
        private readonly Dictionary<string, int> mPageVersions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private XElement mRoot = new XElement("UserInterface");
        private int mVersion;

        public static UserInterfaceBuilder GetInstance()
        {
            return sInstance ?? (sInstance = new UserInterfaceBuilder());
        }

        /// <summary>The product's folder of UI components, relative to the config folder, with a trailing backslash.</summary>
        public string UIComponentPath { get; set; } = "UIComponents\\";

        /// <summary>The full path of the description file.</summary>
        public string DescriptionFile
        {
            get
            {
                string relative = (@"..\..\config\" + UIComponentPath + FileName).Replace('\\', Path.DirectorySeparatorChar);
                return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relative));
            }
        }

        /// <summary>
        /// Reads the description; a missing file gives an empty user interface. The shortcuts of the
        /// product's shortcut file and then of the overlay's (Globals.ShortcutsFilePath[Overlay], each
        /// &lt;Shortcut command gesture/&gt; under any root) go before the description's, so the overlay's win.
        /// </summary>
        public void Load()
        {
            string file = DescriptionFile;
            mRoot = File.Exists(file) ? XDocument.Load(file).Root ?? new XElement("UserInterface") : new XElement("UserInterface");
            foreach (string shortcutFile in new[] { Globals.GetInstance()?.ShortcutsFilePath, Globals.GetInstance()?.ShortcutsFilePathOverlay })
            {
                if (!string.IsNullOrEmpty(shortcutFile) && File.Exists(shortcutFile))
                {
                    mRoot.AddFirst(XDocument.Load(shortcutFile).Root?.Elements("Shortcut"));
                }
            }
            mVersion++;
        }

        /// <summary>Updates the shown state of the built toolbars (e.g. after the workflow changed).</summary>
        public void Update()
        {
            mBuiltGroups.RemoveAll(g => g.Parent == null && !g.IsLoaded);
            foreach (ToolbarGroupBox group in mBuiltGroups)
            {
                group.CheckHasVisibleElements();
            }
        }

        /// <summary>The description element of the given kind and id, or null.</summary>
        internal XElement FindElement(string kind, string id)
        {
            return mRoot.Elements(kind).FirstOrDefault(e => string.Equals((string)e.Attribute("id"), id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>All description elements of the given kind.</summary>
        internal IEnumerable<XElement> Elements(string kind)
        {
            return mRoot.Elements(kind);
        }

        #region Toolbars
        /// <summary>One group box per group of the page's toolbar; empty when the page has none.</summary>
        public List<UIElement> GetToolbarsForPage(string pageId)
        {
            List<UIElement> result = new List<UIElement>();
            XElement toolbar = FindElement("Toolbar", pageId);
            if (toolbar != null)
            {
                foreach (XElement group in toolbar.Elements("Group"))
                {
                    ToolbarGroupBox box = new ToolbarGroupBox((string)group.Attribute("caption"));
                    foreach (XElement command in group.Elements("Command"))
                    {
                        box.AddCommand(CommandEntryBuilder.Instance.FindCommandEntry((string)command.Attribute("id")), (string)command.Attribute("image"));
                    }
                    mBuiltGroups.Add(box);
                    result.Add(box);
                }
            }
            mPageVersions[pageId ?? string.Empty] = mVersion;
            return result;
        }

        /// <summary>True when the description changed since the page's toolbars were last built.</summary>
        public bool HasChangesToolbarsForPage(string pageId)
        {
            return !mPageVersions.TryGetValue(pageId ?? string.Empty, out int version) || version != mVersion;
        }

        /// <summary>The page's toolbar as one panel, or null when the description has none.</summary>
        public FrameworkElement GetBasicToolbar(string pageId)
        {
            if (FindElement("Toolbar", pageId) == null)
            {
                return null;
            }
            CommandButtonToolbar panel = new CommandButtonToolbar(pageId);
            foreach (UIElement element in GetToolbarsForPage(pageId))
            {
                panel.Children.Add(element);
            }
            return panel;
        }

        /// <summary>The toolbar of a named set (same description as a page).</summary>
        public FrameworkElement GetToolbarForSet(string setName)
        {
            return GetBasicToolbar(setName);
        }
        #endregion

        #region Shortcuts
        /// <summary>The key gesture the description gives the entry's command, or null.</summary>
        public KeyGesture GetKeyGesture(CommandEntry cmdEntry)
        {
            string text = GetGestureText(cmdEntry?.CmdType?.Name);
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            try
            {
                return new KeyGestureConverter().ConvertFromInvariantString(text) as KeyGesture;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The commands that the description and the shortcut files give a shortcut, each once.</summary>
        public IEnumerable<string> GetShortcutCommands()
        {
            return mRoot.Elements("Shortcut").Select(e => (string)e.Attribute("command")).Distinct(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The shortcut text shown beside the command (e.g. "Ctrl+S"), or an empty string.</summary>
        public string GetShortcutText(AppCommand appCmd)
        {
            KeyGesture gesture = GetKeyGesture(appCmd?.CmdEntry);
            return gesture != null ? gesture.GetDisplayStringForCulture(System.Globalization.CultureInfo.CurrentCulture) : string.Empty;
        }

        private string GetGestureText(string commandName)
        {
            if (string.IsNullOrEmpty(commandName))
            {
                return null;
            }
            XElement shortcut = mRoot.Elements("Shortcut").FirstOrDefault(e => string.Equals((string)e.Attribute("command"), commandName, StringComparison.OrdinalIgnoreCase));
            return (string)shortcut?.Attribute("gesture");
        }
        #endregion

        internal void Clear()
        {
            mBuiltGroups.Clear();
            mPageVersions.Clear();
            mRoot = new XElement("UserInterface");
            WPFCommandUtil.Clear();
        }
    }
}
