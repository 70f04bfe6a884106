using fmInterfaceBase.Interaction.Base;

namespace fmInterfaceBase.Interaction.Events {
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
    public delegate bool DragEventHandler(object sender, DragEventArgs e);

    /// <summary>A mouse event of the model view: position and the state of each button.</summary>
    public class MouseEventArgs : System.EventArgs {
        /// <summary>The left button, to compare with a changed button.</summary>
        public static readonly Base.MouseButton LEFT_MOUSE = Base.MouseButton.Left;

        public MouseEventArgs(Point position, MouseButtonStates leftButton, MouseButtonStates middleButton, MouseButtonStates rightButton) {
            Position = position ?? new Point();
            LeftButton = leftButton;
            MiddleButton = middleButton;
            RightButton = rightButton;
        }

        public Point Position { get; }
        public MouseButtonStates LeftButton { get; }
        public MouseButtonStates MiddleButton { get; }
        public MouseButtonStates RightButton { get; }
        public ModifierKeys Modifiers { get; set; }
        public int Delta { get; set; }
        public bool Handled { get; set; }

        /// <summary>True when all three buttons are in the given state.</summary>
        public bool CheckAllButtonStates(MouseButtonStates state) {
            return Same(LeftButton, state) && Same(MiddleButton, state) && Same(RightButton, state);
        }

        private static bool Same(MouseButtonStates a, MouseButtonStates b) {
            return (a == MouseButtonStates.Released) == (b == MouseButtonStates.Released);
        }
    }

    /// <summary>A mouse button press or release: which button changed and how often it was clicked.</summary>
    public class MouseButtonEventArgs : MouseEventArgs {
        public MouseButtonEventArgs(Point position, MouseButtonStates leftButton, MouseButtonStates middleButton, MouseButtonStates rightButton, Base.MouseButton changedButton, int clicks)
            : base(position, leftButton, middleButton, rightButton) {
            ChangedButton = changedButton;
            Clicks = clicks;
        }

        public Base.MouseButton ChangedButton { get; }
        public int Clicks { get; }
    }

    /// <summary>Button names as the event namespace spells them.</summary>
    public static class MouseButton {
        public static readonly Base.MouseButton Left = Base.MouseButton.Left;
        public static readonly Base.MouseButton Right = Base.MouseButton.Right;
        public static readonly Base.MouseButton Middle = Base.MouseButton.Middle;
    }

    /// <summary>A key event of the model view.</summary>
    public class KeyEventArgs : System.EventArgs {
        public KeyEventArgs(Keys key, ModifierKeys modifiers) {
            Key = key;
            Modifiers = modifiers;
        }

        public Keys Key { get; }
        public ModifierKeys Modifiers { get; }
        public bool Handled { get; set; }
    }

    /// <summary>Something dropped on the model view: its data and where.</summary>
    public class DragEventArgs : System.EventArgs {
        public DragEventArgs(object data, Point position) {
            Data = data;
            Position = position ?? new Point();
        }

        public object Data { get; }
        public Point Position { get; }
        public bool Handled { get; set; }
    }
}
