using System;
using System.Collections;
using System.Windows.Forms;

namespace fmHyperDent.Settings.Dialogs {
    /// <summary>Settings dialog: one tab per catalogue, a list of its entries and a property grid editing the selected one; OK saves.</summary>
    public class ItemSettingsDialog : Form {
        private readonly TabControl mTabs = new TabControl { Dock = DockStyle.Fill };
        private readonly bool mReadOnly;
        private Action mSave;

        public ItemSettingsDialog(string title, bool readOnly) {
            Text = title;
            mReadOnly = readOnly;
            Width = 800;
            Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(mTabs);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            FormClosed += (s, e) => {
                if (DialogResult == DialogResult.OK && !mReadOnly) mSave?.Invoke();
            };
        }

        /// <summary>Adds a tab listing the entries; save runs when the dialog closes with OK; create (if given) makes the entry that "New..." adds.</summary>
        protected TabPage AddPage(string title, IEnumerable items, Action save, Func<object> create = null) {
            TabPage page = new TabPage(title);
            PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, Enabled = !mReadOnly };
            ListBox list = new ListBox { Dock = DockStyle.Left, Width = 240 };
            if (items != null) foreach (object item in items) if (item != null) list.Items.Add(item);
            list.SelectedIndexChanged += (s, e) => grid.SelectedObject = list.SelectedItem;
            if (list.Items.Count > 0) list.SelectedIndex = 0;
            page.Controls.Add(grid);
            page.Controls.Add(list);
            if (create != null && !mReadOnly) {
                Button add = new Button { Text = "New...", Dock = DockStyle.Bottom };
                add.Click += (s, e) => list.SelectedIndex = list.Items.Add(create());
                page.Controls.Add(add);
            }
            mTabs.TabPages.Add(page);
            if (save != null) mSave += save;
            return page;
        }

        /// <summary>Index of the shown tab.</summary>
        protected int SelectedPageIndex {
            get { return mTabs.SelectedIndex; }
            set { if (value >= 0 && value < mTabs.TabCount) mTabs.SelectedIndex = value; }
        }
    }
}
