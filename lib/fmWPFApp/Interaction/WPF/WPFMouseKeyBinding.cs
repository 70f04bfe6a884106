using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;

namespace fmWPFApp.Interaction.WPF
{
    /// <summary>
    /// Which mouse button and modifier start a navigation (pan or rotate), chosen by a setting value:
    /// 0 right button, 1 middle button, 2 left button with Shift, 3 left button with Ctrl, 4 right button with Shift.
    /// </summary>
    public class WPFMouseKeyBinding
    {
        public WPFMouseKeyBinding(int type)
        {
            Type = type;
            switch (type)
            {
                case 1: Button = MouseButtons.Middle; Modifiers = ModifierKeys.None; break;
                case 2: Button = MouseButtons.Left; Modifiers = ModifierKeys.Shift; break;
                case 3: Button = MouseButtons.Left; Modifiers = ModifierKeys.Control; break;
                case 4: Button = MouseButtons.Right; Modifiers = ModifierKeys.Shift; break;
                default: Button = MouseButtons.Right; Modifiers = ModifierKeys.None; break;
            }
        }

        /// <summary>The setting value this binding was made from.</summary>
        public int Type { get; }
        public MouseButtons Button { get; }
        public ModifierKeys Modifiers { get; }

        /// <summary>True when the event has this binding's button pressed and exactly its modifiers.</summary>
        public bool Matches(MouseEventArgs e)
        {
            if (e == null || e.Modifiers != Modifiers)
            {
                return false;
            }
            switch (Button)
            {
                case MouseButtons.Left: return e.LeftButton != MouseButtonStates.Released;
                case MouseButtons.Middle: return e.MiddleButton != MouseButtonStates.Released;
                default: return e.RightButton != MouseButtonStates.Released;
            }
        }
    }
}
