namespace fmInterfaceBase.Interaction.Operation {
    /// <summary>The view model of the operation panel that is open; told when the panel closes.</summary>
    public interface IOperationInfo {
        void OnClosing();
    }
}
