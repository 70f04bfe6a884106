using System;
using System.Windows.Forms;

namespace fmInterfaceBase.Components {
    /// <summary>The table layout panel of the framework's data panels: rows of label, value control and unit.</summary>
    public class CustomTableLayoutPanel : TableLayoutPanel {
        public CustomTableLayoutPanel() {
            DoubleBuffered = true;
        }

        /// <summary>
        /// Adds a row: the label, a new control of controlType showing value (a string, the items of a string
        /// array, or a bool for a check box) and the unit. Returns the control.
        /// </summary>
        public Control CreateDataRow(string label, string unit, Type controlType, object value, int rowHeight, bool enabled) {
            Control ctrl = (Control)Activator.CreateInstance(controlType);
            ctrl.Dock = DockStyle.Fill;
            ctrl.Enabled = enabled;
            if (ctrl is ComboBox combo) {
                combo.DropDownStyle = ComboBoxStyle.DropDownList;
                if (value is string[] items)
                    combo.Items.AddRange(items);
                else if (value != null)
                    combo.Items.Add(value.ToString());
            } else if (ctrl is CheckBox check) {
                check.Checked = value is bool b && b;
            } else if (value != null) {
                ctrl.Text = value.ToString();
            }

            int row = RowCount++;
            if (ColumnCount < 3)
                ColumnCount = 3;
            RowStyles.Add(new RowStyle(SizeType.Absolute, rowHeight));
            Controls.Add(new Label { Text = label ?? string.Empty, Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleLeft }, 0, row);
            Controls.Add(ctrl, 1, row);
            if (!string.IsNullOrEmpty(unit))
                Controls.Add(new Label { Text = unit, AutoSize = true, Anchor = AnchorStyles.Left }, 2, row);
            return ctrl;
        }
    }
}
