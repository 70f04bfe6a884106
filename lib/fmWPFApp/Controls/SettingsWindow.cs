using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using fmWPFApp.Commands;
using fmWPFApp.DataBinding;
using fmWPFBase.Utilities;
using Sylenix.Dental;

namespace fmWPFApp.Controls
{
    /// <summary>
    /// Dialog that edits application settings in a property grid; the categories and extra pages
    /// are listed beside it. Choosing a category shows its settings (those without one are under
    /// Setup_cat_misc); choosing an extra page runs the command that shows that page's dialog, inside the
    /// settings command.
    /// OK closes with DialogResult true; the caller commits or rolls back.
    /// </summary>
    public class SettingsWindow : fmWPFBase.Window.ExtendedWindow
    {
        /// <summary>The category of the settings that name none.</summary>
        public const string MiscCategory = "Setup_cat_misc";

        /// <summary>The command showing each extra page, by the page's string id.</summary>
        private static readonly Dictionary<string, string> sPageCommands = new Dictionary<string, string>
        {
            { "Setup_PrintSettings", "PrintProjectSettings" },
            { "Form_Settings_BlankAdmin_NewBlanks", "BlankAdminDialog" },
            { "Form_Settings_BlankAdmin_SavedBlanks", "BlankAdminDialog" },
        };

        /// <summary>The string id of the extra page whose command runs now (its dialog shows that page first); null otherwise.</summary>
        public static string OpenedPage { get; private set; }

        private readonly DentalPropertyGrid mGrid = new DentalPropertyGrid();
        private readonly Properties mSettings;
        private string mCategory;

        /// <param name="icons">Category string id to icon name.</param>
        /// <param name="pages">Extra pages as "StringId|Fallback text".</param>
        public SettingsWindow(Properties settings, Dictionary<string, string> icons, List<string> pages)
        {
            Title = MultiLanguageUtil.TranslateStringID("Form_Settings_General", "General settings");
            Width = 800;
            Height = 600;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            mSettings = settings;
            ListBox index = new ListBox { Margin = new Thickness(4), MinWidth = 180 };
            foreach (KeyValuePair<string, string> category in icons ?? new Dictionary<string, string>())
            {
                StackPanel item = new StackPanel { Orientation = Orientation.Horizontal, Tag = category.Key };
                item.Children.Add(new Image { Source = fmWPFBase.Converter.ImageConverter.ConvertImage(category.Value), Width = 24, Height = 24, Margin = new Thickness(0, 0, 4, 0) });
                item.Children.Add(new TextBlock { Text = MultiLanguageUtil.TranslateStringID(category.Key, category.Key), VerticalAlignment = VerticalAlignment.Center });
                index.Items.Add(item);
            }
            foreach (string page in pages ?? new List<string>())
            {
                index.Items.Add(new TextBlock { Text = MultiLanguageUtil.TranslateStringID(page), Tag = page.Split('|')[0] });
            }
            index.SelectionChanged += (s, e) => OnIndexSelectionChanged(index, e);

            mGrid.SelectedObject = new CategoryDictionary(settings, null);
            mGrid.Margin = new Thickness(4);

            Button ok = new Button { Content = MultiLanguageUtil.TranslateStringID("General_OK", "OK"), IsDefault = true, MinWidth = 80, Margin = new Thickness(4) };
            // Focusing the button first makes an edited text box write its value.
            ok.Click += (s, e) => { ok.Focus(); DialogResult = true; };
            Button cancel = new Button { Content = MultiLanguageUtil.TranslateStringID("General_Cancel", "Cancel"), IsCancel = true, MinWidth = 80, Margin = new Thickness(4) };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            DockPanel root = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            DockPanel.SetDock(index, Dock.Left);
            root.Children.Add(buttons);
            root.Children.Add(index);
            root.Children.Add(mGrid);
            Content = root;
        }

        /// <summary>A category shows its settings; an extra page runs its command and the category shown before stays chosen.</summary>
        private void OnIndexSelectionChanged(ListBox index, SelectionChangedEventArgs e)
        {
            string id = (index.SelectedItem as FrameworkElement)?.Tag as string;
            if (id == null || !sPageCommands.TryGetValue(id, out string command))
            {
                mCategory = id;
            }
            else
            {
                index.SelectedItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
                // The page belongs to this window: its command runs inside the settings command (its edits join the
                // settings transaction) instead of as a new command of the handler, which would end the settings command.
                Type type = CommandEntryBuilder.Instance.FindCommandEntry(command)?.CmdType;
                OpenedPage = id;
                try
                {
                    (type != null ? Activator.CreateInstance(type) as fmInterfaceBase.Commands.Command : null)?.Execute(Globals.GetInstance()?.GetCommandContext());
                }
                finally
                {
                    OpenedPage = null;
                }
            }
            // Built again, as a page's dialog may have changed settings.
            mGrid.SelectedObject = new CategoryDictionary(mSettings, mCategory);
        }

        protected override void CloseAllContents()
        {
            base.CloseAllContents();
            mGrid.SelectedObject = null;
        }

        /// <summary>The settings of one category (all when the category is null).</summary>
        private class CategoryDictionary : DentalPropertyDictionary
        {
            private readonly string mCategory;

            public CategoryDictionary(Properties settings, string category) : base(settings, false)
            {
                mCategory = category;
            }

            protected override bool IsPropertyVisible(string key, PropertyInfo propInfo)
            {
                return base.IsPropertyVisible(key, propInfo) && (mCategory == null || (propInfo.Category ?? MiscCategory) == mCategory);
            }
        }
    }
}
