/*
 * Builds a column of buttons. Each one applies a camera action to the scene of the main window's
 * current model view and then calls SceneInvalid on its controller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Sylenix.Dental;

namespace fmWPFApp.Controls
{
    /// <summary>Touch navigation buttons (zoom, fit, rotate) for the main window's current model view.</summary>
    public class NavTouchControl : UserControl
    {
        public NavTouchControl()
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Vertical };
            // The zoom factors 1.25 and 0.8 are reciprocals (1.25 × 0.8 = 1), so one "+" followed
            // by one "-" returns to the same zoom.
            panel.Children.Add(CreateButton("+", s => s.Zoom(1.25)));
            panel.Children.Add(CreateButton("-", s => s.Zoom(0.8)));
            panel.Children.Add(CreateButton("[ ]", s => s.ZoomOut()));
            // Left and right turn by 15 about the Y axis through the origin, and up and down turn
            // about the X axis; the opposite signs undo each other.
            panel.Children.Add(CreateButton("<", s => s.RotateCamera(new Sylenix.Geo.Vector3d(0, 1, 0), -15, new Sylenix.Geo.Point3d(0d, 0d, 0d))));
            panel.Children.Add(CreateButton(">", s => s.RotateCamera(new Sylenix.Geo.Vector3d(0, 1, 0), 15, new Sylenix.Geo.Point3d(0d, 0d, 0d))));
            panel.Children.Add(CreateButton("^", s => s.RotateCamera(new Sylenix.Geo.Vector3d(1, 0, 0), -15, new Sylenix.Geo.Point3d(0d, 0d, 0d))));
            panel.Children.Add(CreateButton("v", s => s.RotateCamera(new Sylenix.Geo.Vector3d(1, 0, 0), 15, new Sylenix.Geo.Point3d(0d, 0d, 0d))));
            Content = panel;
        }

        /// <summary>
        /// The scene is looked up on each click rather than at construction, so the buttons act on
        /// whichever view is current; with no scene, a click does nothing.
        /// </summary>
        private static Button CreateButton(string text, Action<ModelScene3d> action)
        {
            Button button = new Button { Content = text, MinWidth = 40, MinHeight = 40, Margin = new Thickness(2) };
            button.Click += (s, e) =>
            {
                var controller = Globals.GetInstance()?.MainAppWindow?.ModelView?.Controller;
                if (controller?.Scene != null)
                {
                    action(controller.Scene);
                    // Runs after the action so that the controller is told about the changed
                    // camera.
                    controller.SceneInvalid();
                }
            };
            return button;
        }
    }
}
