using System.Windows.Forms;

namespace fmUtilities
{
    /// <summary>Windows Forms control helpers.</summary>
    public static class ControlUtil
    {
        /// <summary>The sum of the table's rows of absolute height, in pixels.</summary>
        public static float GetTableAbsoluteHeight(TableLayoutPanel table) {
            float height = 0;
            if (table != null)
                foreach (RowStyle row in table.RowStyles)
                    if (row.SizeType == SizeType.Absolute)
                        height += row.Height;
            return height;
        }
    }
}
