using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Sylenix.Dental;
using MultiLanguageUtil = fmWPFBase.Utilities.MultiLanguageUtil;

namespace bridaLia.Controls
{
    /// <summary>
    /// Blank administration: one page for the blank types that new blanks are made of and one for
    /// the saved blanks (projects). The caller commits or rolls back the settings.
    /// </summary>
    public class BlankAdminWindow : Window
    {
        private readonly ProjectManagerControl mSavedBlanks;

        /// <param name="settings">Application settings being edited.</param>
        /// <param name="icons">Icon name per page entry.</param>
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
                TabItem tab = new TabItem { Header = MultiLanguageUtil.TranslateStringID(idText[0], idText.Length > 1 ? idText[1] : idText[0]) };
                if (icons != null && icons.TryGetValue(pages[i], out string icon))
                    tab.Tag = icon;
                if (i == 0)
                {
                    tab.Content = new ListBox { ItemsSource = new BlankTypeSet().GetAll(), DisplayMemberPath = "Name" };
                }
                else if (showSavedBlanks)
                {
                    mSavedBlanks = new ProjectManagerControl(null, BlankTypeDefault.None, ProjectManagerControl.PreFilterMode.None);
                    mSavedBlanks.InitUserActionRecordings();
                    mSavedBlanks.LoadBlankFinish += status => DialogResult = status == ProjectManagerControl.FinishStatus.Apply;
                    tab.Content = mSavedBlanks;
                }
                else
                {
                    continue;
                }
                tabs.Items.Add(tab);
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

        public bool? ShowDialog(Window owner)
        {
            Owner = owner;
            return ShowDialog();
        }
    }
}
