using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Sylenix.Dental;

namespace bridaLia.Controls
{
    /// <summary>
    /// Sorts list items by the value of the property named by Column (by their text when there is
    /// none); a column id of the part list ("col_...") sorts by the property or part datum the column
    /// shows. Created with a fixture type it sorts by the items' slot.
    /// </summary>
    public class PartItemSortComparer : IComparer
    {
        public PartItemSortComparer()
        {
        }

        public PartItemSortComparer(FixtureType fixtureType)
        {
            FixtureType = fixtureType;
            Column = "SlotIdx";
        }

        /// <summary>The property shown in each fixed column of the part list.</summary>
        private static readonly Dictionary<string, string> ColumnProperties = new Dictionary<string, string>
        {
            { "col_name", "PartName" }, { "col_material", "MaterialName" }, { "col_height", "PartHeight" },
            { "col_projectName", "ProjectName" }, { "col_lastwritetime", "LastWriteTime" }, { "col_file", "PartFile" }
        };

        public FixtureType FixtureType { get; }
        public string Column { get; set; }
        public ListSortDirection Direction { get; set; }

        public int Compare(object x, object y)
        {
            int result = Comparer.Default.Compare(KeyOf(x), KeyOf(y));
            return Direction == ListSortDirection.Descending ? -result : result;
        }

        private object KeyOf(object item)
        {
            if (item == null)
                return null;
            string name = Column != null && ColumnProperties.TryGetValue(Column, out string shown) ? shown : Column;
            System.Reflection.PropertyInfo property = string.IsNullOrEmpty(name) ? null : item.GetType().GetProperty(name);
            // The other columns of the part list show a part datum (column "col_" + its name).
            object value = property != null ? property.GetValue(item)
                : item is bridaLia.DataBinding.PartItem part && name?.StartsWith("col_") == true ? part.GetCustomVal(name.Substring(4)) : null;
            return value is IComparable ? value : (value ?? item)?.ToString();
        }
    }
}
