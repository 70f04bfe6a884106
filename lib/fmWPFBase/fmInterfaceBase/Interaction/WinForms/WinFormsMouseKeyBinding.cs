/*
 * Answers whether a key is held down right now. Control, Shift and Alt are read from the Windows
 * Forms modifier state, and any other key is looked up through WPF's keyboard.
 */
using fmInterfaceBase.Interaction.Base;

namespace fmInterfaceBase.Interaction.WinForms {
    /// <summary>Keyboard state queries for Windows Forms hosted views.</summary>
    public static class WinFormsMouseKeyBinding {
        /// <summary>True while the key is held down.</summary>
        public static bool IsKeyDown_Static(Keys key) {
            // The three modifier cases test flags in this snapshot instead of polling the key
            // itself.
            System.Windows.Forms.Keys mods = System.Windows.Forms.Control.ModifierKeys;
            switch (key) {
                case Keys.ControlKey: return (mods & System.Windows.Forms.Keys.Control) != 0;
                case Keys.ShiftKey: return (mods & System.Windows.Forms.Keys.Shift) != 0;
                case Keys.Menu: return (mods & System.Windows.Forms.Keys.Alt) != 0;
                // Treats the key's numeric value as a Windows virtual-key code and converts it to
                // a WPF key before querying.
                default: return System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.KeyInterop.KeyFromVirtualKey((int)key));
            }
        }
    }
}
