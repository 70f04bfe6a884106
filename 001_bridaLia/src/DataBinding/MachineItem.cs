using System;
using System.Windows.Media;
using bridaLia.AppLogic;
using fmWPFBase.Image;
using Sylenix.Dental;
using System.ComponentModel;

namespace bridaLia.DataBinding
{
  /// <summary>
  /// Machine item class.
  /// </summary>
  public class MachineItem : INotifyPropertyChanged
  {
    /// <summary>
    /// Name and thumbnail are computed on first read and kept for the item's lifetime.
    /// </summary>
    private string mName = null;
    private ImageSource mThumbnail = null;

    /// <summary>
    /// The machine.
    /// </summary>
    public Machinetool Machine { get; }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="machine">The machine.
    /// </param>
    public MachineItem(Machinetool machine)
    {
      this.Machine = machine;
    }

    /// <summary>
    /// Create empty item.
    /// </summary>
    public static MachineItem CreateEmptyItem()
    {
      // The empty item wraps a null machine and stands for "none" in selection lists.
      return new MachineItem(null);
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
          mName = this.Machine != null ? this.Machine.Name : fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_None", "None");
        }

        return mName;
      }
    }

    /// <summary>
    /// Getter for thumbnail image.
    /// </summary>
    /// <returns>Machine thumbnail.</returns>
    public ImageSource Thumbnail
    {
      get
      {
        if (mThumbnail == null)
        {
          // The image is looked up by the machine's OmaPath. The empty item uses the generic
          // "exit_big" image.
          mThumbnail = this.Machine != null ? ObjectImages.GetMachineImage(this.Machine.OmaPath) : ImageHandler.GetImage("exit_big");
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
        return this.Machine == null;
      }
    }

    /// <summary>
    /// Overriding the equals method to compare objects based on contained Machine.
    /// </summary>
    /// <param name="obj">The object to compare with current object.
    /// </param>
    /// <returns>True if the MachineItem objects are equal on the base of Machine, else false.
    /// </returns>
    public override bool Equals(object obj)
    {
      MachineItem other = obj as MachineItem;
      if (other == null)
      {
        return false;
      }

      // Two empty items are equal. Otherwise equality follows Machinetool.Equals.
      if (this.Machine == null && other.Machine == null)
      {
        return true;
      }
      else if (this.Machine == null && other.Machine != null)
      {
        return false;
      }
      else if (this.Machine != null && other.Machine == null)
      {
        return false;
      }

      return this.Machine.Equals(other.Machine);
    }

    /// <summary>
    /// Overriding the hashcode method to generate the hashcode based on the 
    /// Machine ToString method value.
    /// </summary>
    /// <returns> The hashcode.
    /// </returns>
    public override int GetHashCode()
    {
      // ToString is not overridden here, so all items share one hash, consistent with Equals.
      return ToString().GetHashCode();
    }

    #region Methods related to INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    private void NotifyPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion


  }
}
