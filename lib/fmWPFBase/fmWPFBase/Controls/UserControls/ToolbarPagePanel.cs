namespace fmWPFBase.Controls.UserControls
{
    /// <summary>Toolbar panel with pages of a step: reports toolbar clicks by their identifier.</summary>
    public class ToolbarPagePanel : ToolbarPanelBase
    {
        public event System.Action<string> ToolbarButtonClickEvent;

        protected override void OnToolbarButtonClick(string identifier) {
            ToolbarButtonClickEvent?.Invoke(identifier);
        }
    }
}
