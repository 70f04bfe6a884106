// Stand-in for the extendable open-file dialog (CustomControls.Controls): a form that runs the system's open dialog and reports the choice to its extension.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CustomControls.Controls {
    /// <summary>Where the dialog opens relative to its owner.</summary>
    public enum AddonWindowLocation {
        ParentRight,
        Center
    }

    /// <summary>A form that derived dialogs fill with their own controls (a preview); the file choice comes from OpenDialog.</summary>
    public class OpenFileDialogEx : Form {
        public delegate void FileNameChangedHandler(OpenFileDialogEx sender, string fileName);
        public event FileNameChangedHandler FileNameChanged;
        public event FileNameChangedHandler FolderNameChanged;
        public event EventHandler ClosingDialog;

        private int mDesiredHeight;

        public OpenFileDialogEx(int width) {
            Width = width;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
        }

        /// <summary>The system dialog whose settings (filter, folder, multiselect) and results the callers use.</summary>
        public OpenFileDialog OpenDialog { get; } = new OpenFileDialog();

        public AddonWindowLocation StartLocation { get; set; }

        public OS.FolderViewMode DefaultViewMode { get; set; }

        public int DesiredHeight {
            get => mDesiredHeight;
            set { mDesiredHeight = value; Height = Math.Max(Height, value); }
        }

        /// <summary>Screen bounds of the dialog.</summary>
        public Rectangle NativeDialogBounds => Bounds;

        protected override void OnLoad(EventArgs e) {
            StartPosition = StartLocation == AddonWindowLocation.Center ? FormStartPosition.CenterParent : FormStartPosition.Manual;
            if (StartLocation == AddonWindowLocation.ParentRight && Owner != null && Location == Point.Empty)
                Location = new Point(Owner.Right - Width, Owner.Top);
            base.OnLoad(e);
        }

        /// <summary>Runs the system dialog once the form shows, tells the extension the folder and the file chosen, then closes.</summary>
        protected override void OnShown(EventArgs e) {
            base.OnShown(e);
            FolderNameChanged?.Invoke(this, OpenDialog.InitialDirectory);
            DialogResult result = OpenDialog.ShowDialog(this);
            if (result == DialogResult.OK)
                FileNameChanged?.Invoke(this, OpenDialog.FileName);
            ClosingDialog?.Invoke(this, EventArgs.Empty);
            DialogResult = result;
            Close();
        }

        protected override void Dispose(bool disposing) {
            if (disposing)
                OpenDialog.Dispose();
            base.Dispose(disposing);
        }
    }
}
