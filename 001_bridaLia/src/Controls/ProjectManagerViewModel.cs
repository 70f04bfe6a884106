/*
 * View model for a list of saved blanks. It queries ModelDatabaseManager with the caller's filter
 * settings and, when asked, narrows the result through SuggestModelDatabaseManagerItem using the
 * selected machine, fixture and parts. Each surviving record is wrapped in a ProjectItem inside an
 * ObservableCollection whose default collection view is grouped by material, and optionally by
 * color. FilterResult runs the same query but only counts the matches. The class also holds UI
 * state for selection, sorting, zoom, view mode and grouping, published through
 * INotifyPropertyChanged and ZoomProjectItemsEvent; OnRelease destroys every item and empties the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Data;

using fmWPFBase.Controls.CustomControls;

using bridaLia.DataBinding;
using bridaLia.AppLogic;

using Sylenix.Dental;
using Sylenix.AppBase;
using Sylenix.Utils;

using fmInterfaceBase.Commands;

namespace bridaLia.Controls
{
    public class ProjectManagerViewModel : INotifyPropertyChanged
    {
        #region M_MEMBERS
        /// <summary>
        /// Sort keys that ProjectItemSortComparer.Column is matched against. Changing a value here
        /// changes the key every caller must supply.
        /// </summary>
        public const string Column_Name = "col_name";
        public const string Column_Charge = "col_charge";
        public const string Column_BlankType = "col_blankType";
        public const string Column_Material = "col_material";
        public const string Column_Scaling = "col_scaling";
        public const string Column_Color = "col_color";
        public const string Column_Height = "col_height";
        public const string Column_LastWriteTime = "col_lastwritetime";
        public const string Column_File = "col_file";
        #endregion M_MEMBERS

        #region M_MEMBERS - PRIVATE
        /// <summary>
        /// Fixed at construction. FilterProjectItems hands the model's parts to the suggestion
        /// manager only when this is FromModel.
        /// </summary>
        private readonly ProjectManagerControl.PreFilterMode mPreFilterMode;

        private ObservableCollection<ProjectItem> mCollection;
        private ProjectItem mSelectedItem;
        /// <summary>
        /// Starts at 50 with a scale of 1.0. ZoomValue turns each point of change into 0.01 of
        /// scale, so the two values start in step.
        /// </summary>
        private int mZoomValue = 50;
        private double mScaleTransform = 1;
        private bool mZoomVisibility;
        private BlankViewMode mViewMode;
        private ObservableCollection<SortNameItem> mSortNameItemCollection;
        private SortNameItem mSelectedSortNameItem;
        private ListSortDirection mSortDirection;

        private string mFilePath = string.Empty;

        private bool mFilterExist = true;
        private bool mColumnHeaderEnabled;

        private BlankGroupingMode mGroupingMode;

        /// <summary>
        /// Null means the setting has not been read yet. The ID properties load it once, on first
        /// access, and keep it.
        /// </summary>
        private bool? mShowExtIDInput = null;
        private bool? mShowChargeInput = null;
        #endregion M_MEMBERS - PRIVATE

        #region CONSTRUCTION
        public ProjectManagerViewModel(ProjectManagerControl.PreFilterMode preFilterMode)
        {
            this.mPreFilterMode = preFilterMode;

            this.mCollection = new ObservableCollection<ProjectItem>();
            this.mSortNameItemCollection = new ObservableCollection<SortNameItem>();

            // Grouping
            CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(Collection);
            // This grouping is attached to the default view of the collection created above.
            // Replacing Collection later does not carry it over; only a GroupingMode change, which
            // runs SetUpGrouping, groups the new view.
            view.GroupDescriptions.Add(new PropertyGroupDescription("MaterialName"));
        }
        #endregion CONSTRUCTION

        #region M_MEMBERS - PUBLIC
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion M_MEMBERS - PUBLIC

        #region M_LIFECYCLE
        public void OnLoadedFirst()
        {
        }
        /// <summary>
        /// Re-raises FilterExpanded so that bindings re-read the value held by the shared
        /// BlankFilterModel singleton.
        /// </summary>
        public void OnLoaded()
        {
            this.NotifyPropertyChanged("FilterExpanded");
        }
        public void OnClosing()
        {
            return;
        }
        /// <summary>
        /// Clears the selection first, which raises the SelectedItem and IsItemSelected
        /// notifications. It then calls Destroy on every non-null item before emptying the list.
        /// </summary>
        public void OnRelease()
        {
            this.SelectedItem = null;

            if (this.mCollection != null)
            {
                foreach (ProjectItem item in mCollection)
                {
                    if (item != null)
                        ((ProjectItem)item).Destroy();
                }

                this.mCollection.Clear();
            }
        }
        #endregion M_LIFECYCLE

        #region M_DATA
        /// <summary>
        /// Rebuilds Collection from scratch: old items are removed without calling Destroy and
        /// replaced by new ProjectItem wrappers. singleelement is passed to GetAll negated as one
        /// flag and unchanged as the next. The name filter is enabled only for a non-empty name,
        /// and a non-empty fileToExclude drops the record with exactly that DatabaseFile.
        /// </summary>
        public void FilterProjectItems(bool materialFilterValid, Material material, bool materialUngroupedOnly, bool blanktypeFilterValid, BlankType blankType, bool blankHeightFilterValid, double minBlankHeight, double maxBlankHeight, bool colorFilterValid, List<ColorDefinition> colorFilters, string name, bool showEmptyBlanks, bool showEmptyBlanksValid, bool singleelement /*Only relevant for "show empty blanks = true"*/, bool getLockedModels, bool environment, string fileToExclude )
        {
            this.mCollection.Clear();

            // Parts are taken from the tray scene's blank model first. Only when that yields none
            // are the non-persistent parts of the check-up scene's model used instead.
            TraySceneView traySceneView = ModelViewHandler.Instance.TraySceneView;
            BlankModel blankModel = ((traySceneView != null) ? traySceneView.Model : null);
            List<NestedPart> partsList = new List<NestedPart>();
            if (blankModel != null)
            {
                NestedPart[] nestedPartsAddedAsBlank = blankModel.GetParts();
                if (nestedPartsAddedAsBlank != null)
                    partsList.AddRange(nestedPartsAddedAsBlank);
            }
            if (partsList.Count == 0)
            {
                //Try BuildDesign ....
                var checkupSceneView = ModelViewHandler.Instance.CheckUpSceneView;
                DomainModel planModel = (checkupSceneView != null) ? checkupSceneView.Model : null;
                if (planModel != null)
                {
                    NestedPart[] nestedPartsAddedToModel = planModel.GetParts();
                    if (nestedPartsAddedToModel != null)
                    {
                        foreach (NestedPart np in nestedPartsAddedToModel)
                        {
                            if ((np != null) && (!np.IsPersistent()))   //Do not add persistent parts, that would result in actual blanks to be filtered!
                                partsList.Add(np);
                        }
                    }
                }
            }

            List<NestedPart> nestedParts = new List<NestedPart>();
            if ( (partsList != null) &&  (partsList.Count > 0) )
                nestedParts.AddRange(partsList);

            // Null entries in colorFilters are skipped, so only real color definitions reach
            // GetAll.
            List<Color> colors = new List<Color>();
            if (colorFilters != null)
            {
                foreach( var colorDef in colorFilters )
                {
                    if (colorDef != null)
                        colors.Add(colorDef.ColorPlain);
                }
            }

            ModelDatabaseManager dbManager = new ModelDatabaseManager();
            var managerItems = dbManager.GetAll(materialFilterValid, material, materialUngroupedOnly,  blanktypeFilterValid, blankType, blankHeightFilterValid, minBlankHeight, maxBlankHeight, colorFilterValid, colors?.ToArray(), !string.IsNullOrEmpty(name), name, !singleelement /*loading=true*/, singleelement /*FullInventory=false*/, showEmptyBlanksValid, showEmptyBlanks /*LoadEmptyBlanks,DO:false*/, getLockedModels);

            SuggestModelDatabaseManagerItem suggManager = null;
            // When environment is set, the raw query result is replaced by whatever the suggestion
            // manager accepts. Machine and fixture come from the command context; if there is no
            // context, both stay null and are not passed on.
            if (environment)
            {
                var cc = Globals.GetInstance().GetCommandContext();
                var machine = cc?.Machine_Selected();
                var fixture = cc?.Fixture_Selected();
                suggManager = new SuggestModelDatabaseManagerItem();
                suggManager.SetAvailableItems(managerItems);

                if (mPreFilterMode == ProjectManagerControl.PreFilterMode.FromModel)
                {
                    if (nestedParts != null)
                    {
                        List<Part> view3DModelPartCollection = new List<Part>();
                        foreach (var nestedPart in nestedParts)
                        {
                            if ((nestedPart != null) && (nestedPart.Part != null))
                            {
                                view3DModelPartCollection.Add(nestedPart.Part);
                            }
                        }
                        suggManager.SetSelectedParts(view3DModelPartCollection.ToArray());
                    }
                }
                if (machine != null)
                    suggManager.SetSelectedMachinetool(machine);
                if (fixture != null)
                    suggManager.SetSelectedFixture(fixture, 0);

                // Matching on material, charge, blank type and fixture is turned off. Matching on
                // machine tool, blank height and scaling material is turned on.
                suggManager.SetCheckCondition(CheckCondition.SameMaterial, false);
                suggManager.SetCheckCondition(CheckCondition.SameCharge, false);
                suggManager.SetCheckCondition(CheckCondition.SameBlankType, false);
                suggManager.SetCheckCondition(CheckCondition.SameFixture, false);
                suggManager.SetCheckCondition(CheckCondition.SameMachinetool, true);
                suggManager.SetCheckCondition(CheckCondition.SameBlankHeight, true);
                suggManager.SetCheckCondition(CheckCondition.SameScalingMaterial, true);

                managerItems = suggManager.GetPossibleItems();
            }

            if (managerItems != null)
            {
                // First pass: collects the distinct material names, with null counted once, and
                // the distinct color strings for each non-null material. It runs over every
                // record, including the one later dropped by fileToExclude.
                List<string> materials = new List<string>();
                Dictionary<string, List<string>> colorsInMaterial = new Dictionary<string, List<string>>();
                foreach (ModelDatabaseManagerItem managerItem in managerItems)
                {
                    if (managerItem == null)
                        continue;
                    if (!materials.Contains(managerItem.MaterialName))
                    {
                        materials.Add(managerItem.MaterialName);
                        if (managerItem.MaterialName != null)
                            colorsInMaterial.Add(managerItem.MaterialName, new List<string>{ GetColorString(managerItem) });
                    }
                    else
                    {
                        string currentColor = GetColorString(managerItem);
                        if(managerItem.MaterialName != null && colorsInMaterial.TryGetValue(managerItem.MaterialName, out var currentColorsInMaterial))
                        {
                            if (currentColorsInMaterial != null && !currentColorsInMaterial.Contains(currentColor))
                                currentColorsInMaterial.Add(currentColor);
                        }
                    }
                }
                // Material groups start expanded only when there is at most one distinct material.
                // Example: materials A, A, B give a count of 2, so every item starts collapsed.
                bool isExpanded = materials.Count <= 1;
                foreach (ModelDatabaseManagerItem managerItem in managerItems)
                {
                    if (managerItem == null)
                        continue;
                    if (string.IsNullOrEmpty(fileToExclude) || (managerItem.DatabaseFile != fileToExclude))
                    {
                        List<string> currentColorsInMaterial = null;
                        if (managerItem.MaterialName != null)
                        {
                            _ = colorsInMaterial.TryGetValue(managerItem.MaterialName, out currentColorsInMaterial);
                        }

                        // Color groups start expanded when their material has at most one color. A
                        // record with a null material finds no entry, so its count is 0 and it
                        // starts expanded.
                        bool isColorExpanded = (currentColorsInMaterial?.Count ?? 0) <= 1;

                        this.mCollection.Add(new ProjectItem(managerItem)
                        {
                            IsMaterialGroupsExpanded = isExpanded,
                            IsColorGroupsExpanded = isColorExpanded
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Counts what FilterProjectItems would list, without touching Collection. The environment
        /// step differs: parts come from the command context's blank model and are applied whatever
        /// mPreFilterMode is, and fixture matching follows blankHeightFilterValid. Returns 0 when
        /// the query yields null or no records.
        /// </summary>
        public int FilterResult(bool materialFilterValid, Material material, bool materialUngroupedOnly, bool blanktypeFilterValid, BlankType blankType, bool blankHeightFilterValid, double minBlankHeight, double maxBlankHeight, bool colorFilterValid, List<ColorDefinition> colorDefs, string name, bool showEmptyBlanks, bool showEmptyBlanksValid, bool singleelement /*Only relevant for "show empty blanks = true"*/, bool getLockedModels, bool environment, string fileToExclude)
        {
            List<Sylenix.Dental.Color> colors = new List<Sylenix.Dental.Color>();
            if (colorDefs != null)
            {
                foreach(var colorDef in colorDefs)
                {
                    if (colorDef != null)
                        colors.Add(colorDef.ColorPlain);
                }
            }

            ModelDatabaseManager dbManager = new ModelDatabaseManager();
            var managerItems = dbManager.GetAll(materialFilterValid, material, materialUngroupedOnly, blanktypeFilterValid, blankType, blankHeightFilterValid, minBlankHeight, maxBlankHeight, colorFilterValid, colors?.ToArray(), !string.IsNullOrEmpty(name), name, !singleelement /*loading=true*/, singleelement /*FullInventory=false*/, showEmptyBlanksValid, showEmptyBlanks /*LoadEmptyBlanks,DO:false*/, getLockedModels );

            SuggestModelDatabaseManagerItem suggManager = null;
            if (environment)
            {
                var cc = Globals.GetInstance().GetCommandContext();
                var blankModelFromCC = cc?.GetBlankModelFromContext(true);
                NestedPart[] parts = blankModelFromCC?.GetParts();
                var machine = cc?.Machine_Selected();
                var fixture = cc?.Fixture_Selected();
                suggManager = new SuggestModelDatabaseManagerItem();
                suggManager.SetCheckCondition(CheckCondition.SameMaterial, false);
                suggManager.SetCheckCondition(CheckCondition.SameCharge, false);
                suggManager.SetCheckCondition(CheckCondition.SameBlankType, false);
                suggManager.SetCheckCondition(CheckCondition.SameFixture, blankHeightFilterValid);
                suggManager.SetCheckCondition(CheckCondition.SameMachinetool, true);
                suggManager.SetCheckCondition(CheckCondition.SameBlankHeight, true);
                suggManager.SetCheckCondition(CheckCondition.SameScalingMaterial, true);
                suggManager.SetAvailableItems(managerItems);

                if (parts != null)
                {
                    List<Part> parts3 = new List<Part>();
                    foreach (NestedPart part in parts)
                    {
                        if ((part != null) && (part.Part != null))
                        {
                            parts3.Add(part.Part);
                        }
                    }
                    suggManager.SetSelectedParts(parts3.ToArray());
                }
                if (machine != null)
                    suggManager.SetSelectedMachinetool(machine);
                if (fixture != null)
                    suggManager.SetSelectedFixture(fixture, 0);

                managerItems = suggManager.GetPossibleItems();
            }

            int rCnt = 0;
            if (managerItems != null)
            {
                if (managerItems.Length == 0)
                    return rCnt;
                foreach (ModelDatabaseManagerItem managerItem in managerItems)
                {
                    if (managerItem == null)
                        continue;
                    if (string.IsNullOrEmpty(fileToExclude) || (managerItem.DatabaseFile != fileToExclude))
                    {
                        rCnt++;
                    }
                }
            }

            return rCnt;
        }

        /// <summary>
        /// The setter only swaps the reference and notifies. It neither groups the new collection's
        /// view nor destroys the old items.
        /// </summary>
        public ObservableCollection<ProjectItem> Collection
        {
            get { return this.mCollection; }
            set
            {
                if (this.mCollection != value)
                {
                    this.mCollection = value;

                    this.NotifyPropertyChanged("Collection");
                }
            }
        }
        public ProjectItem SelectedItem
        {
            get { return this.mSelectedItem; }
            set
            {
                if (this.mSelectedItem != value)
                {
                    this.mSelectedItem = value;

                    this.NotifyPropertyChanged("SelectedItem");
                    this.NotifyPropertyChanged("IsItemSelected");
                }
            }
        }

        /// <summary>
        /// Nullable in type only: it always returns true or false, and SelectedItem's setter
        /// re-notifies it.
        /// </summary>
        public bool? IsItemSelected
        {
            get { return SelectedItem != null; }
        }

        #endregion M_DATA

        #region M_ZOOM_CONTROL
        /// <summary>
        /// Bounds for the zoom control. ZoomValue checks the previous value against them, not the
        /// incoming one.
        /// </summary>
        public int ZoomMinimum
        {
            get { return 10; }
        }
        public int ZoomMaximum
        {
            get { return 100; }
        }
        public int ZoomValue
        {
            get
            {
                return this.mZoomValue;
            }
            // Adds (new − old) / 100 to ScaleTransform; for example, 50 → 70 adds 0.2 and the
            // scale goes from 1.0 to 1.2. The change is applied only when the old value lies
            // within 10–100. The finally block stores the new value even if ScaleTransform's
            // setter throws.
            set
            {
                try
                {
                    double valueDelta = ((double)value - mZoomValue) / ((double)100);

                    if (mZoomValue >= ZoomMinimum && mZoomValue <= ZoomMaximum)
                    {
                        this.ScaleTransform += valueDelta;
                    }
                }
                finally
                {
                    this.mZoomValue = value;
                }
            }
        }
        public double ScaleTransform
        {
            get
            {
                return this.mScaleTransform;
            }
            // Raises ZoomProjectItemsEvent only in Tiles or Symbol mode and sends no
            // PropertyChanged notification. In other modes the scale is simply stored.
            set
            {
                this.mScaleTransform = value;

                if (ZoomProjectItemsEvent != null)
                {
                    if (this.mViewMode == BlankViewMode.Tiles
                        || this.mViewMode == BlankViewMode.Symbol)
                    {
                        ZoomProjectItemsEvent(this.mScaleTransform);
                    }
                }
            }
        }
        #endregion M_ZOOM_CONTROL

        /// <summary>Layout of the manager when shown as a step panel: button width and side columns.</summary>
        public double ButtonWidth { get; set; }
        public System.Windows.GridLength LeftColumnWidth { get; set; }
        public System.Windows.GridLength RightColumnWidth { get; set; }

        #region M_ZOOM_CONTROL - PUBLIC - EVENTS
        public event ZoomProjectItems ZoomProjectItemsEvent;
        #endregion M_ZOOM_CONTROL - PUBLIC - EVENTS

        #region M_VIEW_MODE
        public bool ZoomVisibility
        {
            get { return this.mZoomVisibility; }
            set
            {
                this.mZoomVisibility = value;
                this.NotifyPropertyChanged("ZoomVisibility");
            }
        }

        /// <summary>
        /// Column headers are enabled and the zoom control hidden in every mode except Tiles and
        /// Symbol. Only Tiles re-sends the current scale through ZoomProjectItemsEvent; Symbol does
        /// not. A new Logger is created on each set.
        /// </summary>
        public BlankViewMode ViewMode
        {
            get
            {
                return this.mViewMode;
            }
            set
            {
                Logger logger = new Logger("bridaLia.Controls.ProjectManagerViewModel");
				logger.Log_Debug($"Set ViewMode to {value}");
                this.mViewMode = value;

				logger.Log_Trace("Notify ViewMode");
                this.NotifyPropertyChanged("ViewMode");

				logger.Log_Debug("Set ColumnHeaderEnabled");
                this.ColumnHeaderEnabled = (this.mViewMode == BlankViewMode.Symbol
                    || this.mViewMode == BlankViewMode.Tiles
                    ? false : true);

				logger.Log_Debug("Set ZoomVisibility");
                this.ZoomVisibility = (this.mViewMode == BlankViewMode.Tiles || this.mViewMode == BlankViewMode.Symbol
                    ? true : false);

                if (this.mViewMode == BlankViewMode.Tiles)
                {
                    if (ZoomProjectItemsEvent != null)
                    {
						logger.Log_Debug("Trigger ZoomProjectItemsEvent");
                        ZoomProjectItemsEvent(this.ScaleTransform);
                    }
                }
            }
        }
        #endregion M_VIEW_MODE

        #region M_SORT
        public ObservableCollection<SortNameItem> SortNameItemCollection
        {
            get
            {
                return this.mSortNameItemCollection;
            }
            set
            {
                if (this.mSortNameItemCollection != value)
                {
                    this.mSortNameItemCollection = value;

                    this.NotifyPropertyChanged("SortNameItemCollection");
                }
            }
        }
        public SortNameItem SelectedSortNameItem
        {
            get
            {
                return this.mSelectedSortNameItem;
            }
            set
            {
                if (this.mSelectedSortNameItem != value)
                {
                    this.mSelectedSortNameItem = value;

                    this.NotifyPropertyChanged("SelectedSortNameItem");
                }
            }
        }
        public ListSortDirection SortDirection
        {
            get
            {
                return this.mSortDirection;
            }
            set
            {
                if (this.mSortDirection != value)
                {
                    this.mSortDirection = value;

                    this.NotifyPropertyChanged("SortDirection");
                }
            }
        }

        /// <summary>
        /// A null sortNameItem keeps the current selection, while the direction is always applied.
        /// This only records the choice and does not sort anything itself.
        /// </summary>
        public void SetSorting(SortNameItem sortNameItem, ListSortDirection sortDirection)
        {
            if (sortNameItem != null)
            {
                this.SelectedSortNameItem = sortNameItem;
            }

            this.SortDirection = sortDirection;
        }
        #endregion M_SORT

        #region M_FILE
        /// <summary>
        /// Setting this raises no notification, so bound views do not see changes.
        /// </summary>
        public string FilePath
        {
            get { return this.mFilePath; }
            set { this.mFilePath = value; }
        }
        #endregion M_FILE

        #region M_FILTERING
        public bool FilterExist
        {
            get
            {
                return mFilterExist;
            }
            set
            {
                mFilterExist = value;

                this.NotifyPropertyChanged("FilterExist");
            }
        }
        /// <summary>
        /// Backed by the BlankFilterModel singleton, so every instance reads and writes the same
        /// flag.
        /// </summary>
        public bool FilterExpanded
        {
            get
            {
                return BlankFilterModel.Instance.FilterExpanded;
            }
            set
            {
                BlankFilterModel.Instance.FilterExpanded = value;

                this.NotifyPropertyChanged("FilterExpanded");
            }
        }
        #endregion M_FILTERING

        #region M_HEADERS
        public bool ListHeaderEnabled
        {
            get { return true; }
        }
        public bool ColumnHeaderEnabled
        {
            get { return this.mColumnHeaderEnabled; }
            set
            {
                this.mColumnHeaderEnabled = value;

                this.NotifyPropertyChanged("ColumnHeaderEnabled");
            }
        }
        #endregion M_HEADERS

        #region M_MODES_CONTROL
        public bool ViewModesEnabled
        {
            get { return true; }
        }
        public bool GroupingModesEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// SetUpGrouping runs before the notification, so listeners see the regrouped view.
        /// Assigning the current mode again does nothing.
        /// </summary>
        public BlankGroupingMode GroupingMode
        {
            get { return this.mGroupingMode; }
            set
            {
                if (this.mGroupingMode != value)
                {
                    this.mGroupingMode = value;

                    this.SetUpGrouping();

                    this.NotifyPropertyChanged("GroupingMode");
                }
            }
        }
        /// <summary>
        /// Groups are rebuilt from empty: Material gives one level, MaterialAndColor nests
        /// ColorName under MaterialName, and any other mode leaves the view ungrouped.
        /// </summary>
        private void SetUpGrouping()
        {
            CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(this.Collection);
            view.GroupDescriptions.Clear();

            switch (this.GroupingMode)
            {
                case BlankGroupingMode.Material:
                    view.GroupDescriptions.Add(new PropertyGroupDescription("MaterialName"));
                    break;
                case BlankGroupingMode.MaterialAndColor:
                    view.GroupDescriptions.Add(new PropertyGroupDescription("MaterialName"));
                    view.GroupDescriptions.Add(new PropertyGroupDescription("ColorName"));
                    break;
            }
        }

        /// <summary>
        /// A null item or a null scheme name maps to an empty string, so such records share a
        /// single color bucket when colors are counted.
        /// </summary>
        private string GetColorString(ModelDatabaseManagerItem managerItem)
        {
            return managerItem?.ColorSchemeName ?? string.Empty;
        }
        #endregion M_MODES_CONTROL

        #region M_ID_CONTROL
        /// <summary>
        /// Read from the app settings on first access and then cached. A missing setting or missing
        /// Application instance gives true, and later changes to the setting are not picked up.
        /// </summary>
        public bool ShowExtIDInput
        {
            get
            {
                if (mShowExtIDInput == null)
                {
                    var settings = Application.Instance?.AppSettings;
                    object val = settings?.GetValue("savedBlanks_BlankIDParams_ExtID");
                    mShowExtIDInput = val != null ? (bool)val : true;
                }

                return mShowExtIDInput ?? true;
            }
        }
        /// <summary>
        /// Uses the same lazy, cached read as ShowExtIDInput, but for the charge setting, and also
        /// defaults to true.
        /// </summary>
        public bool ShowChargeInput
        {
            get
            {
                if (mShowChargeInput == null)
                {
                    var settings = Application.Instance?.AppSettings;
                    object val = settings?.GetValue("savedBlanks_BlankIDParams_Charge");
                    mShowChargeInput = val != null ? (bool)val : true;
                }

                return mShowChargeInput.Value;
            }
        }
        #endregion M_ID_CONTROL
    }
}
