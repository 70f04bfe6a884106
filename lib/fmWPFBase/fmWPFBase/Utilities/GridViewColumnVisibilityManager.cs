using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using fmWPFBase.Controls.CustomControls;

namespace fmWPFBase.Utilities
{
    /// <summary>Hides grid view columns (width 0) and shows them again with their former width.</summary>
    public static class GridViewColumnVisibilityManager
    {
        private static readonly Dictionary<GridViewColumn, double> mHidden = new Dictionary<GridViewColumn, double>();

        /// <summary>Shows or hides the column of the given id.</summary>
        public static void ShowColumn(GridView gridView, string columnId, bool show) {
            GridViewColumn column = gridView?.Columns.FirstOrDefault(c => CustomListView.ColumnIdOf(c) == columnId);
            if (column == null)
                return;
            if (show && mHidden.TryGetValue(column, out double width)) {
                mHidden.Remove(column);
                column.Width = width;
            } else if (!show && !mHidden.ContainsKey(column)) {
                mHidden[column] = column.Width;
                column.Width = 0;
            }
        }

        /// <summary>Keeps the hidden columns of the list view's grid view hidden (after reordering or resizing).</summary>
        public static void UpdateListView(ListView listView) {
            if (listView?.View is GridView gridView)
                foreach (GridViewColumn c in gridView.Columns)
                    if (mHidden.ContainsKey(c))
                        c.Width = 0;
        }

        /// <summary>Forgets the columns of a grid view that is no longer used.</summary>
        public static void GridViewReleased(GridView gridView) {
            if (gridView != null)
                foreach (GridViewColumn c in gridView.Columns)
                    mHidden.Remove(c);
        }
    }
}
