namespace fmInterfaceBase.Commands {
    /// <summary>A view model of an edit mode: follows the commands it starts and can accept the edit.</summary>
    public interface ISupportsEditModel {
        /// <summary>True when the commands of the edit have all ended.</summary>
        bool IsCommandsEnded { get; }
        /// <summary>Told that a command started; true when it is an edit the model can accept.</summary>
        bool CommandRunning(Command command);
        /// <summary>Told that a command ended; true when that edit is over.</summary>
        bool CommandEnded(Command command);
        bool CanEditAccept();
        void EditAccept();
    }
}
