using System.Windows.Forms;

namespace fmInterfaceBase.Windows.Dialogs {
    /// <summary>A modal dialog with OK and Cancel buttons at the bottom; the content goes above them.</summary>
    public class DialogBase : fmInterfaceBaseForm {
        protected readonly Button mButtonOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 90 };
        protected readonly Button mButtonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 90 };
        private readonly FlowLayoutPanel mButtonBar = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };

        public DialogBase() {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            mButtonBar.Controls.Add(mButtonCancel);
            mButtonBar.Controls.Add(mButtonOK);
            Controls.Add(mButtonBar);
            AcceptButton = mButtonOK;
            CancelButton = mButtonCancel;
        }

        protected override void OnLoad(System.EventArgs e) {
            // Docked last so that content docked to fill stays above the button bar.
            mButtonBar.SendToBack();
            base.OnLoad(e);
        }
    }
}
