using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using fmWPFApp.DataBinding;
using fmWPFBase.Utilities;
using Sylenix.Dental;

namespace fmWPFApp.Controls
{
    /// <summary>
    /// Dialog that edits application settings in a property grid; the categories and extra pages
    /// are listed beside it. OK closes with DialogResult true; the caller commits or rolls back.
    /// </summary>
    public class SettingsWindow : fmWPFBase.Window.ExtendedWindow
    {
        private readonly DentalPropertyGrid mGrid = new DentalPropertyGrid();

        /// <param name="icons">Category string id to icon name.</param>
        /// <param name="pages">Extra pages as "StringId|Fallback text".</param>
        public SettingsWindow(Properties settings, Dictionary<string, string> icons, List<string> pages)
        {
            Title = MultiLanguageUtil.TranslateStringID("Form_Settings_General", "General settings");
            Width = 800;
            Height = 600;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            ListBox index = new ListBox { Margin = new Thickness(4), MinWidth = 180 };
            foreach (KeyValuePair<string, string> category in icons ?? new Dictionary<string, string>())
            {
                StackPanel item = new StackPanel { Orientation = Orientation.Horizontal };
                item.Children.Add(new Image { Source = fmWPFBase.Converter.ImageConverter.ConvertImage(category.Value), Width = 24, Height = 24, Margin = new Thickness(0, 0, 4, 0) });
                item.Children.Add(new TextBlock { Text = MultiLanguageUtil.TranslateStringID(category.Key, category.Key), VerticalAlignment = VerticalAlignment.Center });
                index.Items.Add(item);
            }
            foreach (string page in pages ?? new List<string>())
            {
                index.Items.Add(new TextBlock { Text = MultiLanguageUtil.TranslateStringID(page) });
            }

            mGrid.SelectedObject = new DentalPropertyDictionary(settings, false);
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

        protected override void CloseAllContents()
        {
            base.CloseAllContents();
            mGrid.SelectedObject = null;
        }
    }
}
