/*
 * A toggle button whose content is a stacked image over a centered, wrapping label. Each setter of
 * the image name, text or visibility flags calls Update, which rebuilds both children from the
 * stored fields. Size changes and the circle flag call UpdateClip. When IsToggable is false, the
 * OnToggle override skips the base toggle, so a click still raises Click but leaves IsChecked
 * unchanged, and only code that sets IsChecked directly can check it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using fmWPFBase.Image;

namespace fmWPFBase.Controls.UserControls
{
    /// <summary>
    /// Toggle button choosing a mode (ModeKey): image and/or label, optionally round. A button that
    /// is not toggable acts as a plain button and never stays checked.
    /// </summary>
    public class ModeChoiceButton : ToggleButton
    {
        private readonly System.Windows.Controls.Image mImage = new System.Windows.Controls.Image { Stretch = Stretch.Uniform };
        private readonly TextBlock mLabel = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center };
        private string mImageSrc;
        private string mText;
        private bool mImageVisible = true;
        private bool mLabelVisible = true;
        private bool mIsCircleStyle;

        public ModeChoiceButton() {
            var panel = new StackPanel();
            panel.Children.Add(mImage);
            panel.Children.Add(mLabel);
            Content = panel;
            // The circle clip needs ActualWidth and ActualHeight, which are only known after
            // layout, so it is rebuilt on every size change.
            SizeChanged += (s, e) => UpdateClip();
            // Runs with no image name and no text yet, so both parts start collapsed.
            Update();
        }

        /// <summary>The mode the button chooses.</summary>
        public string ModeKey { get; set; }

        /// <summary>When false a click does not check the button.</summary>
        public bool IsToggable { get; set; } = true;

        public string ImageSrc {
            get => mImageSrc;
            set { mImageSrc = value; Update(); }
        }

        public string Label {
            get => mText;
            set { mText = value; Update(); }
        }

        public string ToolTipLabel {
            get => ToolTip as string;
            // An empty text clears the tooltip instead of showing an empty one.
            set => ToolTip = string.IsNullOrEmpty(value) ? null : value;
        }

        public bool ImageVisible {
            get => mImageVisible;
            set { mImageVisible = value; Update(); }
        }

        public bool LabelVisible {
            get => mLabelVisible;
            set { mLabelVisible = value; Update(); }
        }

        /// <summary>The size of the button.</summary>
        public double ItemWidth {
            get => Width;
            set => Width = value;
        }

        public double ItemHeight {
            get => Height;
            set => Height = value;
        }

        /// <summary>Shows the button as a circle.</summary>
        public bool IsCircleStyle {
            get => mIsCircleStyle;
            set { mIsCircleStyle = value; UpdateClip(); }
        }

        protected override void OnToggle() {
            // Skipping the base call keeps IsChecked unchanged while Click is still raised.
            if (IsToggable)
                base.OnToggle();
        }

        private void Update() {
            // An empty name sets no image rather than asking ImageHandler for one.
            mImage.Source = string.IsNullOrEmpty(mImageSrc) ? null : ImageHandler.GetImage(mImageSrc);
            // The image is collapsed when hidden or when no source was set, so the label takes its
            // space.
            mImage.Visibility = mImageVisible && mImage.Source != null ? Visibility.Visible : Visibility.Collapsed;
            mLabel.Text = mText ?? string.Empty;
            // The label is collapsed when hidden or when the text is null or empty.
            mLabel.Visibility = mLabelVisible && !string.IsNullOrEmpty(mText) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void UpdateClip() {
            // Before the first layout ActualWidth is 0, so no clip is set. The ellipse uses half
            // the actual width and height, so it is a circle only for a square button: 64 by 64
            // gives radius 32 centered at (32, 32), while 64 by 40 gives an ellipse.
            Clip = mIsCircleStyle && ActualWidth > 0
                ? new EllipseGeometry(new Point(ActualWidth / 2, ActualHeight / 2), ActualWidth / 2, ActualHeight / 2) : null;
        }
    }
}
