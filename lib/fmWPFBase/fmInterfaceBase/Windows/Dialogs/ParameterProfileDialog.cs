/*
 * Builds a save-profile dialog with a name box that takes a listed or a new name, a default check
 * box, and two tables the caller fills. All of these are stacked in one scrolling column above the
 * OK/Cancel bar. Picking a listed name raises the index event. Typing keeps OK disabled while the
 * trimmed name is empty, and closing with OK on an empty name is cancelled. The caller reads
 * ProfileName, NewName and SetProfileAsDefault afterwards.
 */
using System.Windows.Forms;
using fmInterfaceBase.Components;

namespace fmInterfaceBase.Windows.Dialogs {
    /// <summary>
    /// Saves a parameter profile under a name: choose an existing name or type a new one, mark it as default,
    /// plus the rows the caller adds to DataPanel and FilteringPanel.
    /// </summary>
    public class ParameterProfileDialog : DialogBase {
        public delegate void ComboBoxProfileNameSelectedHandler(int selectedIndex);

        /// <summary>Raised with the index (in the names given) when the user picks an existing name.</summary>
        public event ComboBoxProfileNameSelectedHandler ComboBoxProfileNameSelectedEvent;

        /// <summary>
        /// Kept untrimmed, with null as empty, while ProfileName is trimmed; e.g. an original " A"
        /// reads back as "A", so NewName is true.
        /// </summary>
        private readonly string mOriginalName;
        private readonly ComboBox mComboBoxName = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown, Dock = DockStyle.Fill };

        public ParameterProfileDialog(string profileName, string[] profileNames, int dataPanelWidth, int labelColumnWidth, int additionalHeight) {
            mOriginalName = profileName ?? string.Empty;
            Text = "Save profile";
            CheckBoxDefault = new CheckBox { Text = "Set as default", Dock = DockStyle.Fill };
            DataPanel = NewPanel(labelColumnWidth);
            FilteringPanel = NewPanel(labelColumnWidth);

            var head = NewPanel(labelColumnWidth);
            head.Controls.Add(new Label { Text = "Name", Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleLeft }, 0, 0);
            head.Controls.Add(mComboBoxName, 1, 0);
            head.Controls.Add(CheckBoxDefault, 1, 1);
            // Both fixed-height rows: one for the name and one for the default check box.
            head.RowStyles.Add(new RowStyle(SizeType.Absolute, Globals.StandardCustomTableLayoutPanelRowHeight));
            head.RowStyles.Add(new RowStyle(SizeType.Absolute, Globals.StandardCustomTableLayoutPanelRowHeight));

            if (profileNames != null)
                mComboBoxName.Items.AddRange(profileNames);
            // Set after the items are added, so an original name missing from the list still shows
            // as typed text with no selection.
            mComboBoxName.Text = mOriginalName;
            mComboBoxName.SelectionChangeCommitted += (s, e) => {
                if (mComboBoxName.SelectedIndex >= 0)
                    ComboBoxProfileNameSelectedEvent?.Invoke(mComboBoxName.SelectedIndex);
            };
            // Subscribed after the initial text, so it fires only on later edits; OK starts
            // enabled even for an empty initial name.
            mComboBoxName.TextChanged += (s, e) => mButtonOK.Enabled = ProfileName.Length > 0;

            var all = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            foreach (Control c in new Control[] { head, DataPanel, FilteringPanel }) {
                // Every section gets the same width, and the AutoSize panels set their own
                // heights.
                c.Width = dataPanelWidth;
                all.Controls.Add(c);
            }
            Controls.Add(all);
            // Three standard rows plus 60 pixels plus the caller's extra height; e.g. a 25-pixel
            // row and additionalHeight 100 give 235.
            ClientSize = new System.Drawing.Size(dataPanelWidth + 20, 3 * Globals.StandardCustomTableLayoutPanelRowHeight + 60 + additionalHeight);
        }

        private static CustomTableLayoutPanel NewPanel(int labelColumnWidth) {
            // Three columns: a fixed label width, a value column that takes the rest, and an
            // auto-sized third column.
            var p = new CustomTableLayoutPanel { ColumnCount = 3, AutoSize = true };
            p.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, labelColumnWidth));
            p.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            p.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            return p;
        }

        public CheckBox CheckBoxDefault { get; }
        /// <summary>Rows for the profile's parameters.</summary>
        public CustomTableLayoutPanel DataPanel { get; }
        /// <summary>Rows that show what the profile applies to.</summary>
        public CustomTableLayoutPanel FilteringPanel { get; }

        /// <summary>
        /// Trimmed, so a name of only spaces counts as empty.
        /// </summary>
        public string ProfileName => (mComboBoxName.Text ?? string.Empty).Trim();
        /// <summary>True when the profile is saved under another name than it had.</summary>
        public bool NewName => ProfileName != mOriginalName;
        public bool SetProfileAsDefault => CheckBoxDefault.Checked;

        protected override void OnFormClosing(FormClosingEventArgs e) {
            // Catches the case the TextChanged handler misses, where OK is still enabled from the
            // start with an empty name.
            if (DialogResult == DialogResult.OK && ProfileName.Length == 0)
                e.Cancel = true;
            base.OnFormClosing(e);
        }
    }
}
