using System.Windows;
using System.Windows.Input;
using bridaLia.AppLogic;

namespace dorviTor.AppLogic
{
    public sealed partial class ModelViewListener
    {
        /// <summary>
        /// Moves the navigation reporting from the last scene view's model view to the new one: a
        /// press of a navigating (not the left) mouse button starts a navigation, its release ends it.
        /// </summary>
        private void UpdateNavigationBindings(SceneView sceneView, SceneView lastSceneView)
        {
            if (lastSceneView?.ModelView is UIElement lastView)
            {
                lastView.PreviewMouseDown -= OnNavigationMouseDown;
                lastView.PreviewMouseUp -= OnNavigationMouseUp;
            }
            if (sceneView?.ModelView is UIElement view)
            {
                view.PreviewMouseDown += OnNavigationMouseDown;
                view.PreviewMouseUp += OnNavigationMouseUp;
            }
        }

        private void OnNavigationMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left && mLastSceneView != null)
                OnNavigationChanged(true);
        }

        private void OnNavigationMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                OnNavigationChanged(false);
        }
    }
}
