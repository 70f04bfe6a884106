/*
 * Defines the key codes and modifier flags that the model view's key and mouse events carry. Keys
 * gives each key one numeric value, with several spellings as aliases of that same value.
 * ModifierKeys is a bit set, so held modifiers combine with OR.
 */
namespace fmInterfaceBase.Interaction.Base {
    /// <summary>Key codes (values as in Windows Forms); lower-case and upper-case aliases are the same keys.</summary>
    public enum Keys {
        None = 0,
        /// <summary>
        /// An alias shares its value, so a switch cannot have both Back and bksp as separate case
        /// labels.
        /// </summary>
        Back = 8, bksp = Back,
        Tab = 9,
        Clear = 12,
        Enter = 13, Return = Enter, enter = Enter,
        ShiftKey = 16,
        ControlKey = 17,
        Menu = 18,
        Escape = 27, ESCAPE = Escape, esc = Escape,
        Space = 32,
        PageUp = 33,
        PageDown = 34,
        End = 35,
        Home = 36,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
        Insert = 45,
        Delete = 46, delete = Delete, del = Delete,
        /// <summary>
        /// The implicit values count up from 48, so D0..D9 are 48..57 and a digit is key minus D0;
        /// e.g. D7 is 55.
        /// </summary>
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        /// <summary>
        /// A..Z are 65..90; e.g. Keys.C is 67.
        /// </summary>
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        NumPad0 = 96, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply = 106,
        Add = 107,
        Subtract = 109,
        Decimal = 110,
        Divide = 111,
        F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    /// <summary>Modifier keys held with a key or mouse event.</summary>
    [System.Flags]
    public enum ModifierKeys {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        /// <summary>
        /// Each value is its own bit; e.g. Control | Shift is 6.
        /// </summary>
        Windows = 8
    }
}
