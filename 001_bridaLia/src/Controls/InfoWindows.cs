/*
 * Provides small modal dialogs built on SmallDialogWindow, which sizes itself to its content and
 * places that content above an OK button and, when requested, a Cancel button. AboutWindow
 * supplies an image and text body with OK only. PrintProjectSettingsWindow builds editors for
 * print settings that write straight into the given Properties while the user edits.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Sylenix.Dental;
using MultiLanguageUtil = fmWPFBase.Utilities.MultiLanguageUtil;

namespace bridaLia.Controls
{
    /// <summary>Base of the small dialogs: content over an OK (and optionally cancel) button row.</summary>
    public abstract class SmallDialogWindow : Window
    {
        protected SmallDialogWindow(string title, UIElement content, bool withCancel)
        {
            Title = title;
            // The window takes the size of its body and cannot be resized.
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            Button ok = new Button { Content = MultiLanguageUtil.TranslateStringID("General_OK", "OK"), IsDefault = true, MinWidth = 80, Margin = new Thickness(4) };
            // Setting DialogResult ends ShowDialog with true; the Cancel button's IsCancel makes a
            // click or Esc end it with false.
            ok.Click += (s, e) => DialogResult = true;
            buttons.Children.Add(ok);
            if (withCancel)
                buttons.Children.Add(new Button { Content = MultiLanguageUtil.TranslateStringID("General_Cancel", "Cancel"), IsCancel = true, MinWidth = 80, Margin = new Thickness(4) });
            StackPanel root = new StackPanel { Margin = new Thickness(8) };
            root.Children.Add(content);
            root.Children.Add(buttons);
            Content = root;
        }

        public bool? ShowDialog(Window owner)
        {
            // A window cannot own itself, and a null owner keeps whatever owner was already set.
            if (owner != null && owner != this)
                Owner = owner;
            return ShowDialog();
        }
    }

    /// <summary>About box: the program's image, its version information and its description.</summary>
    public class AboutWindow : SmallDialogWindow
    {
        public AboutWindow(ImageSource image, string versionInfo)
            : base(MultiLanguageUtil.TranslateStringID("Form_About", "About"), Body(image, versionInfo), false)
        {
        }

        private static UIElement Body(ImageSource image, string versionInfo)
        {
            StackPanel body = new StackPanel();
            // The image is optional and limited to 400 pixels wide; missing version or description
            // text shows as empty.
            if (image != null)
                body.Children.Add(new Image { Source = image, MaxWidth = 400 });
            body.Children.Add(new TextBlock { Text = versionInfo ?? string.Empty, Margin = new Thickness(0, 8, 0, 8), TextWrapping = TextWrapping.Wrap });
            body.Children.Add(new TextBlock { Text = Globals.GetInstance()?.AboutDescription?.GetString() ?? string.Empty, Margin = new Thickness(0, 0, 0, 8), TextWrapping = TextWrapping.Wrap });
            return body;
        }
    }

    /// <summary>
    /// Print settings, edited in place: the two switches the print path reads (project document before the
    /// calculation, printing after it) and the other application settings whose names start with "print".
    /// </summary>
    public class PrintProjectSettingsWindow : SmallDialogWindow
    {
        /// <summary>
        /// These two keys are listed first, with fallback labels. printAutoAfterCalc also starts
        /// with "print", so the query below skips keys found here to avoid listing it twice.
        /// </summary>
        private static readonly Dictionary<string, string> PrintPathSettings = new Dictionary<string, string>
        {
            { "docOutAutoBeforeCalc", "Create the project document before the calculation" },
            { "printAutoAfterCalc", "Print the project document after the calculation" },
        };

        public PrintProjectSettingsWindow(Properties settings, string title)
            : base(title, Body(settings), true)
        {
        }

        private static UIElement Body(Properties settings)
        {
            StackPanel body = new StackPanel { MinWidth = 300 };
            if (settings == null)
                return body;
            // Lists the two dictionary keys even when the settings lack them, then the other
            // settings starting with "print" in any case, sorted by name. Example: with
            // printAutoAfterCalc, printTitle and printCopies the order is docOutAutoBeforeCalc,
            // printAutoAfterCalc, printCopies, printTitle.
            foreach (string name in PrintPathSettings.Keys.Concat(settings.GetProperties().Where(n => n.StartsWith("print", System.StringComparison.OrdinalIgnoreCase) && !PrintPathSettings.ContainsKey(n)).OrderBy(n => n)))
            {
                // Each handler below captures this key.
                string key = name;
                string label = MultiLanguageUtil.TranslateStringID("Setup_" + key, PrintPathSettings.TryGetValue(key, out string defaultText) ? defaultText : key);
                // A boolean value gets a check box; any other value, including a missing one, gets
                // a text box showing its text.
                if (settings.GetValue(key) is bool flag)
                {
                    CheckBox box = new CheckBox { Content = label, IsChecked = flag, Margin = new Thickness(0, 2, 0, 2) };
                    // Changes are written to the settings at once, on each click here and whenever
                    // the text box loses focus, whichever button later closes the dialog. The text
                    // box always writes a string.
                    box.Click += (s, e) => settings.SetValue(key, box.IsChecked == true);
                    body.Children.Add(box);
                }
                else
                {
                    body.Children.Add(new TextBlock { Text = label });
                    TextBox text = new TextBox { Text = settings.GetValue(key)?.ToString() ?? string.Empty, Margin = new Thickness(0, 0, 0, 4) };
                    text.LostFocus += (s, e) => settings.SetValue(key, text.Text);
                    body.Children.Add(text);
                }
            }
            return body;
        }
    }
}
