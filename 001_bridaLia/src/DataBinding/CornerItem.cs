/*
 * Holds one implant-interface corner together with its nested part and a collection index, for
 * showing and choosing corners in feature detection. A second, parameterless form builds a
 * placeholder "no selection" entry with no corner or part. Its display texts, CollectionIndexText
 * and ShortInfoText (also used by ToString), switch between the placeholder's text and a real
 * corner's text.
 */
using System.ComponentModel;
using Sylenix.Dental;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;

namespace bridaLia.DataBinding
{
  /// <summary>
  /// Data item which stores data related to Corner.
  /// This item contains all data which are necessary for feature detection.
  /// Correspondents to semantic interface: "corner".
  /// </summary>
  public class CornerItem : IDestroyable, INotifyPropertyChanged
  {
    #region Private attributes ************************************************

    /// <summary>
    /// Null for the empty-selection item, which never receives a corner.
    /// </summary>
    private ImplantInterfaceCorner mCorner = null;
    /// <summary>
    /// Stays 0 for the empty-selection item.
    /// </summary>
    private int mIndexCollection = 0;
    private bool mIsEmptySelectionItem = false;
    private NestedPart mPart = null;

    #endregion

    #region getter/ setter ****************************************************

    public ImplantInterfaceCorner Corner
    {
      get {
        return mCorner;
      }
    }

    public int IndexCollection
    {
      get {
        return mIndexCollection;
      }
    }

    public bool IsEmptySelectionItem
    {
      get {
        return mIsEmptySelectionItem;
      }
    }

    public NestedPart Part
    {
      get {
        return mPart;
      }
    }

    #endregion

    #region Constructors/ destructor ******************************************

    /// <summary>
    /// Real entry: IsEmptySelectionItem stays false.
    /// </summary>
    public CornerItem(ImplantInterfaceCorner corner, NestedPart part, int collectionIndex)
    {
      mCorner = corner;
      mPart = part;
      mIndexCollection = collectionIndex;
    }

    /// <summary>
    /// Placeholder entry: corner and part stay null and the index stays 0.
    /// </summary>
    public CornerItem()
    {
      mIsEmptySelectionItem = true;
    }

    #endregion

    #region Public methods ****************************************************

    public static CornerItem CreateEmptySelectionCornerItem()
    {
      return new CornerItem();
    }

    public string CollectionIndexText
    {
      get
      {
        if (IsEmptySelectionItem)
        {
          // The placeholder shows the translated "none" text, falling back to "-" when no
          // translation exists.
          return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
        }
        // A real entry shows its index as plain text, e.g. index 3 gives "3".
        return string.Format("{0}", IndexCollection);
      }
    }

    public override string ToString()
    {
      // Lists that fall back on ToString therefore show "Corner" for a complete entry and an empty
      // string otherwise.
      return ShortInfoText;
    }

    public string ShortInfoText
    {
      get
      {
        if (this.IsEmptySelectionItem)
        {
          return string.Empty;
        }
        else if (this.Corner == null || this.mPart == null)
        {
          return string.Empty;
        }

        // The text is the same translated label for every complete entry; it does not include the
        // index.
        return MultiLanguageUtil.TranslateStringID("Form_Operation_FeatureDetect_Corner", "Corner"); 
      }
    }

    #endregion

    #region Methods related to IDestroyable ***********************************

    /// <summary>
    /// Nothing is released; the corner and part references stay in place.
    /// </summary>
    public void Destroy()
    {
    }
    #endregion

    #region Methods related to INotifyPropertyChanged *************************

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
