using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace fmWPFBase.Utilities
{
    /// <summary>TextBlock helpers.</summary>
    public static class TextBlockUtils
    {
        /// <summary>When on, a text block shows its full text as tool tip while the text is cut off.</summary>
        public static void SetAutoTooltip(TextBlock textBlock, bool on) {
            if (textBlock == null)
                return;
            // The handler is detached first, so calling with true twice does not attach it twice.
            textBlock.SizeChanged -= OnSizeChanged;
            if (on) {
                textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                textBlock.SizeChanged += OnSizeChanged;
                Update(textBlock);
            } else {
                // This also clears a tool tip set by other code.
                textBlock.ClearValue(FrameworkElement.ToolTipProperty);
            }
        }

        private static void OnSizeChanged(object sender, SizeChangedEventArgs e) {
            // Only size changes refresh the tool tip; changing Text alone does not.
            Update((TextBlock)sender);
        }

        private static void Update(TextBlock textBlock) {
            var text = new FormattedText(textBlock.Text ?? string.Empty, CultureInfo.CurrentCulture, textBlock.FlowDirection,
                new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                textBlock.FontSize, Brushes.Black, VisualTreeHelper.GetDpi(textBlock).PixelsPerDip);
            // The 0.5 tolerance keeps rounding from giving a tool tip to text that fits; text
            // 100.3 wide in a block 100 wide shows none. The text is measured as one line.
            bool trimmed = text.Width > textBlock.ActualWidth + 0.5;
            textBlock.ToolTip = trimmed ? textBlock.Text : null;
        }
    }
}
