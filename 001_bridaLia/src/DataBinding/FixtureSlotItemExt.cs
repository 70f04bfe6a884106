/*
 * Extends a fixture-slot item with data for a slot view: translated field labels, a list of the
 * parts nested in the slot's blank model, a slot thumbnail, and selection and hover state. The
 * slot mode, images directory and row and column position are fixed at construction and read-only
 * afterwards. Labels and parts depend on the base class's BlankInst and BlankModel, returning the
 * base class's EmptyFieldValue when nothing is there. IsSelected and IsHovered are the only
 * members that raise PropertyChanged, and only when their value actually changes. The computed
 * members are evaluated again on each read and are not announced, so they reflect the model at the
 * time they are read.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using Sylenix.Dental;
using fmHyperDent.AppLogic;
using bridaLia.AppLogic;
using fmWPFBase.Utilities;

namespace bridaLia.DataBinding
{
  /// <summary>
  ///  Extended fixture-slot item.
  /// </summary>
  public class FixtureSlotItemExt : FixtureSlotItem, INotifyPropertyChanged
  {
    /// <summary>
    /// Stored as given; null when the caller passes no directory.
    /// </summary>
    private string mImagesDir = null;

    private bool mIsSelected = false;
    private bool mIsHovered = false;

    /// <summary>
    /// The initializer is always replaced by the constructor's required slotMode argument.
    /// </summary>
    private bridaLia.Controls.SlotMode mSlotMode = Controls.SlotMode.SlotSelection;

    /// <summary>
    /// The initializer of 1 never survives: the constructor always assigns rowPos, which defaults
    /// to 0.
    /// </summary>
    private int mRowPos = 1;
    private int mColumnPos = 1;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="fixSlotInfo">The slot info.</param>
    /// <param name="currentBlankModel">The parent blank model.</param>
    public FixtureSlotItemExt(FixtureSlotInfo fixSlotInfo, 
      BlankModel currentBlankModel,
      bridaLia.Controls.SlotMode slotMode,
      string imagesDir = null,
      int rowPos = 0,
      int columnPos = 0)
      :
      base(fixSlotInfo, currentBlankModel)
    {
      mSlotMode = slotMode;
      mImagesDir = imagesDir;
      mRowPos = rowPos;
      mColumnPos = columnPos;
    }

    /// <summary>
    /// Label "Blank Name".
    /// </summary>
    public string BlankNameLabel
    {
      get
      {
        // Without a blank instance in the slot, each label returns the empty-field value instead
        // of its caption, so empty slots show no field captions.
        if (BlankInst == null)
        {
          return this.EmptyFieldValue;
        }

        return MultiLanguageUtil.TranslateStringID(@"Form_Settings_Blank_Name", "Blank name");
      }
    }

    /// <summary>
    /// Label "Blank Type".
    /// </summary>
    public string BlankTypeLabel
    {
      get
      {
        if (BlankInst == null)
        {
          return this.EmptyFieldValue;
        }

        return MultiLanguageUtil.TranslateStringID(@"Milling_BlankType", "Blank type");
      }
    }

    /// <summary>
    /// Label "Blank Material".
    /// </summary>
    public string BlankMaterialLabel
    {
      get
      {
        if (BlankInst == null)
        {
          return this.EmptyFieldValue;
        }

        return MultiLanguageUtil.TranslateStringID(@"General_Material", "Material");
      }
    }

    /// <summary>
    /// Label "Blank Color".
    /// </summary>
    public string BlankColorLabel
    {
      get
      {
        if (BlankInst == null)
        {
          return this.EmptyFieldValue;
        }

        return MultiLanguageUtil.TranslateStringID(@"General_Color", "Color");
      }
    }

    /// <summary>
    /// Label "Blank Height".
    /// </summary>
    public string BlankHeightLabel
    {
      get
      {
        if (BlankInst == null)
        {
          return this.EmptyFieldValue;
        }

        return MultiLanguageUtil.TranslateStringID(@"Math_Height", "Height");
      }
    }

    /// <summary>
    /// Label "Blank parts".
    /// </summary>
    public string PartsLabel
    {
      get
      {
        // The caption only appears when the blank model has at least one part; a missing model, a
        // null array or an empty array all give the empty-field value.
        NestedPart[] arrParts = BlankModel != null ? BlankModel.GetParts() : null;
        if (arrParts == null ||
          arrParts.Length == 0)
        {
          return this.EmptyFieldValue;
        }

        return MultiLanguageUtil.TranslateStringID(@"Milling_Parts", "Parts");
      }
    }

    /// <summary>
    /// Collection of fillings parts of current slot info.
    /// </summary>
    public ObservableCollection<PartBlankItem> PartCollection
    {
      get
      {
        // A new collection is built on each read, so a binding sees the parts as they are at that
        // moment, and changes made to the returned collection are not kept.
        ObservableCollection<PartBlankItem> collection = new ObservableCollection<PartBlankItem>();

        try
        {
          NestedPart[] arrParts = BlankModel != null ? BlankModel.GetParts() : null;
          if (arrParts != null &&
            arrParts.Length > 0)
          {
            // The index counts only non-null parts, so for parts [A, null, B] the items get
            // indexes 0 and 1.
            uint index = 0;
            foreach (NestedPart part in arrParts)
            {
              if (part == null)
              {
                continue;
              }

              var item = new PartBlankItem(part, index);
              collection.Add(item);
              index++;
            }
          }
        }
        catch
        {
        }

        // Any exception while reading the parts is swallowed, and whatever was collected up to
        // that point is returned, possibly an empty collection.
        return collection;
      }
    }

    /// <summary>
    /// Indicates whether a blank exists in slot.
    /// </summary>
    public bool BlankExists
    {
      get
      {
        // Tests the base class's BlankInstType, whereas the labels above test BlankInst.
        return this.BlankInstType != null;
      }
    }

    /// <summary>
    /// Slot mode.
    /// </summary>
    public bridaLia.Controls.SlotMode SlotMode
    {
      get
      {
        return mSlotMode;
      }
    }

    /// <summary>
    /// Images directory which contains blank-type images.
    /// </summary>
    public string ImagesDir
    {
      get
      {
        return mImagesDir;
      }
    }

    /// <summary>
    /// Row position.
    /// </summary>
    public int RowPos
    {
      get
      {
        return mRowPos;
      }
    }

    /// <summary>
    /// Column position.
    /// </summary>
    public int ColumnPos
    {
      get
      {
        return mColumnPos;
      }
    }

    /// <summary>
    /// Indicates whether slot is selectable
    /// </summary>
    public bool IsSelectable
    {
      get
      {
        // Only in slot-selection mode can a slot be blocked: a slot holding a single-element blank
        // is not selectable. Every other mode, and a missing blank, type or geometry, leaves the
        // slot selectable.
        if (SlotMode == Controls.SlotMode.SlotSelection)
        {
          bool isSingleElem = false;

          if (BlankInst != null)
          {
            BlankGeometry geom = BlankInst.Type != null ? BlankInst.Type.Geom : null;
            if (geom != null)
            {
              isSingleElem = geom.IsSingleElementBlank;
            }
          }

          if (isSingleElem == true)
          {
            return false;
          }
        }

        return true;
      }
    }

    /// <summary>
    /// Indicates whether slot is selected.
    /// </summary>
    public bool IsSelected
    {
      get
      {
        return mIsSelected;
      }

      set
      {
        // The guard avoids redundant notifications when a view sets the same state repeatedly.
        if (mIsSelected != value)
        {
          mIsSelected = value;

          NotifyPropertyChanged("IsSelected");
        }
      }
    }

    /// <summary>
    /// Indicates whether slot is hovered.
    /// </summary>
    public bool IsHovered
    {
      get
      {
        return mIsHovered;
      }

      set
      {
        if (mIsHovered != value)
        {
          mIsHovered = value;

          NotifyPropertyChanged("IsHovered");
        }
      }
    }

    /// <summary>
    /// Image of thu blank.
    /// </summary>
    public ImageSource Thumbnail
    {
      get
      {
        // Nothing is cached: the image lookup runs on every read, and a missing fixture passes a
        // null fixture type to the lookup.
        if (BlankModel != null &&
          SlotInfo != null)
        {
          return ObjectImages.GetSlotPosImage(BlankModel.Fixture?.Type, SlotInfo.Index);
        }

        return null;
      }
    }

    #region Methods related to INotifyPropertyChanged

    /// <summary>
    /// Declared on this class itself; IsSelected and IsHovered are the only properties that raise
    /// it.
    /// </summary>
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
