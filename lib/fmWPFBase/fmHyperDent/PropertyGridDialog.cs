/*
 * Edits a parameter set in place in a property grid, inside a transaction that opens as soon as
 * the dialog is built. When the form closes, OK commits the edits and any other close, whether
 * Cancel, Escape or the close box, rolls them back. A null set gives an empty grid and no
 * transaction.
 */
using System.Windows.Forms;
using Sylenix.Dental;

namespace fmHyperDent {
    /// <summary>Modal dialog that edits a parameter set in a property grid; OK keeps the changes, Cancel rolls them back.</summary>
    public class PropertyGridDialog : Form {
        private readonly Properties mProperties;

        public PropertyGridDialog(Properties properties, string helpTopic, object label) {
            mProperties = properties;
            Text = label?.ToString() ?? string.Empty;
            Tag = helpTopic;
            Width = 480;
            Height = 560;
            StartPosition = FormStartPosition.CenterParent;

            PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = properties };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(grid);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;

            // The transaction opens before the dialog is shown, so every grid edit falls inside
            // it.
            mProperties?.StartTransaction();
            // The handler runs for every way of closing the form, so the transaction always ends
            // once.
            FormClosed += (s, e) => {
                if (mProperties == null) return;
                if (DialogResult == DialogResult.OK) mProperties.CommitTransaction();
                else mProperties.RollbackTransaction();
            };
        }
    }
}
