using System.ComponentModel;

namespace bridaLia.DataBinding
{
  /// <summary>
  ///Fixture instance item class.
  /// </summary>
  public class FixtureInstanceItem : INotifyPropertyChanged
  {
    /// <summary>
    /// FixtureInstance.
    /// </summary>
    public string FixtureInstance { get; }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="fixtureInstance">The name of FixtureInstance.
    /// </param>
    public FixtureInstanceItem(string fixtureInstance)
    {
      // The name string is itself the identity used by Equals.
      this.FixtureInstance = fixtureInstance;
    }

    /// <summary>
    /// Getter for Name.
    /// </summary>
    /// <returns>Name value.</returns>
    public string Name
    {
      get
      {
        // A null name shows as empty text.
        if (FixtureInstance != null)
        {
          return FixtureInstance;
        }

        return string.Empty;
      }
    }

    /// <summary>
    /// Overriding the equals method to compare objects based on contained FixtureInstance.
    /// </summary>
    /// <param name="obj">The object to compare with current object.
    /// </param>
    /// <returns>True if the objects are equal on the base of FixtureInstance, else false.
    /// </returns>
    public override bool Equals(object obj)
    {
      FixtureInstanceItem other = obj as FixtureInstanceItem;
      if (other == null)
      {
        return false;
      }

      // Two items without a name are equal. Otherwise string.Equals compares ordinally and is
      // case-sensitive.
      if (FixtureInstance == null && other.FixtureInstance == null)
      {
        return true;
      }
      else if (FixtureInstance == null && other.FixtureInstance != null)
      {
        return false;
      }
      else if (FixtureInstance != null && other.FixtureInstance == null)
      {
        return false;
      }

      return FixtureInstance.Equals(other.FixtureInstance);
    }

    /// <summary>
    /// Overriding the hashcode method to generate the hashcode based on the 
    /// FixtureInstance ToString method value.
    /// </summary>
    /// <returns> The hashcode.
    /// </returns>
    public override int GetHashCode()
    {
      // ToString is not overridden here, so every item hashes the same, which stays consistent
      // with Equals.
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
