/*
 * Wraps a ScrewChannel and the NestedPart holding it as a bindable item for lists and detail
 * panels, and also offers one special empty item that stands for no selection. Getters read the
 * channel live on every access, mostly through a fresh ScrewChannelDataUIAccess, and format
 * diameters, angles and yes/no texts with the configured decimal digits and translated units.
 * Setters write straight into the channel and raise PropertyChanged for the texts that depend on
 * the changed value. The public constructor subscribes to the channel's FieldChanged so that
 * category and mill-outline changes reach the UI. Destroy removes that subscription again.
 */
using Sylenix.Geo;
using Sylenix.Dental;

using fmUtilities;
using fmWPFApp.DataBinding;

using fmWPFBase.Interfaces;

using bridaLia.AppLogic;

using Sylenix.Utils;
using System.Text;
using fmWPFBase.Utilities;
using fmHyperDent.AppLogic;
using System.ComponentModel;

namespace bridaLia.DataBinding
{
    /// <summary>
    /// An item is either real, built with a channel, part and index, or the empty selection item,
    /// whose channel and part stay null and whose index stays 0. Nearly every member therefore
    /// checks IsEmptySelectionItem before touching the channel.
    /// </summary>
    public class ScrewChannelItem : IDestroyable, INotifyPropertyChanged
    {
        #region fields

        /// <summary>
        /// the ScrewChannel this instance represents
        /// </summary>
        public ScrewChannel ScrewChannel { get; }

        /// <summary>
        /// the position in the ScrewChannel collection
        /// </summary>
        public int CollectionIndex { get; }

        /// <summary>
        /// used for empty selection
        /// </summary>
        public bool IsEmptySelectionItem { get; }

        /// <summary>
        /// Part that holds this InterFace
        /// </summary>
        public NestedPart NestedPart { get; }

        #endregion fields

        #region IDestroyable members

        /// <summary>
        /// Undoes the subscription made in the constructor. The empty item never subscribed, and
        /// the null check makes Destroy do nothing for it.
        /// </summary>
        public void Destroy()
        {
            if (ScrewChannel != null)
            {
                ScrewChannel.FieldChanged -= OnFieldChanged;
            }
        }

        #endregion IDestroyable members

        /// <summary>
        /// Constructor
        /// </summary>
        public ScrewChannelItem(ScrewChannel screwChannel, NestedPart part, int collectionIndex)
        {
            // The channel may be null. In that case no subscription is made and each getter falls
            // back to its none value, 0, false or empty text.
            ScrewChannel = screwChannel;
            CollectionIndex = collectionIndex;
            NestedPart = part;
            
            if (ScrewChannel != null)
            {
                // This handler is how OnFieldChanged learns of category and outline changes. It
                // stays attached until Destroy is called.
                ScrewChannel.FieldChanged += OnFieldChanged;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        private ScrewChannelItem()
        {
            // Only the flag is set. ScrewChannel and NestedPart remain null and CollectionIndex is
            // 0, so every getter must test the flag first.
            IsEmptySelectionItem = true;
        }

        /// <summary>
        /// Create the empty item for none selection
        /// </summary>
        /// <returns></returns>
        public static ScrewChannelItem CreateEmptySelectionItem()
        {
            // Each call returns a new instance, meant as the "none" entry of a selection list.
            return new ScrewChannelItem();
        }

        #region string properties

        /// <summary>
        /// the collection index
        /// </summary>
        public string CollectionIndexText
        {
            get
            {
                if (IsEmptySelectionItem)
                {
                    // The empty item shows the translated none marker, with "-" as the fallback
                    // text.
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                }
                else
                {
                    // The raw index without padding, e.g. index 3 gives "3".
                    return string.Format("{0}", CollectionIndex);
                }
            }
        }

        /// <summary>
        /// the CAD information
        /// </summary>
        public string CADInformation
        {
            get
            {
                // Builds a newline-separated list: NameHint first, then every non-empty additional
                // hint. For example, NameHint "A" with hints "", "B" gives "A\nB".
                if (IsEmptySelectionItem || ScrewChannel == null)
                {
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                }
                
                var result = new StringBuilder();
                result.Append(ScrewChannel.NameHint);
                
                var additional = ScrewChannel.AdditionalNameHints;                

                if (additional != null)
                {
                    foreach (string add in additional)
                    {
                        if (!string.IsNullOrEmpty(add))
                        {
                            // The separator goes only after existing text, so an empty NameHint
                            // does not leave a leading newline before the first hint.
                            if (result.Length > 0)
                            {
                                result.Append("\n");
                            }
                            result.Append(add);
                        }
                    }
                }

                return result.ToString();
            }
        }

        /// <summary>
        /// check if cad info is availabe
        /// </summary>
        public bool HasCADInformation
        {
            get
            {
                // For the empty item and a null channel, CADInformation returns the translated
                // none marker rather than an empty string. False therefore comes from a real
                // channel whose NameHint and additional hints are all empty.
                return !string.IsNullOrEmpty(CADInformation);
            }
        }

        /// <summary>
        /// This is a compiled string that can be shown in a listbox,
        /// containing the min and max diameter
        /// </summary>
        public override string ToString()
        {
            // A list box without an item template shows the diameter range from ShortInfoText. The
            // empty item shows an empty string.
            return ShortInfoText;
        }

        /// <summary>
        /// This is a compiled string that can be shown in a listbox,
        /// containing the min and max diameter
        /// </summary>
        public string ShortInfoText
        {
            get
            {
                if (IsEmptySelectionItem)
                {
                    return string.Empty;
                }

                // Both the channel and the part are required, because the scaled diameter texts
                // read the part's transformation.
                if (ScrewChannel == null || NestedPart == null)
                {
                    return string.Empty;
                }

                // Uses the scaled diameters and ends with a trailing space. For example: "Min
                // diameter: 2.5 mm  Max diameter: 3.4 mm ".
                return string.Format("{0}: {1}  {2}: {3} ", MultiLanguageUtil.TranslateStringID("Form_Operation_FeatureDetect_MinDiameter", "Min diameter"), MinDiameterScaledText, 
                                                            MultiLanguageUtil.TranslateStringID("Form_Operation_FeatureDetect_MaxDiameter", "Max diameter"), MaxDiameterScaledText);
            }
        }

        /// <summary>
        /// the detected max diameter text
        /// </summary>
        public string MaxDiameterDetectedText
        {
            get
            {
                if (IsEmptySelectionItem)
                {
                    return string.Empty;
                }

                if (ScrewChannel == null || NestedPart == null)
                {
                    return string.Empty;
                }

                Matrix3d partMat = NestedPart.PartToWorldTransformation;

                var uiAccess = new ScrewChannelDataUIAccess(ScrewChannel);

                // The detected diameter is twice the channel's MaxRadius, with no part scaling.
                // For example, MaxRadius 1.7 gives 3.4 before formatting.
                decimal value = (decimal)(uiAccess.MaxRadius * 2.0);

                var result = new StringBuilder();
                // The number is formatted with the globally configured count of decimal digits,
                // followed by a space and the translated millimetre unit.
                result.Append(StringUtil.GetFormattedMinText(value, Globals.GetInstance().NrDecimalDigits));
                result.Append(" ");
                result.Append(MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm"));
                
                return result.ToString();
            }
        }

        /// <summary>
        /// the scaled max diameter text
        /// </summary>
        public string MaxDiameterScaledText
        {
            get
            {
                if (IsEmptySelectionItem)
                {
                    return string.Empty;
                }

                if (ScrewChannel == null || NestedPart == null)
                {
                    return string.Empty;
                }

                Matrix3d partMat = NestedPart.PartToWorldTransformation;

                var uiAccess = new ScrewChannelDataUIAccess(ScrewChannel);

                // Unlike the detected text, this value comes from GetScaledMaxDiameter with the
                // part-to-world matrix, so it reflects the part's placement in the world.
                decimal value = (decimal)uiAccess.GetScaledMaxDiameter(partMat);

                var result = new StringBuilder();
                result.Append(StringUtil.GetFormattedMinText(value, Globals.GetInstance().NrDecimalDigits));
                result.Append(" ");
                result.Append(MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm"));
                return result.ToString();
            }
        }

        /// <summary>
        /// the nominal max diameter
        /// </summary>
        public decimal MaxDiameterNominal
        {
            get
            {
                if (IsEmptySelectionItem)
                {
                    return 0M;
                }
                if (ScrewChannel == null)
                {
                    return 0M;
                }

                var uiAccess = new ScrewChannelDataUIAccess(ScrewChannel);

                // The detected diameter, 2 × MaxRadius, is the default; e.g. MaxRadius 1.5 gives
                // 3.0. No part is needed here, unlike in the text properties.
                decimal value = (decimal)(uiAccess.MaxRadius * 2.0);

                // Once the accessor reports the nominal value as modified, the stored nominal
                // value replaces the detected one.
                if (uiAccess.NominalMaxDiameterModified)
                {
                    return (decimal)uiAccess.NominalMaxDiameter;
                }

                return value;
            }
            set 
            {
                if (IsEmptySelectionItem)
                {
                    // Writes to the empty item or to a null channel are dropped silently.
                    return;
                }
                if (ScrewChannel == null)
                {
                    return;
                }

                ScrewChannelDataUIAccess uiAccess = new ScrewChannelDataUIAccess(ScrewChannel);

                // The decimal from the binding is stored as a double.
                uiAccess.NominalMaxDiameter = (double)value;
                                
                NotifyPropertyChanged("MaxDiameterNominal");
                NotifyPropertyChanged("MaxDiameterDetectedText");
                NotifyPropertyChanged("MaxDiameterScaledText");

                // The paired minimum nominal value is raised too, so bindings showing both values
                // re-read them after this change.
                NotifyPropertyChanged("MinDiameterNominal");
            }
        }

        /// <summary>
        /// the detected min diameter text
        /// </summary>
        public string MinDiameterDetectedText
        {
            get
            {
                if (IsEmptySelectionItem)
                {
                    return string.Empty;
                }

                if (ScrewChannel == null || NestedPart == null)
                {
                    return string.Empty;
                }

                Matrix3d partMat = NestedPart.PartToWorldTransformation;

                var uiAccess = new ScrewChannelDataUIAccess(ScrewChannel);

                // Detected minimum diameter is 2 × MinRadius, unscaled. For example, MinRadius
                // 1.25 gives 2.5.
                decimal value = (decimal)(uiAccess.MinRadius * 2.0);

                var result = new StringBuilder();
                result.Append(StringUtil.GetFormattedMinText(value, Globals.GetInstance().NrDecimalDigits));
                result.Append(" ");
                result.Append(MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm"));
                return result.ToString();
            }
        }

        /// <summary>
        /// the scaled min diameter text
        /// </summary>
        public string MinDiameterScaledText
        {
            get
            {
                if (IsEmptySelectionItem)
                {
                    return string.Empty;
                }

                if (ScrewChannel == null || NestedPart == null)
                {
                    return string.Empty;
                }

                Matrix3d partMat = NestedPart.PartToWorldTransformation;

                var uiAccess = new ScrewChannelDataUIAccess(ScrewChannel);

                // Scaled through the part-to-world matrix, matching MaxDiameterScaledText.
                decimal value = (decimal)uiAccess.GetScaledMinDiameter(partMat);

                var result = new StringBuilder();
                result.Append(StringUtil.GetFormattedMinText(value, Globals.GetInstance().NrDecimalDigits));
                result.Append(" ");
                result.Append(MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm"));
                return result.ToString();
            }
        }

        /// <summary>
        /// the nominal min diameter
        /// </summary>
        public decimal MinDiameterNominal
        {
            get 
            {
                if (IsEmptySelectionItem)
                {
                    return 0M;
                }
                if (ScrewChannel == null)
                {
                    return 0M;
                }

                var uiAccess = new ScrewChannelDataUIAccess(ScrewChannel);

                // Same rule as the maximum: 2 × MinRadius unless the accessor reports a modified
                // nominal minimum.
                decimal value = (decimal)(uiAccess.MinRadius * 2.0);

                if (uiAccess.NominalMinDiameterModified)
                {
                    return (decimal)uiAccess.NominalMinDiameter;
                }

                return value;
            }
            set
            {
                if (IsEmptySelectionItem)
                {
                    return;
                }
                if (ScrewChannel == null)
                {
                    return;
                }

                ScrewChannelDataUIAccess uiAccess = new ScrewChannelDataUIAccess(ScrewChannel);

                // The decimal from the binding is stored as a double; writes to the empty item or
                // a null channel were dropped above.
                uiAccess.NominalMinDiameter = (double)value;

                NotifyPropertyChanged("MinDiameterNominal");
                NotifyPropertyChanged("MinDiameterDetectedText");
                NotifyPropertyChanged("MinDiameterScaledText");

                // The paired maximum nominal value is raised so both values refresh together.
                NotifyPropertyChanged("MaxDiameterNominal");
            }
        }

        /// <summary>
        /// true if the screw channel has a single diameter
        /// </summary>
        public bool IsSingleDiameterScrewChannel
        {
            get 
            {
                if (IsEmptySelectionItem)
                {
                    return false;
                }
                if (ScrewChannel == null)
                {
                    return false;
                }

                var uiAccess = new ScrewChannelDataUIAccess(ScrewChannel);

                // Delegates to the accessor. The empty item and a null channel give false.
                return uiAccess.IsSingleDiameterScrewChannel;
            }
        }

        /// <summary>
        /// true if this is an angled screw channel
        /// </summary>
        public bool IsAngledScrewChannel
        {
            get
            {
                if (IsEmptySelectionItem)
                {
                    return false;
                }
                if (ScrewChannel == null)
                {
                    return false;
                }

                // The empty item and a null channel count as not angled, which
                // WithoutCavityCylinderInfoText relies on.
                return ScrewChannel.IsAngledScrewChannel;
            }
        }

        /// <summary>
        /// the angled access channel angle
        /// </summary>
        public string AngledScrewChannelAngle
        {
            get 
            {
                if (IsEmptySelectionItem || ScrewChannel == null)
                {
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-"); 
                }

                bool isAngled = ScrewChannel.IsAngledScrewChannel;
                double angle = GeometricUtilities.CalculateAngleToAxis(ScrewChannel.MainAxis, ScrewChannel.OccAxis);

                // An angle is shown only for an angled channel that still has its cavity cylinder.
                // Non-angled channels and channels without the cylinder show the none marker. The
                // angle between MainAxis and OccAxis is formatted with the configured decimal
                // digits and the translated degree abbreviation.
                if (isAngled && !ScrewChannel.IsAngledScrewChannelWithoutCavityCylinder)
                {
                    var result = new StringBuilder();
                    result.Append(StringUtil.GetFormattedMinText((decimal)angle, Globals.GetInstance().NrDecimalDigits));
                    result.Append(" ");
                    result.Append(MultiLanguageUtil.TranslateStringID("Math_Degrees_Short", "deg"));
                    return result.ToString();
                }

                return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-"); 
            }
        }

        /// <summary>
        /// is without cavity cylinder
        /// </summary>
        public bool WithoutCavityCylinder
        {
            get 
            {
                if (IsEmptySelectionItem)
                {
                    return false;
                }
                if (ScrewChannel == null)
                {
                    return false; 
                }
                return ScrewChannel.IsAngledScrewChannelWithoutCavityCylinder;
            }
            set 
            {
                if (IsEmptySelectionItem)
                {
                    return;
                }
                if (ScrewChannel != null)
                {
                    // Toggling the flag changes which branch AngledScrewChannelAngle and the info
                    // text take, so those are raised along with this property and
                    // IsAngledScrewChannel.
                    ScrewChannel.IsAngledScrewChannelWithoutCavityCylinder = value;
                    NotifyPropertyChanged("WithoutCavityCylinder");
                    NotifyPropertyChanged("WithoutCavityCylinderInfoText");
                    NotifyPropertyChanged("IsAngledScrewChannel");
                    NotifyPropertyChanged("AngledScrewChannelAngle");
                }
            }
        }

        /// <summary>
        /// the information string if is withoud cavity cylinder
        /// </summary>
        public string WithoutCavityCylinderInfoText
        {
            get 
            {
                // Three results: the none marker when not angled (which includes the empty item
                // and a null channel), "No" when the cavity cylinder is kept, and "Yes" when it is
                // dropped.
                if (!IsAngledScrewChannel)
                {
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-"); ;
                }
                if (!WithoutCavityCylinder)
                {
                    return MultiLanguageUtil.TranslateStringID("General_No", "No");
                }
                return MultiLanguageUtil.TranslateStringID("General_Yes", "Yes");
            }
        }

        /// <summary>
        /// Pass-through to the channel's inner deflection height, 0 for the empty item or a null
        /// channel. This setter raises no PropertyChanged.
        /// </summary>
        public double InnerDeflectionHeight
        {
            get
            {
                if (IsEmptySelectionItem)
                {
                    return 0;
                }

                if (ScrewChannel != null)
                {
                    return ScrewChannel.DeflectionHeightInner;
                }
                return 0;
            }
            set
            {
                if (IsEmptySelectionItem)
                {
                    return;
                }
                if (ScrewChannel != null)
                {
                    // Comparing first means the channel is written only when the value actually
                    // differs.
                    if (ScrewChannel.DeflectionHeightInner != value)
                    {
                        ScrewChannel.DeflectionHeightInner = value;
                    }
                }
            }
        }

        /// <summary>
        /// Pass-through to the channel's outer deflection height with the same guards and
        /// compare-before-write as InnerDeflectionHeight.
        /// </summary>
        public double OuterDeflectionHeight
        {
            get
            {
                if (IsEmptySelectionItem)
                {
                    return 0;
                }
                if (ScrewChannel != null)
                {
                    return ScrewChannel.DeflectionHeightOuter;
                }
                return 0;
            }

            set
            {
                if (IsEmptySelectionItem)
                {
                    return;
                }
                if (ScrewChannel != null)
                {
                    if (ScrewChannel.DeflectionHeightOuter != value)
                    {
                        ScrewChannel.DeflectionHeightOuter = value;
                    }
                }
            }
        }

        /// <summary>
        /// Pass-through to the channel's maximum deflection angle, 0 for the empty item or a null
        /// channel. It is written only on change.
        /// </summary>
        public double MaxDeflectionAngle
        {
            get
            {
                if (IsEmptySelectionItem)
                {
                    return 0;
                }
                if (ScrewChannel != null)
                {
                    return ScrewChannel.DeflectionAngleMax;
                }
                return 0;
            }

            set
            {
                if (IsEmptySelectionItem)
                {
                    return;
                }
                if (ScrewChannel != null)
                {
                    if (ScrewChannel.DeflectionAngleMax != value)
                    {
                        ScrewChannel.DeflectionAngleMax = value;
                    }
                }
            }
        }

        /// <summary>
        /// Pass-through to the channel's MinimizedHole flag, false for the empty item or a null
        /// channel. It is written only on change.
        /// </summary>
        public bool MinimizedHole
        {
            get
            {
                if (IsEmptySelectionItem)
                {
                    return false;
                }

                if (ScrewChannel != null)
                {
                    return ScrewChannel.MinimizedHole;
                }
                return false;
            }

            set
            {
                if (IsEmptySelectionItem)
                {
                    return;
                }
                if (ScrewChannel != null)
                {
                    if (ScrewChannel.MinimizedHole != value)
                    {
                        ScrewChannel.MinimizedHole = value;
                    }
                }
            }
        }

        /// <summary>
        /// the screw channel category
        /// </summary>
        public decimal Category
        {
            get
            {
                if (IsEmptySelectionItem)
                {
                    // The empty item and a null channel report category 1. A real channel's int
                    // category is widened to decimal.
                    return 1M;
                }
                if (ScrewChannel == null)
                {
                    return 1M;
                }

                if (ScrewChannel != null)
                {
                    return (decimal) ScrewChannel.Category;
                }
                return 1; 
            }
            set 
            {
                if (IsEmptySelectionItem)
                {
                    return;
                }
                if (ScrewChannel == null)
                {
                    return;
                }
            
                if (ScrewChannel != null)
                {
                    // The decimal-to-int cast truncates toward zero, e.g. 2.7 becomes 2. This
                    // setter raises nothing itself; a Category notification comes only through
                    // OnFieldChanged when the channel reports a "category" field change.
                    ScrewChannel.Category = (int) value;
                }
            }
        }

        /// <summary>
        /// call back for field changes
        /// </summary>
        private void OnFieldChanged(object sender, string name)
        {
            // Maps channel field names to bindable properties: "category" refreshes Category, and
            // "milloutline" refreshes ShortInfoText. Any other name is ignored, and the comparison
            // is exact and case-sensitive.
            if (name == "category")
            {
                NotifyPropertyChanged("Category");
            }
            else if (name == "milloutline")
            {
                NotifyPropertyChanged("ShortInfoText");
            }
        }

        /// <summary>
        /// the screw channel name
        /// </summary>
        public string ScrewChannelNameText
        {
            get
            {
                if (IsEmptySelectionItem)
                {
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                }

                // For a real item this reads NameHint directly, so it expects a non-null channel.
                return string.Format("{0}", ScrewChannel.NameHint);
            }
        }

        /// <summary>
        /// the min and max diameter text
        /// </summary>
        public string ScrewChannelText
        {
            get
            {
                if (IsEmptySelectionItem)
                {
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                }

                // Joins the two scaled texts, e.g. "2.5 mm - 3.4 mm". With no part both halves are
                // empty, giving " - ".
                return MinDiameterScaledText + " - " + MaxDiameterScaledText;
            }
        }

        #endregion string properties
        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Check if PropertyChanged != null and invoke PropertyChanged
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // CallerMemberName would fill the name when it is omitted, but every call in this
            // class passes an explicit name. Empty names are dropped here.
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            // The null-conditional invoke reads the event once, so a handler removed between check
            // and call can't cause a null reference.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged members
    }
}
