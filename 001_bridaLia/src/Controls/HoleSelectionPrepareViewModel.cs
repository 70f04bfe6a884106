/*
 * Shows and edits the screw channels of type Empty within the current selection, for a hole
 * selection widget, through properties that notify bound views of changes via
 * INotifyPropertyChanged. The constructor and UpdateFromModel filter the selection into
 * ScrewChannels. UpdateFromModel also clears the cached category mappings and raises change
 * notifications for every derived property so the view reads them again, while
 * mIsUpdateFromModelActive stops setters from writing back during that refresh. Most getters
 * combine values across the selection: they take the first non-null channel's value and clear an
 * IsEqual flag when another channel differs. Move commands disable parameter editing until each
 * command's CommandEnded fires.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using fmHyperDent.AppLogic;
using fmInterfaceBase.Commands;
using fmUtilities;
using fmWPFBase.Utilities;
using Sylenix.Geo;
using Sylenix.Dental;
using fmHyperDent.Commands;

namespace bridaLia.Controls
{
  /// <summary>
  /// View model class for the hole selection prepare widget.
  /// </summary>
  public class HoleSelectionPrepareViewModel : INotifyPropertyChanged
  {
    /// <summary>
    /// Set during UpdateFromModel and during the reselection in the CategoryMappings getter. The
    /// Category and SelectedCategoryMapping setters check it, so values pushed back by bindings
    /// during a refresh do not overwrite channel data.
    /// </summary>
    private bool mIsUpdateFromModelActive = false;
    /// <summary>
    /// Cleared when a move command starts and set again when that command ends; read through
    /// IsSelectedScrewChannelParamsEnabled.
    /// </summary>
    private bool mIsSelectedScrewChannelParamsEnabled = true;
    /// <summary>
    /// Lazy cache for HasCategoryMappings, where null means not yet queried. Within this class only
    /// that getter assigns it, so the mapping lookup runs once per instance.
    /// </summary>
    public bool? mHasCategoryMappings = null;
    /// <summary>
    /// Cache behind CategoryMappings, holding CategoryMapping objects plus possibly one boxed int
    /// added by SynchronizeSelectedCategoryMapping. Null forces a rebuild on the next read, and
    /// UpdateFromModel resets it to null.
    /// </summary>
    private List<object> mCategoryMappings = null;
    /// <summary>
    /// Holds a CategoryMapping, a boxed int category number, or null.
    /// </summary>
    private object mSelectedCategoryMapping = null;
    /// <summary>
    /// Backing fields for the four IsEqual diameter flags, written as a side effect of the matching
    /// diameter getters.
    /// </summary>
    private bool mIsEqualMaxDiameterDetected = false;
    private bool mIsEqualMaxDiameterNominal = false;
    private bool mIsEqualMinDiameterDetected = false;
    private bool mIsEqualMinDiameterNominal = false;
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="HoleSelectionPrepareViewModel"/> class.
    /// </summary>
    /// <param name="model">The model.</param>
    /// <param name="selectedObjects">The selected objects.</param>
    public HoleSelectionPrepareViewModel(BlankModel model, List<object> selectedObjects)
    {
      // Model is assigned before the selection so that anything reading CanEdit can already call
      // Model.CanEdit.
      this.Model = model;
      this.SetSelectedObjects(selectedObjects);
    }

    #endregion

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Methods

    /// <summary>
    /// Called when widget is loaded.
    /// </summary>
    public void OnLoaded()
    {
    }

    public void OnClosing()
    {
    }

    /// <summary>
    /// Called when widget is unloaded.
    /// </summary>
    public void OnRelease()
    {
    }

    /// <summary>
    /// Replaces model and selection and forces every bound property to be read again; setters
    /// triggered by bindings in the meantime are ignored because of the flag.
    /// </summary>
    public void UpdateFromModel(BlankModel model, List<object> selectedObjects)
    {
      try
      {
        // Cleared in the finally block, so an exception thrown by a listener cannot leave setters
        // permanently blocked.
        this.mIsUpdateFromModelActive = true;
        this.Model = model;
        this.SetSelectedObjects(selectedObjects);

        // Dropping both caches makes the next CategoryMappings read rebuild the list and realign
        // the selected entry with the new first channel.
        this.mCategoryMappings = null;
        this.mSelectedCategoryMapping = null;

        this.NotifyPropertyChanged("Category");
        this.NotifyPropertyChanged("HasCategoryMappings");
        this.NotifyPropertyChanged("CategoryMappings");

        // The diameter getters update the IsEqual flags as a side effect, so these notifications
        // also refresh those flags once the view reads the values.
        this.NotifyPropertyChanged("MaxDiameterDetectedText");
        this.NotifyPropertyChanged("MaxDiameterNominal");
        this.NotifyPropertyChanged("MinDiameterDetectedText");
        this.NotifyPropertyChanged("MinDiameterNominal");
        this.NotifyPropertyChanged("IsSingleDiameterScrewChannel");

        // IsAngledScrewChannel and AngledScrewChannelAngle recompute IsAngledScrewChannelEqual and
        // IsAngledScrewChannelAngleEqual when they are read.
        this.NotifyPropertyChanged("IsAngledScrewChannel");
        this.NotifyPropertyChanged("IsAngledScrewChannelEqual");
        this.NotifyPropertyChanged("AngledScrewChannelAngle");
        this.NotifyPropertyChanged("AngledScrewChannelInfoText");

        // These three show values only for a single selected channel.
        this.NotifyPropertyChanged("LengthFormatted");
        this.NotifyPropertyChanged("InsertDirFormatted");
        this.NotifyPropertyChanged("Thread");
      }
      finally
      {
        this.mIsUpdateFromModelActive = false;
      }
    }

    /// <summary>
    /// Keeps only non-null ScrewChannel objects whose Type is Empty. A null list yields an empty
    /// list, so ScrewChannels is not null after this runs. Example: a selection of an Empty
    /// channel, a channel of another type and a non-channel object becomes a one-element list.
    /// </summary>
    private void SetSelectedObjects(List<object> selectedObjects)
    {
      List<ScrewChannel> screwChannels = new List<ScrewChannel>();

      if (selectedObjects != null)
      {
        foreach (object obj in selectedObjects)
        {
          if (obj != null)
          {
            ScrewChannel screwChannel = obj as ScrewChannel;
            if (screwChannel != null && screwChannel.Type == ScrewChannelType.Empty)
            {
              screwChannels.Add(screwChannel);
            }
          }
        }
      }

      // A new list replaces the old one instead of being mutated, so readers holding the previous
      // list are unaffected.
      this.ScrewChannels = screwChannels;

      this.NotifyPropertyChanged("ScrewChannels");
      // CanEdit depends on the channel list, so it is re-announced together with it.
      this.NotifyPropertyChanged("CanEdit");
    }

    /// <summary>
    /// Reacts only to the three move command types. It subscribes to that command's own
    /// CommandEnded and disables parameter editing while the move runs.
    /// </summary>
    public void OnCommandRunning(Command command)
    {
      if (command == null)
      {
        return;
      }

      if (command is MoveScrewChannel || command is MoveScrewChannelBoundary || command is MoveScrewChannelCylinder)
      {
        // OnMoveCommandEnded removes this subscription again, so each started move command holds
        // the handler only until it ends.
        command.CommandEnded += this.OnMoveCommandEnded;
        this.IsSelectedScrewChannelParamsEnabled = false;
      }
    }

    /// <summary>
    /// Commands derived from AdjustBaseTransformation change the part transformation that length
    /// and insertion direction depend on, so only those two displays are refreshed.
    /// </summary>
    public void OnCommandEnded(Command which)
    {
      if (which == null)
      {
        return;
      }

      if (CommonUtil.IsFromBaseType(typeof(AdjustBaseTransformation), which))
      {
        this.NotifyPropertyChanged("LengthFormatted");
        this.NotifyPropertyChanged("InsertDirFormatted");
      }
    }

    private void OnMoveCommandEnded(Command command)
    {
      if (command == null)
      {
        return;
      }

      // Unsubscribing first detaches the handler from the finished command before editing is
      // enabled again.
      command.CommandEnded -= this.OnMoveCommandEnded;
      this.IsSelectedScrewChannelParamsEnabled = true;
    }

    #endregion

    #region Internal properties

    public BlankModel Model { get; private set; } = null;

    public List<ScrewChannel> ScrewChannels { get; private set; } = null;

    public bool IsReadonly => true;

    /// <summary>
    /// True as soon as one selected channel may be edited by the model; an empty or null list gives
    /// false.
    /// </summary>
    public bool CanEdit
    {
      get
      {
        if (this.ScrewChannels == null)
        {
          return false;
        }

        foreach (ScrewChannel screwChannel in this.ScrewChannels)
        {
          if (screwChannel != null && this.Model.CanEdit(screwChannel))
          {
            return true;
          }
        }

        return false;
      }
    }

    public bool IsSelectedScrewChannelParamsEnabled
    {
      get
      {
        return this.mIsSelectedScrewChannelParamsEnabled;
      }
      set
      {
        if (this.mIsSelectedScrewChannelParamsEnabled != value)
        {
          this.mIsSelectedScrewChannelParamsEnabled = value;
          this.NotifyPropertyChanged();
        }
      }
    }


    /// <summary>
    /// With exactly one channel it formats that channel's length using its part, which is null when
    /// no model or part is found. Zero or several channels give the translated placeholder with
    /// fallback "-".
    /// </summary>
    public string LengthFormatted
    {
      get
      {
        if (this.ScrewChannels == null)
        {
          return string.Empty;
        }

        if (this.ScrewChannels.Count == 1)
        {
          ScrewChannel screwChannel = this.ScrewChannels[0];
          NestedPart part = this.Model?.FindPartOf(screwChannel);
          return GeometricUtilities.GetFormattedLengthInfo(screwChannel, part);
        }

        return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
      }
    }

    /// <summary>
    /// With exactly one channel it formats the insertion direction as angles around the axes.
    /// Without a part, the raw MainAxis is used untransformed.
    /// </summary>
    public string InsertDirFormatted
    {
      get
      {
        if (this.ScrewChannels == null)
        {
          return string.Empty;
        }

        if (this.ScrewChannels.Count == 1)
        {
          ScrewChannel screwChannel = this.ScrewChannels[0];
          Vector3d insertDir = screwChannel.MainAxis;
          NestedPart part = this.Model?.FindPartOf(screwChannel);

          if (part != null && part.Part != null)
          {
            // A zero-length main axis falls back to the part's local Z axis, (0, 0, 1), mapped
            // through the inverse of the part's base transformation.
            if (insertDir.Length == 0)
            {
              insertDir = part.Part.BaseTransformation.Inverse() * new Vector3d(0.0, 0.0, 1.0);
            }

            // Converts the direction from part space to world space before the angles are
            // computed.
            insertDir = part.PartToWorldTransformation * insertDir;
          }

          return GeometricUtilities.GetFormattedInsertDirAngleInfo(GeometricUtilities.CalculateInsertDirAnglesAroundAxis(insertDir));
        }

        return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
      }
    }

    /// <summary>
    /// Fixed to Screw; used for both the HasMapping and GetAll lookups.
    /// </summary>
    private CategoryMappingType CatMapType
    {
      get { return CategoryMappingType.Screw; }
    }

    /// <summary>
    /// Written by the Category getter as a side effect and raises no notification of its own.
    /// </summary>
    public bool IsCategoryEqual { get; private set; } = true;

    public bool HasCategoryMappings
    {
      get
      {
        if (!this.mHasCategoryMappings.HasValue)
        {
          this.mHasCategoryMappings = new CategoryMappingSet().HasMapping(this.CatMapType);
        }

        return this.mHasCategoryMappings.Value;
      }
    }

    /// <summary>
    /// Returns the first non-null channel's category, or 1 when there is none, and clears
    /// IsCategoryEqual on any mismatch. Example: categories 3, 3, 5 return 3 with IsCategoryEqual
    /// false.
    /// </summary>
    public decimal Category
    {
      get
      {
        this.IsCategoryEqual = true;

        decimal category = 1;
        bool first = true;

        if (this.ScrewChannels == null)
        {
          return category;
        }

        foreach (ScrewChannel screwChannel in this.ScrewChannels)
        {
          if (screwChannel != null)
          {
            if (first)
            {
              category = screwChannel.Category;
              first = false;
            }
            else if (category != screwChannel.Category)
            {
              this.IsCategoryEqual = false;
            }
          }
        }

        return category;
      }
      set
      {
        // Ignored during a model refresh so that a binding echoing the old value writes nothing.
        if (this.mIsUpdateFromModelActive)
        {
          return;
        }

        if (this.ScrewChannels == null)
        {
          return;
        }

        foreach (ScrewChannel screwChannel in this.ScrewChannels)
        {
          if (screwChannel != null && this.Model.CanEdit(screwChannel))
          {
            // Written only to channels the model allows editing; the decimal is truncated, so 2.9
            // becomes 2.
            screwChannel.Category = (int)value;
          }
        }

        this.NotifyPropertyChanged();
      }
    }

    /// <summary>
    /// Builds the list on the first read after a reset. When mappings exist, it also picks the
    /// entry that matches the first channel's category, adding one if needed.
    /// </summary>
    public List<object> CategoryMappings
    {
      get
      {
        bool changed = false;
        object oldSelectedCategoryMapping = null;
        try
        {
          if (this.mCategoryMappings == null)
          {
            changed = true;

            // Without mappings the list stays empty and oldSelectedCategoryMapping stays null, so
            // the finally block clears the selection.
            if (this.HasCategoryMappings)
            {
              CategoryMapping[] categoryMappings = new CategoryMappingSet().GetAll(this.CatMapType);
              this.mCategoryMappings = categoryMappings != null ? new List<object>(categoryMappings) : new List<object>(0);

              oldSelectedCategoryMapping = this.SynchronizeSelectedCategoryMapping();
            }
            else
            {
              this.mCategoryMappings = new List<object>(0);
            }
          }

          return this.mCategoryMappings;
        }
        finally
        {
          // Runs after the return value is fixed. The selection is applied with the flag set, so
          // it updates the view without writing categories to channels.
          if (changed)
          {
            this.mIsUpdateFromModelActive = true;
            this.SelectedCategoryMapping = oldSelectedCategoryMapping;
            this.mIsUpdateFromModelActive = false;
          }
        }
      }
    }

    /// <summary>
    /// The value is compared with object inequality, which compares references, so a newly boxed
    /// int counts as a change even if it holds the same number.
    /// </summary>
    public object SelectedCategoryMapping
    {
      get
      {
        return this.mSelectedCategoryMapping;
      }
      set
      {
        if (this.mSelectedCategoryMapping != value)
        {
          this.mSelectedCategoryMapping = value;
          this.NotifyPropertyChanged();

          // Channels are changed only for user-driven selections that are not null.
          if (this.mIsUpdateFromModelActive == false && this.mSelectedCategoryMapping != null && this.ScrewChannels != null)
          {
            foreach (ScrewChannel screwChannel in this.ScrewChannels)
            {
              if (screwChannel != null && this.Model.CanEdit(screwChannel))
              {
                // A CategoryMapping supplies its Number; a plain boxed int is used directly as the
                // category.
                if (this.mSelectedCategoryMapping is CategoryMapping categoryMapping)
                {
                  screwChannel.Category = categoryMapping.Number;
                }
                else if (this.mSelectedCategoryMapping is int number)
                {
                  screwChannel.Category = number;
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Looks only at the first selected channel and returns the list entry whose number equals its
    /// category. If none matches, the category number is appended and returned, so the list always
    /// contains the current category. Example: mappings 1 and 2 with category 7 make the list [1,
    /// 2, 7] and return 7.
    /// </summary>
    private object SynchronizeSelectedCategoryMapping()
    {
      ScrewChannel screwChannel = this.ScrewChannels == null || this.ScrewChannels.Count > 0 ? this.ScrewChannels[0] : null;

      if (screwChannel != null && this.mCategoryMappings != null)
      {
        foreach (object categoryMappingObj in this.mCategoryMappings)
        {
          if (categoryMappingObj != null)
          {
            if (categoryMappingObj is CategoryMapping categoryMapping && categoryMapping.Number == screwChannel.Category)
            {
              return categoryMapping;
            }
            else if (categoryMappingObj is int number && number == screwChannel.Category)
            {
              return number;
            }
          }
        }

        // The appended entry is a boxed int, which is why list and selection are typed as object.
        this.mCategoryMappings.Add(screwChannel.Category); // add category number from model to mapping list
        return this.mCategoryMappings[this.mCategoryMappings.Count - 1];
      }

      return null;
    }

    /// <summary>
    /// Shows twice the first channel's MaxRadius in millimetres. Channels count as equal when their
    /// diameters match after rounding to three decimals. Example: radii 1.2 and 1.2004 give
    /// diameters 2.4 and 2.4008, which round to 2.400 and 2.401, so the flag becomes false. No
    /// channels give 0 and equal.
    /// </summary>
    public string MaxDiameterDetectedText
    {
      get
      {
        bool first = true;
        bool isEqual = true;

        decimal diameter = 0;

        if (this.ScrewChannels != null)
        {
          foreach (ScrewChannel screwChannel in this.ScrewChannels)
          {
            if (screwChannel != null)
            {
              ScrewChannelDataUIAccess screwChannelDataUIAccess = new ScrewChannelDataUIAccess(screwChannel);
              decimal newDiameter = (decimal)(screwChannelDataUIAccess.MaxRadius * 2);

              if (first)
              {
                first = false;
                diameter = newDiameter;
              }
              else if (Math.Round(newDiameter, 3) != Math.Round(diameter, 3))
              {
                isEqual = false;
              }
            }
          }
        }

        this.IsEqualMaxDiameterDetected = isEqual;

        StringBuilder sb = new StringBuilder();
        // The number of decimals comes from the global setting; the unit is translated with
        // fallback "mm".
        sb.Append(StringUtil.GetFormattedText(diameter, Globals.GetInstance().NrDecimalDigits));
        sb.Append(" ");
        sb.Append(MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm"));

        return sb.ToString();
      }
    }

    public bool IsEqualMaxDiameterDetected
    {
      get
      {
        return this.mIsEqualMaxDiameterDetected;
      }

      set
      {
        if (this.mIsEqualMaxDiameterDetected != value)
        {
          this.mIsEqualMaxDiameterDetected = value;
          this.NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Like the detected value, but each diameter is scaled by its part's part-to-world
    /// transformation. A default-constructed Matrix3d is used when no part is found.
    /// </summary>
    public decimal MaxDiameterNominal
    {
      get
      {
        bool first = true;
        bool isEqual = true;

        decimal diameter = 0;

        if (this.ScrewChannels != null)
        {
          foreach (ScrewChannel screwChannel in this.ScrewChannels)
          {
            if (screwChannel != null)
            {
              ScrewChannelDataUIAccess screwChannelDataUIAccess = new ScrewChannelDataUIAccess(screwChannel);

              NestedPart part = this.Model?.FindPartOf(screwChannel);
              Matrix3d transformation = part != null ? part.PartToWorldTransformation : new Matrix3d();
              decimal newDiameter = (decimal)screwChannelDataUIAccess.GetScaledMaxDiameter(transformation);

              if (first)
              {
                first = false;
                diameter = newDiameter;
              }
              else if (Math.Round(newDiameter, 3) != Math.Round(diameter, 3))
              {
                isEqual = false;
              }
            }
          }
        }

        this.IsEqualMaxDiameterNominal = isEqual;

        return diameter;
      }

      set
      {
        // Writes the same scaled value into every non-null selected channel, converting the
        // transformation back per channel.
        if (this.ScrewChannels != null)
        {
          foreach (ScrewChannel screwChannel in this.ScrewChannels)
          {
            if (screwChannel != null)
            {
              NestedPart part = this.Model?.FindPartOf(screwChannel);
              Matrix3d transformation = part != null ? part.PartToWorldTransformation : new Matrix3d();

              ScrewChannelDataUIAccess screwChannelDataUIAccess = new ScrewChannelDataUIAccess(screwChannel);
              screwChannelDataUIAccess.SetFromScaledMaxDiameter(transformation, (double)value);
            }
          }
        }

        // All channels just received the same value, so they are marked equal without recomputing.
        this.IsEqualMaxDiameterNominal = true;
        // Both nominal diameters are announced so the view reads the minimum again after a maximum
        // change.
        this.NotifyPropertyChanged("MaxDiameterNominal");
        this.NotifyPropertyChanged("MinDiameterNominal");
      }
    }

    public bool IsEqualMaxDiameterNominal
    {
      get
      {
        return this.mIsEqualMaxDiameterNominal;
      }

      set
      {
        if (this.mIsEqualMaxDiameterNominal != value)
        {
          this.mIsEqualMaxDiameterNominal = value;
          this.NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Same as MaxDiameterDetectedText but based on MinRadius, with the same three-decimal
    /// comparison and formatting.
    /// </summary>
    public string MinDiameterDetectedText
    {
      get
      {
        bool first = true;
        bool isEqual = true;

        decimal diameter = 0;

        if (this.ScrewChannels != null)
        {
          foreach (ScrewChannel screwChannel in this.ScrewChannels)
          {
            if (screwChannel != null)
            {
              ScrewChannelDataUIAccess screwChannelDataUIAccess = new ScrewChannelDataUIAccess(screwChannel);
              decimal newDiameter = (decimal)(screwChannelDataUIAccess.MinRadius * 2);

              if (first)
              {
                first = false;
                diameter = newDiameter;
              }
              else if (Math.Round(newDiameter, 3) != Math.Round(diameter, 3))
              {
                isEqual = false;
              }
            }
          }
        }

        this.IsEqualMinDiameterDetected = isEqual;

        StringBuilder sb = new StringBuilder();
        sb.Append(StringUtil.GetFormattedText(diameter, Globals.GetInstance().NrDecimalDigits));
        sb.Append(" ");
        sb.Append(MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm"));

        return sb.ToString();
      }
    }

    public bool IsEqualMinDiameterDetected
    {
      get
      {
        return this.mIsEqualMinDiameterDetected;
      }

      set
      {
        if (this.mIsEqualMinDiameterDetected != value)
        {
          this.mIsEqualMinDiameterDetected = value;
          this.NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// Same as MaxDiameterNominal but uses the scaled minimum diameter; its setter announces both
    /// nominal values as well.
    /// </summary>
    public decimal MinDiameterNominal
    {
      get
      {
        bool first = true;
        bool isEqual = true;

        decimal diameter = 0;

        if (this.ScrewChannels != null)
        {
          foreach (ScrewChannel screwChannel in this.ScrewChannels)
          {
            if (screwChannel != null)
            {
              ScrewChannelDataUIAccess screwChannelDataUIAccess = new ScrewChannelDataUIAccess(screwChannel);

              NestedPart part = this.Model?.FindPartOf(screwChannel);
              Matrix3d transformation = part != null ? part.PartToWorldTransformation : new Matrix3d();
              decimal newDiameter = (decimal)screwChannelDataUIAccess.GetScaledMinDiameter(transformation);

              if (first)
              {
                first = false;
                diameter = newDiameter;
              }
              else if (Math.Round(newDiameter, 3) != Math.Round(diameter, 3))
              {
                isEqual = false;
              }
            }
          }
        }

        this.IsEqualMinDiameterNominal = isEqual;

        return diameter;
      }

      set
      {
        if (this.ScrewChannels != null)
        {
          foreach (ScrewChannel screwChannel in this.ScrewChannels)
          {
            if (screwChannel != null)
            {
              ScrewChannelDataUIAccess screwChannelDataUIAccess = new ScrewChannelDataUIAccess(screwChannel);

              NestedPart part = this.Model?.FindPartOf(screwChannel);
              Matrix3d transformation = part != null ? part.PartToWorldTransformation : new Matrix3d();
              screwChannelDataUIAccess.SetFromScaledMinDiameter(transformation, (double)value);
            }
          }
        }

        this.IsEqualMinDiameterNominal = true;
        this.NotifyPropertyChanged("MinDiameterNominal");
        this.NotifyPropertyChanged("MaxDiameterNominal");
      }
    }

    public bool IsEqualMinDiameterNominal
    {
      get
      {
        return this.mIsEqualMinDiameterNominal;
      }

      set
      {
        if (this.mIsEqualMinDiameterNominal != value)
        {
          this.mIsEqualMinDiameterNominal = value;
          this.NotifyPropertyChanged();
        }
      }
    }

    /// <summary>
    /// True when any selected channel is single-diameter, not only when all are; no channels give
    /// false.
    /// </summary>
    public bool IsSingleDiameterScrewChannel
    {
      get
      {
        bool isSingleDiameterScrewChannel = false;

        if (this.ScrewChannels != null)
        {
          foreach (ScrewChannel screwChannel in this.ScrewChannels)
          {
            if (screwChannel != null)
            {
              ScrewChannelDataUIAccess screwChannelDataUIAccess = new ScrewChannelDataUIAccess(screwChannel);
              if (screwChannelDataUIAccess.IsSingleDiameterScrewChannel)
              {
                isSingleDiameterScrewChannel = true;
              }
            }
          }
        }

        return isSingleDiameterScrewChannel;
      }
    }

    /// <summary>
    /// Tri-state: null when the selected channels disagree, otherwise the shared value, and false
    /// when there are no channels. IsAngledScrewChannelEqual is reset on every read.
    /// </summary>
    public bool? IsAngledScrewChannel
    {
      get
      {
        IsAngledScrewChannelEqual = true;

        bool isAngledScrewChannel = false;
        bool first = true;

        if (this.ScrewChannels == null)
        {
          return isAngledScrewChannel;
        }

        foreach (ScrewChannel screwChannel in this.ScrewChannels)
        {
          if (screwChannel != null)
          {
            if (first)
            {
              isAngledScrewChannel = screwChannel.IsAngledScrewChannel;
              first = false;
            }
            else if (isAngledScrewChannel != screwChannel.IsAngledScrewChannel)
            {
              IsAngledScrewChannelEqual = false;
            }
          }
        }

        if (!IsAngledScrewChannelEqual)
        {
          return null;
        }

        return isAngledScrewChannel;
      }
    }

    /// <summary>
    /// Shows the placeholder unless every channel is angled. Reading AngledScrewChannelAngle also
    /// recomputes IsAngledScrewChannelAngleEqual.
    /// </summary>
    public string AngledScrewChannelInfoText
    {
      get
      {
        bool? isAngledScrewChannel = this.IsAngledScrewChannel;
        if (!(isAngledScrewChannel ?? false))
        {
          return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
        }

        StringBuilder sb = new StringBuilder();
        sb.Append(this.AngledScrewChannelAngle);
        sb.Append(" ");
        sb.Append(MultiLanguageUtil.TranslateStringID("Math_Degrees_Short", "deg"));

        return sb.ToString();
      }
    }

    /// <summary>
    /// Compares the formatted angle strings, so angles that format identically count as equal. A
    /// mix of angled and non-angled channels compares a number against the placeholder.
    /// </summary>
    public string AngledScrewChannelAngle
    {
      get
      {
        IsAngledScrewChannelAngleEqual = true;

        string angle = string.Empty;
        bool first = true;

        if (this.ScrewChannels == null)
        {
          return angle;
        }

        foreach (ScrewChannel screwChannel in this.ScrewChannels)
        {
          if (screwChannel != null)
          {
            if (first)
            {
              angle = GetAngleFromScrewChannel(screwChannel);
              first = false;
            }
            else if (angle != GetAngleFromScrewChannel(screwChannel))
            {
              IsAngledScrewChannelAngleEqual = false;
            }
          }
        }

        return angle;
      }
    }

    public bool IsAngledScrewChannelEqual { get; private set; } = true;

    /// <summary>
    /// The angle between MainAxis and OccAxis, formatted with the global decimal count; channels
    /// that are not angled give the placeholder.
    /// </summary>
    private string GetAngleFromScrewChannel(ScrewChannel screwChannel)
    {
      if (screwChannel != null && screwChannel.IsAngledScrewChannel)
      {
        return StringUtil.GetFormattedMinText((decimal)GeometricUtilities.CalculateAngleToAxis(screwChannel.MainAxis, screwChannel.OccAxis), Globals.GetInstance().NrDecimalDigits);
      }

      return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
    }

    public bool IsAngledScrewChannelAngleEqual { get; private set; } = true;

    /// <summary>
    /// With exactly one channel it shows that channel's thread name. A missing thread, no channels
    /// or several channels give the placeholder.
    /// </summary>
    public string Thread
    {
      get
      {
        if (this.ScrewChannels == null)
        {
          return string.Empty;
        }

        if (this.ScrewChannels.Count == 1)
        {
          ScrewChannel screwChannel = this.ScrewChannels[0];
          if (screwChannel != null && screwChannel.Thread != null)
          {
            return screwChannel.Thread.Name;
          }
        }

        return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
      }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Notify changed value for the given property.
    /// </summary>
    /// <param name="propertyName">The property that has changed.</param>
    private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
    {
      // CallerMemberName supplies the calling property's name; an empty name raises nothing.
      if (string.IsNullOrEmpty(propertyName))
      {
        return;
      }

      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
  }
}
