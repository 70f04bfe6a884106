namespace fmInterfaceBase.Interaction.Tooltip {
    /// <summary>Tells the model view what tooltip to show for an object under the mouse.</summary>
    public interface ITooltipContext {
        string GetTooltipText(object obj);
        object GetTooltipIcon(object obj);
    }
}
