using System.ComponentModel;
using System.Windows.Media;
using Sylenix.Dental;
using bridaLia.AppLogic;
using fmWPFBase.Image;

namespace bridaLia.DataBinding
{
  /// <summary>
  /// Data item for FixtureType, linked with definitions in XAML.
  /// </summary>
  public class FixtureTypeItem : INotifyPropertyChanged
  {
    /// <summary>
    /// Name and thumbnail are computed on first read and kept. A later language change does not
    /// alter a cached name.
    /// </summary>
    private string mName = null;
    private ImageSource mThumbnail = null;

    /// <summary>
    /// The FixtureType object.
    /// </summary>
    public FixtureType FixtureType { get; }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="fixtureType">The FixtureType object.
    /// </param>
    public FixtureTypeItem(FixtureType fixtureType)
    {
      FixtureType = fixtureType;
    }

    /// <summary>
    /// Create empty item.
    /// </summary>
    public static FixtureTypeItem CreateEmptyItem()
    {
      // The empty item wraps a null type and stands for "none" in selection lists.
      return new FixtureTypeItem(null);
    }

    /// <summary>
    /// Getter for Name.
    /// </summary>
    /// <returns>Name value.</returns>
    public string Name
    {
      get
      {
        if (mName == null)
        {
          // An empty item shows the translated "None" text.
          mName = FixtureType != null ? FixtureType.Name : fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_None", "None");
        }
        
        return mName;
      }
    }

    /// <summary>
    /// Getter for thumbnail image.
    /// </summary>
    /// <returns>Thumbnail image.</returns>
    public ImageSource Thumbnail
    {
      get
      {
        if (mThumbnail == null)
        {
          // The empty item uses the generic "exit_big" image.
          mThumbnail = FixtureType != null ? ObjectImages.GetFixtureTypeImage(FixtureType) : ImageHandler.GetImage("exit_big");
        }

        return mThumbnail;
      }
    }

    /// <summary>
    /// Indicates whether object is empty.
    /// </summary>
    public bool IsEmpty
    {
      get
      {
        return FixtureType == null;
      }
    }

    /// <summary>
    /// Overriding the equals method to compare objects based on contained FixtureType.
    /// </summary>
    /// <param name="obj">The object to compare with current object.
    /// </param>
    /// <returns>True if the objects are equal on the base of FixtureType, else false.
    /// </returns>
    public override bool Equals(object obj)
    {
      FixtureTypeItem other = obj as FixtureTypeItem;
      if (other == null)
      {
        return false;
      }
      
      // Two empty items are equal. Otherwise equality follows FixtureType.Equals.
      if (FixtureType == null && other.FixtureType == null)
      {
        return true;
      }
      else if (FixtureType == null && other.FixtureType != null)
      {
        return false;
      }
      else if (FixtureType != null && other.FixtureType == null)
      {
        return false;
      }

      return FixtureType.Equals(other.FixtureType);
    }

    /// <summary>
    /// Overriding the hashcode method to generate the hashcode based on the 
    /// FixtureType ToString method value.
    /// </summary>
    /// <returns> The hashcode.
    /// </returns>
    public override int GetHashCode()
    {
      // ToString is not overridden here, so it yields the type name and every item gets the same
      // hash. This never contradicts Equals.
      return ToString().GetHashCode();
    }

    #region INotifyPropertyChanged Members
    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
  }
}
