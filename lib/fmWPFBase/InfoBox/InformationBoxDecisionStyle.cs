namespace InfoBox
{
    /// <summary>Marks a result button as the action (emphasized) or a plain decision.</summary>
    public class InformationBoxDecisionStyle
    {
        public InformationBoxResult Decision { get; set; }
        public bool IsAction { get; set; }
    }
}
