/*
 * Hosts a list of part types bound to a PartTypeViewModel created in the constructor, and keeps
 * the list box selection and the view model's SelectedItem in step in both directions. A double
 * click on a list item reports the view model's selected item through a static event. Loaded,
 * Unloaded and Destroy pass the control's lifetime on to the view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using fmWPFBase.Interfaces;
using bridaLia.DataBinding;
using Sylenix.Dental;

namespace bridaLia.Controls
{
  /// <summary>
  /// Interaction logic for PartTypeControl.xaml
  /// </summary>
  public partial class PartTypeControl : UserControl, IDestroyable
  {
    #region variables

    #endregion

    #region interface

    public PartTypeControl()
    {
      InitializeComponent();

      // initialize and/or update
      this.DataContext = new PartTypeViewModel();

      ViewModel.PropertyChanged += OnPropertyChanged;

      this.Loaded += OnLoadedFirst;
      this.Loaded += OnLoaded;
      this.Unloaded += OnUnloaded;
    }

    /// <summary>
    /// Detaches itself, so the selection handler is attached and the selection scrolled into view
    /// only on the first load. OnLoaded, registered after it, runs on every load.
    /// </summary>
    private void OnLoadedFirst(object sender, RoutedEventArgs e)
    {
      this.Loaded -= OnLoadedFirst;

      if (this.partTypeLB != null)
      {
        this.partTypeLB.SelectionChanged += OnPartTypeSelectionChanged;

        // scroll selection to the item of interrest
        if (this.partTypeLB.SelectedItem != null)
          this.partTypeLB.ScrollIntoView(this.partTypeLB.SelectedItem);
      }

      ViewModel?.OnLoadedFirst();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      ViewModel?.OnLoaded();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      this.Unloaded -= OnUnloaded;

      ViewModel?.OnUnloaded();
    }

    /// <summary>
    /// Detaches the load and selection handlers, then lets the view model close.
    /// </summary>
    public void Destroy()
    {      
      this.Loaded -= OnLoadedFirst;
      this.Loaded -= OnLoaded;

      if (this.partTypeLB != null)
      {
        this.partTypeLB.SelectionChanged -= OnPartTypeSelectionChanged;
      }

      ViewModel?.OnClosing();
    }

    #endregion

    #region properties

    /// <summary>
    /// The view model.
    /// </summary>
    public PartTypeViewModel ViewModel
    {
      get
      {
        return this.DataContext as PartTypeViewModel;
      }
    }

    #endregion

    #region events

    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // When the view model changed SelectedItem while syncing from the list, the list already
      // shows it, so the event is skipped rather than fed back.
      if (e.PropertyName == "SelectedItem")
      {
        // check if internal selection kicked off this event
        if (ViewModel.IsSynchronizeSelectedObject == true)
          return;

        if (this.partTypeLB == null)
          return;

        this.partTypeLB.SelectedItem = ViewModel.SelectedItem;
        this.partTypeLB.ScrollIntoView(this.partTypeLB.SelectedItem);
      }
    }

    /// <summary>
    /// Pushes the user's list selection into the view model.
    /// </summary>
    private void OnPartTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      ViewModel.SynchronizeSelectedObject(this.partTypeLB.SelectedItem);
    }

    public delegate void PartTypeUserDecisionHandler(PartTypeItem pType);
    /// <summary>
    /// Static, so subscribers receive double clicks from every instance of this control and stay
    /// referenced until they unsubscribe.
    /// </summary>
    public static event PartTypeUserDecisionHandler PartTypeUserDecisionEvent;

    /// <summary>
    /// Walks up the visual tree from the element under the mouse and raises the event only when a
    /// ListBoxItem encloses it, so double clicks on empty list space or on the scroll bar are
    /// ignored.
    /// </summary>
    private void OnListMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // make sure we hit a valid list run
      Point hitPt = e.GetPosition(this); //This gets the reference point depending on the coordinate system of this
      HitTestResult result = VisualTreeHelper.HitTest(this, hitPt);
      var hitVisual = result.VisualHit;
      if (hitVisual != null)
      {
        DependencyObject depObj = hitVisual;
        while (depObj != null)
        {
          if (depObj is ListBoxItem)
          {
            var selectedItem = this.ViewModel?.SelectedItem;
            if (PartTypeUserDecisionEvent != null && selectedItem != null)
              PartTypeUserDecisionEvent(selectedItem);

            break;
          }

          depObj = VisualTreeHelper.GetParent(depObj);
        }
      }
    }

    #endregion
  }
}
