using System.Windows;
using System.Windows.Controls;
using fmWPFBase.Image;

namespace fmWPFBase.Controls.UserControls
{
    /// <summary>Button of a command: its image (by name) and label, with the shortcut in the tool tip.</summary>
    public class CommandButton : Button
    {
        private readonly System.Windows.Controls.Image mImage = new System.Windows.Controls.Image { Stretch = System.Windows.Media.Stretch.None };
        private readonly TextBlock mLabel = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 0, 0) };
        private string mImageSrc;
        private string mText;
        private string mInputGestureText;

        public CommandButton() {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(mImage);
            panel.Children.Add(mLabel);
            Content = panel;
            Update();
        }

        /// <summary>The name of the command the button runs.</summary>
        public string CommandName { get; set; }

        /// <summary>True when the button stands in a toolbar (shown even while its command is hidden in menus).</summary>
        public bool UsedInToolbar { get; set; }

        /// <summary>The name of the image shown (see ImageHandler).</summary>
        public string ImageSrc {
            get => mImageSrc;
            set { mImageSrc = value; Update(); }
        }

        public string Label {
            get => mText;
            set { mText = value; Update(); }
        }

        /// <summary>The keyboard shortcut shown in the tool tip.</summary>
        public string InputGestureText {
            get => mInputGestureText;
            set { mInputGestureText = value; Update(); }
        }

        private void Update() {
            mImage.Source = string.IsNullOrEmpty(mImageSrc) ? null : ImageHandler.GetImage(mImageSrc);
            mImage.Visibility = mImage.Source == null ? Visibility.Collapsed : Visibility.Visible;
            mLabel.Text = mText ?? string.Empty;
            mLabel.Visibility = string.IsNullOrEmpty(mText) ? Visibility.Collapsed : Visibility.Visible;
            string tip = string.IsNullOrEmpty(mInputGestureText) ? mText : mText + " (" + mInputGestureText + ")";
            ToolTip = string.IsNullOrEmpty(tip) ? null : tip;
        }
    }
}
