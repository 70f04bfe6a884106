using System.Windows.Controls;
using System.Windows.Input;

namespace fmWPFBase.Themes
{
    /// <summary>Behaviour shared by the application's styled controls.</summary>
    public static class StyleGlobals
    {
        /// <summary>Lets a scroll viewer pass the mouse wheel on to its parent when it can't scroll further.</summary>
        public static void HandleScrollViewer(ScrollViewer scrollViewer) {
            if (scrollViewer == null)
                return;
            scrollViewer.PreviewMouseWheel -= OnPreviewMouseWheel;
            scrollViewer.PreviewMouseWheel += OnPreviewMouseWheel;
        }

        private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            var sv = (ScrollViewer)sender;
            bool atEnd = e.Delta < 0 ? sv.VerticalOffset >= sv.ScrollableHeight : sv.VerticalOffset <= 0;
            if (!atEnd || e.Handled || !(sv.Parent is System.Windows.UIElement parent))
                return;
            e.Handled = true;
            parent.RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = System.Windows.UIElement.MouseWheelEvent, Source = sv });
        }
    }
}
