using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using Sylenix.Dental;
using ComboBoxTree;
using fmInterfaceBase.Commands;
using System.Windows.Media;
using fmWPFBase.Utilities;
using fmWPFBase.Controls.UserControls;
using bridaLia.DataBinding;
using fmHyperDent;
using fmWPFApp.Controls;

namespace bridaLia.Controls
{
  /// <summary>
  /// View model behind the part preview. Every value shown for the selected file is derived from
  /// PartFilePath or NestedPart, so their setters raise change notifications for everything derived
  /// from them.
  /// </summary>
  public class PartPreviewViewModel : INotifyPropertyChanged
  {
    #region Constructor
    public PartPreviewViewModel()
    {
      // Without a command context mBlank stays null; PartScaledSize then shows the empty value and
      // MeasureSizeFit stays null.
      CommandContext context = Globals.GetInstance().GetCommandContext();
      if (context != null)
        mBlank = context.GetBlankFromContext();
      InitUserActionRecordings();
    }

    #endregion

    #region Public Functions
    public void OnLoaded()
    {

    }

    public void OnClosing()
    {
      ReleaseUserActionRecordings();
    }
    #endregion

    #region Private Functions
    /// <summary>
    /// Restores the preview toggle and measure axis that ReleaseUserActionRecordings saved under
    /// the same keys. The casts throw if a stored value has a different type. ShowModelMeasure is
    /// set here but is never saved.
    /// </summary>
    private void InitUserActionRecordings()
    {
      // Measure Feature
      ShowModelMeasure = hyperDENT.cl("featuredetect");
      // Preview
      object value = Sylenix.AppBase.Application.Instance.AppSettings?.GetValue("defaultShowPreview");
      if (value != null)
        ShowModelPreview = (bool)value;
      // Measure Dimension
      value = Sylenix.AppBase.Application.Instance.AppSettings?.GetValue("defaultSizeMeasureCoord");
      if (value != null)
      {
        int nr = (int)value;
        // No range check on the stored number; an undefined value falls into the default branches
        // and shows the empty value.
        MeasureCoord = (MeasureDimension)nr;
      }
    }

    /// <summary>
    /// Saved on closing so the next dialog opens with the same preview and axis choices.
    /// </summary>
    private void ReleaseUserActionRecordings()
    {
      // Preview
      Sylenix.AppBase.Application.Instance.AppSettings?.SetValue("defaultShowPreview", ShowModelPreview);
      // Measure Dimension
      Sylenix.AppBase.Application.Instance.AppSettings?.SetValue("defaultSizeMeasureCoord", (int)MeasureCoord);
    }
    #endregion

    #region Public Properties
    public PartStatusManager PartStatusManager
    {
      get
      {
        if (mPartStatusManager == null)
          mPartStatusManager = new PartStatusManager();
        return mPartStatusManager;
      }
    }

    public string PartFilePath
    {
      get { return mPartFilePath; }
      set
      {
        // Each property derived from the path must be notified here, or bound views keep showing
        // the previous file.
        if (mPartFilePath != value)
        {
          mPartFilePath = value;
          NotifyPropertyChanged("PartFilePath");
          NotifyPropertyChanged("PartName");
          NotifyPropertyChanged("PartStatus");
          NotifyPropertyChanged("ProjectsString");
          NotifyPropertyChanged("ProjectNames");
          NotifyPropertyChanged("PartIsUsed");
          NotifyPropertyChanged("PartSize");
          NotifyPropertyChanged("PartScaledSize");
          NotifyPropertyChanged("IsFilePathValid");
        }
      }
    }

    public bool IsFilePathValid
    {
      get { return !string.IsNullOrEmpty(PartFilePath); }
    }

    public NestedPart NestedPart
    {
      get { return mNestedPart; }
      set
      {
        if (mNestedPart != value)
        {
          mNestedPart = value;
          NotifyPropertyChanged("NestedPart");
          UpdateFromPart(NestedPart);
        }
      }
    }

    /// <summary>
    /// While mIsUpdateFromPart is set, the IntendedPartType and IntendedColor setters do not write
    /// back into the part. The finally clears the flag even if a lookup throws. A null part field
    /// leaves the previous selection in place.
    /// </summary>
    private void UpdateFromPart(NestedPart nPart)
    {
      try
      {
        mIsUpdateFromPart = true;
        if (mNestedPart != null && mNestedPart.Part != null && mNestedPart.Part.Type != null)
          IntendedPartType = new PartTypeItem(mNestedPart.Part.Type);
        if (mNestedPart != null && mNestedPart.Part != null && mNestedPart.Part.IntendedMaterial != null)
          SetIntendedMaterialFromPart(mNestedPart.Part.IntendedMaterial);
        if (mNestedPart != null && mNestedPart.Part != null && mNestedPart.Part.IntendedColor != null)
          SetIntendedColorFromPart(new ColorDefinition(mNestedPart.Part.IntendedColor));
      }
      finally
      {
        mIsUpdateFromPart = false;
      }
    }

    public string PartName
    {
      get
      {
        if (!string.IsNullOrEmpty(PartFilePath))
          return System.IO.Path.GetFileNameWithoutExtension(PartFilePath);
        return EmptyValue;
      }
    }

    /// <summary>
    /// Side effect: the getter caches mPartFileStatus, which PartIsUsed reads. If tracking is off
    /// or the path is empty, the cache keeps its previous value.
    /// </summary>
    public string PartStatus
    {
      get
      {
        if (PartStatusManager.PartTrackingEnabled && !string.IsNullOrEmpty(PartFilePath))
        {
          mPartFileStatus = PartStatusManager.GetPartFileStatus(PartFilePath);
          // The key is "Part_Status_" plus the enum name, and the enum name is the fallback text.
          string strPartStatus = MultiLanguageUtil.TranslateStringID("Part_Status_" + mPartFileStatus.ToString(), mPartFileStatus.ToString());
          if (String.IsNullOrEmpty(strPartStatus))
            return EmptyValue;
          return strPartStatus;
        }
        return EmptyValue;
      }
    }

    public bool PartIsUsed
    {
      get
      {
        return mPartFileStatus == PartFileStatus.NestedElsewhere ||
            mPartFileStatus == PartFileStatus.NestedInAnyPlate;
      }
    }

    /// <summary>
    /// Joins non-empty names with "; ". For example, {"A", "", "B"} gives "A; B". With no names it
    /// gives an empty string, not the empty value.
    /// </summary>
    public string ProjectsString
    {
      get
      {
        StringBuilder strBuilder = new StringBuilder();
        ObservableCollection<string> projectNames = ProjectNames;
        if (projectNames != null && projectNames.Count > 0)
        {
          int i = 0;
          foreach (string projectName in projectNames)
          {
            if (string.IsNullOrEmpty(projectName))
              continue;

            if (i > 0)
              strBuilder.Append("; ");
            strBuilder.Append(projectName);
            ++i;
          }
        }
        return strBuilder.ToString();
      }
    }

    /// <summary>
    /// Builds a new collection on every read and queries PartStatusManager each time; nothing
    /// observes later changes.
    /// </summary>
    public ObservableCollection<string> ProjectNames
    {
      get
      {
        string[] projectNames = null;
        if (!string.IsNullOrEmpty(PartFilePath))
          projectNames = PartStatusManager.GetPartNestingBlankNames(PartFilePath);
        if (projectNames == null)
          return new ObservableCollection<string>();
        return new ObservableCollection<string>(projectNames);
      }
    }
    #endregion

    #region Private Functions
    // For Material Selection
    public ObservableCollection<ITreeViewItemModel> MaterialGroups
    {
      // Built once on first read. Entry 0 is the empty item, meaning no material. The preselected
      // tree item follows IntendedMaterial as it is at that moment.
      get
      {
        if (mMaterialGroups == null)
        {
          // Init the material groups
          MaterialSet set = new MaterialSet();
          Material[] materials = set.GetAll();
          List<ITreeViewItemModel> materialGroups;
          ITreeViewItemModel intendedMaterialTreeItem;
          MaterialHierarchyManager.BuildMaterialHierarchies(materials, IntendedMaterial, false, out materialGroups, out intendedMaterialTreeItem);
          mMaterialGroups = new ObservableCollection<ITreeViewItemModel>();
          EmptyValueHierarchyViewModel emptyItem = new EmptyValueHierarchyViewModel(null);
          mMaterialGroups.Add(emptyItem);
          foreach (ITreeViewItemModel g in materialGroups)
          {
            if (g != null)
              mMaterialGroups.Add(g);
          }
          // This goes through the setter, which also writes the item's material into the current
          // part.
          if (intendedMaterialTreeItem != null)
            IntendedMaterialTreeItem = intendedMaterialTreeItem;
          else
            IntendedMaterialTreeItem = MaterialGroups != null ? MaterialGroups[0] : null;
        }
        return mMaterialGroups;
      }
    }
    
    // For Material Selection
    public ITreeViewItemModel IntendedMaterialTreeItem
    {
      get { return mIntendedMaterialTreeItem; }
      // Any item that is not a MaterialHierarchyViewModel, including the empty item, yields a null
      // material.
      set
      {
        if (mIntendedMaterialTreeItem != value)
        {
          mIntendedMaterialTreeItem = value;
          MaterialHierarchyViewModel hm = mIntendedMaterialTreeItem != null ? mIntendedMaterialTreeItem as MaterialHierarchyViewModel : null;
          IntendedMaterial = hm?.Material;
          NotifyPropertyChanged("IntendedMaterialTreeItem");
        }
      }
    }

    public Material IntendedMaterial
    {
      get { return mIntendedMaterial; }
      // Unlike the colour and type setters, this one writes into the part even while updating from
      // the part. SetIntendedMaterialFromPart therefore assigns the field directly.
      set
      {
        if (mIntendedMaterial != value)
        {
          mIntendedMaterial = value;
          if (NestedPart != null && NestedPart.Part != null)
            NestedPart.Part.IntendedMaterial = mIntendedMaterial;
          NotifyPropertyChanged("IntendedMaterial");
        }
      }
    }

    /// <summary>
    /// Selects the tree item for a part's material without running either setter, so the part is
    /// not written to. Only roots and their direct children are compared; with no match the empty
    /// item at index 0 is selected.
    /// </summary>
    private void SetIntendedMaterialFromPart(Material material)
    {
      mIntendedMaterial = material;
      NotifyPropertyChanged("IntendedMaterial");
      // Set in tree item
      ITreeViewItemModel tree_item = MaterialGroups != null ? MaterialGroups[0] : null;
      if (MaterialGroups != null && material != null)
      {
        foreach (ITreeViewItemModel mg in MaterialGroups)
        {
          if (mg != null)
          {
            MaterialHierarchyViewModel item = mg as MaterialHierarchyViewModel;
            if (item != null) // Root
            {
              if (item.Material?.CompareTo(material) == 0)
              {
                tree_item = item;
                break;
              }
              // Materials
              if (item.Children != null)
              {
                foreach (MaterialHierarchyViewModel material_mg in item.Children)
                {
                  if (material_mg != null && material_mg.Material != null && material_mg.Material.CompareTo(material) == 0)
                  {
                    tree_item = material_mg;
                    break;
                  }
                }
              }
            }
          }
        }
      }
      mIntendedMaterialTreeItem = tree_item;
      NotifyPropertyChanged("IntendedMaterialTreeItem");
    }

    // For Color Selection
    public ObservableCollection<ColorItem> Colors
    {
      // Built once. Entry 0 wraps a null colour and stands for no colour.
      get
      {
        if (mColors == null)
        {
          mColors = new ObservableCollection<ColorItem>();
          // Add the first item: Empty Color
          mColors.Add(new ColorItem(null));
          ColorSet set = new ColorSet();
          Sylenix.Dental.Color[] colors = set.GetAll();
          if (colors != null && colors.Length > 0)
          {
            foreach (Sylenix.Dental.Color color in colors)
            {
              if (color != null)
                mColors.Add(new ColorItem(new ColorDefinition(color)));
            }
          }
        }
        return mColors;
      }
    }

    // For Color Selection
    public ColorItem IntendedColor
    {
      get { return mIntendedColor; }
      set
      {
        if (mIntendedColor != value)
        {
          mIntendedColor = value;
          // Selecting the empty item has no name, so the part's existing colour is left as is.
          if (!mIsUpdateFromPart)
          {
            string name = mIntendedColor?.ColorDef?.Name;
            if (NestedPart != null && NestedPart.Part != null && !string.IsNullOrEmpty(name))
              NestedPart.Part.IntendedColor = name;
          }
          NotifyPropertyChanged("IntendedColor");
        }
      }
    }

    /// <summary>
    /// Goes through the setter and relies on mIsUpdateFromPart to skip the write-back. With no
    /// matching colour the current selection stays.
    /// </summary>
    private void SetIntendedColorFromPart(ColorDefinition colorDef)
    {
      if (colorDef == null)
        return;
      if (Colors == null)
        return;
      foreach (ColorItem item in Colors)
      {
        if (item != null && item.ColorDef != null && item.ColorDef.CompareTo(colorDef) == 0)
        {
          IntendedColor = item;
          break;
        }
      }
    }

    // For Part Type Selection
    public ObservableCollection<PartTypeItem> PartTypes
    {
      // Entry 0 is no type. Each built-in type is followed by its user types, for example [none,
      // A, A's user types, B].
      get
      {
        if (mPartTypes == null)
        {
          mPartTypes = new ObservableCollection<PartTypeItem>();
          mPartTypes.Add(new PartTypeItem(null));
          PartType[] cats = PartTypeSet.AllPartTypes();
          if (cats != null && cats.Length > 0)
          {
            UserPartTypeSet userTypeSet = new UserPartTypeSet();
            foreach (PartType cat in cats)
            {
              if (cat == null) continue;
              mPartTypes.Add(new PartTypeItem(cat));
              UserPartType[] userTypes = userTypeSet.GetAll(cat);
              if (userTypes != null && userTypes.Length > 0)
              {
                foreach (UserPartType type in userTypes)
                {
                  if (type == null) continue;
                  mPartTypes.Add(new PartTypeItem(type));
                }
              }
            }
          }
        }
        return mPartTypes;
      }
    }

    public PartTypeItem IntendedPartType
    {
      get { return mIntendedPartType; }
      set
      {
        if (mIntendedPartType != value)
        {
          mIntendedPartType = value;
          if (!mIsUpdateFromPart && NestedPart != null && NestedPart.Part != null)
          {
            Part part = NestedPart.Part;
            // Clearing the selection writes PartType.Coping() into the part, so the part is never
            // left without a type.
            IPartType type = (mIntendedPartType == null || mIntendedPartType.PartType == null) ? PartType.Coping() : mIntendedPartType.PartType;
            part.Type = type;
          }
          NotifyPropertyChanged("IntendedPartType");
        }
      }
    }

    private string EmptyValue
    {
      get { return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-"); }
    }

    public SolidColorBrush Background
    {
      // Grey at alpha 24 of 255; a new brush on every read.
      get { return new SolidColorBrush(new System.Windows.Media.Color() { R = 128, G=128,B=128, A=24 }); }
    }

    public bool ShowModelPreview
    {
      get { return mShowModelPreview; }
      set
      {
        if (mShowModelPreview != value)
        {
          mShowModelPreview = value;
          NotifyPropertyChanged("ShowModelPreview");
          // The size texts depend on these toggles, so they are re-notified.
          NotifyPropertyChanged("PartSize");
          NotifyPropertyChanged("PartScaledSize");
        }
      }
    }

    public bool ShowModelMeasure
    {
      get { return mShowModelMeasure; }
      set
      {
        if (mShowModelMeasure != value)
        {
          mShowModelMeasure = value;
          NotifyPropertyChanged("ShowModelMeasure");
        }
      }
    }

    public MeasureDimension MeasureCoord
    {
      get { return mMeasureCoord; }
      set
      {
        if (mMeasureCoord != value)
        {
          mMeasureCoord = value;
          NotifyPropertyChanged("MeasureCoord");
          NotifyPropertyChanged("PartSize");
          NotifyPropertyChanged("PartScaledSize");
        }
      }
    }

    /// <summary>
    /// X shows Width, Y shows Depth and Z shows Height, in mm. The empty value is shown when
    /// measuring is off, there is no part or box, or the axis is None.
    /// </summary>
    public string PartSize
    {
      get
      {
        if (!ShowModelMeasure || NestedPart == null || NestedPart.BoundingBox == null)
          return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");

        MeasureDimension coordDim = MeasureCoord;
        switch (coordDim)
        {
          case MeasureDimension.None:
            return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
          case MeasureDimension.X:
            return MultiLanguageUtil.FormatDecimalNumber(NestedPart.BoundingBox.Width, fmHyperDent.Globals.NrDecimalDigits()) + " " + MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");
          case MeasureDimension.Y:
            return MultiLanguageUtil.FormatDecimalNumber(NestedPart.BoundingBox.Depth, fmHyperDent.Globals.NrDecimalDigits()) + " " + MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");
          case MeasureDimension.Z:
            return MultiLanguageUtil.FormatDecimalNumber(NestedPart.BoundingBox.Height, fmHyperDent.Globals.NrDecimalDigits()) + " " + MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");
          default:
            return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
        }
      }
    }

    /// <summary>
    /// Side effect: sets MeasureSizeFit, so the fit colour only updates when this getter is read.
    /// </summary>
    public string PartScaledSize
    {
      get
      {
        if (!ShowModelMeasure || NestedPart == null || NestedPart.BoundingBox == null)
        {
          MeasureSizeFit = null;
          return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
        }

        MeasureDimension coordDim = MeasureCoord;
        switch (coordDim)
        {
          case MeasureDimension.None:
            MeasureSizeFit = null;
            return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
          case MeasureDimension.X:
            if (mBlank != null)
            {
              // Every axis is scaled by ScalingZ and compared with UsableHeight. For example,
              // Width 12.0 with ScalingZ 1.25 gives 15.0 mm, which fits when UsableHeight is 15.0
              // or more.
              double size = mNestedPart.BoundingBox.Width * mBlank.ScalingZ;
              // A blank without a type uses a 10000 limit.
              double usable_height = mBlank.Type != null ? mBlank.Type.UsableHeight : 10000;
              // Equal to the limit counts as fitting.
              if (size <= usable_height)
                MeasureSizeFit = true;
              else
                MeasureSizeFit = false;
              return MultiLanguageUtil.FormatDecimalNumber(size, fmHyperDent.Globals.NrDecimalDigits()) + " " + MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");
            }
            MeasureSizeFit = null;
            return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
          case MeasureDimension.Y:
            if (mBlank != null)
            {
              double size = mNestedPart.BoundingBox.Depth * mBlank.ScalingZ;
              double usable_height = mBlank.Type != null ? mBlank.Type.UsableHeight : 10000;
              if (size <= usable_height)
                MeasureSizeFit = true;
              else
                MeasureSizeFit = false;
              return MultiLanguageUtil.FormatDecimalNumber(size, fmHyperDent.Globals.NrDecimalDigits()) + " " + MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");
            }
            MeasureSizeFit = null;
            return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
          case MeasureDimension.Z:
            if (mBlank != null)
            {
              double size = mNestedPart.BoundingBox.Height * mBlank.ScalingZ;
              double usable_height = mBlank.Type != null ? mBlank.Type.UsableHeight : 10000;
              if (size <= usable_height)
                MeasureSizeFit = true;
              else
                MeasureSizeFit = false;
              return MultiLanguageUtil.FormatDecimalNumber(size, fmHyperDent.Globals.NrDecimalDigits()) + " " + MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");
            }
            MeasureSizeFit = null;
            return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
          default:
            MeasureSizeFit = null;
            return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
        }
      }
    }

    /// <summary>
    /// null means not measured, true means it fits, false means too large; MeasureSizeFitColor maps
    /// these to black, green and red.
    /// </summary>
    public bool? MeasureSizeFit
    {
      get { return mMeasureSizeFit; }
      set
      {
        bool? orig = mMeasureSizeFit;
        bool? newValue = value;
        if (orig != newValue)
        {
          mMeasureSizeFit = value;
          NotifyPropertyChanged("MeasureSizeFit");
          NotifyPropertyChanged("MeasureSizeFitColor");
        }
      }
    }

    public System.Windows.Media.Brush MeasureSizeFitColor
    {
      get
      {
        if (MeasureSizeFit == null)
          return System.Windows.Media.Brushes.Black;

        if (MeasureSizeFit == true) // FIT
          return System.Windows.Media.Brushes.Green;

        return System.Windows.Media.Brushes.Red;
      }
    }
    #endregion

    #region INotifyPropertyChanged : 实现接口
    void NotifyPropertyChanged(String propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

    #region Private Member
    // For Part
    private string mPartFilePath = string.Empty;
    private Blank mBlank;
    private PartStatusManager mPartStatusManager;
    private NestedPart mNestedPart;
    private bool mIsUpdateFromPart;
    private PartFileStatus mPartFileStatus;
    // For Material Selection
    private ObservableCollection<ITreeViewItemModel> mMaterialGroups;
    private ITreeViewItemModel mIntendedMaterialTreeItem;
    private Material mIntendedMaterial;
    // For Color Selection
    private ObservableCollection<ColorItem> mColors;
    /// <summary>
    /// Starts as an empty item rather than null, so bindings always have an item.
    /// </summary>
    private ColorItem mIntendedColor = new ColorItem(null);
    // For Part Type Selection
    private ObservableCollection<PartTypeItem> mPartTypes;
    private PartTypeItem mIntendedPartType = new PartTypeItem(null);
    // For Preview
    private bool mShowModelPreview = true;
    // For Size Measure
    private bool mShowModelMeasure = true;
    /// <summary>
    /// None shows the empty value for both sizes until a stored axis is restored.
    /// </summary>
    private MeasureDimension mMeasureCoord = MeasureDimension.None;
    private bool? mMeasureSizeFit = null;
    #endregion
  }
}
