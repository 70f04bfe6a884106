/*
 * Lets the user pick a font family by name, with a 20-point preview, and set a closed-outline
 * flag. The caller reads FontType and ClosedOutline after the dialog closes. Before showing it,
 * callers can preselect values through the two setter methods; the font setter can add a name that
 * is not installed so that it still appears in the list.
 */
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace fmHyperDent.Settings.Dialogs {
    /// <summary>Chooses the font of part tags and whether its outline is closed.</summary>
    public class FontViewDialog : Form {
        /// <summary>
        /// DropDownList allows only listed names, which is why comboBoxFontTypesSetSelectedItem
        /// adds a missing name before selecting it.
        /// </summary>
        private readonly ComboBox mFonts = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
        private readonly CheckBox mClosed = new CheckBox { Text = "Closed outline", Dock = DockStyle.Top };
        private readonly Label mPreview = new Label { Text = "AaBb 0123", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        public FontViewDialog(bool showOutlineOnly, bool showClosedOutline) {
            Text = "Font";
            Width = 360;
            Height = 260;
            StartPosition = FormStartPosition.CenterParent;
            // Only the family names are kept, so the collection can be disposed once the loop
            // ends.
            using (InstalledFontCollection fonts = new InstalledFontCollection())
                foreach (FontFamily f in fonts.Families) mFonts.Items.Add(f.Name);
            // The preview also updates when a font is selected in code; until a font is chosen,
            // the label keeps the form's default font.
            mFonts.SelectedIndexChanged += (s, e) => {
                if (FontType != null) mPreview.Font = new Font(FontType, 20);
            };
            // When hidden, ClosedOutline still returns the value set by
            // checkBoxOutlineClosedChecked, which is false by default.
            mClosed.Visible = showClosedOutline;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            // Docking starts from the last added control, so the buttons take the bottom first,
            // the font list the top, the checkbox sits under the list and the preview fills the
            // rest.
            Controls.Add(mPreview);
            Controls.Add(mClosed);
            Controls.Add(mFonts);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>The chosen font name.</summary>
        public string FontType => mFonts.SelectedItem as string;
        /// <summary>True if the outline is closed.</summary>
        public bool ClosedOutline => mClosed.Checked;

        /// <summary>Preselects a font (added to the list if not installed).</summary>
        public void comboBoxFontTypesSetSelectedItem(string fontType) {
            if (string.IsNullOrEmpty(fontType)) return;
            // A null or empty name leaves the selection as it is; an unknown name is appended so
            // that the assignment takes effect.
            if (!mFonts.Items.Contains(fontType)) mFonts.Items.Add(fontType);
            mFonts.SelectedItem = fontType;
        }

        public void checkBoxOutlineClosedChecked(bool closed) {
            mClosed.Checked = closed;
        }
    }
}
