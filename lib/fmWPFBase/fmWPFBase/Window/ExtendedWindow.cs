using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace fmWPFBase.Window
{
    /// <summary>
    /// Window of the application: follows language changes (OnLanguageChanged), releases its contents
    /// once when closed (CloseAllContents), can be shown modal over an owner and can grey out its
    /// content while something else has the user's attention (ShowDeactivationMask).
    /// </summary>
    public class ExtendedWindow : System.Windows.Window
    {
        private bool mContentsClosed;
        private Adorner mMask;
        private readonly Globals mGlobals;

        public ExtendedWindow() {
            mGlobals = Globals.GetInstance();
            if (mGlobals != null)
                mGlobals.LanguageChangedEvent += OnGlobalLanguageChanged;
        }

        private void OnGlobalLanguageChanged() {
            if (Dispatcher.CheckAccess())
                OnLanguageChanged();
            else
                Dispatcher.Invoke(OnLanguageChanged);
        }

        /// <summary>Called after the user interface language changed; derivations update their texts.</summary>
        protected virtual void OnLanguageChanged() {
        }

        /// <summary>Called once when the window closed; derivations release their contents.</summary>
        protected virtual void CloseAllContents() {
        }

        protected override void OnClosed(EventArgs e) {
            if (mGlobals != null)
                mGlobals.LanguageChangedEvent -= OnGlobalLanguageChanged;
            if (!mContentsClosed) {
                mContentsClosed = true;
                CloseAllContents();
            }
            base.OnClosed(e);
        }

        /// <summary>Shows the window modal over the owner (when given and not this window).</summary>
        public bool? ShowDialog(System.Windows.Window owner) {
            if (owner != null && owner != this && owner.IsLoaded)
                Owner = owner;
            else if (Owner == null)
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            return ShowDialog();
        }

        /// <summary>Covers the window's content with a dark, input-blocking mask while show is true.</summary>
        public virtual void ShowDeactivationMask(bool show) {
            if (!(Content is UIElement content))
                return;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(content);
            if (layer == null)
                return;
            if (show && mMask == null) {
                mMask = new MaskAdorner(content);
                layer.Add(mMask);
            } else if (!show && mMask != null) {
                layer.Remove(mMask);
                mMask = null;
            }
        }

        private class MaskAdorner : Adorner
        {
            public MaskAdorner(UIElement element) : base(element) {
            }

            protected override void OnRender(DrawingContext dc) {
                dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(128, 0, 0, 0)), null, new Rect(AdornedElement.RenderSize));
            }
        }
    }
}
