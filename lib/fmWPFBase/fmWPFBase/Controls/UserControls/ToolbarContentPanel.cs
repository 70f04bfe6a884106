namespace fmWPFBase.Controls.UserControls
{
    public delegate void ToolbarContentButtonClickHandler(object sender, string identifier);

    /// <summary>Toolbar panel of a dialog window: reports toolbar clicks with the panel as sender.</summary>
    public class ToolbarContentPanel : ToolbarPanelBase
    {
        public event ToolbarContentButtonClickHandler ToolbarButtonClickEvent;

        protected override void OnToolbarButtonClick(string identifier) {
            ToolbarButtonClickEvent?.Invoke(this, identifier);
        }
    }
}
