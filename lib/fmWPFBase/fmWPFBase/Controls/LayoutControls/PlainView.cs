using System.Windows.Controls;

namespace fmWPFBase.Controls.LayoutControls
{
    /// <summary>A list view layout without columns: the items laid out as in a list box (tiles, symbols).</summary>
    public class PlainView : ViewBase
    {
        protected override object DefaultStyleKey => typeof(ListBox);

        protected override object ItemContainerDefaultStyleKey => typeof(ListBoxItem);
    }
}
