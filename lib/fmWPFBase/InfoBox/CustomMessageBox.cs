/*
 * Shows a message box and returns the pressed button as an InformationBoxResult. ShowMessageBox
 * sorts its loose arguments by type, builds the button list from the button set and any labels,
 * and picks a default. Modal boxes with no content and no labels, and with a button set up to
 * YesNoCancel, go to WPF's MessageBox, with results mapped both ways; all others are built as a
 * CustomMessageBox window. Non-modal windows return None at once and stay in the static list until
 * their Closed event. Modal ones block in ShowDialog and return the result stored by CloseDown.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace InfoBox
{
    /// <summary>
    /// Message box. Plain boxes are shown with WPF's MessageBox; boxes with own content, own button
    /// labels or non-modal ones are shown in this window. Returns the button pressed.
    /// </summary>
    public class CustomMessageBox : Window
    {
        /// <summary>Modal boxes block until closed; non-modal ones are listed in NonModalWnds while open.</summary>
        public enum ShowStyle { Modal, NonModal }

        /// <summary>
        /// Holds a window from the moment it is shown non-modally until its Closed handler or
        /// ReleaseNonModalWnd removes it.
        /// </summary>
        private static readonly List<Window> mNonModalWnds = new List<Window>();

        /// <summary>The non-modal boxes that are open.</summary>
        public static List<Window> NonModalWnds => mNonModalWnds;

        /// <summary>
        /// Stays None when the window is closed by its title bar rather than a button.
        /// </summary>
        private InformationBoxResult mResult = InformationBoxResult.None;
        private CheckBox mCheckBox;
        /// <summary>
        /// Set by the Closed handler so CloseDown only stores the result once the window has
        /// already closed.
        /// </summary>
        private bool mClosed;

        private CustomMessageBox(string text, string caption, List<KeyValuePair<string, InformationBoxResult>> buttons,
            InformationBoxResult defaultResult, UIElement content, Style contentStyle, bool showCheckBox = false) {
            Title = caption ?? string.Empty;
            SizeToContent = SizeToContent.WidthAndHeight;
            MinWidth = 300;
            MaxWidth = 800;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = text ?? string.Empty, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) });
            if (content != null) {
                var host = new ContentControl { Content = content, Margin = new Thickness(0, 0, 0, 12) };
                // The style is applied only if its TargetType fits the ContentControl host; any
                // other style is ignored.
                if (contentStyle != null && contentStyle.TargetType.IsInstanceOfType(host))
                    host.Style = contentStyle;
                panel.Children.Add(host);
            }
            if (showCheckBox) {
                mCheckBox = new CheckBox { Content = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Msg_DontAskAgain", "Don't ask again"), Margin = new Thickness(0, 0, 0, 12) };
                panel.Children.Add(mCheckBox);
            }
            var buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var b in buttons) {
                // The button whose result equals the default becomes IsDefault, so Enter presses
                // it.
                var button = new Button { Content = b.Key, MinWidth = 80, Margin = new Thickness(6, 0, 0, 0), IsDefault = b.Value == defaultResult };
                InformationBoxResult result = b.Value;
                // Each button's handler closes the window with the result captured for that
                // button.
                button.Click += (s, e) => CloseDown(result);
                buttonPanel.Children.Add(button);
            }
            panel.Children.Add(buttonPanel);
            Content = panel;
            // Unlisting here covers every way of closing, including the title bar.
            Closed += (s, e) => { mClosed = true; mNonModalWnds.Remove(this); };
        }

        /// <summary>Closes the box with the given result.</summary>
        public void CloseDown(InformationBoxResult result) {
            // The result is stored before Close so ShowDialog's caller reads it once the dialog
            // returns.
            mResult = result;
            if (!mClosed)
                Close();
        }

        /// <summary>Closes a non-modal box and forgets it.</summary>
        public static void ReleaseNonModalWnd(Window wnd) {
            if (wnd == null)
                return;
            // Unlists the window first; the Closed handler's second Remove then finds nothing. A
            // CustomMessageBox closed this way reports Cancel.
            mNonModalWnds.Remove(wnd);
            if (wnd is CustomMessageBox box)
                box.CloseDown(InformationBoxResult.Cancel);
            else
                wnd.Close();
        }

        public static InformationBoxResult Show(string text, params object[] args) {
            return ShowMessageBox(text, args);
        }

        /// <summary>
        /// Shows a box. The arguments after the text are taken by their type, in any order: caption
        /// (string), button labels (string[]), InformationBoxButtons, InformationBoxIcon,
        /// InformationBoxDefaultButton or InformationBoxResult (default button), decision styles,
        /// ShowStyle, content (UIElement) and its Style.
        /// </summary>
        public static InformationBoxResult ShowMessageBox(string text, params object[] args) {
            string caption = string.Empty;
            string[] labels = null;
            var buttons = InformationBoxButtons.OK;
            var icon = InformationBoxIcon.None;
            int defaultIndex = 0;
            InformationBoxResult? defaultResult = null;
            var style = ShowStyle.Modal;
            UIElement content = null;
            Style contentStyle = null;
            // Each argument is matched by its runtime type, and later ones overwrite earlier ones
            // of the same type, e.g. two strings leave the second as caption. Unknown types are
            // skipped.
            foreach (object a in args ?? new object[0]) {
                switch (a) {
                    case string s: caption = s; break;
                    case string[] l: labels = l; break;
                    case InformationBoxButtons b: buttons = b; break;
                    case InformationBoxIcon i: icon = i; break;
                    case InformationBoxDefaultButton d: defaultIndex = (int)d; break;
                    case InformationBoxResult r: defaultResult = r; break;
                    // A decision style fills the default only while none is set, so the first
                    // action style wins. An InformationBoxResult argument, even a later one,
                    // overwrites it.
                    case InformationBoxDecisionStyle[] ds:
                        foreach (var d in ds)
                            if (d != null && d.IsAction && defaultResult == null) defaultResult = d.Decision;
                        break;
                    case ShowStyle ss: style = ss; break;
                    case UIElement u: content = u; break;
                    case Style st: contentStyle = st; break;
                }
            }
            var list = GetButtons(buttons);
            // Labels replace the texts in order and keep each button's result. For example, YesNo
            // with labels {"Save"} gives "Save" (Yes) and "No"; surplus labels are dropped.
            for (int n = 0; labels != null && n < labels.Length && n < list.Count; n++)
                list[n] = new KeyValuePair<string, InformationBoxResult>(labels[n], list[n].Value);
            // An explicit result wins; otherwise the default-button index is clamped to the last
            // button. For example, Button3 (2) with YesNo gives Min(2, 1) = 1, which is No.
            InformationBoxResult def = defaultResult ?? list[System.Math.Min(defaultIndex, list.Count - 1)].Value;

            // The comparison relies on the enum order OK, OKCancel, YesNo, YesNoCancel (0 to 3),
            // the only sets that ToMessageBoxButton maps. OKOpenInLicenseCenter and User1 always
            // get the own window.
            if (content == null && labels == null && style == ShowStyle.Modal && buttons <= InformationBoxButtons.YesNoCancel) {
                Window owner = Application.Current?.MainWindow;
                // Owning the box by the main window only while it is visible. A hidden main window
                // would leave the box without a visible parent.
                MessageBoxResult res = owner != null && owner.IsVisible
                    ? MessageBox.Show(owner, text ?? string.Empty, caption, ToMessageBoxButton(buttons), ToImage(icon), ToMessageBoxResult(def))
                    : MessageBox.Show(text ?? string.Empty, caption, ToMessageBoxButton(buttons), ToImage(icon), ToMessageBoxResult(def));
                return FromMessageBoxResult(res);
            }
            var box = new CustomMessageBox(text, caption, list, def, content, contentStyle);
            Window main = Application.Current?.MainWindow;
            // Without a visible main window the box is centred on the screen instead of on its
            // owner.
            if (main != null && main != box && main.IsVisible)
                box.Owner = main;
            else
                box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (style == ShowStyle.NonModal) {
                mNonModalWnds.Add(box);
                box.Show();
                // A non-modal box returns before the user answers, so its result is never reported
                // to the caller.
                return InformationBoxResult.None;
            }
            box.ShowDialog();
            return box.mResult;
        }

        /// <summary>Shows a modal box with a "don't ask again" check box; checkState tells whether the user checked it.</summary>
        public static InformationBoxResult ShowMessageBox(out System.Windows.Forms.CheckState checkState, string text, string caption,
            InformationBoxButtons buttons, InformationBoxIcon icon) {
            // Here the first button is always the default, and owner and centring follow the same
            // rules as the other overload.
            var list = GetButtons(buttons);
            var box = new CustomMessageBox(text, caption, list, list[0].Value, null, null, true);
            Window main = Application.Current?.MainWindow;
            if (main != null && main.IsVisible)
                box.Owner = main;
            else
                box.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            box.ShowDialog();
            // The check box always exists here because the window is built with showCheckBox true.
            // Only Checked or Unchecked is returned.
            checkState = box.mCheckBox.IsChecked == true ? System.Windows.Forms.CheckState.Checked : System.Windows.Forms.CheckState.Unchecked;
            return box.mResult;
        }

        /// <summary>
        /// Each result maps to a fixed English label and a result; ShowMessageBox may swap the
        /// labels. Any set not listed, OK included, yields one OK button.
        /// </summary>
        private static List<KeyValuePair<string, InformationBoxResult>> GetButtons(InformationBoxButtons buttons) {
            var list = new List<KeyValuePair<string, InformationBoxResult>>();
            void Add(string label, InformationBoxResult r) => list.Add(new KeyValuePair<string, InformationBoxResult>(label, r));
            switch (buttons) {
                case InformationBoxButtons.OKCancel: Add("OK", InformationBoxResult.OK); Add("Cancel", InformationBoxResult.Cancel); break;
                case InformationBoxButtons.YesNo: Add("Yes", InformationBoxResult.Yes); Add("No", InformationBoxResult.No); break;
                case InformationBoxButtons.YesNoCancel: Add("Yes", InformationBoxResult.Yes); Add("No", InformationBoxResult.No); Add("Cancel", InformationBoxResult.Cancel); break;
                case InformationBoxButtons.OKOpenInLicenseCenter: Add("OK", InformationBoxResult.OK); Add("Open in license center", InformationBoxResult.OpenInLicenseCenter); break;
                case InformationBoxButtons.User1: Add("OK", InformationBoxResult.User1); break;
                default: Add("OK", InformationBoxResult.OK); break;
            }
            return list;
        }

        /// <summary>
        /// OKOpenInLicenseCenter and User1 fall to OK, but ShowMessageBox never sends them here.
        /// </summary>
        private static MessageBoxButton ToMessageBoxButton(InformationBoxButtons b) {
            switch (b) {
                case InformationBoxButtons.OKCancel: return MessageBoxButton.OKCancel;
                case InformationBoxButtons.YesNo: return MessageBoxButton.YesNo;
                case InformationBoxButtons.YesNoCancel: return MessageBoxButton.YesNoCancel;
                default: return MessageBoxButton.OK;
            }
        }

        private static MessageBoxImage ToImage(InformationBoxIcon i) {
            switch (i) {
                case InformationBoxIcon.Information: return MessageBoxImage.Information;
                case InformationBoxIcon.Question: return MessageBoxImage.Question;
                case InformationBoxIcon.Warning: return MessageBoxImage.Warning;
                case InformationBoxIcon.Error:
                case InformationBoxIcon.CriticalError: return MessageBoxImage.Error;
                default: return MessageBoxImage.None;
            }
        }

        /// <summary>
        /// Results MessageBox has no equivalent for become None, so such a default falls back to
        /// MessageBox's own choice.
        /// </summary>
        private static MessageBoxResult ToMessageBoxResult(InformationBoxResult r) {
            switch (r) {
                case InformationBoxResult.OK: return MessageBoxResult.OK;
                case InformationBoxResult.Cancel: return MessageBoxResult.Cancel;
                case InformationBoxResult.Yes: return MessageBoxResult.Yes;
                case InformationBoxResult.No: return MessageBoxResult.No;
                default: return MessageBoxResult.None;
            }
        }

        private static InformationBoxResult FromMessageBoxResult(MessageBoxResult r) {
            switch (r) {
                case MessageBoxResult.OK: return InformationBoxResult.OK;
                case MessageBoxResult.Cancel: return InformationBoxResult.Cancel;
                case MessageBoxResult.Yes: return InformationBoxResult.Yes;
                case MessageBoxResult.No: return InformationBoxResult.No;
                default: return InformationBoxResult.None;
            }
        }
    }
}
