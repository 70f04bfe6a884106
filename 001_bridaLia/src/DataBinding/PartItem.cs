/*
 * View model for one part in a part list: it reads everything from a PartStatusManagerItem and
 * presents it as display text, icons and brushes for WPF binding. Most getters fetch a value once,
 * cache it in a field and return the cache afterwards, substituting a translated placeholder where
 * the item has no value. The part's height inside the current blank is shown only after
 * HeightInBlankCommand calls EvaluateHeightInBlank; its change notification makes the view read
 * PartHeightInBlankText, which runs the tilt suggestion once. Any member name that is not a real
 * property resolves through TryGetMember as a custom datum, and two parts are equal when their
 * part files match.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Text;
using System.Windows.Media;
using Sylenix.Dental;
using bridaLia.AppLogic;
using fmUtilities;
using fmWPFBase.Interfaces;

namespace bridaLia.DataBinding
{
    public class PartItem : DynamicObject, INotifyPropertyChanged, IDestroyable
    {
        /// <summary>
        /// Owned by this item and disposed in Destroy; after that it is null and every getter takes
        /// its no-item path.
        /// </summary>
        protected PartStatusManagerItem ManagerItem { get; private set; }

        /// <summary>
        /// Multiplier applied to PartHeight only when positive; see PartHeightScaled.
        /// </summary>
        protected double mHeightScaleFactor;

        private static PartStatusManager mPartStatusManager;
        /// <summary>
        /// One status manager is created lazily on first use and shared by all PartItem instances.
        /// It supplies nesting blank names and the tracking status.
        /// </summary>
        protected static PartStatusManager PartStatusManager => mPartStatusManager ?? (mPartStatusManager = new PartStatusManager());
        public PartItem(PartStatusManagerItem managerItem, double heightScaleFactor)
        {
            ManagerItem = managerItem;
            mHeightScaleFactor = heightScaleFactor;

            this.HeightInBlankCmd = new HeightInBlankCommand(this);
        }

        /// <summary>
        /// Only the item, thumbnail and collection caches are released. Cached strings such as
        /// mPartName and the height-in-blank result stay, so those getters keep returning their old
        /// values.
        /// </summary>
        public void Destroy()
        {
            if (ManagerItem != null)
            {
                ManagerItem.Dispose();
                ManagerItem = null;
            }

            if (mThumbnail != null)
            {
                mThumbnail = null;
            }
            if (mProjectNames != null)
            {
                mProjectNames.Clear();
                mProjectNames = null;
            }
            if (mLeftProps != null)
            {
                mLeftProps.Clear();
                mLeftProps = null;
            }
            if (mRightProps != null)
            {
                mRightProps.Clear();
                mRightProps = null;
            }
        }

        /// <summary>
        /// Translated placeholder shown wherever a value is missing; it is looked up on every
        /// access, not cached.
        /// </summary>
        private static string EmptyValue => fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");

        private string mPartName;
        /// <summary>
        /// Caches only a non-empty name; while the item has none, each read asks it again and
        /// returns the placeholder. PartFile and ProjectName follow the same pattern.
        /// </summary>
        public string PartName
        {
            get
            {
                if (!string.IsNullOrEmpty(mPartName))
                {
                    return mPartName;
                }

                var name = ManagerItem?.PartName;
                if (!string.IsNullOrEmpty(name))
                {
                    mPartName = name;
                    return mPartName;
                }
                return EmptyValue;
            }
        }

        private string mPartFile;
        public string PartFile
        {
            get
            {
                if (!string.IsNullOrEmpty(mPartFile))
                {
                    return mPartFile;
                }

                var file = ManagerItem?.PartFile;
                if (!string.IsNullOrEmpty(file))
                {
                    mPartFile = file;
                    return mPartFile;
                }
                return EmptyValue;
            }
        }

        private DateTime mLastWriteTime = DateTime.MinValue;
        /// <summary>
        /// DateTime.MinValue marks that the timestamp has not been read yet, so the file is queried
        /// at most once. The check uses the item's raw PartFile, while the read uses the PartFile
        /// property.
        /// </summary>
        public DateTime LastWriteTime
        {
            get
            {
                if (mLastWriteTime != DateTime.MinValue)
                {
                    return mLastWriteTime;
                }

                if (!string.IsNullOrEmpty(ManagerItem?.PartFile))
                {
                    mLastWriteTime = File.GetLastWriteTime(PartFile);
                    return mLastWriteTime;
                }

                return DateTime.MinValue;
            }
        }

        private string mProjectName;
        public string ProjectName
        {
            get
            {
                if (!string.IsNullOrEmpty(mProjectName))
                {
                    return mProjectName;
                }

                var name = ManagerItem?.ProjectName;

                if (!string.IsNullOrEmpty(name))
                {
                    mProjectName = name;
                    return mProjectName;
                }
                return EmptyValue;
            }
        }

        /// <summary>
        /// Joins the non-empty project names with "; " without leaving extra separators. For
        /// example, A, empty, B gives "A; B", and no names give an empty string.
        /// </summary>
        public string ProjectsString
        {
            get
            {
                var projectsString = new StringBuilder();
                var projectNames = ProjectNames;
                if (projectNames != null && projectNames.Count > 0)
                {
                    var cnt = 0;
                    foreach (var projectName in projectNames)
                    {
                        if (!string.IsNullOrEmpty(projectName))
                        {
                            if (cnt > 0)
                            {
                                projectsString.Append("; ");
                            }

                            projectsString.Append(projectName);
                            cnt++;
                        }
                    }
                }

                return projectsString.ToString();
            }
        }
 
        private System.Collections.ObjectModel.ObservableCollection<string> mProjectNames;
        /// <summary>
        /// Names of the nesting blanks that use this part file, read once from the shared status
        /// manager. A null answer or a missing item gives an empty collection, which is cached like
        /// any other.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<string> ProjectNames
        {
            get
            {
                if (mProjectNames != null)
                {
                    return mProjectNames;
                }

                string[] usedBlanks = null;
                if (ManagerItem != null)
                {
                    usedBlanks = PartStatusManager.GetPartNestingBlankNames(ManagerItem.PartFile);
                }
                mProjectNames = usedBlanks != null ? new System.Collections.ObjectModel.ObservableCollection<string>(usedBlanks) : new System.Collections.ObjectModel.ObservableCollection<string>();
                return mProjectNames;
            }
        }

        public double PartHeight
        {
            get
            {
                if (ManagerItem == null) return 0;

                return ManagerItem.PartHeight;
            }
        }

        /// <summary>
        /// Example: height 10 with factor 1.2 gives 12; a factor of 0 or below leaves 10 unchanged.
        /// </summary>
        public double PartHeightScaled
        {
            get
            {
                var partHeight = PartHeight;
                if (mHeightScaleFactor > 0)
                {
                    partHeight *= mHeightScaleFactor;
                }
                return partHeight;
            }
        }

        /// <summary>
        /// Passes the scaled height through MathUtil.Ceiling with one digit and formats it with one
        /// decimal for the current language. Any result not greater than zero, including NaN, shows
        /// the placeholder.
        /// </summary>
        public string PartHeightText
        {
            get
            {
                const int digits = 1;
                var height = MathUtil.Ceiling(PartHeightScaled, digits);

                if (!(height > 0))
                {
                    return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                }
                return fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(height, digits);
            }
        }

        public string PartHeightUnitText
        {
            get
            {
                var heightText = PartHeightText;

                if (string.IsNullOrEmpty(heightText))
                {
                    return heightText;
                }

                return heightText == fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-") ? heightText : heightText;
            }
        }

        public string PartHeightToolTip => fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Math_Height", "Height");

        public string PartHeightSuggestedToolTip => fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Compact_InqueueList_EnvironmentHeight", "Adjusted part height according to current environment");

        /// <summary>
        /// The flag and the value together cache the tilt-suggestion result, so the evaluation runs
        /// at most once per item, even when it fails.
        /// </summary>
        private bool mPartHeightInBlankEvaluated = false;
        private double mPartHeightInBlank;
        /// <summary>
        /// Evaluates the part inside the currently selected machine, fixture and blank and returns
        /// the adapted height. PartHeightInBlankText and PartHeightSuggested read it only after
        /// HeightInBlankEvaluated is set.
        /// </summary>
        public double PartHeightInBlank
        {
            get
            {
                if (mPartHeightInBlankEvaluated)
                {
                    return mPartHeightInBlank;
                }

                // Starts from the unscaled part height; if anything below throws, this value is
                // returned and cached unchanged.
                var adaptedPartHeight = PartHeight;
                try
                {
                    // Both objects are disposed at the end of the using block, also when an
                    // exception leaves it.
                    using (var suggPartTilt = new SuggestPartTilt())
                    using (var part = new Part(PartFile))
                    {
                        var cc = Globals.GetInstance()?.GetCommandContext();
                        var machine = cc?.Machine_Selected();
                        var fixture = cc?.Fixture_Selected();
                        var blank = cc?.GetBlankFromContext();
                        // Scaling comes from the blank in the current context when there is one,
                        // otherwise from the default scaling of the part's intended material. With
                        // neither, no scaling is set.
                        if (blank != null)
                        {
                            var blankScaleZ = blank.ScalingZ;
                            suggPartTilt.SetSelectedBlankType(blank.Type);
                            suggPartTilt.SetSelectedScaleInfo(blank.ScalingX, blank.ScalingY, blank.ScalingZ);
                        }
                        else
                        {
                            var intendedMaterial = part.IntendedMaterial;
                            if (intendedMaterial != null)
                            {
                                suggPartTilt.SetSelectedScaleInfo(intendedMaterial.DefaultScaleX, intendedMaterial.DefaultScaleY, intendedMaterial.DefaultScaleZ);
                            }
                        }

                        // Fixture and machine may be null when there is no command context or
                        // nothing is selected; they are passed as they are.
                        suggPartTilt.SetSelectedFixture(fixture);
                        suggPartTilt.SetSelectedMachinetool(machine);
                        suggPartTilt.SetSelectedPart(part);
                        // Passes the height by reference, so the value left in adaptedPartHeight
                        // after the call is what this getter returns.
                        suggPartTilt.GetSuggestedTiltTrafo(ref adaptedPartHeight);
                    }
                }
                catch(Exception)
                {
                    //ignored
                }

                mPartHeightInBlankEvaluated = true;
                mPartHeightInBlank = adaptedPartHeight;
                return adaptedPartHeight;
            }
        }

        /// <summary>
        /// Empty until EvaluateHeightInBlank has run. Afterwards, reading this text triggers the
        /// evaluation if it has not happened yet, and the result goes through MathUtil.Ceiling with
        /// one digit before formatting.
        /// </summary>
        public string PartHeightInBlankText
        {
            get
            {
                if (!HeightInBlankEvaluated)
                {
                    return string.Empty;
                }

                var heightInBlankText = new StringBuilder();
                const int digits = 1;
                var adapted = MathUtil.Ceiling(PartHeightInBlank, digits);
                heightInBlankText.Append(fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(adapted, digits));
                return heightInBlankText.ToString();
            }
        }

        /// <summary>
        /// Before evaluation this is the scaled part height; afterwards it is the in-blank height,
        /// to which mHeightScaleFactor is not applied here.
        /// </summary>
        public double PartHeightSuggested
        {
            get
            {
                if (!HeightInBlankEvaluated)
                {
                    return PartHeightScaled;
                }
                return PartHeightInBlank;
            }
        }

        public HeightInBlankCommand HeightInBlankCmd { get; }
        /// <summary>
        /// Has a public setter, and setting it directly raises no notification, unlike
        /// EvaluateHeightInBlank.
        /// </summary>
        public bool HeightInBlankEvaluated { get; set; }

        /// <summary>
        /// Only sets the flag and notifies; the tilt evaluation itself happens when a bound view
        /// reads PartHeightInBlankText again in response.
        /// </summary>
        public void EvaluateHeightInBlank()
        {
            HeightInBlankEvaluated = true;

            NotifyPropertyChanged(nameof(PartHeightInBlankText));
            NotifyPropertyChanged(nameof(HeightInBlankEvaluated));
        }

        private string mPartStatus;
        /// <summary>
        /// Cached after the first read, including the placeholder, so a later status change in the
        /// manager is not picked up by this item.
        /// </summary>
        public string PartStatus
        {
            get
            {
                if (mPartStatus != null)
                {
                    return mPartStatus;
                }

                if (PartStatusManager.PartTrackingEnabled)
                {
                    var status = PartStatusManager.GetPartFileStatus(ManagerItem != null ? ManagerItem.PartFile : string.Empty);
                    // The translation key is "Part_Status_" plus the status value, with the
                    // status's own text as fallback; an empty translation becomes the placeholder.
                    var name = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Part_Status_" + status + "", status.ToString());
                    mPartStatus = !string.IsNullOrEmpty(name) ? name : EmptyValue;
                    return mPartStatus;
                }
                mPartStatus = EmptyValue;
                return mPartStatus;
            }
        }

        /// <summary>
        /// User and MaterialName are read live from the item each time and show the placeholder
        /// when the item is gone or its value is empty.
        /// </summary>
        public string User
        {
            get
            {
                if (ManagerItem == null)
                    return EmptyValue;

                if (string.IsNullOrEmpty(ManagerItem.User))
                    return EmptyValue;

                return ManagerItem.User;
            }
        }

        public string MaterialName
        {
            get
            {
                if (ManagerItem == null)
                    return EmptyValue;

                if (string.IsNullOrEmpty(ManagerItem.MaterialName))
                    return EmptyValue;

                return ManagerItem.MaterialName;
            }
        }

        public Sylenix.Dental.Material Material => ManagerItem?.Material;

        public string MaterialToolTip => fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Material", "Material");

        private System.Collections.ObjectModel.ObservableCollection<Sylenix.Dental.Material> mMaterials;
        /// <summary>
        /// All materials from a new MaterialSet, loaded once per item with null entries left out; a
        /// null result leaves the collection empty.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Sylenix.Dental.Material> Materials
        {
            get
            {
                if (mMaterials == null)
                {
                    mMaterials = new System.Collections.ObjectModel.ObservableCollection<Sylenix.Dental.Material>();
                    var materialSet = new MaterialSet();
                    var materials = materialSet.GetAll();
                    if (materials != null)
                    {
                        foreach (var mat in materials)
                        {
                            if (mat != null)
                            {
                                mMaterials.Add(mat);
                            }
                        }
                    }
                }

                return mMaterials;
            }
        }

        private ColorDefinition mColorDef = null;
        /// <summary>
        /// Returns the item's colour name unchanged when present, otherwise the placeholder. The
        /// first call with a name also creates the ColorDefinition cache that ColorDef uses.
        /// </summary>
        public string ColorName
        {
            get
            {
                if (ManagerItem != null && !string.IsNullOrEmpty(ManagerItem.ColorName))
                {
                    if (mColorDef == null)
                    {
                        mColorDef = new ColorDefinition(ManagerItem.ColorName);
                    }
                    if (mColorDef.ColorScheme != null)
                    {
                        return ManagerItem.ColorName;
                    }
                    return ManagerItem.ColorName;
                }

                return EmptyValue;
            }
        }

        /// <summary>
        /// Built from ColorName on first read and then reused. It shares its cache field with
        /// ColorName, so whichever getter runs first creates it.
        /// </summary>
        public ColorDefinition ColorDef
        {
            get
            {
                if (!string.IsNullOrEmpty(ColorName))
                {
                    if (mColorDef == null)
                    {
                        mColorDef = new ColorDefinition(ColorName);
                    }

                    return mColorDef;
                }

                return null;
            }
        }

        /// <summary>
        /// The brush comes from the definition's plain colour; when ColorDef is null, null is
        /// handed to SolidColorToBrush.
        /// </summary>
        public Brush ColorBrush => ColorBrushManager.SolidColorToBrush(ColorDef?.ColorPlain);

        public string ColorToolTip => fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Color", "Color");

        public bool IsValid
        {
            get
            {
                if (ManagerItem == null)
                {
                    return false;
                }

                return ManagerItem.IsValid();
            }
        }

        private bool mIsVisible;
        /// <summary>
        /// Notifies on every assignment, even when the value does not change.
        /// </summary>
        public bool IsVisible
        {
            get { return mIsVisible; }
            set
            {
                mIsVisible = value;
                NotifyPropertyChanged("IsVisible");
            }
        }

        private List<PartProp> mLeftProps;
        /// <summary>
        /// Splits the shown part-information fields into two display columns by their index in the
        /// full set: even indices go left, odd ones right. Hidden non-mandatory fields are skipped
        /// after the index is taken, so the columns can be uneven. With four fields where field 1
        /// is hidden, left gets fields 0 and 2 and right only field 3.
        /// </summary>
        public List<PartProp> LeftProps
        {
            get
            {
                if (mLeftProps != null)
                {
                    return mLeftProps;
                }
                var leftProps = new List<PartProp>();
                var partInformationSet = new PartInformationSet();
                var partSets = partInformationSet.GetAll();
                if (ManagerItem != null && partSets != null && partSets.Length > 0)
                {
                    for (int i = 0; i < partSets.Length; i++)
                    {
                        PartInformation partInfo = partSets[i];
                        if (partInfo == null)
                            continue;
                        if (partInfo.Hidden && !partInfo.Mandatory)
                            continue;
                        if (i % 2 != 1)
                        {
                            leftProps.Add(new PartProp(partInfo.Label, ManagerItem.GetCustomDatum(partInfo.Name)));
                        }
                    }
                }
                mLeftProps = leftProps;
                return mLeftProps;
            }
        }

        private List<PartProp> mRightProps;
        /// <summary>
        /// Same rules as LeftProps, for odd indices; the two lists together hold each shown field
        /// once.
        /// </summary>
        public List<PartProp> RightProps
        {
            get
            {
                if (mRightProps != null)
                {
                    return mRightProps;
                }
                var RightProps = new List<PartProp>();
                var partInformationSet = new PartInformationSet();
                var partSets = partInformationSet.GetAll();
                if (ManagerItem != null && partSets != null && partSets.Length > 0)
                {
                    for (int i = 0; i < partSets.Length; i++)
                    {
                        PartInformation partInfo = partSets[i];
                        if (partInfo == null)
                            continue;
                        if (partInfo.Hidden && !partInfo.Mandatory)
                            continue;
                        if (i % 2 != 0)
                        {
                            RightProps.Add(new PartProp(partInfo.Label, ManagerItem.GetCustomDatum(partInfo.Name)));
                        }
                    }
                }
                mRightProps = RightProps;
                return mRightProps;
            }
        }


        private System.Windows.Media.ImageSource mThumbnail;
        /// <summary>
        /// Loads the part image once; a null result is not cached, so the image is requested again
        /// on the next read.
        /// </summary>
        public System.Windows.Media.ImageSource Thumbnail
        {
            get
            {
                if (mThumbnail != null)
                {
                    return mThumbnail;
                }

                if (string.IsNullOrEmpty(PartFile))
                {
                    return null;
                }

                mThumbnail = ObjectImages.GetPartImage(PartFile);

                return mThumbnail;
            }
        }

        public IPartType PartType => ManagerItem?.PartType;

        /// <summary>
        /// Type icons come in two sizes, 32 and 48, and the Neg variants pass true to GetTypeImage.
        /// </summary>
        public ImageSource PartTypeIcon => ManagerItem != null ? ObjectImages.GetTypeImage(ManagerItem.PartType, 32, false) : null;
        public ImageSource PartTypeIconNeg => ManagerItem != null ? ObjectImages.GetTypeImage(ManagerItem.PartType, 32, true) : null;

        public ImageSource PartTypeIconBig => ManagerItem != null ? ObjectImages.GetTypeImage(ManagerItem.PartType, 48, false) : null;
        public ImageSource PartTypeIconBigNeg => ManagerItem != null ? ObjectImages.GetTypeImage(ManagerItem.PartType, 48, true) : null;

        public string PartTypeToolTip
        {
            get
            {
                if (ManagerItem == null)
                {
                    return string.Empty;
                }

                if (ManagerItem.PartType != null)
                {
                    return ManagerItem.PartType.DisplayString;
                }

                return string.Empty;
            }
        }

        public bool HasMetaData
        {
            get
            {
                //meta data is build when manager item is prepared
                if (ManagerItem == null)
                {
                    return false;
                }

                return ManagerItem.IsPrepared;
            }
        }

        public bool IsAutoFeatureDetected => ManagerItem?.IsAutoFeatureDetected ?? false;

        /// <summary>
        /// Chooses the available or not-available icon from HasMetaData on each read. The Neg
        /// variants pass true to GetImage, and the Big ones use the 48-pixel accept icons.
        /// </summary>
        public ImageSource MetaDataIcon => fmWPFBase.Image.ImageHandler.GetImage(HasMetaData ? "available_24" : "availableNo_24");

        public ImageSource MetaDataIconNeg => fmWPFBase.Image.ImageHandler.GetImage(HasMetaData ? "available_24" : "availableNo_24", true);

        public ImageSource MetaDataIconBig => fmWPFBase.Image.ImageHandler.GetImage(HasMetaData ? "accept_48" : "acceptNo_48");

        public ImageSource MetaDataIconBigNeg => fmWPFBase.Image.ImageHandler.GetImage(HasMetaData ? "accept_48" : "acceptNo_48", true);

        public string MetaDataToolTip
        {
            get
            {
                if (!HasMetaData)
                {
                    return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Compact_FeatureDataNotAvailable", "Feature data is not available");
                }
                return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Compact_FeatureDataAvailable", "Feature data is available");
            }
        }

        /// <summary>
        /// Lets bindings use any custom datum name as if it were a property. With an item present,
        /// every unknown member succeeds and an empty value shows the placeholder; without an item,
        /// the base DynamicObject lookup is used, which fails.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if (ManagerItem != null && binder != null)
            {
                var val = ManagerItem.GetCustomDatum(binder.Name);
                result = (!string.IsNullOrEmpty(val) ? val : EmptyValue);
                return true;
            }

            return base.TryGetMember(binder, out result);
        }

        /// <summary>
        /// Unlike TryGetMember, returns the datum as the item gives it, without replacing an empty
        /// value with the placeholder.
        /// </summary>
        public string GetCustomVal(string name)
        {
            if (ManagerItem == null)
            {
                return EmptyValue;
            }

            return ManagerItem.GetCustomDatum(name);
        }

        public override string ToString()
        {
            return this.PartName;
        }

        /// <summary>
        /// Hashes the PartFile property, matching Equals, which compares the same property.
        /// </summary>
        public override int GetHashCode()
        {
            return this.PartFile.GetHashCode();
        }

        /// <summary>
        /// Two parts are equal when their PartFile strings match exactly in an ordinal,
        /// case-sensitive comparison. Both empty counts as equal; one empty and one not never does.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var itemObj = obj as PartItem;
            if (itemObj == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(PartFile) && string.IsNullOrEmpty(itemObj.PartFile))
            {
                return true;
            }
            if (string.IsNullOrEmpty(PartFile) && !string.IsNullOrEmpty(itemObj.PartFile))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(PartFile) && string.IsNullOrEmpty(itemObj.PartFile))
            {
                return false;
            }
            // ReSharper disable once PossibleNullReferenceException
            return PartFile.Equals(itemObj.PartFile);
        }

        #region PropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }

    /// <summary>
    /// Label and value pair for one part-information field; either one shows the placeholder when
    /// null or empty.
    /// </summary>
    public class PartProp
    {
        private readonly string mLabel;
        private readonly string mValue;

        public PartProp(string label, string value)
        {
            mLabel = label;
            mValue = value;
        }

        private string EmptyValue => fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");

        public string PartPropLabel
        {
            get
            {
                if (string.IsNullOrEmpty(mLabel))
                {
                    return EmptyValue;
                }

                return mLabel;
            }
        }

        public string PartPropValue
        {
            get
            {
                if (string.IsNullOrEmpty(mValue))
                {
                    return EmptyValue;
                }

                return mValue;
            }
        }
    }
}
