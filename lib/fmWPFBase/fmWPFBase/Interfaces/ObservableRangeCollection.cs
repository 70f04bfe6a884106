using System.Collections.ObjectModel;

namespace fmWPFBase.Interfaces
{
    /// <summary>Observable collection of items (e.g. a selection bound to a list view).</summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
    }
}
