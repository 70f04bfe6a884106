/*
 * Answers whether a mouse event pans or rotates one view by matching it against the view's
 * bindings. When the view gives no WPFMouseKeyBinding, panning falls back to the middle button and
 * rotating to the right button.
 */
using fmInterfaceBase.Interaction.Events;
using fmInterfaceBase.Interaction.Navigation;

namespace fmWPFApp.Interaction.WPF
{
    /// <summary>Decides from the view's mouse/key bindings whether a mouse gesture pans or rotates.</summary>
    public class WPFNavigationBinding : INavigationBinding
    {
        /// <summary>Told when a navigation starts (true) or stops (false).</summary>
        public delegate void NavigationChangedHandler(bool started);

        private readonly WPFOpenGLModelView mView;

        public WPFNavigationBinding(WPFOpenGLModelView view)
        {
            mView = view;
        }

        public bool RotateEnabled { get; set; } = true;

        public bool Panning(MouseEventArgs e)
        {
            return (mView.PanMouseKeyBinding as WPFMouseKeyBinding ?? sDefaultPan).Matches(e);
        }

        public bool Rotating(MouseEventArgs e)
        {
            // Panning is checked first, so if both bindings match the same event, the gesture
            // pans; with RotateEnabled false, no event rotates.
            return RotateEnabled && !Panning(e) && (mView.RotateMouseKeyBinding as WPFMouseKeyBinding ?? sDefaultRotate).Matches(e);
        }

        /// <summary>
        /// Setting values 1 and 0 give the middle and right buttons, both without modifiers.
        /// </summary>
        private static readonly WPFMouseKeyBinding sDefaultPan = new WPFMouseKeyBinding(1);
        private static readonly WPFMouseKeyBinding sDefaultRotate = new WPFMouseKeyBinding(0);
    }
}
