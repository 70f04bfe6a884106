using System.Collections.Generic;
using System.ComponentModel;

namespace fmWPFBase.Controls.UserControls
{
    /// <summary>The filters of a FilterPanel by id, with their current values, and the count of items passing them.</summary>
    public class FilterPanelViewModel : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();
        private int mItemCount;

        public event PropertyChangedEventHandler PropertyChanged;

        public int FilterCount => mValues.Count;

        /// <summary>The count of items the filters let through (shown by the panel).</summary>
        public int ItemCount => mItemCount;

        public bool ContainsFilter(string id) {
            return id != null && mValues.ContainsKey(id);
        }

        /// <summary>The value of the filter: text, bool, chosen item or list of chosen items; null when there is no such filter.</summary>
        public object GetFilterValue(string id) {
            return id != null && mValues.TryGetValue(id, out object value) ? value : null;
        }

        public void SetItemCount(int count) {
            mItemCount = count;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ItemCount)));
        }

        internal void SetFilterValue(string id, object value) {
            mValues[id] = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FilterCount)));
        }

        internal void Clear() {
            mValues.Clear();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FilterCount)));
        }
    }
}
