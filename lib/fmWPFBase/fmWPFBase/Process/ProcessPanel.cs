/*
 * Marks an element as busy for the span of a using block. The constructor disables the element,
 * lays a dark translucent adorner over it and starts a wait cursor. Dispose removes the adorner,
 * restores the element's previous enabled state and stops the cursor. Because the earlier enabled
 * state is stored, an element that was already disabled stays disabled afterwards.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace fmWPFBase.Process
{
    /// <summary>
    /// While it exists (using block) the given element is covered by a busy overlay and disabled, and
    /// the wait cursor is shown.
    /// </summary>
    public class ProcessPanel : IDisposable
    {
        private readonly FrameworkElement mElement;
        private readonly bool mWasEnabled;
        private readonly WaitCursor mWaitCursor = new WaitCursor();
        private BusyAdorner mAdorner;

        public ProcessPanel(FrameworkElement element) {
            mElement = element;
            // With a null element only the wait cursor, created with its field, is shown.
            if (mElement == null)
                return;
            mWasEnabled = mElement.IsEnabled;
            mElement.IsEnabled = false;
            // When no adorner layer is found above the element, no overlay is drawn, but the
            // element is still disabled.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(mElement);
            if (layer != null) {
                mAdorner = new BusyAdorner(mElement);
                layer.Add(mAdorner);
            }
            Utilities.WindowUtil.WaitForRendering();
        }

        public void Dispose() {
            if (mElement != null) {
                if (mAdorner != null)
                    AdornerLayer.GetAdornerLayer(mElement)?.Remove(mAdorner);
                mAdorner = null;
                // Restores the earlier state rather than setting true.
                mElement.IsEnabled = mWasEnabled;
            }
            mWaitCursor.Dispose();
        }

        private class BusyAdorner : Adorner
        {
            public BusyAdorner(UIElement element) : base(element) {
                IsHitTestVisible = true;
            }

            protected override void OnRender(DrawingContext dc) {
                // Alpha 96 of 255 darkens the whole render size of the element.
                dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(96, 0, 0, 0)), null, new Rect(AdornedElement.RenderSize));
            }
        }
    }
}
