namespace fmInterfaceBase {
    /// <summary>Base of the framework's Windows Forms windows: the standard dialog font, scaled by font.</summary>
    public class fmInterfaceBaseForm : System.Windows.Forms.Form {
        public fmInterfaceBaseForm() {
            Font = System.Drawing.SystemFonts.MessageBoxFont;
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
