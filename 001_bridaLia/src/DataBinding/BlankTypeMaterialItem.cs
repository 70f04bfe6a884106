/*
 * Wraps a Material for the blank-type list view, exposing its name and a group-expansion flag that
 * raises PropertyChanged only when the value actually changes. BlankTypeItem creates one from its
 * blank type's material, and equality follows the wrapped Material, so items built from the same
 * material compare equal.
 */
using System.ComponentModel;
using Sylenix.Dental;

namespace bridaLia.DataBinding
{
  /// <summary>
  /// Material item which is displayed in blanktype list view.
  /// </summary>
  public class BlankTypeMaterialItem : INotifyPropertyChanged
  {
    /// <summary>
    /// Starts expanded; the constructor then overwrites it with the caller's choice.
    /// </summary>
    private bool mIsGroupsExpanded = true;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="material"></param>
    public BlankTypeMaterialItem(Material material, bool isGroupsExpanded)
    {
      Material = material;
      // Goes through the property, so a notification is raised only when false is passed.
      IsGroupsExpanded = isGroupsExpanded;
    }

    /// <summary>
    /// Material object.
    /// </summary>
    public Material Material { get; }

    /// <summary>
    /// Indicates whether groups are expanded.
    /// </summary>
    public bool IsGroupsExpanded
    {
      get
      {
        return mIsGroupsExpanded;
      }

      set
      {
        if (mIsGroupsExpanded != value)
        {
          mIsGroupsExpanded = value;

          NotifyPropertyChanged("IsGroupsExpanded");
        }
      }
    }

    /// <summary>
    /// Name of material.
    /// </summary>
    public string Name
    {
      get
      {
        // A null Material yields an empty name rather than null, which keeps bindings showing
        // blank text.
        if (Material == null)
        {
          return string.Empty;
        }
        else
        {
          return Material.Name;
        }
      }
    }

    #region Overridden methods

    /// <summary>
    /// Overridden equals method.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }

      BlankTypeMaterialItem other = obj as BlankTypeMaterialItem;
      if (other == null)
      {
        return false;
      }

      // Two items with no material count as equal; one null and one non-null never do.
      if (Material == null && other.Material == null)
      {
        return true;
      }
      else if (Material == null && other.Material != null)
      {
        return false;
      }
      else if (Material != null && other.Material == null)
      {
        return false;
      }

      // Both materials are non-null here, so the comparison is delegated to Material.Equals.
      return Material.Equals(other.Material);
    }

    /// <summary>
    /// Overridden hash code method.
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
      if (Material == null)
      {
        // Without a material the hash falls back to the object's own base hash.
        return base.GetHashCode();
      }
      else
      {
        return Material.GetHashCode();
      }
    }

    #endregion

    #region Methods related to INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion
  }
}
