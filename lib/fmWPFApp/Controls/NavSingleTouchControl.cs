/*
 * Two toggle buttons work as a pair: checking one unchecks the other and sets RotateEnabled on the
 * navigation binding of the main window's current model view. Rotate starts checked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace fmWPFApp.Controls
{
    /// <summary>Chooses what a one-finger drag does in the current model view: rotate, or pan when rotating is off.</summary>
    public class NavSingleTouchControl : UserControl
    {
        private readonly ToggleButton mRotate = new ToggleButton { Content = "Rotate", IsChecked = true, MinHeight = 40, Margin = new Thickness(2) };
        private readonly ToggleButton mPan = new ToggleButton { Content = "Pan", MinHeight = 40, Margin = new Thickness(2) };

        public NavSingleTouchControl()
        {
            mRotate.Checked += (s, e) => SetRotate(true);
            mPan.Checked += (s, e) => SetRotate(false);
            StackPanel panel = new StackPanel { Orientation = Orientation.Vertical };
            panel.Children.Add(mRotate);
            panel.Children.Add(mPan);
            Content = panel;
        }

        private void SetRotate(bool rotate)
        {
            // Setting the other button to false raises Unchecked, which is not handled here, so
            // this does not loop back into SetRotate.
            mRotate.IsChecked = rotate;
            mPan.IsChecked = !rotate;
            // When there is no window, view, controller or binding yet, only the buttons change.
            var binding = Globals.GetInstance()?.MainAppWindow?.ModelView?.Controller?.NavigationBinding;
            if (binding != null)
            {
                binding.RotateEnabled = rotate;
            }
        }
    }
}
