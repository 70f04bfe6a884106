using fmInterfaceBase.Commands;

namespace fmHyperDent {
    /// <summary>The main window as seen by the macro interpreter and the pipe server.</summary>
    public interface IHyperDentWindow {
        /// <summary>Runs a command in the window's command handler.</summary>
        bool CommandExe(Command cmd);

        /// <summary>Tells the window that the running macro has ended.</summary>
        void MacroEnded();
    }
}
