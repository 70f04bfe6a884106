using System;
using System.Collections;
using System.ComponentModel;
using Sylenix.Dental;

namespace bridaLia.Controls
{
    /// <summary>
    /// Sorts list items by the value of the property named by Column (by their text when there is
    /// none); created with a fixture type it sorts by the items' slot.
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
            System.Reflection.PropertyInfo property = string.IsNullOrEmpty(Column) ? null : item.GetType().GetProperty(Column);
            object value = property?.GetValue(item);
            return value is IComparable ? value : (value ?? item)?.ToString();
        }
    }
}
