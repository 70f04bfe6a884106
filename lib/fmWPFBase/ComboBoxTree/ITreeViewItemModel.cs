using System.Collections.Generic;

namespace ComboBoxTree
{
    /// <summary>An entry of a ComboBoxTreeView: its text, its child entries and whether it can be chosen.</summary>
    public interface ITreeViewItemModel
    {
        string DisplayText { get; }
        bool CanBeSelected { get; }
        IEnumerable<ITreeViewItemModel> GetChildren();
    }
}
