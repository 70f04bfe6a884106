/*
 * Wraps a MagazineEntry for WPF display, adding brushes, text and flags that describe a magazine
 * slot's type, availability and tool wear. Each type id from 1 to 21 maps to a brush that is
 * created once and shared by every instance. The status brushes start as null and are created on
 * the first read of any getter that needs them. From then on, every item returns the same brush
 * instance. Setters raise PropertyChanged for their own property, and the toolwear setters also
 * raise it for the string and color properties that bindings should re-read. The colors themselves
 * are never stored; they are worked out on each read from IsEmpty, IsUsed, IsAvailable and the
 * lifetime flags.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Media;
using Sylenix.Dental;
using Sylenix.Utils;
using Sylenix.Geo;
using fmWPFBase.Converter;
using fmHyperDent.AppLogic;
using fmWPFBase.Utilities;

using Color = System.Windows.Media.Color;
namespace bridaLia.Calculation
{
    /// <summary>
    /// Offering additional GUI relevant properties for MachineMagazineEntry objects providing display colors which 
    /// reflect the tool state
    /// </summary>
    public class MagazineEntryItem : MagazineEntry, INotifyPropertyChanged
    {
        private uint mToolwearReplace = 0;
        private uint mToolwearWork = 0;
        private bool mIsOverLifetime = false;
        private bool mIsNearLifetime = false;
        private bool mIsHighlighted = false;
        /// <summary>
        /// Starts at 1, so a new item maps to Type1Color until APIType is assigned.
        /// </summary>
        private int mAPIType = 1;

        /// <summary>
        /// Null until first needed, then shared by all items; InvalidColor, ValidColor and
        /// ForeColor are each created lazily by more than one getter, with the same RGB values, so
        /// whichever getter runs first creates the instance.
        /// </summary>
        internal static Brush ValidColor = null;
        internal static Brush InvalidColor = null;
        internal static Brush WarningColor = null;
        internal static Brush NoInfoColor = null;
        internal static Brush ForeColor = null;

        /// <summary>
        /// Created eagerly when the type initializes, one brush per type id; GetColorByType hands
        /// out these shared instances.
        /// </summary>
        internal static Brush Type1Color = new SolidColorBrush(Color.FromRgb(123, 231, 021));
        internal static Brush Type2Color = new SolidColorBrush(Color.FromRgb(231, 123, 021));
        internal static Brush Type3Color = new SolidColorBrush(Color.FromRgb(123, 053, 255));
        internal static Brush Type4Color = new SolidColorBrush(Color.FromRgb(231, 021, 123));
        internal static Brush Type5Color = new SolidColorBrush(Color.FromRgb(112, 090, 255));
        internal static Brush Type6Color = new SolidColorBrush(Color.FromRgb(232, 075, 132));
        internal static Brush Type7Color = new SolidColorBrush(Color.FromRgb(150, 132, 032));
        internal static Brush Type8Color = new SolidColorBrush(Color.FromRgb(255, 022, 012));
        internal static Brush Type9Color = new SolidColorBrush(Color.FromRgb(232, 231, 031));
        internal static Brush Type10Color = new SolidColorBrush(Color.FromRgb(012, 085, 196));
        internal static Brush Type11Color = new SolidColorBrush(Color.FromRgb(021, 042, 021));
        internal static Brush Type12Color = new SolidColorBrush(Color.FromRgb(021, 231, 123));
        internal static Brush Type13Color = new SolidColorBrush(Color.FromRgb(004, 231, 021));
        internal static Brush Type14Color = new SolidColorBrush(Color.FromRgb(233, 062, 021));
        internal static Brush Type15Color = new SolidColorBrush(Color.FromRgb(064, 034, 021));
        internal static Brush Type16Color = new SolidColorBrush(Color.FromRgb(213, 231, 242));
        internal static Brush Type17Color = new SolidColorBrush(Color.FromRgb(123, 002, 021));
        internal static Brush Type18Color = new SolidColorBrush(Color.FromRgb(002, 052, 021));
        internal static Brush Type19Color = new SolidColorBrush(Color.FromRgb(032, 231, 094));
        internal static Brush Type20Color = new SolidColorBrush(Color.FromRgb(003, 064, 032));
        internal static Brush Type21Color = new SolidColorBrush(Color.FromRgb(123, 231, 062));

        /// <summary>
        /// The added state begins at the field defaults: APIType 1, IsUsed and IsAvailable true,
        /// both lifetime flags and IsHighlighted false, DesiredName empty.
        /// </summary>
        public MagazineEntryItem(MagazineEntry baseEntry) : base(baseEntry)
        {
        }

        /// <summary>
        /// Type-Id of the Type of the MagazineEntry; 0 refers to an empty entry not containing a baseType
        /// </summary>
        public int APIType
        {
            get
            {
                return this.mAPIType;
            }

            set
            {
                // No PropertyChanged is raised here, so a binding on TypeColor picks up the new id
                // only when it re-reads for another reason.
                this.mAPIType = value;
            }
        }

        /// <summary>
        /// Highlihgt color of the tool type
        /// </summary>
        public Brush TypeColor
        {
            get
            {
                // The check uses IsExtendedEmpty rather than IsEmpty, so an entry with no type but
                // with a desired name still gets a type color.
                if (this.IsExtendedEmpty)
                {
                    return Brushes.Transparent;
                }
                else
                {
                    return GetColorByType(this.APIType);
                }
            }
        }

        /// <summary>
        /// Any id outside 1 to 21, including 0 and negatives, falls to the default branch; for
        /// example 3 returns Type3Color, while 0 or 22 returns Brushes.Transparent.
        /// </summary>
        public static Brush GetColorByType(int type)
        {
            switch (type)
            {
                case 1:
                    return Type1Color;
                case 2:
                    return Type2Color;
                case 3:
                    return Type3Color;
                case 4:
                    return Type4Color;
                case 5:
                    return Type5Color;
                case 6:
                    return Type6Color;
                case 7:
                    return Type7Color;
                case 8:
                    return Type8Color;
                case 9:
                    return Type9Color;
                case 10:
                    return Type10Color;
                case 11:
                    return Type11Color;
                case 12:
                    return Type12Color;
                case 13:
                    return Type13Color;
                case 14:
                    return Type14Color;
                case 15:
                    return Type15Color;
                case 16:
                    return Type16Color;
                case 17:
                    return Type17Color;
                case 18:
                    return Type18Color;
                case 19:
                    return Type19Color;
                case 20:
                    return Type20Color;
                case 21:
                    return Type21Color;
                default:
                    return Brushes.Transparent;
            }
        }

        /// <summary>
        /// Returns true if the object is empty (Type = null) and does not contain a ExtendedName defining some rest info
        /// </summary>
        public bool IsExtendedEmpty
        {
            get
            {
                // This is true only when the base entry reports empty and ExtendedName builds an
                // empty string, which happens when both Name and DesiredName are empty.
                return this.IsEmpty && (string.IsNullOrEmpty(this.ExtendedName));
            }
        }

        /// <summary>
        /// Provides extended name containing both baseType name and desired name
        /// </summary>
        public string ExtendedName
        {
            get
            {
                StringBuilder nameBuilder = new StringBuilder();
                // StringBuilder.Append with a null string appends nothing, so a null Name acts
                // like an empty one.
                nameBuilder.Append(this.Name);
                if (!string.IsNullOrEmpty(this.DesiredName))
                {
                    // Without the dash, a missing name would make the result start with " (". For
                    // example, Name "" and DesiredName "X" give "- (X)", Name "A" with "X" gives
                    // "A (X)", and an empty DesiredName gives Name alone.
                    if (nameBuilder.Length == 0)
                    {
                        nameBuilder.Append("-");
                    }
                    nameBuilder.Append(" (");
                    nameBuilder.Append(this.DesiredName);
                    nameBuilder.Append(")");
                }
                return nameBuilder.ToString();
            }
        }

        private string mDesiredName = string.Empty;
        /// <summary>
        /// Name of the desired tool to be mounted in this entry
        /// </summary>
        public string DesiredName
        {
            get
            {
                return this.mDesiredName;
            }
            set
            {
                // No notification is raised, so ExtendedName, IsExtendedEmpty and the colors that
                // depend on them are not announced when this changes.
                this.mDesiredName = value;
            }
        }

        /// <summary>
        /// Provides an image fitting the specified type
        /// </summary>
        public ImageSource ImageSrc
        {
            get
            {
                // The icon is picked by the base entry's Type and converted again on every read.
                return ImageConverter.ConvertImage(ImageOperations.GetToolIconFileName(this.Type));
            }
        }

        private bool mIsUsed = true;
        /// <summary>
        /// Whether the item is currently selected to be occupied
        /// </summary>
        public bool IsUsed
        {
            get
            {
                return this.mIsUsed;
            }
            set
            {
                this.mIsUsed = value;
                // Only IsUsed itself is announced, though IsAvailableBackColor,
                // IsAvailableForeColor, SpanColor and SpanColorForeground all read this flag.
                NotifyPropertyChanged("IsUsed");
            }
        }

        private bool mIsAvailable = true;
        /// <summary>
        /// Whether currently an MachineTool with APIType mounted
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return this.mIsAvailable;
            }
            set
            {
                this.mIsAvailable = value;
                NotifyPropertyChanged("IsAvailable");
            }
        }

        /// <summary>
        /// Display color for the validity state; does not have to be equal to Valid! Used for i.e. multi Magazines which
        /// are never entirely valid, but still should provide valuable feedback
        /// </summary>
        public Brush IsAvailableBackColor
        {
            get
            {
                // Only one combination yields a visible color: not extended-empty, used and not
                // available gives InvalidColor; every other case stays transparent.
                if (this.IsExtendedEmpty)
                {
                    return Brushes.Transparent;
                }
                else
                {
                    if (!this.IsUsed)
                    {
                        return Brushes.Transparent;
                    }
                    else if (this.IsAvailable)
                    {
                        return Brushes.Transparent;
                    }
                    else
                    {
                        if (InvalidColor == null)
                        {
                            // Lazy creation: the first read builds the brush and later reads reuse
                            // it; SpanColor may create the same field first.
                            InvalidColor = new SolidColorBrush(Color.FromRgb(233, 078, 027));
                        }
                        return InvalidColor;
                    }
                }
            }
        }
        /// <summary>
        /// Display color for the validity state; does not have to be equal to Valid! Used for i.e. multi Magazines which
        /// are never entirely valid, but still should provide valuable feedback
        /// </summary>
        public Brush IsAvailableForeColor
        {
            get
            {
                // Unlike the background getter, this one ignores emptiness. Unused gives Black,
                // used and available gives ValidColor, and used but unavailable gives the light
                // ForeColor. In that last case a non-empty entry's background is InvalidColor.
                if (!this.IsUsed)
                {
                    return Brushes.Black;
                }
                else if (this.IsAvailable)
                {
                    if (ValidColor == null)
                    {
                        ValidColor = new SolidColorBrush(Color.FromRgb(150, 193, 031));
                    }
                    return ValidColor;
                }
                else
                {
                    if (ForeColor == null)
                    {
                        ForeColor = new SolidColorBrush(Color.FromRgb(245, 245, 245));
                    }
                    return ForeColor;
                }
            }
        }

        /// <summary>
        /// Toolwear time after which the tool needs to be replaced
        /// </summary>
        public uint ToolwearReplace
        {
            get
            {
                return this.mToolwearReplace;
            }
            set
            {
                // SpanColor is raised here so bindings re-read it, although its getter in this
                // class reads only IsEmpty, IsUsed, IsAvailable and the lifetime flags, not the
                // toolwear values.
                this.mToolwearReplace = value;
                NotifyPropertyChanged("ToolwearReplace");
                NotifyPropertyChanged("ToolwearReplaceToString");
                NotifyPropertyChanged("SpanColor");
            }
        }

        /// <summary>
        /// Already consumed work time of the tool
        /// </summary>
        public uint ToolwearWork
        {
            get
            {
                return this.mToolwearWork;
            }
            set
            {
                // Mirrors ToolwearReplace: announces the raw value, its display string and
                // SpanColor on every assignment, even when the value is unchanged.
                this.mToolwearWork = value;
                NotifyPropertyChanged("ToolwearWork");
                NotifyPropertyChanged("ToolwearWorkToString");
                NotifyPropertyChanged("SpanColor");
            }
        }

        /// <summary>
        /// String of the required toolwear time after which the tool needs to be replaced (in minutes)
        /// </summary>
        public string ToolwearReplaceToString
        {
            get
            {
                // A zero value shows the translated "General_Filter_None" text, falling back to
                // "-", instead of "0 min".
                if (this.ToolwearReplace == 0)
                {
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                }
                // The value fills the [m] placeholder of the localized pattern; with the fallback
                // pattern, 45 gives "45 min".
                LocString toolWearRequiredFormat = new LocString("Form_MachConnect_ToolwearMinutes", "[m] min");
                toolWearRequiredFormat.InsertParameter("m", this.ToolwearReplace.ToString());
                return toolWearRequiredFormat.GetString();
            }
        }

        /// <summary>
        /// String of the required toolwear time the tool will have worked already after the magazine (in minutes)
        /// </summary>
        public string ToolwearWorkToString
        {
            get
            {
                // Same rule as ToolwearReplaceToString: zero shows the "none" text, and any other
                // value is formatted through the minutes pattern.
                if (this.ToolwearWork == 0)
                {
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                }
                LocString toolWearRequiredFormat = new LocString("Form_MachConnect_ToolwearMinutes", "[m] min");
                toolWearRequiredFormat.InsertParameter("m", this.ToolwearWork.ToString());
                return toolWearRequiredFormat.GetString();
            }
        }

        /// <summary>
        /// Whether the tool has worked further as it should been allowed to.
        /// Will not be increased during Emulation Mode!
        /// </summary>
        public bool IsOverLifetime
        {
            get
            {
                return mIsOverLifetime;
            }
            set
            {
                mIsOverLifetime = value;
                // Only IsOverLifetime is announced; SpanColor, which reads this flag, is not
                // raised here.
                NotifyPropertyChanged("IsOverLifetime");
            }
        }

        /// <summary>
        /// Whether the tool has worked near it's required lifetime
        /// Will not be increased during Emulation Mode!
        /// </summary>
        public bool IsNearLifetime
        {
            get
            {
                return mIsNearLifetime;
            }
            set
            {
                mIsNearLifetime = value;
                // Only IsNearLifetime is announced; SpanColor reads this flag as well.
                NotifyPropertyChanged("IsNearLifetime");
            }
        }
    
        /// <summary>
        /// Color indicating display color of the current toolwear, dependent of tool type validity
        /// </summary>
        public System.Windows.Media.Brush SpanColor
        {
            get
            {
                // This uses IsEmpty, not IsExtendedEmpty, so a typeless slot that only carries a
                // desired name is transparent here even though TypeColor colors it.
                if (this.IsEmpty)
                {
                    return Brushes.Transparent;
                }
                else
                {
                    if (this.IsUsed)
                    {
                        if (this.IsAvailable)
                        {
                            // Over-lifetime wins over near-lifetime: used, available and both
                            // flags true gives InvalidColor; only the near flag gives
                            // WarningColor; neither flag gives ValidColor.
                            if (IsOverLifetime)
                            {
                                if (InvalidColor == null)
                                {
                                    InvalidColor = new SolidColorBrush(Color.FromRgb(233, 078, 027));
                                }
                                return InvalidColor;
                            }
                            else if (IsNearLifetime)
                            {
                                if (WarningColor == null)
                                {
                                    WarningColor = new SolidColorBrush(Color.FromRgb(233, 219, 27));
                                }
                                return WarningColor;

                            }
                            else
                            {
                                if (ValidColor == null)
                                {
                                    ValidColor = new SolidColorBrush(Color.FromRgb(150, 193, 031));
                                }
                                return ValidColor;
                            }
                        }
                        else
                        {
                            // A used but unavailable entry shows no wear color.
                            return Brushes.Transparent ;
                        }
                    }
                    else
                    {
                        return Brushes.Transparent;
                    }
                }
            }
        }

        public Brush SpanColorForeground
        {
            get
            {
                // The foreground depends only on IsUsed: unused gives Black, and used gives the
                // light ForeColor whatever the availability or wear state.
                if (!this.IsUsed)
                {
                    return Brushes.Black;
                }
                else
                {
                    if (ForeColor == null)
                    {
                        ForeColor = new SolidColorBrush(Color.FromRgb(245, 245, 245));
                    }
                    return ForeColor;
                }
            }
        }

        public bool IsHighlighted
        {
            get
            {
                return mIsHighlighted;
            }
            set
            {
                // Unlike the other setters, this one raises PropertyChanged only when the value
                // actually changes, so assigning the same value again is silent.
                if (mIsHighlighted != value)
                {
                    mIsHighlighted = value;
                    NotifyPropertyChanged("IsHighlighted");
                }
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and the null-conditional call does nothing.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raised through NotifyPropertyChanged with the property name as a string, so a renamed
        /// property must also be renamed in every matching NotifyPropertyChanged call.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

    }
}
