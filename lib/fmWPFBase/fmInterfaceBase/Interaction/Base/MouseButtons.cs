/*
 * Mouse-button types for interaction events. MouseButton wraps a MouseButtons flag value and
 * converts implicitly from this framework's enums and from the Windows Forms and WPF button types.
 * Equality compares only the wrapped value, so a button converted from any of these sources
 * compares equal to the matching static field.
 */
namespace fmInterfaceBase.Interaction.Base {
    /// <summary>Mouse buttons (values as in Windows Forms).</summary>
    [System.Flags]
    public enum MouseButtons {
        None = 0,
        /// <summary>
        /// These values match Windows Forms' MouseButtons, so the cast in the conversion below
        /// keeps the same button.
        /// </summary>
        Left = 0x100000, LeftButton = Left,
        Right = 0x200000, RightButton = Right,
        Middle = 0x400000, MiddleButton = Middle,
        XButton1 = 0x800000,
        XButton2 = 0x1000000
    }

    /// <summary>State of a mouse button in an event; the button names stand for "pressed" when a button is compared.</summary>
    public enum MouseButtonStates {
        /// <summary>
        /// All of these names equal 0, so Released, Up, None and the others are interchangeable.
        /// </summary>
        Released = 0, RELEASED = Released, Up = Released, Off = Released, None = Released, Nothing = Released,
        ReleasedRightButton = Released,
        Pressed = 1, Down = Pressed,
        /// <summary>
        /// Left is 2, apart from Pressed (1), and it is the only state the conversion turns into a
        /// button.
        /// </summary>
        Left = 2, LeftButton = Left, LEFT_MOUSEBUTTON_DOWN = Left
    }

    /// <summary>Which button an event is about; compares equal with every button enum the callers use.</summary>
    public struct MouseButton : System.IEquatable<MouseButton> {
        private readonly MouseButtons mButton;

        public MouseButton(MouseButtons button) { mButton = button; }

        public static readonly MouseButton None = new MouseButton(MouseButtons.None);
        public static readonly MouseButton Left = new MouseButton(MouseButtons.Left);
        public static readonly MouseButton Right = new MouseButton(MouseButtons.Right);
        public static readonly MouseButton Middle = new MouseButton(MouseButtons.Middle);

        public MouseButtons Button => mButton;

        public static implicit operator MouseButton(MouseButtons b) { return new MouseButton(b); }
        public static implicit operator MouseButtons(MouseButton b) { return b.mButton; }
        public static implicit operator MouseButton(System.Windows.Forms.MouseButtons b) { return new MouseButton((MouseButtons)(int)b); }

        /// <summary>
        /// Every state except Left becomes None, Pressed included.
        /// </summary>
        public static implicit operator MouseButton(MouseButtonStates s) {
            switch (s) {
                case MouseButtonStates.Left: return Left;
                default: return None;
            }
        }

        /// <summary>
        /// The unmatched case is XButton2, the only WPF button left after the four cases.
        /// </summary>
        public static implicit operator MouseButton(System.Windows.Input.MouseButton b) {
            switch (b) {
                case System.Windows.Input.MouseButton.Left: return Left;
                case System.Windows.Input.MouseButton.Right: return Right;
                case System.Windows.Input.MouseButton.Middle: return Middle;
                case System.Windows.Input.MouseButton.XButton1: return new MouseButton(MouseButtons.XButton1);
                default: return new MouseButton(MouseButtons.XButton2);
            }
        }

        /// <summary>
        /// Only the exact flag value counts, so Left|Right is not equal to Left.
        /// </summary>
        public static bool operator ==(MouseButton a, MouseButton b) { return a.mButton == b.mButton; }
        public static bool operator !=(MouseButton a, MouseButton b) { return a.mButton != b.mButton; }
        public bool Equals(MouseButton other) { return mButton == other.mButton; }
        public override bool Equals(object obj) { return obj is MouseButton b && Equals(b); }
        /// <summary>
        /// The hash is the flag value, which keeps it consistent with Equals.
        /// </summary>
        public override int GetHashCode() { return (int)mButton; }
        public override string ToString() { return mButton.ToString(); }
    }
}
