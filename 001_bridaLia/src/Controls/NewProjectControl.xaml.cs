/*
 * Hosts the tile list for choosing a new project. The constructor gives the control its own
 * NewProjectViewModel as DataContext. The first Loaded event applies the tile styling and lets the
 * view model fill its collection. Destroy unhooks the handlers and closes the view model.
 * NewProjectWindow subscribes to the view model's property changes and to
 * NewProjectDoubleClickEvent.
 */
using Sylenix.Dental;
using fmWPFBase.Interfaces;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace bridaLia.Controls
{
  /// <summary>
  /// Interaction logic for NewProjectControl.xaml
  /// </summary>
  public partial class NewProjectControl : UserControl, IDestroyable
  {
    public NewProjectControl()
    {
      InitializeComponent();
      DataContext = new NewProjectViewModel();
      ViewModel.PropertyChanged += ViewModel_PropertyChanged;
      Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // Unsubscribes at once, so the styling and the data load run only on the first load, not
      // each time the control re-enters the visual tree.
      Loaded -= OnLoaded;

      newProjectLV.Style = fmWPFBase.Globals.GetInstance().GetResource("ListViewTileTemplate") as System.Windows.Style;
      newProjectLV.View = this.FindResource("ListViewPlainView_Tiles") as fmWPFBase.Controls.LayoutControls.PlainView;
      newProjectLV.ItemContainerStyle = this.FindResource("NewProjectItemTileContainerTemplate") as Style;
      ScrollViewer.SetHorizontalScrollBarVisibility(newProjectLV, ScrollBarVisibility.Disabled);

      if (ViewModel != null)
        ViewModel.OnLoaded();
    }

    public NewProjectViewModel ViewModel
    {
      // Yields null if the DataContext has been replaced by an object of another type.
      get { return DataContext == null ? null : DataContext as NewProjectViewModel; }
    }

    public event NewProjectDoubleClick NewProjectDoubleClickEvent;

    void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        if (e.PropertyName == "...") // dummy
        {
        }
      }
      catch (System.Exception expt)
      {
        InfoBox.CustomMessageBox.ShowMessageBox(expt.Message,
                                                fmWPFBase.Globals.GetInstance().TranslatedAppName,
                                                System.Windows.Forms.MessageBoxButtons.OK,
                                                System.Windows.Forms.MessageBoxIcon.Error);
      }
    }

    public void InitUserActionRecordings()
    {

    }

    public void ReleaseUserActionRecordings()
    {

    }

    #region IDestroyable Members

    public void Destroy()
    {
      // Also removed here in case the control is destroyed before it was ever loaded.
      Loaded -= OnLoaded;

      if (ViewModel != null)
      {
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        ViewModel.OnClosing();
      }
    }

    #endregion
  }
}
