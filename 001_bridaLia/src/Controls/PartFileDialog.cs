using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CustomControls.Controls;
using fmHyperDent;
using bridaLia.Controls;
using fmInterfaceBase;
using fmWPFBase.Utilities;
using fmInterfaceBase.Windows.Dialogs;
using fmUtilities;
using Sylenix.Dental;
using System.Windows.Forms.Integration;

namespace bridaLia.Controls
{
  /// <summary>
  /// Open-file dialog that hosts the WPF part preview through an ElementHost; callers read the
  /// chosen part, type, material and colour from the view model.
  /// </summary>
  public class PartFileDialog : OpenFileDialogEx
  {
    /// <summary>
    /// Each result is null while the preview control or the value it needs is absent.
    /// </summary>
    public PartPreviewViewModel ViewModel { get { return partPreviewControl?.ViewModel; } }
    public bool FileOK { get; private set; }
    public Part Part { get { return ViewModel?.NestedPart?.Part; } }
    public IPartType PartType { get { return ViewModel?.IntendedPartType?.PartType; } }
    public Material Material { get { return ViewModel?.IntendedMaterial; } }
    public ColorDefinition ColorDef { get { return ViewModel?.IntendedColor?.ColorDef; } }
    public Machinetool Machine { get { return Globals.GetInstance()?.GetCommandContext()?.Model?.GetMachinetool(); } }
    public bool IsMachineVisible { get { return Machine != null; } }

    Rectangle OnParentDialogBounds()
    {
      return NativeDialogBounds;
    }

    public PartFileDialog(IPartType intendedPartType, Material intendedMaterial, ColorDefinition intendedColor)
      : this(intendedPartType, intendedMaterial, intendedColor, true)
    {
    }

    string mCurrentFileName = "";
    public bool ConsiderSlotPosition { get; } = true;
    public PartFileDialog(IPartType intendedPartType, Material intendedMaterial, ColorDefinition intendedColor,
      bool considerSlotPosition)
      : base(385)
    {
      // Set the default values
      mIntendedPartType = intendedPartType;
      mIntendedMaterial = intendedMaterial;
      mIntendedColor = intendedColor;

      ConsiderSlotPosition = considerSlotPosition;

      Font = System.Drawing.SystemFonts.MessageBoxFont;

      // WPF CONTROLS: Show Model Preview within the Main Panel
      InitializeComponent();
      fmInterfaceBase.Globals.SetLabelFont(this);

      // Add handler for changed file name
      OpenDialog.FileOk += new CancelEventHandler(OnFileOk);
      FileNameChanged += new OpenFileDialogEx.FileNameChangedHandler(OnFileNameChanged);

      // Add handler for closing dialog
      ClosingDialog += new EventHandler(OnClosingDialog);

      // Add handler for changed Folder Name for preview
      FolderNameChanged += new OpenFileDialogEx.FileNameChangedHandler(OnFolderNameChanged);

      // Remove the default context menue
      this.ContextMenu = new ContextMenu();

      // Translate all interface control items from englisch to the current language
      MultiLanguageUtil.TranslateCtrl(this);
      // Resize dialog so the main panel preview is in same size as the one in the current desing original
      float panelabs_height = (float)Math.Round(ControlUtil.GetTableAbsoluteHeight(CustomTableLayoutPanel));
      float prev_height = (float)partPreviewControl.DesiredSize.Height;
      CustomTableLayoutPanel.RowStyles[0].Height = prev_height; // Part Preview row
      float dlg_height = prev_height + panelabs_height;
      Height = (int)Math.Round(dlg_height);
      DialogUtil.SetScreenCheckedMinimumSize(this, Width, Height);
      DesiredHeight = 555;
    }

    ~PartFileDialog()
    {
      // With false, only the disposed flag is set and the base runs; handlers and the preview are
      // not touched from the finalizer.
      Dispose(false);
    }

    /// <summary>
    /// This hides rather than overrides, so it runs only when called through a PartFileDialog
    /// reference.
    /// </summary>
    public new void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    void InitializePanelControls()
    {
      partPreviewControl = new PartPreviewControl();
      partPreviewControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
      partPreviewControl.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
      // host it inside the form
      WinFormsElementHost.Child = partPreviewControl;
    }

    // Gather the passed parameter information
    void OnFileOk(object sender, CancelEventArgs e)
    {
      // Set when the user confirms a file and never reset.
      FileOK = true;
    }

    void OnFileNameChanged(OpenFileDialogEx ctrl, string fileName)
    {
      // Repeated notifications for the same file do not reload the preview.
      if (mCurrentFileName.Equals(fileName))
        return;

      string resolvedFilePath = string.Empty;
      // Folder shortcuts leave the current preview unchanged.
      if (FileSystemUtil.ResolveShortcutFolder(fileName, ref resolvedFilePath))
        return; // It's a purely a folder

      if (FileSystemUtil.ResolveShortcutFile(fileName, ref resolvedFilePath))
      {
        fileName = resolvedFilePath;
        if (mCurrentFileName.Equals(fileName))
          return;
      }

      // A name that is not an existing file clears the preview.
      mCurrentFileName = (File.Exists(fileName)) ? fileName : string.Empty;
      if (ViewModel != null)
        ViewModel.PartFilePath = mCurrentFileName;
    }

    void OnFolderNameChanged(OpenFileDialogEx ctrl, string fileName)
    {
      // Skipped when already empty, to avoid re-notifying every derived property.
      if (mCurrentFileName.Equals(""))
        return; // already cleared

      mCurrentFileName = "";
      if (ViewModel != null)
        ViewModel.PartFilePath = mCurrentFileName;
    }

    void OnClosingDialog(object sender, EventArgs e)
    {
    }

    // NestedPart
    // - Slot Index from Attributes
    public int SelectedSlotIdx
    {
      // Will not be used in the new WPF PartPreviewControl
      get { return 0; }
      set {}
    }

    #region Private member
    private bool mHasBeenDisposed;
    private System.ComponentModel.IContainer components = null;
    private PartPreviewControl partPreviewControl;
    private fmInterfaceBase.Components.CustomTableLayoutPanel CustomTableLayoutPanel;
    private System.Windows.Forms.Integration.ElementHost WinFormsElementHost;
    private IPartType mIntendedPartType;
    private Material mIntendedMaterial;
    private ColorDefinition mIntendedColor;
    #endregion

    #region Component Designer generated code

    protected override void Dispose(bool disposing)
    {
      // Guards against a second call, such as the finalizer after Dispose, unsubscribing or
      // destroying the preview twice.
      if (mHasBeenDisposed)
        return;

      if (disposing)
      {
        // Remove handler for changed file name
        OpenDialog.FileOk -= new CancelEventHandler(OnFileOk);
        FileNameChanged -= new OpenFileDialogEx.FileNameChangedHandler(OnFileNameChanged);

        // Remove handler for closing dialog
        ClosingDialog -= new EventHandler(OnClosingDialog);

        // Remove handler for changed Folder Name for preview
        FolderNameChanged -= new OpenFileDialogEx.FileNameChangedHandler(OnFolderNameChanged);

        if (components != null)
        {
          components.Dispose();
        }

        if (partPreviewControl != null)
          partPreviewControl.Destroy();
      }

      mHasBeenDisposed = true;
      base.Dispose(disposing);
    }

    /// <summary>
    /// InitializePanelControls must run after WinFormsElementHost is created, since it assigns the
    /// host's Child.
    /// </summary>
    private void InitializeComponent()
    {
      this.CustomTableLayoutPanel = new fmInterfaceBase.Components.CustomTableLayoutPanel();
      this.WinFormsElementHost = new System.Windows.Forms.Integration.ElementHost();
      this.SuspendLayout();
      this.CustomTableLayoutPanel.SuspendLayout();
      this.WinFormsElementHost.SuspendLayout();
      //
      // CustomTableLayoutPanel
      //
      this.CustomTableLayoutPanel.ColumnCount = 1;
      this.CustomTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.CustomTableLayoutPanel.Controls.Add(this.WinFormsElementHost, 0, 0);
      this.CustomTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.CustomTableLayoutPanel.Name = "CustomTableLayoutPanel";
      this.CustomTableLayoutPanel.RowCount = 1;
      this.CustomTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.CustomTableLayoutPanel.TabIndex = 0;
      //
      // WinFormsElementHost
      //
      this.WinFormsElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
      this.WinFormsElementHost.Name = "WinFormsElementHost";
      this.WinFormsElementHost.Margin = new System.Windows.Forms.Padding(2, 6, 10, 8);
      InitializePanelControls();
      //
      // PartFileDialog
      //
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.CustomTableLayoutPanel);
      this.Name = "PartFileDialog";
      this.WinFormsElementHost.ResumeLayout(false);
      this.CustomTableLayoutPanel.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion
  }
}
