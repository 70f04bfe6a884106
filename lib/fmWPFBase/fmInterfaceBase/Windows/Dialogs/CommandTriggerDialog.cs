/*
 * Edits a table of key combinations bound to command names and keeps it in a text file. The table
 * lives in one static dictionary, read from the file on first access and written back after each
 * change. Typing in the read-only box records the combination, Assign stores it for the chosen
 * command, and Remove deletes the selected binding. After every change, Fill rebuilds the command
 * choices and the binding list from the dictionary. Derived dialogs supply the translation between
 * command names and the labels shown, plus the commands offered even when nothing is bound to
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace fmInterfaceBase.Windows.Dialogs {
    /// <summary>
    /// Lets the user bind key combinations (triggers) to commands. The bindings are kept by command name in the
    /// user's settings folder; derived dialogs translate between command names and the labels shown.
    /// </summary>
    public class CommandTriggerDialog : Form {
        /// <summary>
        /// Assign refuses this label, so a combo entry with this text never becomes a binding.
        /// </summary>
        protected const string EmptyLabel = "-";

        private readonly ComboBox mComboBoxCommand = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        private readonly TextBox mTextBoxTrigger = new TextBox { ReadOnly = true, Dock = DockStyle.Fill };
        private readonly ListBox mListBoxBindings = new ListBox { Dock = DockStyle.Fill };
        /// <summary>
        /// The last non-modifier combination typed, including its modifier flags; Keys.None until
        /// then, and Assign does nothing while it is None.
        /// </summary>
        private Keys mTrigger = Keys.None;

        public CommandTriggerDialog() {
            Text = "Command triggers";
            Size = new System.Drawing.Size(460, 360);
            var add = new Button { Text = "Assign", Dock = DockStyle.Fill };
            var remove = new Button { Text = "Remove", Dock = DockStyle.Fill };
            var close = new Button { Text = "Close", Dock = DockStyle.Fill, DialogResult = DialogResult.OK };
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 5 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 70));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30));
            table.Controls.Add(mComboBoxCommand, 0, 0);
            table.Controls.Add(mTextBoxTrigger, 0, 1);
            table.Controls.Add(add, 1, 1);
            table.Controls.Add(mListBoxBindings, 0, 2);
            // The list spans rows 2 to 4, so it takes up the stretching row, with Remove beside
            // its top and Close at the bottom.
            table.SetRowSpan(mListBoxBindings, 3);
            table.Controls.Add(remove, 1, 2);
            table.Controls.Add(close, 1, 4);
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            table.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            Controls.Add(table);
            AcceptButton = close;

            // Pressing Ctrl, Shift or Alt alone leaves the trigger unchanged, so holding a
            // modifier before the main key does not replace it. KeyData carries the modifiers, so
            // Ctrl+Shift+F5 is stored and shown as "F5, Shift, Control".
            mTextBoxTrigger.KeyDown += (s, e) => {
                if (e.KeyCode != Keys.ControlKey && e.KeyCode != Keys.ShiftKey && e.KeyCode != Keys.Menu) {
                    mTrigger = e.KeyData;
                    mTextBoxTrigger.Text = mTrigger.ToString();
                }
                // Suppressing the key press keeps typed keys from acting on the text box.
                e.SuppressKeyPress = true;
            };
            add.Click += (s, e) => Assign();
            remove.Click += (s, e) => Remove();
            // Shown without blocking, the dialog is not closed by its button's dialog result.
            close.Click += (s, e) => Close();
            // Filling on Load rather than in the constructor runs the virtual label methods after
            // the derived dialog is fully built.
            Load += (s, e) => Fill();
        }

        /// <summary>The command name for a label shown in the dialog.</summary>
        protected virtual string GetTranslatedCommand(string cmdName) { return cmdName; }
        /// <summary>The label to show for a command name.</summary>
        protected virtual string GetCommandTranslation(string cmdName) { return cmdName; }
        /// <summary>True for the commands the dialog always offers.</summary>
        protected virtual bool IsDefaultCmd(string cmdName) { return false; }
        /// <summary>Adds the labels of the commands the dialog always offers.</summary>
        protected virtual void AddDefaultItems(ComboBox comboBoxCommand) { }

        /// <summary>
        /// Default labels come first, then the label of each bound command, added once even when
        /// several triggers share it. List entries take the form "trigger = label", which Remove
        /// parses back.
        /// </summary>
        private void Fill() {
            mComboBoxCommand.Items.Clear();
            AddDefaultItems(mComboBoxCommand);
            foreach (string cmd in Triggers.Values) {
                string label = GetCommandTranslation(cmd);
                if (!IsDefaultCmd(cmd) && !mComboBoxCommand.Items.Contains(label))
                    mComboBoxCommand.Items.Add(label);
            }
            // Clearing drops the selection, so the first item is reselected whenever there is one.
            if (mComboBoxCommand.Items.Count > 0)
                mComboBoxCommand.SelectedIndex = 0;
            mListBoxBindings.Items.Clear();
            foreach (var kv in Triggers)
                mListBoxBindings.Items.Add(kv.Key + " = " + GetCommandTranslation(kv.Value));
        }

        /// <summary>
        /// The label is translated back to a command name before storing. Assigning a trigger that
        /// is already bound overwrites its command.
        /// </summary>
        private void Assign() {
            string label = mComboBoxCommand.SelectedItem as string;
            if (mTrigger == Keys.None || string.IsNullOrEmpty(label) || label == EmptyLabel)
                return;
            Triggers[mTrigger.ToString()] = GetTranslatedCommand(label);
            Save();
            Fill();
        }

        private void Remove() {
            string item = mListBoxBindings.SelectedItem as string;
            if (item == null)
                return;
            // The key is the text before the first " = ". Stored keys are cut at their first '=',
            // so they never contain one, which means this split always recovers the whole key.
            Triggers.Remove(item.Substring(0, item.IndexOf(" = ", StringComparison.Ordinal)));
            Save();
            Fill();
        }

        /// <summary>
        /// Shared by every dialog instance and loaded at most once per process.
        /// </summary>
        private static Dictionary<string, string> sTriggers;

        private static string StoreFile {
            get {
                // With no entry assembly, "fmInterfaceBase" names the folder; otherwise an entry
                // assembly Foo.exe gives folder Foo under the roaming application data.
                string app = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly()?.Location ?? "fmInterfaceBase");
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), app, "commandtriggers.txt");
            }
        }

        /// <summary>The bindings: trigger (key combination) to command name.</summary>
        public static Dictionary<string, string> Triggers {
            // Each line splits at its first '=', so "F5, Control=Open" maps "F5, Control" to
            // "Open". Lines with no '=', or starting with one, are skipped, and a later line with
            // the same key wins.
            get {
                if (sTriggers == null) {
                    sTriggers = new Dictionary<string, string>();
                    if (File.Exists(StoreFile))
                        foreach (string line in File.ReadAllLines(StoreFile)) {
                            int i = line.IndexOf('=');
                            if (i > 0)
                                sTriggers[line.Substring(0, i)] = line.Substring(i + 1);
                        }
                }
                return sTriggers;
            }
        }

        /// <summary>
        /// Rewrites the whole file as key=value lines. IO and access errors are caught and ignored,
        /// so the in-memory bindings stay as they are but may not be saved.
        /// </summary>
        private static void Save() {
            try {
                Directory.CreateDirectory(Path.GetDirectoryName(StoreFile));
                var lines = new List<string>();
                foreach (var kv in Triggers)
                    lines.Add(kv.Key + "=" + kv.Value);
                File.WriteAllLines(StoreFile, lines);
            } catch (IOException) {
            } catch (UnauthorizedAccessException) {
            }
        }
    }
}
