using System.Collections.Generic;
using fmInterfaceBase.Interaction.Events;

namespace fmInterfaceBase.Interaction.Navigation {
    /// <summary>
    /// Stacks of input handlers of a model view. A command pushes its handlers while it runs and pops them
    /// when it ends; the controller hands each event to the handler on top, or handles it itself if none.
    /// </summary>
    public class NavigationStack {
        private readonly List<MouseEventHandler> mMouseMove = new List<MouseEventHandler>();
        private readonly List<MouseButtonEventHandler> mMouseDown = new List<MouseButtonEventHandler>();
        private readonly List<MouseButtonEventHandler> mMouseUp = new List<MouseButtonEventHandler>();
        private readonly List<MouseButtonEventHandler> mMouseDoubleClick = new List<MouseButtonEventHandler>();
        private readonly List<KeyEventHandler> mKeyDown = new List<KeyEventHandler>();
        private readonly List<KeyEventHandler> mKeyUp = new List<KeyEventHandler>();

        public void PushMouseMoveHandler(MouseEventHandler handler) { mMouseMove.Add(handler); }
        public void PushMouseDownHandler(MouseButtonEventHandler handler) { mMouseDown.Add(handler); }
        public void PushMouseUpHandler(MouseButtonEventHandler handler) { mMouseUp.Add(handler); }
        public void PushMouseDoubleClickHandler(MouseButtonEventHandler handler) { mMouseDoubleClick.Add(handler); }
        public void PushKeyDownHandler(KeyEventHandler handler) { mKeyDown.Add(handler); }
        public void PushKeyUpHandler(KeyEventHandler handler) { mKeyUp.Add(handler); }

        public MouseEventHandler PopMouseMoveHandler() { return Pop(mMouseMove); }
        public MouseButtonEventHandler PopMouseDownHandler() { return Pop(mMouseDown); }
        public MouseButtonEventHandler PopMouseUpHandler() { return Pop(mMouseUp); }
        public MouseButtonEventHandler PopMouseDoubleClickHandler() { return Pop(mMouseDoubleClick); }
        public KeyEventHandler PopKeyDownHandler() { return Pop(mKeyDown); }
        public KeyEventHandler PopKeyUpHandler() { return Pop(mKeyUp); }

        /// <summary>Hands the event to the top mouse-move handler; false when there is none.</summary>
        public bool MouseMove(object sender, MouseEventArgs e) { var h = Top(mMouseMove); h?.Invoke(sender, e); return h != null; }
        public bool MouseDown(object sender, MouseButtonEventArgs e) { var h = Top(mMouseDown); h?.Invoke(sender, e); return h != null; }
        public bool MouseUp(object sender, MouseButtonEventArgs e) { var h = Top(mMouseUp); h?.Invoke(sender, e); return h != null; }
        public bool MouseDoubleClick(object sender, MouseButtonEventArgs e) { var h = Top(mMouseDoubleClick); h?.Invoke(sender, e); return h != null; }
        public bool KeyDown(object sender, KeyEventArgs e) { var h = Top(mKeyDown); h?.Invoke(sender, e); return h != null; }
        public bool KeyUp(object sender, KeyEventArgs e) { var h = Top(mKeyUp); h?.Invoke(sender, e); return h != null; }

        private static T Top<T>(List<T> list) where T : class {
            return list.Count > 0 ? list[list.Count - 1] : null;
        }

        private static T Pop<T>(List<T> list) where T : class {
            T top = Top(list);
            if (top != null)
                list.RemoveAt(list.Count - 1);
            return top;
        }
    }

    /// <summary>How mouse gestures navigate a model view (rotate, pan); implemented by the view's binding.</summary>
    public interface INavigationBinding {
        bool RotateEnabled { get; set; }
        /// <summary>True when the event is a pan gesture.</summary>
        bool Panning(MouseEventArgs e);
        /// <summary>True when the event is a rotate gesture.</summary>
        bool Rotating(MouseEventArgs e);
    }
}
