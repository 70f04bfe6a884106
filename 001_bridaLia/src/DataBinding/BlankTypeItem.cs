using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Media;
using Sylenix;
using Sylenix.Dental;
using bridaLia.AppLogic;
using fmWPFBase.Utilities;
using fmUtilities;
using fmWPFBase.Interfaces;

namespace bridaLia.DataBinding
{
  /// <summary>
  /// Class which wraps BlankType to bind it to WPF interface elements.
  /// </summary>
  public class BlankTypeItem : INotifyPropertyChanged, IDestroyable
  {
    /// <summary>
    /// Each axis factor is null until set. A null factor fails IsScalingValid whenever scaling is
    /// required.
    /// </summary>
    private decimal? mScalingX = null;
    private decimal? mScalingY = null;
    private decimal? mScalingZ = null;

    /// <summary>
    /// Cached copy of the newBlanks_ForceScalingInput setting. It stays null until
    /// ForceScalingInput is first read.
    /// </summary>
    private bool? mForceScalingInput = null;

    private bool mIsColorGroupsExpanded = true;

    /// <summary>
    /// These stay null until TriggerProperties runs. The ScalingEnabled and ScalingVisible getters
    /// read .Value on them once scaling is required.
    /// </summary>
    private bool? mIsUniform = null;
    private bool? mIsFixed = null;

    private ImageSource mThumbnail = null;

    private bool mIsVisible = false;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="blankType"></param>
    /// <param name="isColorGroupsExpanded"></param>
    public BlankTypeItem(BlankType blankType, bool isMaterialGroupsExpanded, bool isColorGroupsExpanded)
    {
      // BlankType must be set before MaterialItem is built, because the Material getter reads it.
      BlankType = blankType;
      // MaterialItem is get-only, so ReinitFromInfo keeps the item made here even when the new
      // blank type has another material.
      MaterialItem = new BlankTypeMaterialItem(Material, isMaterialGroupsExpanded);
      IsColorGroupsExpanded = isColorGroupsExpanded;
    }

    /// <summary>
    /// Update instance to hold new data.
    /// </summary>
    /// <param name="blankType"></param>
    public void ReinitFromInfo(BlankType blankType)
    {
      BlankType = blankType;
      mThumbnail = null;

      // Update scale factors.
      if (BlankType != null && BlankType.Mat != null)
      {
        // The fields are written directly; the ScalingX/Y/Z notifications are raised below.
        // Convert.ToDecimal throws OverflowException for NaN, infinity or doubles outside the
        // decimal range.
        mScalingX = Convert.ToDecimal(BlankType.Mat.DefaultScaleX);
        mScalingY = Convert.ToDecimal(BlankType.Mat.DefaultScaleY);
        mScalingZ = Convert.ToDecimal(BlankType.Mat.DefaultScaleZ);
      }
      else
      {
        // Without a material, every axis falls back to factor 1.
        mScalingX = decimal.One;
        mScalingY = decimal.One;
        mScalingZ = decimal.One;
      }

      // Fire change notifications.
      NotifyPropertyChanged("BlankType");
      NotifyPropertyChanged("Name");
      NotifyPropertyChanged("Material");
      NotifyPropertyChanged("BlankGeometry");
      NotifyPropertyChanged("ColorString");
      NotifyPropertyChanged("Transparency");
      NotifyPropertyChanged("IsLocalOnly");
      NotifyPropertyChanged("IsUserdefined");
      NotifyPropertyChanged("Thumbnail");
      NotifyPropertyChanged("ScalingX");
      NotifyPropertyChanged("ScalingY");
      NotifyPropertyChanged("ScalingZ");
      NotifyPropertyChanged("ScalingRequired");
      NotifyPropertyChanged("IsReadyToCreate");
    }

    /// <summary>
    /// Destructor.
    /// </summary>
    public void Destroy()
    {
      // Dropping the cached image makes the next Thumbnail read load it again.
      if (mThumbnail != null)
      {
        mThumbnail = null;
      }
    }

    /// <summary>
    /// Trigger all properties, which only provides the initial values of the properties.
    /// Values are only evaluated at creation of item.
    /// </summary>
    public void TriggerProperties()
    {
      if (BlankType != null && BlankType.Mat != null)
      {
        // Uniform only when the three default factors are exactly equal as doubles.
        IsUniform = BlankType.Mat.DefaultScaleX == BlankType.Mat.DefaultScaleY &&
          BlankType.Mat.DefaultScaleX == BlankType.Mat.DefaultScaleZ;

        IsFixed = BlankType.Mat.ScalingFix;

        // With forced input and a non-fixed material, the axes are cleared so the user must enter
        // them. A fixed material always shows its defaults.
        if (ForceScalingInput)
        {
          if (IsFixed.Value == false)
          {
            // Order matters. When IsUniform is true, the ScalingX setter also writes Y and Z. The
            // Y and Z assignments that follow then raise their own notifications.
            ScalingX = null;
            ScalingY = null;
            ScalingZ = null;
          }
          else
          {
            ScalingX = Convert.ToDecimal(BlankType.Mat.DefaultScaleX);
            ScalingY = Convert.ToDecimal(BlankType.Mat.DefaultScaleY);
            ScalingZ = Convert.ToDecimal(BlankType.Mat.DefaultScaleZ);
          }
        }
        else
        {
          ScalingX = Convert.ToDecimal(BlankType.Mat.DefaultScaleX);
          ScalingY = Convert.ToDecimal(BlankType.Mat.DefaultScaleY);
          ScalingZ = Convert.ToDecimal(BlankType.Mat.DefaultScaleZ);
        }
      }
      else
      {
        IsUniform = true;
        IsFixed = false;

        // Without a material, forced input leaves all axes empty. Otherwise each axis is 1.
        ScalingX = ForceScalingInput ? null : (decimal?)decimal.One;
        ScalingY = ForceScalingInput ? null : (decimal?)decimal.One;
        ScalingZ = ForceScalingInput ? null : (decimal?)decimal.One;
      }
    }

    #region Necessary properties

    /// <summary>
    /// BlankType which is provided.
    /// </summary>
    public BlankType BlankType { get; private set; }

    #endregion

    #region Blanktype properties which are redirectly accessed for blanktype-list

    /// <summary>
    /// Name of the blank (if name available) or name of blank type otherwise.
    /// </summary>
    public string Name
    {
      get
      {
        // ObjectDisplayName wins when it is non-empty, else the type name is used. The result is
        // empty when there is no blank type.
        if (BlankType != null)
        {
          // Use object display name first.
          if (string.IsNullOrEmpty(BlankType.ObjectDisplayName))
          {
            return BlankType.Name;
          }
          else
          {
            return BlankType.ObjectDisplayName;
          }
        }
        else
        {
          return string.Empty;
        }
      }
    }

    /// <summary>
    /// Material object.
    /// </summary>
    public Material Material
    {
      get
      {
        if (BlankType != null)
        {
          return BlankType.Mat;
        }
        else
        {
          return null;
        }
      }
    }

    /// <summary>
    /// Name of material.
    /// </summary>
    public string MaterialName
    {
      get
      {
        if (BlankType != null && BlankType.Mat != null)
        {
          return BlankType.Mat.Name;
        }
        else
        {
          return string.Empty;
        }
      }
    }

    /// <summary>
    /// Material item which groups other material items.
    /// </summary>
    public BlankTypeMaterialItem MaterialItem { get; }

    /// <summary>
    /// Geometry object.
    /// </summary>
    public BlankGeometry BlankGeometry
    {
      get
      {
        if (BlankType != null)
        {
          return BlankType.Geom;
        }
        else
        {
          return null;
        }
      }
    }

    /// <summary>
    /// Name of geometry.
    /// </summary>
    public string BlankGeometryName
    {
      get
      {
        if (BlankType != null && BlankType.Geom != null)
        {
          return BlankType.Geom.Name;
        }
        else
        {
          return string.Empty;
        }
      }
    }

    /// <summary>
    /// Formatted blank height.
    /// </summary>
    public string BlankHeight
    {
      get
      {
        if (BlankType == null)
        {
          return string.Empty;
        }

        StringBuilder sb = new StringBuilder();
        // The casts to decimal throw OverflowException for NaN or out-of-range heights.
        sb.Append(StringUtil.GetFormattedMinText((decimal)BlankType.Height, Globals.GetInstance().NrDecimalDigits));
        sb.Append(" ");
        sb.Append(MultiLanguageUtil.TranslateStringID(@"Math_Millimeter_Short", "mm"));

        // Usable height is appended in brackets only when it differs from the full height. For
        // example, height 20 with usable height 18 gives the formatted 20 and "mm", then the
        // formatted 18 and "mm" in brackets.
        if (BlankType.UsableHeight != BlankType.Height)
        {
          sb.Append(" (");
          sb.Append(StringUtil.GetFormattedMinText((decimal)BlankType.UsableHeight, Globals.GetInstance().NrDecimalDigits));
          sb.Append(" ");
          sb.Append(MultiLanguageUtil.TranslateStringID(@"Math_Millimeter_Short", "mm"));
          sb.Append(")");
        }

        return sb.ToString();
      }
    }

    /// <summary>
    /// Height of the blank.
    /// </summary>
    public double BlankHeightValue
    {
      get
      {
        if (BlankType == null)
        {
          return 0.0;
        }
        else
        {
          return BlankType.Height;
        }
      }
    }

    /// <summary>
    /// Color scheme of blank.
    /// </summary>
    public BlankColorScheme ColorScheme
    {
      get
      {
        if (BlankType != null)
        {
          return BlankType.ColorScheme;
        }
        else
        {
          return null;
        }
      }
    }

    /// <summary>
    /// ID of color scheme.
    /// </summary>
    public string ColorID
    {
      get
      {
        if (ColorScheme != null)
        {
          return ColorScheme.ID;
        }
        else
        {
          return string.Empty;
        }
      }
    }

    /// <summary>
    /// Color as string.
    /// </summary>
    public string ColorString
    {
      get
      {
        return ColorScheme?.Name ?? string.Empty;
      }
    }

    /// <summary>
    /// Color as brush.
    /// </summary>
    public Brush ColorBrush
    {
      get
      {
        return ColorBrushManager.ColorSchemeToBrush(ColorScheme);
      }
    }

    /// <summary>
    /// Indicates whether color groups are expanded.
    /// </summary>
    public bool IsColorGroupsExpanded
    {
      get
      {
        return mIsColorGroupsExpanded;
      }

      set
      {
        // Only a real change raises a notification.
        if (mIsColorGroupsExpanded != value)
        {
          mIsColorGroupsExpanded = value;

          NotifyPropertyChanged("IsColorGroupsExpanded");
        }
      }
    }

    /// <summary>
    /// Transparency.
    /// </summary>
    public double Transparency
    {
      get
      {
        if (BlankType != null)
        {
          return BlankType.Transparency;
        }
        else
        {
          return 0.0;
        }
      }
    }

    /// <summary>
    /// Local-Only flag.
    /// </summary>
    public bool IsLocalOnly
    {
      get
      {
        return BlankType != null ? BlankType.IsLocalOnly : false;
      }
    }

    /// <summary>
    /// User defined flag.
    /// </summary>
    public bool IsUserdefined
    {
      get
      {
        return BlankType != null ? BlankType.IsUserdefined : false;
      }
    }

    /// <summary>
    /// Indicates whether blank type is ready for creation.
    /// </summary>
    public bool IsReadyToCreate
    {
      get
      {
        // Readiness depends on the scaling check alone.
        return IsScalingValid;
      }
    }

    #endregion

    #region Properties regarding blank creation

    /// <summary>
    /// Scaling string (only scaling codes, no percent).
    /// </summary>
    public string ScalingString
    {
      get
      {
        if (BlankType == null || BlankType.Mat == null)
        {
          return string.Empty;
        }

        // True when any two axes differ.
        bool haveDifferentSF = BlankType.Mat.DefaultScaleX != BlankType.Mat.DefaultScaleZ ||
          BlankType.Mat.DefaultScaleX != BlankType.Mat.DefaultScaleY ||
          BlankType.Mat.DefaultScaleY != BlankType.Mat.DefaultScaleZ;

        StringBuilder sb = new StringBuilder();

        // Don't show anything if scale is 100% on all axes.
        if (BlankType.Mat.DefaultScaleX == 1.0 &&
          BlankType.Mat.DefaultScaleY == 1.0 &&
          BlankType.Mat.DefaultScaleZ == 1.0)
        {
          return string.Empty;
        }

        string scaleStr1 = MultiLanguageUtil.FormatDecimalNumber(ScaleCodeManager.ScaleFactorToScaleCode(BlankType.Mat.DefaultScaleX), ScaleCodeManager.ScaleCodeDecimalPlaces());
        string scaleStr2 = MultiLanguageUtil.FormatDecimalNumber(ScaleCodeManager.ScaleFactorToScaleCode(BlankType.Mat.DefaultScaleY), ScaleCodeManager.ScaleCodeDecimalPlaces());
        string scaleStr3 = MultiLanguageUtil.FormatDecimalNumber(ScaleCodeManager.ScaleFactorToScaleCode(BlankType.Mat.DefaultScaleZ), ScaleCodeManager.ScaleCodeDecimalPlaces());

        // Differing axes are listed one by one as "x=…, y=…, z=…". Equal axes, e.g. 1.02 on all
        // three, give a single scale code.
        if (haveDifferentSF == true)
        {
          sb.Append("x=");
          sb.Append(scaleStr1);
          sb.Append(", y=");
          sb.Append(scaleStr2);
          sb.Append(", z=");
          sb.Append(scaleStr3);
        }
        else
        {
          sb.Append(scaleStr1);
        }

        return sb.ToString();
      }
    }

    /// <summary>
    /// Selected scaling in X direction.
    /// </summary>
    public decimal? ScalingX
    {
      get
      {
        return mScalingX;
      }

      set
      {
        // When uniform, the Y and Z fields mirror X, but only the ScalingX notification is raised.
        mScalingX = value;

        if (IsUniform != null)
        {
          if (IsUniform.Value == true)
          {
            mScalingY = value;
            mScalingZ = value;
          }
        }

        NotifyPropertyChanged("ScalingX");
      }
    }

    /// <summary>
    /// Selected scaling in y direction.
    /// </summary>
    public decimal? ScalingY
    {
      get
      {
        return mScalingY;
      }

      set
      {
        mScalingY = value;
        NotifyPropertyChanged("ScalingY");
      }
    }

    /// <summary>
    /// Selected scaling in z direction.
    /// </summary>
    public decimal? ScalingZ
    {
      get
      {
        return mScalingZ;
      }

      set
      {
        mScalingZ = value;
        NotifyPropertyChanged("ScalingZ");
      }
    }

    /// <summary>
    /// Indicates whether user should specify scaling (alwas if there is no default value, or if forced via
    /// setting).
    /// </summary>
    public bool ForceScalingInput
    {
      get
      {
        if (mForceScalingInput == null ||
          mForceScalingInput.HasValue == false)
        {
          // Read once and cached. A missing application instance, settings or entry counts as
          // false. A stored value that is not a boxed bool makes the cast throw
          // InvalidCastException.
          object o = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("newBlanks_ForceScalingInput");
          mForceScalingInput = o != null ? (bool)o : false;
        }

        if (mForceScalingInput.HasValue == false)
        {
          return false;
        }
        else
        {
          return mForceScalingInput.Value;
        }
      }
    }

    /// <summary>
    /// Indicates whether scaling is uniform, or whether it can be adapted for each side of the blank.
    /// </summary>
    public bool? IsUniform
    {
      get
      {
        return mIsUniform;
      }

      set
      {
        // Raises notifications for every enable/visible flag that depends on uniformity.
        mIsUniform = value;

        NotifyPropertyChanged("IsUniform");
        NotifyPropertyChanged("ScalingEnabledX");
        NotifyPropertyChanged("ScalingEnabledY");
        NotifyPropertyChanged("ScalingEnabledZ");
        NotifyPropertyChanged("ScalingVisibleY");
        NotifyPropertyChanged("ScalingVisibleZ");
      }
    }

    /// <summary>
    /// Indicates whether scaling is fixed.
    /// </summary>
    public bool? IsFixed
    {
      get
      {
        return mIsFixed;
      }

      set
      {
        mIsFixed = value;

        NotifyPropertyChanged("IsFixed");
        NotifyPropertyChanged("ScalingEnabledUniform");
      }
    }

    /// <summary>
    /// Indicates whether scaling is required (user has to specify scaling).
    /// </summary>
    public bool ScalingRequired
    {
      get
      {
        return BlankType != null && BlankType.Mat != null && BlankType.Mat.ScalingRequired;
      }
    }

    /// <summary>
    /// Scaling enabled (scaling UI) - depending on model info.
    /// </summary>
    public bool? ScalingEnabledUniform
    {
      get
      {
        // && short-circuits, so IsFixed.Value is read only when scaling is required. In that case
        // IsFixed must already be set, or InvalidOperationException is thrown.
        return ScalingRequired && IsFixed.Value == false;
      }
    }

    /// <summary>
    /// Scaling enabled (scaling UI) - depending on model info.
    /// </summary>
    public bool? ScalingEnabledX
    {
      get
      {
        return ScalingRequired && IsFixed.Value == false;
      }
    }

    /// <summary>
    /// Scaling enabled (scaling UI) - depending on model info.
    /// </summary>
    public bool? ScalingEnabledY
    {
      get
      {
        return ScalingRequired && IsFixed.Value == false && IsUniform.Value == false;
      }
    }

    /// <summary>
    /// Scaling enabled (scaling UI) - depending on model info.
    /// </summary>
    public bool? ScalingEnabledZ
    {
      get
      {
        return ScalingRequired && IsFixed.Value == false && IsUniform.Value == false;
      }
    }

    /// <summary>
    /// Scaling visible (scaling UI) - depending on model info.
    /// </summary>
    public bool? ScalingVisibleY
    {
      get
      {
        // IsUniform.Value is read only when scaling is required, and then IsUniform must already
        // be set.
        return ScalingRequired && IsUniform.Value == false;
      }
    }

    /// <summary>
    /// Scaling visible (scaling UI) - depending on model info.
    /// </summary>
    public bool? ScalingVisibleZ
    {
      get
      {
        return ScalingRequired && IsUniform.Value == false;
      }
    }

    /// <summary>
    /// Indicates whether scaling is valid.
    /// </summary>
    public bool IsScalingValid
    {
      get
      {
        // When scaling is required, each axis must be present and strictly positive; for example 0
        // or an empty field fails. When it is not required, the values are not checked.
        if (ScalingRequired)
        {
          if (ScalingX == null || ScalingY == null || ScalingZ == null)
          {
            return false;
          }

          if (ScalingX <= 0 || ScalingY <= 0 || ScalingZ <= 0)
          {
            return false;
          }

          return true;
        }
        else
        {
          return true;
        }
      }
    }

    #endregion

    #region Methods related to visual effects in view

    /// <summary>
    /// Thumbnail.
    /// </summary>
    public ImageSource Thumbnail
    {
      get
      {
        // Pre-checks.
        if (mThumbnail != null)
        {
          return mThumbnail;
        }

        mThumbnail = ObjectImages.GetBlankTypeImage(BlankType);

        return mThumbnail;
      }
    }

    /// <summary>
    /// Indicates whether item is visible.
    /// </summary>
    public bool IsVisible
    {
      get
      {
        return mIsVisible;
      }

      set
      {
        // Unlike the expanded flags, this notifies even when the value is unchanged.
        mIsVisible = value;
        NotifyPropertyChanged("IsVisible");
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
