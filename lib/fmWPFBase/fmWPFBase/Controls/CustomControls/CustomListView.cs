using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using fmWPFBase.Utilities;

namespace fmWPFBase.Controls.CustomControls
{
    /// <summary>
    /// List view that keeps a sort column and direction (changed by clicking a column header) and can
    /// write its columns (order, widths) and sorting to a string and restore them from it.
    /// Columns are identified by their ListViewUtil name, else by their header text.
    /// </summary>
    public class CustomListView : ListView
    {
        private string mSortColumn = string.Empty;
        private ListSortDirection mSortDirection = ListSortDirection.Ascending;

        /// <summary>Raised after a click on a column header changed the sorting.</summary>
        public event RoutedEventHandler ColumnHeaderClick;

        public CustomListView() {
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnHeaderClick));
        }

        /// <summary>The id of a grid view column: its ListViewUtil name, else its header text.</summary>
        public static string ColumnIdOf(GridViewColumn column) {
            return ListViewUtil.GetName(column) ?? column.Header as string ?? (column.Header as HeaderedContentControl)?.Content as string ?? string.Empty;
        }

        private void OnHeaderClick(object sender, RoutedEventArgs e) {
            if (!(e.OriginalSource is GridViewColumnHeader header) || header.Column == null)
                return;
            string id = ColumnIdOf(header.Column);
            if (id == mSortColumn)
                mSortDirection = mSortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            else
                mSortDirection = ListSortDirection.Ascending;
            mSortColumn = id;
            ColumnHeaderClick?.Invoke(this, e);
        }

        public void GetSorting(out string column, out ListSortDirection direction) {
            column = mSortColumn;
            direction = mSortDirection;
        }

        public void SetSorting(string column, ListSortDirection direction) {
            mSortColumn = column ?? string.Empty;
            mSortDirection = direction;
        }

        /// <summary>Scrolls to the first item.</summary>
        public void ScrollToTopOfView() {
            VisualUtil.FindChild<ScrollViewer>(this)?.ScrollToTop();
        }

        /// <summary>The sorting and the columns of the grid view: "column;direction;id:width|id:width...".</summary>
        public string GetStateAsString(GridView gridView) {
            string columns = gridView == null ? string.Empty : string.Join("|", gridView.Columns.Select(c =>
                ColumnIdOf(c) + ":" + (double.IsNaN(c.Width) ? c.ActualWidth : c.Width).ToString(CultureInfo.InvariantCulture)));
            return mSortColumn + ";" + mSortDirection + ";" + columns;
        }

        /// <summary>Restores a state of GetStateAsString to the current grid view; the default sorting when it has none.</summary>
        public void SetStateFromString(string state, string defaultSortColumn, ListSortDirection defaultDirection) {
            SetStateFromString(state, View as GridView, defaultSortColumn, defaultDirection);
        }

        /// <summary>Restores a state of GetStateAsString to the given grid view.</summary>
        public void SetStateFromString(string state, GridView gridView, string defaultSortColumn, ListSortDirection defaultDirection) {
            string column = defaultSortColumn;
            ListSortDirection direction = defaultDirection;
            ParseSorting(state, ref column, ref direction);
            SetSorting(column, direction);
            string[] parts = (state ?? string.Empty).Split(';');
            if (gridView == null || parts.Length < 3 || parts[2].Length == 0)
                return;
            int index = 0;
            foreach (string entry in parts[2].Split('|')) {
                int colon = entry.LastIndexOf(':');
                if (colon < 0)
                    continue;
                string id = entry.Substring(0, colon);
                GridViewColumn c = gridView.Columns.FirstOrDefault(x => ColumnIdOf(x) == id);
                if (c == null)
                    continue;
                if (double.TryParse(entry.Substring(colon + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out double width))
                    c.Width = width;
                int old = gridView.Columns.IndexOf(c);
                if (old != index && index < gridView.Columns.Count)
                    gridView.Columns.Move(old, index);
                index++;
            }
        }

        /// <summary>The sorting of a state string; the given values stay when it has none.</summary>
        public static void ParseSorting(string state, ref string column, ref ListSortDirection direction) {
            string[] parts = (state ?? string.Empty).Split(';');
            if (parts.Length < 2 || parts[0].Length == 0)
                return;
            column = parts[0];
            if (Enum.TryParse(parts[1], out ListSortDirection d))
                direction = d;
        }
    }
}
