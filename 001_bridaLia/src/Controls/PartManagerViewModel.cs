/*
 * Holds the state behind the part manager view: the list of queued parts, the current selection,
 * sort settings, the material, color and part-type choices, and size readouts for the nested part.
 * FilterPartItems rebuilds the list through the shared PartStatusManager, destroys the previous
 * PartItems and hands the survivors to the in-queue watcher. When the "fillinqueue" setting is on,
 * that watcher sets ChangesPending when the queue changes behind the list, and the next filter run
 * clears it. OnLoaded and OnUnloaded start and stop the watcher, OnClosing stores the measure
 * choice, and OnRelease destroys the items and the watcher. Setters raise PropertyChanged, often
 * for dependent read-only properties as well.
 */
using Sylenix.Dental;
using fmWPFBase.Controls.CustomControls;
using fmWPFBase.Image;
using fmWPFBase.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Media;
using fmWPFApp.Controls;
using bridaLia.DataBinding;

namespace bridaLia.Controls
{
    public class PartManagerViewModel : INotifyPropertyChanged
    {

        #region Constructor

        /// <summary>
        /// Defaults are set first and then overridden: a stored "defaultSizeMeasureCoord" replaces
        /// None, the blank comes from the current command context if there is one, and the watcher
        /// is created only when "fillinqueue" is a bool set to true.
        /// </summary>
        public PartManagerViewModel()
        {
            mPartFilePath = string.Empty;
            this.mShowModelPreview = true;
            // Each intended value starts as an item wrapping null, like the first entry of the
            // Materials, Colors and PartTypes lists.
            this.mIntendedMaterial = new MaterialItem(null);
            this.mIntendedColor = new ColorItem(null);
            // The cast selects the IPartType constructor for the null argument.
            this.mIntendedPartType = new PartTypeItem((IPartType)null);
            this.mShowModelMeasure = true;
            this.mMeasureCoord = MeasureDimension.None;
            this.mFilterExist = true;

            // Both collections start empty rather than null, so bindings and CreateInqueueWatcher
            // can enumerate them before the first filter run.
            this.mCollection = new ObservableCollection<PartItem>();
            this.mSortNameItemCollection = new ObservableCollection<fmWPFBase.Controls.CustomControls.SortNameItem>();

            // if there's user setting, overwite it
            object _value = Sylenix.Dental.AppGlobals.Instance().GetValue("defaultSizeMeasureCoord");
            if (_value != null)
            {
                // The stored object is unboxed as int, which only succeeds if it was saved as an
                // int, as OnClosing does.
                int _meacoord = (int)_value;
                this.MeasureCoord = (MeasureDimension)_meacoord;
            }

            // Without a command context mBlank stays null, and PartScaledSize then shows "-" for
            // every dimension.
            fmInterfaceBase.Commands.CommandContext tc = Globals.GetInstance().GetCommandContext();
            if (tc != null)
            {
                mBlank = tc.GetBlankFromContext();
            }
            // The pattern match is false when the application, its settings or the value is
            // missing, or when the value is not a bool, so InqueueWatcher stays null in those
            // cases.
            if (Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("fillinqueue") is bool _fmiq && _fmiq)
            {
                // The watcher works on the same PartStatusManager that FilterPartItems queries,
                // and its filter-result event only sets ChangesPending.
                this.InqueueWatcher = new PartInqueueWatcher(this.PartManager);
                this.InqueueWatcher.PartFilterResultChanged +=
                                            new PartInqueueWatcher.PartFilterResultChangedHandler(OnPartFilterResultChanged);
            }
		}

        #endregion        

        #region Public Methods

        /// <summary>
        /// called if the part manager control is loaded the first time
        /// </summary>
        public void OnLoadedFirst()
        {
            // On first load, measurement display follows hyperDENT.cl("featuredetect") and
            // replaces the true set in the constructor.
            ShowModelMeasure = hyperDENT.cl("featuredetect");
        }

        /// <summary>
        /// Called when the control is loaded.
        /// </summary>
        public void OnLoaded()
        {
            // Watching stops while the list is not shown (OnUnloaded): it goes on here, also when
            // "fillinqueue" was switched on meanwhile, and reports what changed in between.
            if (Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("fillinqueue") is bool _fmiq && _fmiq)
            {
                // CreateInqueueWatcher reuses the watcher built in the constructor, or builds one
                // seeded with the current Collection.
                this.CreateInqueueWatcher().StartWatcher();
                this.InqueueWatcher.OnInqueueManualManipulation();
            }
        }

        /// <summary>
        /// Called when the control is unloaded.
        /// </summary>
        public void OnUnloaded()
        {
            if (InqueueWatcher != null)
            {
                // Only stops the watcher; the instance and its event handler stay in place so
                // OnLoaded can restart it.
                InqueueWatcher.StopWatcher();
            }
        }

        /// <summary>
        /// Called when the window is closing. Life-cycle is different to OnUnloaded
        /// because it happens before that. Is assuring consistent state before Release() is called.
        /// </summary>
        public void OnClosing()
        {
            // save size measurement setting
            Sylenix.Dental.AppGlobals.Instance().SetValue("defaultSizeMeasureCoord", (int)this.MeasureCoord);
        }

        /// <summary>
        /// Called when the control is released.
        /// </summary>
        public void OnRelease()
        {
            // The selection is cleared first, so its notifications go out while the items still
            // exist.
            this.SelectedItem = null;
            if (mCollection != null)
            {
                foreach (PartItem _item in mCollection)
                {
                    if (_item != null)
                    {
                        _item.Destroy();
                    }
                }
                // Destroyed items are removed so the list holds no used-up PartItems.
                mCollection.Clear();
            }
            if (InqueueWatcher != null)
            {
                // Removing a new delegate instance works because delegate removal compares target
                // and method, not the delegate object.
                InqueueWatcher.PartFilterResultChanged -=
                                            new PartInqueueWatcher.PartFilterResultChangedHandler(OnPartFilterResultChanged);
                InqueueWatcher.Destroy();
            }
        }

        /// <summary>
        /// filters parts from input queue based on multiple criteria.
        /// Attention: only case insensitive ASCII characters are supported for sortings
        /// </summary>
        /// <param name="filterParams"></param>
        public void FilterPartItems(FilterPartParams filterParams)
        {
            List<PartItem> _filteredPartItems = new List<PartItem>();

            // True when at least one color is given; it turns the color criterion in GetAllNew on.
            bool _isMaterialFilterActive = (
                 filterParams.Colors != null && filterParams.Colors.Count > 0);
            // Each criterion goes in as an on flag followed by its value: material is on when one
            // is set, colors when the list is non-empty, and part type when set. Readiness is on
            // unless it is All, and the flag after it is true only for IsAvailable. Name is on
            // when non-empty. The literal arguments are passed as fixed values.
            PartStatusManagerItem[] _foundParts = this.PartManager.GetAllNew(
                filterParams.Material != null,
                filterParams.Material,
                filterParams.IncUnassignedMaterial,
                _isMaterialFilterActive,
                filterParams.Colors?.ToArray(),
                filterParams.IncUnassignedColor,
                filterParams.PartType != null,
                filterParams.PartType,
                filterParams.IncUnassignedPartType,
                filterParams.Readiness != FeatureDataReadiness.All,
                filterParams.Readiness == FeatureDataReadiness.IsAvailable,
                        false,
                        0.0,
                        false,
                        !string.IsNullOrEmpty(filterParams.Name),
                        filterParams.Name,
                        filterParams.CustomFields);
            // A null or empty result leaves an empty list, so the view shows no parts but the rest
            // of the method still runs.
            if (_foundParts != null && _foundParts.Length > 0)
            {
                foreach (PartStatusManagerItem _item in _foundParts)
                {
                    if (_item != null)
                    {
                        // Each found entry is wrapped using the height scale factor from the
                        // filter parameters.
                        PartItem _newPItem = new PartItem(_item, filterParams.Heightscalefactor);

                        // evaluate max. height item
                        if (filterParams.MaxHeightFilterValid)
                        {
                            if (filterParams.MaxHeightUseEnvironment)
                            {
                                // With MaxHeightUseEnvironment the item is first evaluated in the
                                // blank, before PartHeightSuggested is read below.
                                _newPItem.EvaluateHeightInBlank();
                            }
                            if (_newPItem.PartHeightSuggested > filterParams.MaxHeight)
                            {
                                // Rejected items are destroyed at once because they never reach a
                                // collection that OnRelease or the next filter run would clean up.
                                _newPItem.Destroy();
                                continue;
                            }
                        }

                        _filteredPartItems.Add(_newPItem);
                    }
                }
            }

            // The selection is cleared before the swap, so no selected item points into the list
            // that is destroyed below.
            this.SelectedItem = null;
            // The old list is kept aside so its items are destroyed only after the new Collection
            // is bound and the watcher holds the new items.
            ObservableCollection<PartItem> _oldCollection = this.mCollection;
            this.Collection = new ObservableCollection<PartItem>(_filteredPartItems);

            // set observers
            if (InqueueWatcher != null)
            {
                // The watcher gets the same filter values and the surviving items and is started
                // again, so it follows this result even after OnUnloaded has stopped it.
                this.InqueueWatcher.SetFilterValues(filterParams);
                this.InqueueWatcher.SetPartItems(_filteredPartItems);
                this.InqueueWatcher.StartWatcher();
            }

            if (_oldCollection != null)
            {
                foreach (PartItem _oldItem in _oldCollection)
                {
                    if (_oldItem != null)
                    {
                        _oldItem.Destroy();
                    }
                }
            }

            // reload finished successfully(or the target items are set to the source collection)
            this.ChangesPending = false;

            //A later call to 'TrySelectItem' can hereafter find the added items.
            this.mWasFilteredOnce = true;
            // A selection requested by TrySelectItem before the first filter run is applied here
            // once and then forgotten.
            if (!string.IsNullOrEmpty(this.mDeferredRefFileName))
            {
                TrySelectItem(this.mDeferredRefFileName);
                this.mDeferredRefFileName = null;
            }
        }

        /// <summary>
        /// Assigning a new instance raises Collection; AddProjectItems adds items in place and
        /// raises it itself.
        /// </summary>
        public ObservableCollection<PartItem> Collection
        {
            get { return mCollection; }
            set
            {
                if (mCollection != value)
                {
                    mCollection = value;
                    this.NotifyPropertyChanged("Collection");
                }
            }
        }

        /// <summary>
        /// On a change this also refreshes PartSize, PartScaledSize and IsItemSelected, and copies
        /// the item's material and color into the intended values.
        /// </summary>
        public PartItem SelectedItem
        {
            get
            {
                return mSelectedItem;
            }
            set
            {
                if (mSelectedItem != value)
                {
                    mSelectedItem = value;
                    this.NotifyPropertyChanged("SelectedItem");
                    this.NotifyPropertyChanged("PartSize");
                    this.NotifyPropertyChanged("PartScaledSize");
                    this.NotifyPropertyChanged("IsItemSelected");

                    // A null selection, or one without material or color, leaves the intended
                    // values as they were; ColorDef takes priority, and ColorName is used only
                    // when non-empty.
                    if (mSelectedItem != null &&                        
                        mSelectedItem.Material != null)
                    {
                        this.IntendedMaterial = new MaterialItem(mSelectedItem.Material);
                    }
                    if (mSelectedItem != null)
                    {
                        if (mSelectedItem.ColorDef != null)
                        {
                            this.IntendedColor = new ColorItem(mSelectedItem.ColorDef);
						}
                        else if (!String.IsNullOrEmpty(mSelectedItem.ColorName))
                        {
                            this.IntendedColor = new ColorItem(new ColorDefinition(mSelectedItem.ColorName));
                        }
                        
                    }
                }
            }
        }

        public bool IsItemSelected
        {
            get { return (this.SelectedItem != null); }
        }

        /// <summary>
        /// Compares full paths without regard to case, so "parts\A.stl" and ".\PARTS\a.stl" resolve
        /// to the same path and match; the first match becomes SelectedItem. Before the first
        /// filter run only the latest requested name is kept, and later calls overwrite earlier
        /// ones.
        /// </summary>
        public void TrySelectItem(string refFileName)
        {
            if (string.IsNullOrEmpty(refFileName))
            {
                return;
            }

            if (!this.mWasFilteredOnce)
            {
                //Store the part name until the filter has run so all items can be found during the lookup.
                this.mDeferredRefFileName = refFileName;
                return;
            }

            // An empty or null list after filtering leaves the selection unchanged.
            if (this.Collection == null || this.Collection.Count == 0)
            {
                //Short-circuit the search if there are no items for a match.
                return;
            }
            foreach (PartItem _partItem in this.Collection)
            {
                if (_partItem != null)
                {
                    // Both sides are normalized for each item, so relative paths are resolved
                    // against the current directory at the moment of the call.
                    string _cmpFile = Path.GetFullPath(_partItem.PartFile);
                    string _cmpName = Path.GetFullPath(refFileName);

                    if (string.Equals(_cmpFile, _cmpName, StringComparison.OrdinalIgnoreCase))
                    {
                        this.SelectedItem = _partItem;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// A plain store that raises no change notification, unlike most properties here.
        /// </summary>
        public string PartFilePath
        {
            get { return mPartFilePath; }
            set { this.mPartFilePath = value; }
        }

        /// <summary>
        /// On a change this copies the part's type, intended material and intended color into the
        /// intended values. Each is copied only if present, so missing ones keep their earlier
        /// value.
        /// </summary>
        public NestedPart NestedPart
        {
            get { return mNestedPart; }
            set
            {
                if (mNestedPart != value)
                {
                    mNestedPart = value;
                    this.NotifyPropertyChanged("NestedPart");

                    if (mNestedPart != null &&
                        mNestedPart.Part != null &&
                        mNestedPart.Part.Type != null)
                    {
                        this.IntendedPartType = new PartTypeItem(mNestedPart.Part.Type);
                    }
                    if (mNestedPart != null &&
                        mNestedPart.Part != null &&
                        mNestedPart.Part.IntendedMaterial != null)
                    {
                        this.IntendedMaterial = new MaterialItem(mNestedPart.Part.IntendedMaterial);
                    }
                    if (mNestedPart != null &&
                        mNestedPart.Part != null &&
                        mNestedPart.Part.IntendedColor != null)
                    {
                        // The color is wrapped through ColorDefinition, the same way the entries
                        // of Colors are built.
                        this.IntendedColor = new ColorItem(new ColorDefinition(mNestedPart.Part.IntendedColor));
                    }
                }
            }
        }

        /// <summary>
        /// standard greyish brush
        /// </summary>
        public SolidColorBrush Background
        {
            get
            {
                // A new brush is created on each read: grey 128,128,128 with alpha 24 of 255,
                // about 9% opaque.
                return new SolidColorBrush(new System.Windows.Media.Color(){R = 128, G = 128, B = 128, A = 24 });
            }
        }

        /// <summary>
        /// Besides its own notification, a change refreshes both size readouts.
        /// </summary>
        public bool ShowModelPreview
        {
            get { return mShowModelPreview; }
            set
            {
                if (mShowModelPreview != value)
                {
                    mShowModelPreview = value;
                    this.NotifyPropertyChanged("ShowModelPreview");
                    this.NotifyPropertyChanged("PartSize");
                    this.NotifyPropertyChanged("PartScaledSize");
                }
            }
        }

        /// <summary>
        /// Raises its notifications even when the value does not change. It turns column headers
        /// off for Symbol and Tiles and on for every other mode.
        /// </summary>
        public PartManagerViewModes ViewMode
        {
            get { return mViewMode; }
            set
            {
                this.mViewMode = value;
                this.NotifyPropertyChanged("ViewMode");
                this.NotifyPropertyChanged("ViewModeIcon");
                this.NotifyPropertyChanged("IsViewModeList");
                this.NotifyPropertyChanged("IsViewModeTiles");

                this.ColumnHeaderEnabled = (this.mViewMode == PartManagerViewModes.Symbol ||
                                            this.mViewMode == PartManagerViewModes.Tiles
                                                ? false : true);
            }
        }

        public ImageSource ViewModeIcon
        {
            get
            {
                ImageSource _imgSrc = null;

                // Only List and Tiles have an icon; every other mode returns null.
                switch (ViewMode)
                {
                    case PartManagerViewModes.List:
                        _imgSrc = ImageHandler.GetOverlayImage("list_24px", true);
                        break;
                    case PartManagerViewModes.Tiles:
                        _imgSrc = ImageHandler.GetOverlayImage("stop", true);
                        break;
                }
                return _imgSrc;
            }
        }

        /// <summary>
        /// Nullable only in type; the getter always returns true or false.
        /// </summary>
        public bool? IsViewModeList
        {
            get { return this.mViewMode == PartManagerViewModes.List; }
        }

        public bool? IsViewModeTiles
        {
            get { return this.mViewMode == PartManagerViewModes.Tiles; }
        }

        public ObservableCollection<SortNameItem> SortNameItemCollection
        {
            get { return mSortNameItemCollection; }
            set
            {
                if (mSortNameItemCollection != value)
                {
                    mSortNameItemCollection = value;
                    this.NotifyPropertyChanged("SortNameItemCollection");
                }
            }
        }
        public SortNameItem SelectedSortNameItem
        {
            get { return mSelectedSortNameItem; }
            set
            {
                if (mSelectedSortNameItem != value)
                {
                    mSelectedSortNameItem = value;
                    this.NotifyPropertyChanged("SelectedSortNameItem");
                }
            }
        }
        public ListSortDirection SortDirection
        {
            get { return mSortDirection; }
            set
            {
                if (mSortDirection != value)
                {
                    mSortDirection = value;
                    this.NotifyPropertyChanged("SortDirection");
                }
            }
        }


        /// <summary>
        /// A null sort item keeps the current one, while the direction is always applied.
        /// </summary>
        public void SetSorting(SortNameItem sortNameItem, ListSortDirection sortDirection)
        {
            if (sortNameItem != null)
            {
                this.SelectedSortNameItem = sortNameItem;
            }
            this.SortDirection = sortDirection;
        }

        /// <summary>
        /// Built once on first read: an empty entry first, then every material from MaterialSet in
        /// the order Array.Sort gives by the materials' own comparison.
        /// </summary>
        public ObservableCollection<MaterialItem> Materials
        {
            get
            {
                if (mMaterials == null)
                {
                    mMaterials = new ObservableCollection<MaterialItem>();

                    mMaterials.Add(new MaterialItem(null));
                    MaterialSet _materialSet = new MaterialSet();
                    Material[] _materials = _materialSet.GetAll();
                    if (_materials != null && _materials.Length > 0)
                    {
                        Array.Sort(_materials);
                        foreach (Material _material in _materials)
                        {
                            if (_material != null)
                            {
                                this.mMaterials.Add(new MaterialItem(_material));
                            }
                        }
                    }
                }
                return mMaterials;
            }
        }

        /// <summary>
        /// Set by SelectedItem and NestedPart as well as by bindings; only a different instance
        /// raises a notification.
        /// </summary>
        public MaterialItem IntendedMaterial
        {
            get { return mIntendedMaterial; }
            set 
            {
                if (mIntendedMaterial != value)
                {
                    mIntendedMaterial = value;
                    this.NotifyPropertyChanged("IntendedMaterial");
                }
            }
        }
        /// <summary>
        /// Built once on first read: a null entry first, then the colors in the order ColorSet
        /// returns them, without sorting.
        /// </summary>
        public ObservableCollection<ColorItem> Colors
        {
            get
            {
                if (mColors == null)
                {
                    mColors = new ObservableCollection<ColorItem>();

                    mColors.Add(new ColorItem(null));
                    ColorSet _colorSet = new ColorSet();
                    Sylenix.Dental.Color[] _colors = _colorSet.GetAll();
                    if (_colors != null && _colors.Length > 0)
                    {
                        foreach (Sylenix.Dental.Color _color in _colors)
                        {
                            if (_color != null)
                            {
                                this.mColors.Add(new ColorItem(new ColorDefinition(_color)));
                            }
                        }
                    }
                }
                return mColors;
            }
        }

        public ColorItem IntendedColor
        {
            get { return mIntendedColor; }
            set 
            {
                if (mIntendedColor != value)
                {
                    mIntendedColor = value;
                    this.NotifyPropertyChanged("IntendedColor");
                }
            }
        }
        /// <summary>
        /// Built once on first read: a null entry, then each part type directly followed by its
        /// user part types, e.g. type A, A's user types, type B, B's user types.
        /// </summary>
        public ObservableCollection<PartTypeItem> PartTypes
        {
            get
            {
                if (mPartTypes == null)
                {
                    mPartTypes = new ObservableCollection<PartTypeItem>();

                    mPartTypes.Add(new PartTypeItem((IPartType)null));
                    PartType[] _partTypes = PartTypeSet.AllPartTypes();
                    if (_partTypes != null && _partTypes.Length > 0)
                    {
                        // A single UserPartTypeSet is queried for every part type.
                        UserPartTypeSet _userPartTypeSet = new UserPartTypeSet();
                        foreach (PartType _partType in _partTypes)
                        {
                            if (_partType != null)
                            {
                                this.mPartTypes.Add(new PartTypeItem(_partType));
                                UserPartType[] _userPartTypes = _userPartTypeSet.GetAll(_partType);
                                if (_userPartTypes != null && _userPartTypes.Length > 0)
                                {
                                    foreach (UserPartType _userPartType in _userPartTypes)
                                    {
                                        if (_userPartType != null)
                                        {
                                            this.mPartTypes.Add(new PartTypeItem(_userPartType));
                                        }
                                    }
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
            get { return this.mIntendedPartType; }
            set
            {
                if (mIntendedPartType != value)
                {
                    mIntendedPartType = value;
                    this.NotifyPropertyChanged("IntendedPartType");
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
                    this.NotifyPropertyChanged("ShowModelMeasure");
                }
            }
        }

        /// <summary>
        /// A change refreshes both size readouts; the value is read from and written back to the
        /// "defaultSizeMeasureCoord" setting.
        /// </summary>
        public MeasureDimension MeasureCoord
        {
            get { return mMeasureCoord; }
            set
            {
                if (mMeasureCoord != value)
                {
                    mMeasureCoord = value;
                    this.NotifyPropertyChanged("MeasureCoord");
                    this.NotifyPropertyChanged("PartSize");
                    this.NotifyPropertyChanged("PartScaledSize");
                }
            }
        }

        /// <summary>
        /// Shows "-" when measures are hidden, when there is no nested part or bounding box, or
        /// when the dimension is None. Otherwise it shows the chosen unscaled bounding-box
        /// dimension with NrDecimalDigits digits and a millimeter unit.
        /// </summary>
        public string PartSize
        {
            get
            {
                if (!this.ShowModelMeasure ||
                   this.NestedPart == null ||
                   this.NestedPart.BoundingBox == null)
                {
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                }
                switch (this.MeasureCoord)
                {
                    case MeasureDimension.None:
                        return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                    case MeasureDimension.PartWidth:
                        return fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(this.NestedPart.BoundingBox.Width, fmHyperDent.Globals.NrDecimalDigits()) + " " +
                                fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");
                    case MeasureDimension.PartDepth:
                        return fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(this.NestedPart.BoundingBox.Depth, fmHyperDent.Globals.NrDecimalDigits()) + " " +
                                fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");
                    case MeasureDimension.PartHeight:
                        return fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(this.NestedPart.BoundingBox.Height, fmHyperDent.Globals.NrDecimalDigits()) + " " +
                                fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");
                }
                // Reached only for a MeasureDimension value that the switch does not list.
                return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
            }
        }

        /// <summary>
        /// Reading this property also sets MeasureSizeFit, so the fit color is updated when a
        /// binding reads this value. Width and depth are scaled by ScalingZ too, and each result is
        /// compared with the blank's usable height.
        /// </summary>
        public string PartScaledSize
        {
            get
            {
                if (!this.ShowModelMeasure ||
                   this.NestedPart == null ||
                   this.NestedPart.BoundingBox == null)
                {
                    this.MeasureSizeFit = null;
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                }
                switch (this.MeasureCoord)
                {
                    case MeasureDimension.None:
                        this.MeasureSizeFit = null;
                        return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                    case MeasureDimension.PartWidth:
                        {
                            if (this.mBlank != null)
                            {
                                // For example, a width of 20 with ScalingZ 1.1 gives 22; with
                                // UsableHeight 20 the fit is false and the color red, with 25 it
                                // is true and green.
                                double _w = this.mNestedPart.BoundingBox.Width * this.mBlank.ScalingZ;
                                // Without a blank type the limit falls back to
                                // DEFAULT_MAX_BLANK_SIZE.
                                double _h = this.mBlank.Type != null ? this.mBlank.Type.UsableHeight : fmHyperDent.Globals.DEFAULT_MAX_BLANK_SIZE;
                                if (_w <= _h)
                                {
                                    this.MeasureSizeFit = true;
                                }
                                else
                                {
                                    this.MeasureSizeFit = false;
                                }
                                return fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(_w, fmHyperDent.Globals.NrDecimalDigits()) + " " +
                                       fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");
                            }
                            // Without a blank the fit is unknown, which shows as black.
                            this.MeasureSizeFit = null;
                            return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                        }
                    case MeasureDimension.PartDepth:
                        {
                            if (this.mBlank != null)
                            {
                                double _w = this.mNestedPart.BoundingBox.Depth * this.mBlank.ScalingZ;
                                double _h = this.mBlank.Type != null ? this.mBlank.Type.UsableHeight : fmHyperDent.Globals.DEFAULT_MAX_BLANK_SIZE;
                                if (_w <= _h)
                                {
                                    this.MeasureSizeFit = true;
                                }
                                else
                                {
                                    this.MeasureSizeFit = false;
                                }
                                return fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(_w, fmHyperDent.Globals.NrDecimalDigits()) + " " +
                                       fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");
                            }
                            this.MeasureSizeFit = null;
                            return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                        }
                    case MeasureDimension.PartHeight:
                        {
                            if (this.mBlank != null)
                            {
                                double _w = this.mNestedPart.BoundingBox.Height * this.mBlank.ScalingZ;
                                double _h = this.mBlank.Type != null ? this.mBlank.Type.UsableHeight : fmHyperDent.Globals.DEFAULT_MAX_BLANK_SIZE;
                                if (_w <= _h)
                                {
                                    this.MeasureSizeFit = true;
                                }
                                else
                                {
                                    this.MeasureSizeFit = false;
                                }
                                return fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(_w, fmHyperDent.Globals.NrDecimalDigits()) + " " +
                                       fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");
                            }
                            this.MeasureSizeFit = null;
                            return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                        }
                }
                this.MeasureSizeFit = null;
                return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
            }
        }

        /// <summary>
        /// Null means no comparison was made, true means the scaled size fits and false means it
        /// exceeds the limit; a change also refreshes MeasureSizeFitColor.
        /// </summary>
        public Nullable<bool> MeasureSizeFit
        {
            get { return this.mMeasureSizeFit; }
            set
            {
                if (this.mMeasureSizeFit != value)
                {
                    this.mMeasureSizeFit = value;
                    this.NotifyPropertyChanged("MeasureSizeFit");
                    this.NotifyPropertyChanged("MeasureSizeFitColor");
                }
            }
        }

        /// <summary>
        /// Null gives black, true gives green and false gives red.
        /// </summary>
        public Brush MeasureSizeFitColor
        {
            get
            {
                if (this.MeasureSizeFit == null)
                {
                    return Brushes.Black;
                }
                else if (this.MeasureSizeFit == true)
                {
                    return Brushes.Green;
                }
                return Brushes.Red;
            }
        }

        /// <summary>
        /// Get and set the display state of the part filter
        /// </summary>
        public bool FilterExist
        {
            get { return mFilterExist; }
            set
            {
                // Notifies even when the value is unchanged.
                this.mFilterExist = value;
                this.NotifyPropertyChanged("FilterExist");
            }
        }

        /// <summary>
        /// Get and set the expansion state of the part filter
        /// </summary>
        public bool FilterExpanded
        {
            // The backing field is static, so the expansion state is shared by every instance and
            // carries over to view models created later.
            get { return mFilterExpanded; }
            set
            {
                mFilterExpanded = value;
                this.NotifyPropertyChanged("FilterExpanded");
            }
        }

        /// <summary>
        /// Fixed value; bindings cannot change it.
        /// </summary>
        public bool ListHeaderEnabled
        {
            get { return true; }
        }
        /// <summary>
        /// Normally driven by the ViewMode setter; it notifies on every assignment.
        /// </summary>
        public bool ColumnHeaderEnabled
        {
            get { return mColumnHeaderEnabled; }
            set
            {
                this.mColumnHeaderEnabled = value;
                this.NotifyPropertyChanged("ColumnHeaderEnabled");
            }
        }
        public bool ViewModesEnabled
        {
            get { return true; }
        }


        #region Inqueue Watcher

        /// <summary>
        /// Created on first use and then kept; filtering, the watcher and AddProjectItems all use
        /// this one instance.
        /// </summary>
        public PartStatusManager PartManager
        {
            get
            {
                if (this.mPartStatusManager == null)
                {
                    this.mPartStatusManager = new PartStatusManager();
                }
                return this.mPartStatusManager;
            }
        }

        /// <summary>
        /// Null while the queue watcher has not been switched on (setting "fillinqueue").
        /// </summary>
        public PartInqueueWatcher InqueueWatcher
        {
            // Assigned only inside this class, by the constructor or CreateInqueueWatcher.
            get;
            private set;
        }

        /// <summary>
        /// Creates the watcher when "fillinqueue" is switched on after this view model was built; it
        /// reports changes made to the in-queue from now on.
        /// </summary>
        public PartInqueueWatcher CreateInqueueWatcher()
        {
            // Builds the watcher only when none exists, so repeated OnLoaded calls keep one
            // watcher with one subscription.
            if (this.InqueueWatcher == null)
            {
                this.InqueueWatcher = new PartInqueueWatcher(this.PartManager);
                this.InqueueWatcher.PartFilterResultChanged +=
                                            new PartInqueueWatcher.PartFilterResultChangedHandler(OnPartFilterResultChanged);
                // Seeds the new watcher with a copy of the currently shown items so it starts from
                // the visible list.
                this.InqueueWatcher.SetPartItems(this.Collection.ToList());
            }
            return this.InqueueWatcher;
        }

        /// <summary>
        /// Receive Events that the trigger of inqueue watcher has fired. 
        /// The events are sent from dispatcher thread (ui)
        /// </summary>
        /// <param name="sender"></param>
        private void OnPartFilterResultChanged(object sender)
        {
            // Only marks the list as stale; the list is rebuilt when FilterPartItems runs, and
            // that also resets the flag.
            this.ChangesPending = true;
        }

        /// <summary>
        /// Toggles to true when the input queue was updated in the background.
        /// Toggles to false when the Parts list was refreshed.
        /// </summary>
        public bool ChangesPending
        {
            // Bound by the view; only a real change raises a notification.
            get
            {
                return mChangesPending;
            }
            set
            {
                if (this.mChangesPending != value)
                {
                    this.mChangesPending = value;
                    this.NotifyPropertyChanged("ChangesPending");
                }
            }
        }

        /// <summary>
        /// Forwards to the watcher and does nothing while none exists.
        /// </summary>
        public void OnInqueueManualManipulation()
        {
            if (this.InqueueWatcher != null)
            {
                this.InqueueWatcher.OnInqueueManualManipulation();
            }
        }
        #endregion




        /// <summary>
        /// Adds project items to the part manager's input queue.
        /// This is used by multiple copy, where already existing models
        /// (or their derivatives) shall be the basis for the model duplication.
        /// </summary>
        /// <param name="partFilePaths"></param>
        /// <param name="heightscalefactor"></param>
        public void AddProjectItems(List<string> partFilePaths,
                                    double heightscalefactor)
        {
            // A null list is ignored; an empty list adds nothing and raises no notification.
            if (partFilePaths == null)
            {
                return;
            }
            List<PartItem> _newPItems = new List<PartItem>();
            if (this.PartManager != null)
            {
                // Each path is looked up as a new queue item. Empty strings, unknown paths and
                // parts already in Collection are skipped; repeats inside partFilePaths are
                // checked only against Collection, not against each other.
                foreach (string curID in partFilePaths)
                {
                    if (!string.IsNullOrEmpty(curID))
                    {
                        PartStatusManagerItem _item = this.PartManager.GetNewItem(curID);
                        if (_item != null)
                        {
                            bool _hasAlreadyBeenAdded = false;
                            foreach (PartItem _pitem in this.Collection)
                            {
                                // An exact, case-sensitive comparison of PartFile, unlike the
                                // full-path comparison in TrySelectItem.
                                if ((_pitem != null) && (_pitem.PartFile == _item.PartFile))
                                {
                                    _hasAlreadyBeenAdded = true;
                                    break;
                                }
                            }
                            if (!_hasAlreadyBeenAdded)
                            {
                                // Added items do not go through the filter criteria, including the
                                // max-height check.
                                _newPItems.Add(new PartItem(_item, heightscalefactor));
                            }
                        }
                    }
                }
            }
            if (_newPItems.Count == 0)
            {
                return;
            }
            foreach (PartItem _newPItem in _newPItems)
            {
                if (_newPItem != null)
                {
                    // Adds to the existing collection, which raises its own collection-change
                    // events.
                    this.Collection.Add(_newPItem);
                }
            }
            // Raises Collection as well, although the instance has not changed.
            this.NotifyPropertyChanged("Collection");
        }
        #endregion


        #region Member Variables

        private ObservableCollection<PartItem> mCollection;
        private PartItem mSelectedItem;
        /// <summary>
        /// Path requested by TrySelectItem before the first filter run; FilterPartItems clears it
        /// after use.
        /// </summary>
        private string mDeferredRefFileName;

        private string mPartFilePath;
        private NestedPart mNestedPart;
        private bool mShowModelPreview;

        private PartManagerViewModes mViewMode;

        private ObservableCollection<SortNameItem> mSortNameItemCollection;
        private SortNameItem mSelectedSortNameItem;
        private ListSortDirection mSortDirection;

        private ObservableCollection<MaterialItem> mMaterials;
        private MaterialItem mIntendedMaterial;
        private ObservableCollection<ColorItem> mColors;
        private ColorItem mIntendedColor;
        private ObservableCollection<PartTypeItem> mPartTypes;
        private PartTypeItem mIntendedPartType;
        private bool mShowModelMeasure;
        private MeasureDimension mMeasureCoord;
        /// <summary>
        /// Set from PartScaledSize: null for unknown, true for fits and false for too large.
        /// </summary>
        private Nullable<bool> mMeasureSizeFit;
        private bool mFilterExist;

        /// <summary>
        /// Static, so it is shared across all instances of the view model.
        /// </summary>
        private static bool mFilterExpanded;
        private bool mColumnHeaderEnabled;

        private PartStatusManager mPartStatusManager;

        /// <summary>
        /// Blank taken from the command context at construction; only PartScaledSize reads it.
        /// </summary>
        private Blank mBlank;
        /// <summary>
        /// Set by the first FilterPartItems call and never reset.
        /// </summary>
        private bool mWasFilteredOnce;

        // true if the input has been updatetd
        private bool mChangesPending;

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Property names are passed as literal strings, so renaming a property also requires
        /// changing each matching string.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }

}
