using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Sylenix.Dental;
using MultiLanguageUtil = fmWPFBase.Utilities.MultiLanguageUtil;

namespace bridaLia.Controls
{
    /// <summary>
    /// Blank administration: one page for the blank types that new blanks are made of and one for
    /// the saved blanks (projects), each over its settings. The caller commits or rolls back the
    /// settings.
    /// </summary>
    public class BlankAdminWindow : Window
    {
        private readonly ProjectManagerControl mSavedBlanks;

        /// <param name="settings">Application settings being edited.</param>
        /// <param name="icons">Icon name per page string id.</param>
        /// <param name="pages">Page entries in the form "StringId|Fallback text".</param>
        /// <param name="showSavedBlanks">Whether the saved blanks page is offered.</param>
        public BlankAdminWindow(Properties settings, Dictionary<string, string> icons, List<string> pages, bool showSavedBlanks)
        {
            Settings = settings;
            Title = MultiLanguageUtil.TranslateStringID("Form_Settings_BlankAdmin", "Blank administration");
            Width = 800;
            Height = 600;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            TabControl tabs = new TabControl();
            for (int i = 0; i < pages.Count; i++)
            {
                string[] idText = pages[i].Split('|');
                StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
                if (icons != null && icons.TryGetValue(idText[0], out string icon))
                    header.Children.Add(new Image { Source = fmWPFBase.Converter.ImageConverter.ConvertImage(icon), Width = 24, Height = 24, Margin = new Thickness(0, 0, 4, 0) });
                header.Children.Add(new TextBlock { Text = MultiLanguageUtil.TranslateStringID(idText[0], idText.Length > 1 ? idText[1] : idText[0]), VerticalAlignment = VerticalAlignment.Center });
                TabItem tab = new TabItem { Header = header };
                if (i == 0)
                {
                    tab.Content = SettingsPage(new ListBox { ItemsSource = new BlankTypeSet().GetAll(), DisplayMemberPath = "Name" }, "newBlanks_");
                }
                else if (showSavedBlanks)
                {
                    mSavedBlanks = new ProjectManagerControl(null, BlankTypeDefault.None, ProjectManagerControl.PreFilterMode.None);
                    mSavedBlanks.InitUserActionRecordings();
                    mSavedBlanks.LoadBlankFinish += status => DialogResult = status == ProjectManagerControl.FinishStatus.Apply;
                    tab.Content = SettingsPage(mSavedBlanks, "savedBlank");
                }
                else
                {
                    continue;
                }
                tabs.Items.Add(tab);
                // Opened from an entry of the settings window, the window shows that entry's page.
                if (idText[0] == fmWPFApp.Controls.SettingsWindow.OpenedPage)
                    tabs.SelectedItem = tab;
            }

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            Button ok = new Button { Content = MultiLanguageUtil.TranslateStringID("General_OK", "OK"), IsDefault = true, MinWidth = 80, Margin = new Thickness(4) };
            ok.Click += (s, e) => DialogResult = true;
            buttons.Children.Add(ok);
            buttons.Children.Add(new Button { Content = MultiLanguageUtil.TranslateStringID("General_Cancel", "Cancel"), IsCancel = true, MinWidth = 80, Margin = new Thickness(4) });

            DockPanel root = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);
            root.Children.Add(tabs);
            Content = root;
            Closed += (s, e) => { mSavedBlanks?.ReleaseUserActionRecordings(); mSavedBlanks?.OnClosing(); mSavedBlanks?.OnRelease(); };
        }

        /// <summary>The application settings being edited.</summary>
        public Properties Settings { get; }

        /// <summary>A page: its list over the settings whose names start with the page's prefix.</summary>
        private UIElement SettingsPage(UIElement list, string settingsPrefix)
        {
            fmWPFApp.Controls.DentalPropertyGrid grid = new fmWPFApp.Controls.DentalPropertyGrid { SelectedObject = new PrefixDictionary(Settings, settingsPrefix), Margin = new Thickness(4), MinHeight = 120 };
            DockPanel page = new DockPanel();
            DockPanel.SetDock(grid, Dock.Bottom);
            page.Children.Add(grid);
            page.Children.Add(list);
            return page;
        }

        /// <summary>The settings whose names start with a prefix.</summary>
        private class PrefixDictionary : fmWPFApp.DataBinding.DentalPropertyDictionary
        {
            private readonly string mPrefix;

            public PrefixDictionary(Properties settings, string prefix) : base(settings, false)
            {
                mPrefix = prefix;
            }

            protected override bool IsPropertyVisible(string key, PropertyInfo propInfo)
            {
                return base.IsPropertyVisible(key, propInfo) && key.StartsWith(mPrefix, System.StringComparison.OrdinalIgnoreCase);
            }
        }

        public bool? ShowDialog(Window owner)
        {
            Owner = owner;
            return ShowDialog();
        }
    }
}
