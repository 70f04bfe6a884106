/*
 * Supplies the new-project choices. OnLoaded builds one NewProjectItem for every non-null pair of
 * a machine tool and a matching fixture type. Each property setter raises PropertyChanged only
 * when the value really changes. NewProjectWindow relies on the SelectedItem notification to
 * enable its Apply button.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Sylenix.Dental;

namespace bridaLia.Controls
{
  public class NewProjectViewModel : INotifyPropertyChanged
  {
    string mHeader;
    ObservableCollection<DataBinding.NewProjectItem> mCollection;
    DataBinding.NewProjectItem mSelectedItem;

    #region Construct/Init/Closing

    public NewProjectViewModel()
    {
      // Starts with an empty collection, so bindings have a list before OnLoaded fills it.
      mCollection = new ObservableCollection<DataBinding.NewProjectItem>();
    }

    public void OnLoaded()
    {
      InitData();
    }

    public void OnClosing()
    {
    }

    #endregion

    #region Properties

    public string Header
    {
      get { return mHeader; }
      set
      {
        // Equal values are ignored, so assigning the same header again raises no event.
        if (mHeader != value)
        {
          mHeader = value;
          NotifyPropertyChanged("Header");
        }
      }
    }

    public ObservableCollection<DataBinding.NewProjectItem> Collection
    {
      get { return mCollection; }
      set
      {
        if (mCollection != value)
        {
          mCollection = value;
          NotifyPropertyChanged("Collection");
        }
      }
    }

    public DataBinding.NewProjectItem SelectedItem
    {
      get { return mSelectedItem; }
      set
      {
        if (mSelectedItem != value)
        {
          mSelectedItem = value;
          NotifyPropertyChanged("SelectedItem");
        }
      }
    }

    #endregion

    #region Private interface

    /// <summary>
    /// populate the Collection with an item for each machine tool and matching fixture type
    /// </summary>
    private void InitData()
    {
      List<DataBinding.NewProjectItem> items = new List<DataBinding.NewProjectItem>();

      // The foreach below casts each element to Machinetool. An element of another type therefore
      // throws InvalidCastException instead of being skipped. Null elements pass the cast and are
      // skipped by the check.
      List<object> machinetools = new List<object>(MachinetoolSet.GetMachinetools());
      if (machinetools != null && machinetools.Count > 0)
      {
        foreach (Sylenix.Dental.Machinetool machinetool in machinetools)
        {
          if (machinetool != null)
          {
            List<object> fixturetypes = new List<object>(FixtureTypeSet.GetAllMatching(machinetool, null));
            if (fixturetypes != null && fixturetypes.Count > 0)
            {
              foreach (Sylenix.Dental.FixtureType fixturetype in fixturetypes)
              {
                if (fixturetype != null)
                {
                  // Items are ordered by machine tool, then by fixture type. For example, two
                  // tools with three and one matching types give four items.
                  DataBinding.NewProjectItem item = new DataBinding.NewProjectItem(machinetool, fixturetype);
                  items.Add(item);
                }
              }
            }
          }
        }
      }

      // Assigning a new collection raises one Collection notification instead of one event per
      // added item. SelectedItem is left as it was.
      Collection = new ObservableCollection<DataBinding.NewProjectItem>(items);
    }

    // Create the OnPropertyChanged method to raise the event
    private void NotifyPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    #region INotifyPropertyChanged Implementation

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion
  }
}
