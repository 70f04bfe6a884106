using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace fmHyperDent.Settings.Dialogs {
    /// <summary>Settings dialog: one tab per catalogue, a list of its entries and a property grid editing the selected one; OK saves,
    /// any other close puts the entries' values back and discards the entries made by "New...".</summary>
    public class ItemSettingsDialog : Form {
        private readonly TabControl mTabs = new TabControl { Dock = DockStyle.Fill };
        private readonly bool mReadOnly;
        private Action mSave;
        private Action mUndo;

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
                else mUndo?.Invoke();
            };
        }

        /// <summary>Adds a tab listing the entries; save runs when the dialog closes with OK; create (if given) makes the entry that "New..." adds,
        /// discard removes such an entry again.</summary>
        protected TabPage AddPage(string title, IEnumerable items, Action save, Func<object> create = null, Action<object> discard = null) {
            TabPage page = new TabPage(title);
            PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, Enabled = !mReadOnly };
            ListBox list = new ListBox { Dock = DockStyle.Left, Width = 240, DisplayMember = "Name" };
            if (items != null) foreach (object item in items) if (item != null) { list.Items.Add(item); mUndo += Restorer(item); }
            list.SelectedIndexChanged += (s, e) => grid.SelectedObject = list.SelectedItem;
            if (list.Items.Count > 0) list.SelectedIndex = 0;
            page.Controls.Add(grid);
            page.Controls.Add(list);
            if (create != null && !mReadOnly) {
                Button add = new Button { Text = "New...", Dock = DockStyle.Bottom };
                add.Click += (s, e) => {
                    object created = create();
                    mUndo += () => discard?.Invoke(created);
                    list.SelectedIndex = list.Items.Add(created);
                };
                page.Controls.Add(add);
            }
            mTabs.TabPages.Add(page);
            if (save != null) mSave += save;
            return page;
        }

        /// <summary>Puts back the values that the entry's editable properties have now.</summary>
        private static Action Restorer(object item) {
            var values = TypeDescriptor.GetProperties(item).Cast<PropertyDescriptor>().Where(p => !p.IsReadOnly).Select(p => Tuple.Create(p, p.GetValue(item))).ToList();
            return () => values.Where(v => !Equals(v.Item1.GetValue(item), v.Item2)).ToList().ForEach(v => v.Item1.SetValue(item, v.Item2));
        }

        /// <summary>Index of the shown tab.</summary>
        protected int SelectedPageIndex {
            get { return mTabs.SelectedIndex; }
            set { if (value >= 0 && value < mTabs.TabCount) mTabs.SelectedIndex = value; }
        }
    }
}
