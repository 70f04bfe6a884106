/*
 * Shows saved blank projects in a WPF ListView and lets the user filter, sort, group and zoom
 * them, then confirm or cancel a selection. The constructor builds the filter panel from
 * application settings, makes a ProjectManagerViewModel the DataContext and restores the recorded
 * view and grouping modes. From then on, view model property changes drive the ListView's style,
 * view, grouping and sorting through OnViewModelPropertyChanged. Filter edits, deletions,
 * archiving and F5 all lead to FilterProjectItems, which reads every panel value, caches it in
 * BlankFilterModel and passes it to the view model. InitUserActionRecordings restores the recorded
 * sorting and list state, ReleaseUserActionRecordings saves it at most once per instance, and
 * OnClosing detaches the event handlers.
 */
using bridaLia.DataBinding;
using Sylenix.AppBase;
using Sylenix.Dental;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Collections;
using System.Windows.Media;
using InfoBox;
using System.Windows.Data;
using bridaLia;
using fmWPFApp.Interaction.WPF;
using fmInterfaceBase.PropertyGridPanelFiltering;
using fmWPFBase.Utilities;
using fmWPFBase.Controls.CustomControls;
using fmWPFBase.Controls.UserControls;

namespace bridaLia.Controls
{
    public partial class ProjectManagerControl : UserControl
    {
        #region FinishStatus
        /// <summary>
        /// Result passed to LoadBlankFinish: the apply button raises Apply and the cancel button
        /// raises Cancel; no code in this class raises None.
        /// </summary>
        public enum FinishStatus
        {
            None,
            Apply,
            Cancel
        };
        #endregion // FinishStatus

        #region PreFilterMode

        /// <summary>
        /// FromModel preselects the material and blank type filters from the context model, allows
        /// the color filter to take the intended color, and enables the height and environment
        /// filters. None leaves these unset, and FilterProjectItems then ignores any height filter.
        /// </summary>
        public enum PreFilterMode
        {
            None,
            FromModel
        };

        #endregion // PreFilterMode

        #region constants

        // the user action key for storing the current view mode of this control
        public const string UserActionKeyView = "projectManagerListView";

        // the user action key for storing the current view mode of this control
        public const string UserActionKeyViewMode = "projectManagerListView_Mode";

        // the user action key for storing the current grouping mode of this control
        public const string UserActionKeyGroupingMode = "projectManagerListGrouping_Mode";

        // the unique IDs for the several kinds of filtering
        public const string ID_Material = "material";
        /// <summary>
        /// Each ID is the key given to filterPanel when a filter is added in InitializeFilter, and
        /// is used again with ContainsFilter and GetFilterValue in FilterProjectItems and
        /// ReleaseUserActionRecordings, so both sides must use the same constant.
        /// </summary>
        public const string ID_Color = "color";
        public const string ID_BlankType = "blankType";
        public const string ID_Height = "height";
        public const string ID_Environment = "environment";
        public const string ID_Name = "name";
        public const string ID_EmptyBlanks = "emptyBlanks";
        public const string ID_LockedModels = "lockedmodels";
        public const string ID_SingleElement = "singleelement";

        // the names for the settings-values of environment and empty-blank filtering
        public const string Value_Environment = "environmentBlankFilter";
        /// <summary>
        /// Value_Empty names the settings entry holding the index of the chosen empty-blank option
        /// as an int, and also the settings info whose EnumItems build that option list.
        /// Value_Environment and Value_SingleElement hold a bool that ReleaseUserActionRecordings
        /// writes as text.
        /// </summary>
        public const string Value_Empty = "emptyBlankFilter";
        public const string Value_SingleElement = "singleElementFilter";
        #endregion

        #region variables

        /// <summary>
        /// True only while UpdateSorting runs, which is inside its try/finally. During that time
        /// OnViewModelPropertyChanged writes SortDescriptions by property name instead of calling
        /// SetSorting on the list by column ID.
        /// </summary>
        private bool UpdateSortingActive = false;

        /// <summary>
        /// Details GridView shared by the List and ImageList modes. PreInitViewMode and
        /// OnDefaultViewClick look it up again, and OnColumnsCollectionChanged must be detached
        /// from the old instance before the field is replaced.
        /// </summary>
        private GridView mListGridView;
        /// <summary>
        /// Views assigned to projectsLV in the Tiles and Symbol modes; both are loaded from
        /// resources in PreInitViewMode.
        /// </summary>
        private fmWPFBase.Controls.LayoutControls.PlainView mTilePlainView = null;
        private fmWPFBase.Controls.LayoutControls.PlainView mSymbolPlainView = null;

        #region filterOperations

        /// <summary>
        /// Created on first access by the FilterOperations property, so read it through that
        /// property rather than this field.
        /// </summary>
        private fmHyperDent.AppLogic.FilterOperations mFilterOperations = null;

        #endregion

        /// <summary>
        /// Blank model given by the constructor, which may be null; InitializeFilter then falls
        /// back to the blank model taken from the command context.
        /// </summary>
        private BlankModel mContextModel = null;

        /// <summary>
        /// Used only by InitUserActionRecordings: for Block and Prefab the height sort option is
        /// left out.
        /// </summary>
        private BlankTypeDefault mTypeDefault = BlankTypeDefault.Default;

        private ProjectManagerControl.PreFilterMode mPreFilterMode = ProjectManagerControl.PreFilterMode.None;

        /// <summary>
        /// Set at the end of every FilterProjectItems call. OnLoadedFirst and FilterResult check it
        /// so the first filtering runs only once, for example not again after PreFilterExternal has
        /// already filtered.
        /// </summary>
        private bool mWasAlreadyFilteredOnce = false;

        /// <summary>
        /// Makes ReleaseUserActionRecordings return at once on any call after the first.
        /// </summary>
        private bool mUserActionRecordingsReleased = false;

        /// <summary>
        /// List state captured by InitUserActionRecordings before the recorded state is applied,
        /// and restored by OnDefaultViewClick. It stays null until InitUserActionRecordings has
        /// run.
        /// </summary>
        private string mProjectsLVDefaultState;

        #endregion // variables

        /// <summary>
        /// The order of steps matters. InitializeFilter runs before the view model exists, because
        /// FilterExist is computed from the panel's filter count. The PropertyChanged handler is
        /// attached before PreInitViewMode and PreInitGroupingMode, so the modes they set reach
        /// OnViewModelPropertyChanged and apply their styles.
        /// </summary>
        public ProjectManagerControl(BlankModel contextModel, BlankTypeDefault typeDefault, ProjectManagerControl.PreFilterMode preFilterMode)
        {
            this.InitializeComponent();
            // Stored as a resource up front, because each view mode change looks the menu up with
            // TryFindResource and assigns it to projectsLV.
            this.Resources["ItemContextMenu"] = this.CreateItemContextMenu();

            this.mContextModel = contextModel;
            this.mTypeDefault = typeDefault;
            this.mPreFilterMode = preFilterMode;
            // set filter etc. described by the corresponding user action recording
            this.InitializeFilter(preFilterMode);

            this.DataContext = new ProjectManagerViewModel(this.mPreFilterMode);
            // True when InitializeFilter added at least one filter, that is when at least one
            // filter setting is enabled.
            this.ViewModel.FilterExist = (this.filterPanel.ViewModel.FilterCount > 0);
            this.ViewModel.PropertyChanged += OnViewModelPropertyChanged;
            this.ViewModel.ZoomProjectItemsEvent += new ZoomProjectItems(ViewModel_ZoomProjectItemsEvent);

            // PreInitViewMode also loads mListGridView, which OnLoadedFirst needs before it can
            // attach the column handler.
            this.PreInitViewMode();
            this.PreInitGroupingMode();

            // Both handlers react to Loaded: OnLoadedFirst removes itself on the first run, while
            // OnLoaded runs on every load.
            this.Loaded += OnLoadedFirst;
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;

            // These are static events, so they hold a reference to this control until OnClosing
            // removes the handlers.
            DeleteProjectItem.ProjectItemDeletedEvent += OnProjectItemDeleted;
            MoveProjectToArchive.MoveProjectToArchiveEvent += OnMoveProjectToArchive;
        }

        #region Standard methods

        /// <summary>
        /// Runs only on the first Loaded event. It performs the initial filtering unless an earlier
        /// call already did it, then starts watching column changes and notifies the view model.
        /// </summary>
        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            // this event should only be handled once.
            this.Loaded -= OnLoadedFirst;

            // if the list of project item came directly from model, there is no need for filtering a second time
            if (!this.mWasAlreadyFilteredOnce)
            {
                this.FilterProjectItems(false);
            }

            // PreInitViewMode detaches the column handler but doesn't attach it again, so this is
            // where it is first added to the grid view.
            if (this.mListGridView != null)
            {
                this.mListGridView.Columns.CollectionChanged += OnColumnsCollectionChanged;
            }

            this.ViewModel?.OnLoadedFirst();
        }

        /// <summary>
        /// Runs on every Loaded event and pairs with OnUnloaded, so the F5 key handler is
        /// registered only while the control is loaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Right/left Arrow-keys for selection
            fmWPFApp.Interaction.WPF.AppNavigations.Instance.RegisterKeyDown(this.AppKeyDown);

            // bring listview in focus for navigating with keyboard
            this.projectsLV?.Focus();

            this.ViewModel?.OnLoaded();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            fmWPFApp.Interaction.WPF.AppNavigations.Instance.DeregisterKeyDown(this.AppKeyDown);
        }

        /// <summary>
        /// Adds a one-shot LayoutUpdated handler. After the first layout pass it re-applies the
        /// view mode and then brings the list into focus, scrolled to the selected item or to the
        /// top.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The lambda needs this variable to remove itself, so it runs on the first
            // LayoutUpdated only.
            EventHandler layoutReadyMethod = null; // we need a variable here because we need to deregister it self in it :-}
            layoutReadyMethod = (ds, de) =>
            {
                LayoutUpdated -= layoutReadyMethod;
                WindowUtil.WaitForRendering();

                // ViewMode is set to List and then back to its previous value, which passes
                // through OnViewModelPropertyChanged and re-applies style, view and container
                // style once the control has been laid out.
                var prevMode = ViewModel.ViewMode;
                ViewModel.ViewMode = BlankViewMode.List;
                ViewModel.ViewMode = prevMode;

                projectsLV.UpdateLayout();
                projectsLV.Focus();
                if (ViewModel.SelectedItem != null)
                    projectsLV.ScrollIntoView(ViewModel.SelectedItem);
                else
                    projectsLV.ScrollToTopOfView();
            };
            LayoutUpdated += layoutReadyMethod;
        }

        /// <summary>
        /// Detaches every handler this control added: the filter panel events, the static delete
        /// and archive events, the view model events, the key handler and the Loaded/Unloaded
        /// handlers. It then lets the view model close. Removing a handler that isn't attached has
        /// no effect, so calling this twice is harmless.
        /// </summary>
        public void OnClosing()
        {
            // unregister all events
            if (this.filterPanel != null)
            {
                // A newly built delegate removes the attached one, because delegates compare equal
                // when they have the same target and method.
                this.filterPanel.FilterValuesUpdatedEvent -= new FilterPanel.FilterValuesUpdatedEventHandler(OnFilterValuesUpdated);
                this.filterPanel.FilterValuesClearedEvent -= new FilterPanel.FilterValuesClearedEventHandler(OnFilterValuesCleared);
            }

            DeleteProjectItem.ProjectItemDeletedEvent -= OnProjectItemDeleted;
            MoveProjectToArchive.MoveProjectToArchiveEvent -= OnMoveProjectToArchive;
            if (this.ViewModel != null)
            {
                this.ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                this.ViewModel.ZoomProjectItemsEvent -= new ZoomProjectItems(ViewModel_ZoomProjectItemsEvent);

                this.ViewModel.OnClosing();
            }

            // also deregister all handler methods related to the control's loaded and unloaded event
            fmWPFApp.Interaction.WPF.AppNavigations.Instance.DeregisterKeyDown(this.AppKeyDown);
            this.Loaded -= OnLoadedFirst;
            this.Loaded -= OnLoaded;
            this.Unloaded -= OnUnloaded;
        }

        /// <summary>
        /// Only forwards the release to the view model when one exists; handlers stay attached
        /// until OnClosing.
        /// </summary>
        public void OnRelease()
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.OnRelease();
            }
        }

        #endregion // Standard methods

        #region Properties

        /// <summary>
        /// Returns null when DataContext is null or is not a ProjectManagerViewModel.
        /// PreInitViewMode, PreInitGroupingMode and FilterProjectItems use it without a check and
        /// rely on the constructor having set DataContext.
        /// </summary>
        public ProjectManagerViewModel ViewModel
        {
            get
            {
                if (this.DataContext == null)
                {
                    return null;
                }
                return this.DataContext as ProjectManagerViewModel;
            }
        }

        #endregion // Properties

        /// <summary>
        /// UI automation sees this control through a MockAutomationPeer that reports the ListItem
        /// control type.
        /// </summary>
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new MockAutomationPeer(this, System.Windows.Automation.Peers.AutomationControlType.ListItem);
        }

        #region Events

        #region ViewModelPropertyChanged

        /// <summary>
        /// Dispatches on the property name. ViewMode swaps style, view and container style;
        /// GroupingMode rebuilds the group styles; the sort properties re-sort the list;
        /// SelectedItem enables the apply button. Any exception is shown in a message box and not
        /// rethrown.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "ViewMode")
                {
                    // Reset all thumbnail visible properties
                    this.projectsLV.Style = null;
                    this.projectsLV.View = null;
                    this.projectsLV.ItemContainerStyle = null;

                    // Style, View and ItemContainerStyle were cleared above, so each case starts
                    // from a bare ListView; the None case leaves them null.
                    BlankViewMode viewMode = this.ViewModel.ViewMode;
                    switch (viewMode)
                    {
                        // List and ImageList share the details GridView. The only difference is
                        // the thumbnail column, which is shown only for ImageList.
                        case BlankViewMode.List:
                        case BlankViewMode.ImageList:
                            #region List

                            this.projectsLV.Style = Globals.GetInstance().GetResource("ListViewListTemplate") as Style;
                            this.projectsLV.View = this.mListGridView;
                            this.projectsLV.ItemContainerStyle = Globals.GetInstance().GetResource("ListViewItemListContainerTemplate") as Style;
                            ScrollViewer.SetHorizontalScrollBarVisibility(this.projectsLV, ScrollBarVisibility.Auto);

                            // The list is sorted by the selected sort item's column ID, for
                            // example col_name, or by an empty ID when nothing is selected.
                            this.projectsLV.SetSorting(ViewModel.SelectedSortNameItem?.ID ?? string.Empty, ViewModel.SortDirection);

                            GridViewColumnVisibilityManager.ShowColumn(this.mListGridView, "col_thumbnail", viewMode == BlankViewMode.ImageList);

                            #endregion
                            break;

                        case BlankViewMode.Symbol:
                            #region Symbol

                            // Grouping by Material or MaterialAndColor selects
                            // ListViewTileNotVirtualTemplate, and other groupings select
                            // ListViewTileTemplate. The Tiles case and the GroupingMode branch
                            // repeat this rule, so all three must stay in step.
                            var isMaterialGrouping = ViewModel.GroupingMode == BlankGroupingMode.Material || ViewModel.GroupingMode == BlankGroupingMode.MaterialAndColor;
                            this.projectsLV.Style = Globals.GetInstance().GetResource(isMaterialGrouping ? "ListViewTileNotVirtualTemplate" : "ListViewTileTemplate") as Style;
                            this.projectsLV.View = this.mSymbolPlainView;
                            this.projectsLV.ItemContainerStyle = Globals.GetInstance().GetResource("ListViewItemTileContainerTemplate") as Style;
                            ScrollViewer.SetHorizontalScrollBarVisibility(this.projectsLV, ScrollBarVisibility.Disabled);

                            #endregion
                            break;

                        case BlankViewMode.Tiles:
                            #region Tiles

                            var isMaterialGrouping2 = ViewModel.GroupingMode == BlankGroupingMode.Material || ViewModel.GroupingMode == BlankGroupingMode.MaterialAndColor;
                            this.projectsLV.Style = Globals.GetInstance().GetResource(isMaterialGrouping2 ? "ListViewTileNotVirtualTemplate" : "ListViewTileTemplate") as Style;
                            this.projectsLV.View = this.mTilePlainView;
                            this.projectsLV.ItemContainerStyle = Globals.GetInstance().GetResource("ListViewItemTileContainerTemplate") as Style;
                            ScrollViewer.SetHorizontalScrollBarVisibility(this.projectsLV, ScrollBarVisibility.Disabled);

                            #endregion
                            break;

                        case BlankViewMode.None:
                            break;
                    }

                    // reset the default context menu (according to the blank view mode)
                    this.projectsLV.ContextMenu = this.TryFindResource("ItemContextMenu") as ContextMenu;

                    // Re-applies column visibility to the list after its view has been swapped.
                    fmWPFBase.Utilities.GridViewColumnVisibilityManager.UpdateListView(this.projectsLV);

                    this.projectsLV.UpdateLayout();

                    // The scroll to the selection is deferred to the next layout pass by
                    // EnsureSelectedItemVisible.
                    this.EnsureSelectedItemVisible();
                }
                else if (e.PropertyName == "GroupingMode")
                {
                    // add groupbox header style to in case of grouping
                    this.projectsLV.GroupStyle.Clear();
                    switch (this.ViewModel.GroupingMode)
                    {
                        case BlankGroupingMode.Material:
                            GroupStyle groupStyle = new GroupStyle();
                            // Depends on the first merged dictionary of this control's resources
                            // holding MaterialOnlyStyle and GroupTemplateSelector; a different
                            // dictionary order would give null styles.
                            groupStyle.ContainerStyle = this.Resources.MergedDictionaries[0]["MaterialOnlyStyle"] as Style;
                            this.projectsLV.GroupStyle.Add(groupStyle);
                            break;

                        case BlankGroupingMode.MaterialAndColor:
                            GroupStyle groupStyle2 = new GroupStyle();
                            groupStyle2.ContainerStyleSelector = this.Resources.MergedDictionaries[0]["GroupTemplateSelector"] as ProjectManagerTemplateSelector;
                            this.projectsLV.GroupStyle.Add(groupStyle2);
                            break;
                    }

                    // reset the container style (because of item height, grouping style etc.)
                    if (this.ViewModel.ViewMode == BlankViewMode.Symbol || this.ViewModel.ViewMode == BlankViewMode.Tiles)
                    {
                        bool isMaterialGrouping = this.ViewModel.GroupingMode == BlankGroupingMode.Material || this.ViewModel.GroupingMode == BlankGroupingMode.MaterialAndColor;
                        this.projectsLV.Style = Globals.GetInstance().GetResource(isMaterialGrouping ? "ListViewTileNotVirtualTemplate" : "ListViewTileTemplate") as Style;
                    }

                    this.EnsureSelectedItemVisible();
                }
                else if (e.PropertyName == "SelectedSortNameItem" || e.PropertyName == "SortDirection")
                {
                    // Two sort paths. While UpdateSorting runs, or in Tiles or Symbol mode,
                    // SortDescriptions are set directly by the item's Property. Otherwise
                    // SetSorting is called with the item's column ID. For example, the
                    // col_lastwritetime item sorts by LastWriteTime in the first case and by
                    // col_lastwritetime in the second.
                    if (UpdateSortingActive || this.ViewModel.ViewMode == BlankViewMode.Tiles || this.ViewModel.ViewMode == BlankViewMode.Symbol)
                    {
                        if (ViewModel != null && this.projectsLV != null && this.projectsLV.Items != null && this.projectsLV.Items.SortDescriptions != null)
                        {
                            SortNameItem si = ViewModel.SelectedSortNameItem;
                            this.projectsLV.Items.SortDescriptions.Clear();
                            // A null selected item gives a SortDescription with an empty property
                            // name. Clearing the list first keeps a single sort key.
                            this.projectsLV.Items.SortDescriptions.Add(new SortDescription(si != null ? si.Property : string.Empty, this.ViewModel.SortDirection));
                        }
                    }
                    else
                    {
                        SortNameItem si2 = ViewModel.SelectedSortNameItem;
                        this.projectsLV.SetSorting(si2 != null ? si2.ID : string.Empty, this.ViewModel.SortDirection);
                    }
                }
                else if (e.PropertyName == "SelectedItem")
                {
                    // enable/disable the apply button according to the selected item
                    if (this.ViewModel != null) { this.applyButton.IsEnabled = (this.ViewModel.SelectedItem != null ? true : false); }
                    // Any change of selection also defers a scroll to the new item until the next
                    // layout.
                    this.EnsureSelectedItemVisible();
                }
            }
            catch (Exception ex)
            {
                // Errors from restyling or sorting are reported to the user with the translated
                // application name as title, and the control remains usable.
                CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Adds a one-shot LayoutUpdated handler that scrolls the selected item into view once
        /// layout has settled. Each call adds its own handler, and each handler removes itself
        /// after one run. The checks inside cover a view model, selection or ListView that is gone
        /// by the time the handler runs.
        /// </summary>
        private void EnsureSelectedItemVisible()
        {
            EventHandler layoutReadyMethod = null; // we need a variable here because we need to deregister it self in it :-}
            layoutReadyMethod = (ds, de) =>
            {
                LayoutUpdated -= layoutReadyMethod;
                if (ViewModel != null && ViewModel.SelectedItem != null && projectsLV != null)
                    this.projectsLV.ScrollIntoView(ViewModel.SelectedItem);
            };
            LayoutUpdated += layoutReadyMethod;
        }
        #endregion // ViewModelPropertyChanged

        #region Apply_Cancel Buttons

        /// <summary>
        /// Raised by the apply and cancel buttons with the matching FinishStatus; with no
        /// subscriber the clicks do nothing.
        /// </summary>
        public event LoadBlankFinishHandler LoadBlankFinish;

        public delegate void LoadBlankFinishHandler(FinishStatus status);

        /// <summary>
        /// The apply button is enabled only while the view model has a SelectedItem, as set in the
        /// SelectedItem branch of OnViewModelPropertyChanged.
        /// </summary>
        private void OnApplyButtonClick(object sender, RoutedEventArgs e)
        {
            LoadBlankFinish?.Invoke(FinishStatus.Apply);
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            LoadBlankFinish?.Invoke(FinishStatus.Cancel);
        }

        #endregion

        #region FilterInitialisation

        /// <summary>
        /// Gets the Filter Operations.
        /// </summary>
        public fmHyperDent.AppLogic.FilterOperations FilterOperations
        {
            // Creates FilterOperations on first access and returns the same instance afterwards.
            get
            {
                if (this.mFilterOperations == null)
                {
                    this.mFilterOperations = new fmHyperDent.AppLogic.FilterOperations();
                }
                return this.mFilterOperations;
            }
        }

        /// <summary>
        /// Rebuilds the filter panel from scratch. It clears the existing entries, reads one enable
        /// flag per filter from the application settings, adds the enabled filters with their
        /// default selections, and finally registers the panel's update and clear handlers. Both
        /// the constructor and ReInitializeFilter call it.
        /// </summary>
        private void InitializeFilter(ProjectManagerControl.PreFilterMode preFilterMode)
        {
            // remove all user control from filter panel before adding new ones. neccessary in case of
            // re-initialisation of this filter panel (e.g. after creating new prefab in dentalprefablibrary context).
            this.filterPanel.ClearFilterElementContent();

            // Settings may be null when no application instance exists; every read below then
            // yields its default.
            var settings = Sylenix.AppBase.Application.Instance?.AppSettings;

            #region Preparing check box filter settings
            // get the settings for material, color, blank type, height, name and "show empty blank" filter
            var useBlankTypeFilter = ((Sylenix.Dental.Properties)settings)?.GetValue("savedBlanks_SelectFilters_BlankType") as bool? ?? false;
            // A null settings object, a missing key or a non-bool value all give false here, so
            // that filter is not added to the panel.
            var useMaterialFilter = ((Sylenix.Dental.Properties)settings)?.GetValue("savedBlanks_SelectFilters_Material") as bool? ?? false;
            var useColorFilter = ((Sylenix.Dental.Properties)settings)?.GetValue("savedBlanks_SelectFilters_Color") as bool? ?? false;
            // The height filter needs both FromModel mode and its setting; in None mode it is
            // never added.
            var useHeightFilter = preFilterMode == ProjectManagerControl.PreFilterMode.FromModel && (((Sylenix.Dental.Properties)settings)?.GetValue("savedBlanks_SelectFilters_Height") as bool? ?? false);
            var useNameFilter = ((Sylenix.Dental.Properties)settings)?.GetValue("savedBlanks_SearchFilters_Name") as bool? ?? false;
            var useEmptyFilter = ((Sylenix.Dental.Properties)settings)?.GetValue("savedBlanks_SearchFilters_EmptyBlanks") as bool? ?? false;
            var useLockedModelsFilter = ((Sylenix.Dental.Properties)settings)?.GetValue("savedBlanks_SearchFilters_LockedModels") as bool? ?? false;
            var useSingleElementBlankFilter = ((Sylenix.Dental.Properties)settings)?.GetValue("savedBlanks_SelectFilters_SingleElement") as bool? ?? false;

            // the environment filter availability is not depend on the setting, but on the modus of the ProjectManagerControl
            var useEnvironmentFilter = (preFilterMode == ProjectManagerControl.PreFilterMode.FromModel && (
            ((Sylenix.Dental.Properties)settings)?.GetValue("savedBlanks_SelectFilters_Environment") as bool? ?? false));
            #endregion // Preparing check box filter settings

            // get some needed Successors for preparing filter initialisation
            BlankModel contextModel = this.mContextModel ?? Globals.GetInstance()?.GetCommandContext()?.GetBlankModelFromContext(true);
            // contextModel is the constructor's model or, when that is null, the blank model from
            // the command context. It may still be null, which leaves contextBlankType and
            // contextMaterial null and so preselects nothing.
            BlankType contextBlankType = contextModel?.IntendedBlankType;
            Material contextMaterial = contextModel?.IntendedMaterial;

            #region fill the combox filters

            #region Material filter
            // BuildMaterialHierarchies turns the flat material list into tree items and returns
            // the node to preselect. Only FromModel passes the context material, so None mode
            // starts with no preselection from the model.
            if (useMaterialFilter)
            {
                FilterOperations.InitializeMaterials();
                Sylenix.Dental.Material[] pureMaterials = FilterOperations.GetMaterials();
                Sylenix.Dental.Material materialToFilter = preFilterMode == ProjectManagerControl.PreFilterMode.FromModel ? contextMaterial : null;

                List<ComboBoxTree.ITreeViewItemModel> hierarchyVMs;
                ComboBoxTree.ITreeViewItemModel defaultSelectedHVM;
                DataBinding.MaterialHierarchyManager.BuildMaterialHierarchies(pureMaterials, materialToFilter, true, out hierarchyVMs, out defaultSelectedHVM);

                this.filterPanel.AddFilterComboTree(
                                                    ID_Material,
                                                    MultiLanguageUtil.TranslateStringID("General_Material", "Material"),
                                                    String.Empty,
                                                    defaultSelectedHVM,
                                                    null,
                                                    hierarchyVMs,
                                                    this.FindResource("materialTreeViewDataTemplate") as HierarchicalDataTemplate,
                                                    true,
                                                    null);
            }
            #endregion

            #region Color filter
            if (useColorFilter)
            {
                // selectedColorName stays null unless FromModel is active and the intended-color
                // setting is on; then it takes the context model's IntendedColor.
                string selectedColorName = null;
                var useIntendedColorFilter = ((Sylenix.Dental.Properties)settings)?.GetValue("savedBlanks_UseFilters_IntendedColor") as bool? ?? false;
                if (preFilterMode == ProjectManagerControl.PreFilterMode.FromModel & useIntendedColorFilter)
                {
                    selectedColorName = contextModel?.IntendedColor;
                }

                FilterOperations.InitializeColors();
                FilterOperations.InitializeColorSchemes();

                var colors = FilterOperations.GetColors();
                var availableColorItems = new List<ColorItem>();
                var selectedColorItems = new List<ColorItem>();

                if (colors != null && colors.Length > 0)
                {
                    // The name is looked up as a color first and by its settings name as a
                    // fallback. Independently, it is also looked up as a color scheme, and a
                    // scheme, when found, takes precedence below.
                    var selColor = FilterOperations.GetColor(selectedColorName);
                    if (selColor == null)
                    {
                        // maybe in settings name
                        selColor = FilterOperations.GetColorByName(selectedColorName);
                    }

                    var selScheme = FilterOperations.GetColorScheme(selectedColorName);
                    if (selScheme == null)
                    {
                        // maybe in settings name
                        selScheme = FilterOperations.GetColorSchemeByName(selectedColorName);
                    }

                    var colorsOfScheme = selScheme?.GetToothColors();

                    // Every non-null color becomes an available ColorItem, and the selection is
                    // chosen per color. A scheme that supports all tooth colors selects every
                    // item. A scheme with a tooth color list selects only items whose ID is in
                    // that list; if it lists two colors, only those two items are selected.
                    // Without a scheme, only the item matching selColor's ID is selected.
                    foreach (Sylenix.Dental.Color color in colors)
                    {
                        if (color != null)
                        {
                            // create the view model for the current model color
                            var cm = new ColorItem(new ColorDefinition(color));

                            // add the color view model to the list of all possible color filter
                            availableColorItems.Add(cm);

                            // get the view model's of the matching color / color scheme
                            if (selScheme != null)
                            {
                                if (selScheme.AllToothColorsSupported)
                                {
                                    // select the view model at the present-color-list by quantity
                                    selectedColorItems.Add(cm);
                                }
                                else if (colorsOfScheme != null)
                                {
                                    // get by tooth-color from selected schema (if not all tooth colors are supported)
                                    foreach (Sylenix.Dental.Color c in colorsOfScheme)
                                    {
                                        if (c != null && c.ID == color.ID)
                                        {
                                            selectedColorItems.Add(cm);
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (
                                selColor != null &&
                                selColor.ID == color.ID)
                            {
                                selectedColorItems.Add(cm);
                            }
                        }
                    }
                }

                // The selected items become the initial selection of a multi-selection filter,
                // with every non-null color offered as a choice.
                this.filterPanel.AddFilterMultiSelection(
                                                            ID_Color,
                                                            MultiLanguageUtil.TranslateStringID("General_Color", "Color"),
                                                            String.Empty,
                                                            selectedColorItems,
                                                            null,
                                                            availableColorItems,
                                                            this.TryFindResource("ColorItemMultiTemplateSelector") as DataTemplateSelector);
            }
            #endregion

            #region Blank Type Filter
            // Offers only blank types whose geometry the current model's fixture accepts.
            if (useBlankTypeFilter)
            {
                var hasNullBlankGeometry = false;
                List<BlankGeometry> fixtureBlankGeometries = null;
                List<BlankGeometryGroup> fixtureBlankGeometryGroups = null;
                // With no command context, model, fixture or fixture type, both fixture lists stay
                // null and hasNullBlankGeometry stays false, so no blank type becomes available.
                var currentFixtureType = Globals.GetInstance()?.GetCommandContext()?.Model?.GetFixture()?.Type;
                if (currentFixtureType != null)
                {
                    var blankGeometries = currentFixtureType.GetAllBlankGeometryFilters();
                    if (blankGeometries != null)
                    {
                        // A geometry list holding exactly one null entry means any geometry:
                        // hasNullBlankGeometry lets every blank type that has a geometry through.
                        if (blankGeometries.Length == 1 && blankGeometries[0] == null)
                        {
                            fixtureBlankGeometries = new List<BlankGeometry>();
                            hasNullBlankGeometry = true;
                        }
                        else
                        {
                            fixtureBlankGeometries = new List<BlankGeometry>(blankGeometries);
                        }
                    }

                    var blankGeometryGroups = currentFixtureType.GetAllBlankGeometryGroupFilters();
                    if (blankGeometryGroups != null)
                    {
                        fixtureBlankGeometryGroups = new List<BlankGeometryGroup>(blankGeometryGroups);
                    }
                }

                FilterOperations.InitializeBlankTypes();
                var pureBlankTypes = FilterOperations.GetBlankTypes();
                // (ACE-721) Filtering by Fixture
                var availableBlankTypes = new List<BlankType>(); // filter out not supported BlankTypes by fixture type
                if (pureBlankTypes != null && pureBlankTypes.Length > 0)
                {
                    foreach (BlankType blankType in pureBlankTypes)
                    {
                        // Blank types without a geometry are always skipped.
                        if (blankType != null && blankType.Geom != null)
                        {
                            // A type is kept when any geometry is allowed, when its geometry is in
                            // the fixture's list, or when its geometry belongs to one of the
                            // fixture's groups. For example, with geometries {G1} and groups
                            // {Grp}, a type with G1 is kept, a type with G2 in Grp is kept, and
                            // all others are dropped.
                            bool processBlankType = hasNullBlankGeometry;
                            if (!processBlankType && fixtureBlankGeometries != null && fixtureBlankGeometries.Count > 0 && fixtureBlankGeometries.Contains(blankType.Geom))
                            {
                                processBlankType = true;
                            }
                            if (!processBlankType)
                            {
                                BlankGeometryGroup blankGeometryGroup = blankType.Geom.BelongsToGroup;
                                if (blankGeometryGroup != null && fixtureBlankGeometryGroups != null && fixtureBlankGeometryGroups.Contains(blankGeometryGroup))
                                {
                                    processBlankType = true;
                                }
                            }
                            if (processBlankType)
                            {
                                availableBlankTypes.Add(blankType);
                            }
                        }
                    }
                }

                // In FromModel mode the context blank type is preselected, and in None mode there
                // is no default.
                this.filterPanel.AddFilter(
                                            ID_BlankType,
                                            MultiLanguageUtil.TranslateStringID("Milling_BlankType", "Blank type"),
                                            String.Empty,
                                            preFilterMode == ProjectManagerControl.PreFilterMode.FromModel ? contextBlankType : (BlankType)null,
                                            availableBlankTypes != null && availableBlankTypes.ToArray() != null ? availableBlankTypes.ToArray() : null,
                                            true);
            }
            #endregion

            #region Height filter
            if (useHeightFilter)
            {
                // Only enumItem entries with a non-empty ID are offered in the combo; nulls and
                // other objects are dropped.
                var minHeights = FilterOperations.BuildMinHeightFilterList(contextMaterial, contextModel);

                var minHeightsToCombo = new List<object>();
                if (minHeights != null)
                {
                    foreach (object item in minHeights)
                    {
                        if (item != null)
                        {
                            enumItem enumItem = item as enumItem;
                            if (enumItem != null)
                            {
                                if (!String.IsNullOrEmpty(enumItem.ID))
                                {
                                    minHeightsToCombo.Add(item);
                                }
                            }
                        }
                    }
                }

                // ACE-3802: Show "minimum height" instead of "height" as the title of the corresponding filter.
                object defaultMinHeight;
                // With no context blank type the last entry is the default, so with three entries
                // the third is preselected. With a context blank type nothing is preselected.
                if (contextBlankType == null)
                {
                    // select default min height only if blank type is not specified
                    defaultMinHeight = minHeightsToCombo.Count > 0 ? minHeightsToCombo[minHeightsToCombo.Count - 1] : null;
                }
                else
                {
                    defaultMinHeight = null;
                }
                this.filterPanel.AddFilter(ID_Height, MultiLanguageUtil.TranslateStringID("Form_Dialog_LoadBlank_MinHeight", "Minimum height"), String.Empty, defaultMinHeight, null, minHeightsToCombo, true);
            }
            #endregion

            #region Environment filter
            if (useEnvironmentFilter)
            {
                // The environment filter defaults to true when its stored value is missing or is
                // not a bool.
                var val = ((Sylenix.Dental.Properties)settings)?.GetValue(ProjectManagerControl.Value_Environment) as bool? ?? true;

                this.filterPanel.AddFilter(
                                                    ID_Environment,
                                                    MultiLanguageUtil.TranslateStringID("Form_Dialog_LoadBlank_Environment", "Environment filter"),
                                                    MultiLanguageUtil.TranslateStringID("Form_Dialog_LoadBlank_Environment_Description", "Automatic filtering according to current environment"),
                                                    val ? true : (bool?)false,
                                                    false);
            }
            #endregion

            #endregion // combox filters

            #region add other filter

            #region Name filter
            if (useNameFilter)
            {
                // The name filter starts with an empty search string.
                this.filterPanel.AddFilter(
                                                    ID_Name,
                                                    MultiLanguageUtil.TranslateStringID("General_Name", "Name"), // filtertitle for content search mode
                                                    String.Empty,
                                                    String.Empty);
            }
            #endregion

            #region Empty filter
            // The option list comes from the settings info's EnumItems. Only items with a label
            // count, and each one gets its running index as a string ID. For example, three
            // labeled items get IDs "0", "1" and "2"; FilterProjectItems parses these IDs back
            // into numbers.
            if (useEmptyFilter)
            {
                // get the items for the enum filter
                var emptyItems = new List<enumItem>();
                var emptyInfo = ((Sylenix.Dental.Properties)settings)?.GetInfo(ProjectManagerControl.Value_Empty);
                if (emptyInfo?.EnumItems != null)
                {
                    int i = 0;
                    foreach (EnumItem item in emptyInfo.EnumItems)
                    {
                        if (item != null)
                        {
                            if (item.Label != null)
                            {
                                emptyItems.Add(new enumItem(item.Label.GetString(), i.ToString(), true));
                                i++;
                            }
                        }
                    }
                }

                // A stored index from 0 to Count-1 preselects that option, and an index not below
                // Count leaves no selection.
                var emptyIndex = ((Sylenix.Dental.Properties)settings)?.GetValue(ProjectManagerControl.Value_Empty) as int? ?? 0;
                var selEmptyItem = emptyItems.Count > emptyIndex ? emptyItems[emptyIndex] : null;
                this.filterPanel.AddFilter(ID_EmptyBlanks, MultiLanguageUtil.TranslateStringID("Form_Dialog_LoadBlank_EmptyBlanks", "Show empty blanks"), String.Empty, selEmptyItem, emptyItems, false);
            }
            #endregion

            #region Single element Filter
            if (useSingleElementBlankFilter)
            {

                // The single-element filter defaults to true when its stored value is missing or
                // is not a bool.
                var selSingleElementVal = ((Sylenix.Dental.Properties)settings)?.GetValue(ProjectManagerControl.Value_SingleElement) as bool? ?? true;
                this.filterPanel.AddFilter(ID_SingleElement, MultiLanguageUtil.TranslateStringID("Form_Dialog_LoadBlank_SingleElement", "Show single element blanks"), selSingleElementVal ? true : (bool?)false, false);
            }
            #endregion

            #region LockedModels Filter
            if (useLockedModelsFilter)
            {
                // The locked-models filter reads the key "lockedModelsFilter" and defaults to
                // true. ReleaseUserActionRecordings doesn't write this value.
                var selLockedModelsVal = ((Sylenix.Dental.Properties)settings)?.GetValue("lockedModelsFilter") as bool? ?? true;

                this.filterPanel.AddFilter(ID_LockedModels, MultiLanguageUtil.TranslateStringID("Form_Dialog_LoadBlank_LockedModels", "Show locked models"), selLockedModelsVal ? true : (bool?)false, true);
            }
            #endregion

            #endregion // other filter

            // register events
            this.filterPanel.FilterValuesUpdatedEvent -= OnFilterValuesUpdated;
            this.filterPanel.FilterValuesClearedEvent -= OnFilterValuesCleared;
            this.filterPanel.FilterValuesUpdatedEvent += OnFilterValuesUpdated;
            this.filterPanel.FilterValuesClearedEvent += OnFilterValuesCleared;


        }

        #endregion // FilterInitialisation

        #region UI Events (Filter, Delete, Value changes)
        /// <summary>
        /// Both the update and the clear event pass true, so BlankFilterModel keeps track of which
        /// criteria changed.
        /// </summary>
        private void OnFilterValuesUpdated()
        {
            // update logical filtering, but don't abolish no-cache
            this.FilterProjectItems(true);
        }

        private void OnFilterValuesCleared()
        {
            // update logical filtering, but don't abolish no-cache
            this.FilterProjectItems(true);
        }

        /// <summary>
        /// Runs the first filtering on demand. It also resets BlankFilterModel's change flag and
        /// sets mWasAlreadyFilteredOnce, so OnLoadedFirst won't filter again.
        /// </summary>
        public void PreFilterExternal()
        {
            this.FilterProjectItems(false);
        }

        /// <summary>
        /// Deleting or archiving a project refilters, so the list and the panel's item count
        /// reflect the remaining items.
        /// </summary>
        private void OnProjectItemDeleted(DataBinding.ProjectItem pItem)
        {
            this.FilterProjectItems(true);
        }

        private void OnMoveProjectToArchive(DataBinding.ProjectItem pItem)
        {
            this.FilterProjectItems(true);
        }

        #endregion // UI Events (Filter, Delete, Value changes)

        /// <summary>
        /// Recalculate filter and filter the items in this view
        /// for Use if Model change outside of this panel
        /// </summary>        
        public void ReInitializeFilter()
        {
            // Rebuilds the panel from the current settings and context model, then filters with
            // the change flag reset.
            this.InitializeFilter(mPreFilterMode);
            this.FilterProjectItems(false);
        }

        /// <summary>
        /// Retrieve the Number of item after initialize or refilter
        /// </summary>        
        public int FilterResult()
        {
            // initial filtering at startup
            if (!this.mWasAlreadyFilteredOnce)
            {
                this.FilterProjectItems(false);
            }

            if (this.ViewModel.Collection == null)
            {
                return 0;
            }
            return this.ViewModel.Collection.Count;
        }

        #region projectitem filtering
        /// <summary>
        /// Reads every filter from the panel into local criteria, caches them in BlankFilterModel,
        /// lets the view model filter its collection, and reports the resulting count to the panel.
        /// The argument says whether the cached change state is kept (true) or reset (false). A
        /// filter missing from the panel contributes its neutral default.
        /// </summary>
        private void FilterProjectItems(bool filterValuesToCache)
        {
            #region the different filter
            #region material filter
            var useMaterialFilter = this.filterPanel.ViewModel.ContainsFilter(ID_Material);
            Boolean isMaterialGroup = false;
            Sylenix.Dental.Material material = null;
            if (useMaterialFilter)
            {
                var selVal = this.filterPanel.ViewModel.GetFilterValue(ID_Material);
                // Only a MaterialHierarchyViewModel selection counts. Its DataModel supplies the
                // material, and IsUngroupedGroup is passed on as isMaterialGroup.
                var mhvm = selVal != null ? selVal as bridaLia.DataBinding.MaterialHierarchyViewModel : null;
                if (mhvm != null)
                {
                    if (mhvm.DataModel != null)
                    {
                        material = mhvm.DataModel as Sylenix.Dental.Material;
                    }
                    isMaterialGroup = mhvm.IsUngroupedGroup;
                }
            }
            #endregion
            #region color filter
            var useColorFilter = this.filterPanel.ViewModel.ContainsFilter(ID_Color);
            var colors = new List<ColorDefinition>();
            if (useColorFilter)
            {
                Object filterValue = this.filterPanel.ViewModel.GetFilterValue(ID_Color);
                if (filterValue != null)
                {
                    // The selected ColorItems are collected into ColorDefinitions; an empty list
                    // disables the color filter in the call below.
                    IEnumerable itColor = filterValue as IEnumerable;
                    if (itColor != null)
                    {
                        foreach (object color in itColor)
                        {
                            if (color != null)
                            {
                                ColorItem colorItem = color as ColorItem;
                                if (colorItem != null)
                                {
                                    colors.Add(colorItem.ColorDef);
                                }
                            }
                        }
                    }                    
                }
            }

            #endregion
            #region blank type filter
            var useBlankTypeFilter = this.filterPanel.ViewModel.ContainsFilter(ID_BlankType);
            BlankType blankType = null;
            if (useBlankTypeFilter)
            {
                Object filterValue = this.filterPanel.ViewModel.GetFilterValue(ID_BlankType);
                if (filterValue != null)
                {
                    blankType = filterValue as BlankType;
                }
            }
            #endregion

            #region height filter
            var useHeightFilter = this.filterPanel.ViewModel.ContainsFilter(ID_Height);
            var minHeightFound = false;
            // minHeight starts at 0 and maxHeight stays 100000. GetMinHeight fills minHeight from
            // the chosen item's Name, and its return value decides whether the height filter is
            // applied. Height is read only in FromModel mode.
            double minHeight = 0;
            double maxHeight = 100000;
            enumItem enumItem = null;
            if (useHeightFilter && this.mPreFilterMode == ProjectManagerControl.PreFilterMode.FromModel)
            {
                Object filterValue = this.filterPanel.ViewModel.GetFilterValue(ID_Height);
                if (filterValue != null)
                {
                    enumItem = filterValue as enumItem;
                    if (enumItem != null)
                    {
                        minHeightFound = FilterOperations.GetMinHeight(enumItem.Name, ref minHeight);
                    }
                }
            }
            #endregion
            #region name filter
            var useNameFilter = this.filterPanel.ViewModel.ContainsFilter(ID_Name);
            string name = null;
            if (useNameFilter)
            {
                Object filterValue = this.filterPanel.ViewModel.GetFilterValue(ID_Name);
                if (filterValue != null)
                {
                    name = filterValue as String;
                }
            }
            #endregion
            #region empty filter
            var useEmptyFilter = this.filterPanel.ViewModel.ContainsFilter(ID_EmptyBlanks);
            var selEmptyItemIndex = 0;
            if (useEmptyFilter)
            {
                Object filterValue = this.filterPanel.ViewModel.GetFilterValue(ID_EmptyBlanks);
                enumItem enumItemEF = filterValue != null ? filterValue as enumItem : null;
                if (enumItemEF != null) {
                    // The ID is the index string built in InitializeFilter, so parsing yields the
                    // option index.
                    selEmptyItemIndex = int.Parse(enumItemEF.ID);
                }
            }
            // The index sets both flags: 0 gives neither flag; 1 gives onlyEmpty; 2 gives
            // withoutEmpty and onlyEmpty together. Index 2 is the only value that sets
            // withoutEmpty.
            var withoutEmpty = selEmptyItemIndex == 2;
            var onlyEmpty = selEmptyItemIndex != 0;
            #endregion

            #region GetLockedModelsFilter
            var useLockedModelsFilter = this.filterPanel.ViewModel.ContainsFilter(ID_LockedModels);
            // Like the single-element flag below, this defaults to true when its filter is absent
            // or has no value, and it is passed on unchanged.
            Boolean locked_only = true;
            if (useLockedModelsFilter)
            {
                Object filterValue = this.filterPanel.ViewModel.GetFilterValue(ID_LockedModels);
                if (filterValue != null)
                {
                    locked_only = (Boolean)filterValue;
                }
            }

            #endregion

            #region GetSingleElementBlankFilter
            var useSingleElementBlankFilter = this.filterPanel.ViewModel.ContainsFilter(ID_SingleElement);
            Boolean only_single_element_blanks = true;
            if (useSingleElementBlankFilter)
            {
                Object filterValue = this.filterPanel.ViewModel.GetFilterValue(ID_SingleElement);
                if (filterValue != null)
                {
                    only_single_element_blanks = (Boolean)filterValue;
                }
            }
            #endregion

            #region environment filter
            var useEnvironmentFilter = this.filterPanel.ViewModel.ContainsFilter(ID_Environment);
            var isInEnvironment = false;
            if (useEnvironmentFilter)
            {
                Object filterValue = this.filterPanel.ViewModel.GetFilterValue(ID_Environment);
                if (filterValue != null)
                {
                    isInEnvironment = (Boolean)filterValue;
                }
            }
            #endregion
            #endregion

            // cache filter / backup critical filter criteria
            BlankFilterModel.Instance.CacheMaterial(material);
            // Material, blank type, height, colors, name, empty-blank index and environment are
            // cached whether or not their filter is active. The locked-models and single-element
            // flags are not cached.
            BlankFilterModel.Instance.CacheBlankType(blankType);
            BlankFilterModel.Instance.CacheHeight(enumItem);
            BlankFilterModel.Instance.CacheColors(colors);
            BlankFilterModel.Instance.CacheBlankName(name);
            BlankFilterModel.Instance.CacheEmptyBlanks(selEmptyItemIndex);
            BlankFilterModel.Instance.CacheEnvironment(isInEnvironment);
            // A false argument (first load, PreFilterExternal, ReInitializeFilter) resets the
            // change flag. In the call below each enable flag is true only when its filter exists
            // and gave a usable value; for example, a color filter with nothing selected passes
            // false together with an empty list.
            if (!filterValuesToCache)
            {
                // optimisation not applicable
                BlankFilterModel.Instance.ResetSomethingChanged();
            }

            // perform filtering
            this.ViewModel.FilterProjectItems(
                useMaterialFilter && material != null,
                material,
                isMaterialGroup,
                useBlankTypeFilter && blankType != null,
                blankType,
                useHeightFilter && minHeightFound,
                minHeight,
                maxHeight,
                useColorFilter && colors.Count > 0,
                colors,
                name,
                withoutEmpty,
                onlyEmpty,
                only_single_element_blanks,
                locked_only,
                useEnvironmentFilter && isInEnvironment
                , null);

            // Collection is read directly here, so the view model must have a non-null collection
            // after filtering. Setting mWasAlreadyFilteredOnce last means only a call that
            // completes counts as done.
            this.filterPanel?.ViewModel?.SetItemCount(this.ViewModel.Collection.Count);

            this.mWasAlreadyFilteredOnce = true;
        }
        #endregion

        #region events thumbnail
        public event ProjectItemDoubleClick ProjectItemDoubleClickEvent = null;

        /// <summary>
        /// Handler signature that receives the double-clicked ProjectItem.
        /// </summary>
        public delegate void ProjectItemDoubleClick(DataBinding.ProjectItem pItem);

        #endregion


        #endregion // Events

        #region Public Methods

        /// <summary>
        /// Forwards the view model's zoom request with its scale factor.
        /// </summary>
        private void ViewModel_ZoomProjectItemsEvent(double scale)
        {
            this.ZoomProjectItems(scale);
        }

        /// <summary>
        /// Applies one shared ScaleTransform as the LayoutTransform of every ListViewItem among the
        /// ListView's children, so items change layout size; scale 1.5 lays each item out at 150%
        /// in both directions. When there are no children yet, it retries on the ListView's next
        /// LayoutUpdated, and keeps retrying until children exist.
        /// </summary>
        private void ZoomProjectItems(double scale)
        {
            if (this.projectsLV == null || this.projectsLV.Items == null) { return; }

            double offsetX = 0;
            double offsetY = 0;
            // transformation of children leads to a optical change of selected tile-positions!
            ScaleTransform st = new ScaleTransform(scale, scale, offsetX, offsetY);
            List<object> projectsLVChildren = fmWPFBase.Utilities.VisualUtil.GetChildren(this.projectsLV);
            if (projectsLVChildren != null && projectsLVChildren.Count > 0)
            {
                foreach (var content in projectsLVChildren)
                {
                    if (content != null)
                    {
                        ListViewItem lvItem = content as ListViewItem;
                        if (lvItem != null)
                        {
                            lvItem.LayoutTransform = st;
                        }
                    }
                }
            }
            else
            {
                EventHandler zoomWhenReadyMethod = null;

                zoomWhenReadyMethod = (ds, de) =>
                {
                    projectsLV.LayoutUpdated -= zoomWhenReadyMethod;
                    // try it next time ...
                    ZoomProjectItems(scale);
                };
                this.projectsLV.LayoutUpdated += zoomWhenReadyMethod;
            }
        }

        #endregion // Public Methods

        #region columnFunctions

        /// <summary>
        /// Resets the list layout. It re-fetches the details grid view and switches to List so that
        /// grid view is active. It then restores the default list state captured by
        /// InitUserActionRecordings, with col_name ascending as the given default, and copies the
        /// sort into the view model. It ends in Symbol mode with MaterialAndColor grouping.
        /// </summary>
        private void OnDefaultViewClick(object sender, RoutedEventArgs e)
        {
            var logger = new Sylenix.Utils.Logger("bridaLia.Controls.ProjectManagerControl");
            logger.Log_UI("Begin - OnDefaultViewClick entered", "ProjectManagerControl.cs", 1039, "bridaLia.Controls.ProjectManagerControl.OnDefaultViewClick");

            logger.Log_Trace("Detach from CollectionChanged event", "ProjectManagerControl.cs", 1041, "bridaLia.Controls.ProjectManagerControl.OnDefaultViewClick");
            if (this.mListGridView != null)
            {
                this.mListGridView.Columns.CollectionChanged -= OnColumnsCollectionChanged;
            }

            logger.Log_Trace("FindResource ListViewGridView_Details", "ProjectManagerControl.cs", 1047, "bridaLia.Controls.ProjectManagerControl.OnDefaultViewClick");
            // The handler was removed first, so if the resource lookup returns the same GridView
            // instance, the handler is still attached only once.
            this.mListGridView = this.FindResource("ListViewGridView_Details") as GridView;

            logger.Log_Trace("Attach to CollectionChanged event", "ProjectManagerControl.cs", 1049, "bridaLia.Controls.ProjectManagerControl.OnDefaultViewClick");
            this.mListGridView.Columns.CollectionChanged += OnColumnsCollectionChanged;

            logger.Log_Trace("Set ViewMode to List", "ProjectManagerControl.cs", 1053, "bridaLia.Controls.ProjectManagerControl.OnDefaultViewClick");
            if (this.ViewModel != null) { this.ViewModel.ViewMode = BlankViewMode.List; }

            if (this.projectsLV != null)
            {
                // Only runs when projectsLV exists; mProjectsLVDefaultState is null if
                // InitUserActionRecordings hasn't run yet.
                logger.Log_Trace("Init Sorting", "ProjectManagerControl.cs", 1061, "bridaLia.Controls.ProjectManagerControl.OnDefaultViewClick");
                // Sorting
                this.projectsLV.SetStateFromString(this.mProjectsLVDefaultState, "col_name", ListSortDirection.Ascending);

                logger.Log_Trace("Update Sorting", "ProjectManagerControl.cs", 1063, "bridaLia.Controls.ProjectManagerControl.OnDefaultViewClick");
                // update sorting
                this.UpdateSorting();
            }
            logger.Log_Trace("Set ViewMode to Symbol", "ProjectManagerControl.cs", 1067, "bridaLia.Controls.ProjectManagerControl.OnDefaultViewClick");
            if (this.ViewModel != null)
            {
                // These are the same defaults PreInitViewMode and PreInitGroupingMode use when
                // nothing has been recorded.
                this.ViewModel.ViewMode = BlankViewMode.Symbol;
                this.ViewModel.GroupingMode = BlankGroupingMode.MaterialAndColor;
            }
        }

        /// <summary>
        /// Refreshes column visibility when the new and old starting indices differ. That covers
        /// moves and, because an absent index is -1, also adds and removes; replaces and resets
        /// keep equal indices and are skipped.
        /// </summary>
        private void OnColumnsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NOTE: (Bug ACE-485) - It don why, but list item will be changed after reordering columns (position of properties).
            // Normally we only what different title and different width but not visible, order etc.
            // Problem: only values in column thumbnail will be changed. other related values are not effected!!!
            if (e.NewStartingIndex != e.OldStartingIndex)
            {
                fmWPFBase.Utilities.GridViewColumnVisibilityManager.UpdateListView(this.projectsLV);
            }
        }

        /// <summary>
        /// Copies the ListView's current sort into the view model and the collection view. It reads
        /// the column and direction, selects the SortNameItem whose ID matches, sets SortDirection,
        /// and installs a ProjectItemSortComparer with that column and direction as CustomSort
        /// before refreshing. For example, col_height descending selects the height item, and the
        /// comparer gets Column col_height. An empty column changes nothing.
        /// </summary>
        private void UpdateSorting()
        {
            if (this.projectsLV == null || this.ViewModel == null)
            {
                return;
            }

            try
            {
                // While the flag is set, the sort property changes raised below take the
                // SortDescriptions path in OnViewModelPropertyChanged instead of calling
                // SetSorting on the list again.
                UpdateSortingActive = true;

                String sortColumn;
                ListSortDirection sortDirection;

                // save the new sorting
                this.projectsLV.GetSorting(out sortColumn, out sortDirection);

                // update the selected column for the combox-off-button (toggle-button-menu)
                if (!String.IsNullOrEmpty(sortColumn))
                {
                    ObservableCollection<fmWPFBase.Controls.CustomControls.SortNameItem> sortItems = this.ViewModel.SortNameItemCollection;
                    if (sortItems != null)
                    {
                        foreach (fmWPFBase.Controls.CustomControls.SortNameItem sortItem in sortItems)
                        {
                            // A column ID that is not among the sort items keeps the previous
                            // SelectedSortNameItem, but the direction and the comparer are still
                            // updated.
                            if (sortItem != null && sortItem.ID == sortColumn)
                            {
                                this.ViewModel.SelectedSortNameItem = sortItem;
                                break;
                            }
                        }
                    }
                    this.ViewModel.SortDirection = sortDirection;

                    // Implementation of custom sorting
                    var lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(this.ViewModel.Collection);
                    if (lcv != null)
                    {
                        // update custom sorting
                        {
                            // An existing comparer is reused and a new one is created only when
                            // CustomSort holds none. Assigning it and calling Refresh re-sorts the
                            // view.
                            var sortComp = lcv.CustomSort as ProjectItemSortComparer ?? new ProjectItemSortComparer();
                            sortComp.Column = sortColumn;
                            sortComp.Direction = sortDirection;
                            lcv.CustomSort = sortComp;
                        }
                        lcv.Refresh();
                    }
                }
            }
            finally
            {
                // The flag is cleared even when sorting throws, so later sort changes go back to
                // the normal path.
                UpdateSortingActive = false;
            }
        }

        /// <summary>
        /// A column header click re-reads the ListView's sort and pushes it into the view model and
        /// comparer.
        /// </summary>
        private void OnColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            this.UpdateSorting();
        }

        #endregion // columnFonctions

        #region accessibility

        /// <summary>
        /// F5 refilters with change tracking kept and marks the key as handled; all other keys pass
        /// through.
        /// </summary>
        private void AppKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                this.FilterProjectItems(true);	// update logical filtering, but don't abolish no-cache
                e.Handled = true;
            }
        }

        /// <summary>
        /// Deregistering first means enabling never registers this handler twice from here, and
        /// disabling simply leaves it deregistered.
        /// </summary>
        public virtual void EnableInteraction(bool enable)
        {
            fmWPFApp.Interaction.WPF.AppNavigations.Instance.DeregisterKeyDown(this.AppKeyDown);
            if (enable)
            {
                fmWPFApp.Interaction.WPF.AppNavigations.Instance.RegisterKeyDown(this.AppKeyDown);
            }
        }
        #endregion // accessibility


        #region ViewMode & GroupingMode grouping and user action recording

        /// <summary>
        /// Loads the three views from resources and sets the recorded view mode, with Symbol as the
        /// default. The mode is normalized: None and Tiles become Symbol and List becomes
        /// ImageList, so this control starts only in Symbol or ImageList. A recorded List therefore
        /// opens as ImageList.
        /// </summary>
        private void PreInitViewMode()
        {
            if (this.mListGridView != null)
            {
                // Detaches the handler from the previous grid view; the new one gets it in
                // OnLoadedFirst.
                this.mListGridView.Columns.CollectionChanged -= OnColumnsCollectionChanged;
            }

            this.mListGridView = this.FindResource("ListViewGridView_Details") as GridView;
            this.mTilePlainView = this.FindResource("ListViewPlainView_Tiles") as fmWPFBase.Controls.LayoutControls.PlainView;
            this.mSymbolPlainView = this.FindResource("ListViewPlainView_Symbol") as fmWPFBase.Controls.LayoutControls.PlainView;

            // retrieve the current view mode as string
            string viewAsString = ProjectManagerControl.UserActionKeyViewMode;
            // return the actual view mode, but if settings never done so far use special default Symbol
            BlankViewMode viewMode = (BlankViewMode)ViewModeToStringConverter.ConvertValueBack(fmWPFBase.Settings.UserActionRecordings.GetAsString(viewAsString, (String)ViewModeToStringConverter.ConvertValue(BlankViewMode.Symbol, typeof(string), null, null), false), typeof(BlankViewMode), null, null);
            // normalization of viewMode (only Symbol or ImageList is valid in this control)
            if (viewMode == BlankViewMode.None || viewMode == BlankViewMode.Tiles) { viewMode = BlankViewMode.Symbol; }
            if (viewMode == BlankViewMode.List) { viewMode = BlankViewMode.ImageList; }

            this.ViewModel.ViewMode = viewMode;
        }

        /// <summary>
        /// Reads the recorded grouping mode, with MaterialAndColor as the default. A recorded None
        /// also becomes MaterialAndColor, and any other recorded mode is kept.
        /// </summary>
        private void PreInitGroupingMode()
        {
            // retrieve the current grouping mode as string
            string groupingAsString = ProjectManagerControl.UserActionKeyGroupingMode;
            // return the actual grouping mode, but if settings never done so far use special default MaterialAndColor
            BlankGroupingMode groupingMode = (BlankGroupingMode)GroupingModeToStringConverter.ConvertValueBack(fmWPFBase.Settings.UserActionRecordings.GetAsString(groupingAsString, (String)GroupingModeToStringConverter.ConvertValue(BlankGroupingMode.MaterialAndColor, typeof(string), null, null), false), typeof(BlankGroupingMode), null, null);
            if (groupingMode == BlankGroupingMode.None) { groupingMode = BlankGroupingMode.MaterialAndColor; }

            this.ViewModel.GroupingMode = groupingMode;
        }

        /// <summary>
        /// Fills the sort options with column ID, sort property and label; height is left out for
        /// Block and Prefab. The first item, col_name, becomes the initial selection. The
        /// unrestored list state is stored for OnDefaultViewClick before the recorded state is
        /// applied. Sorting is then restored differently for list modes and tile modes, with
        /// col_lastwritetime descending as the default.
        /// </summary>
        public void InitUserActionRecordings()
        {
            // create and fill the combobox items of sortable properties
            ObservableCollection<fmWPFBase.Controls.CustomControls.SortNameItem> sortNameItems = new ObservableCollection<fmWPFBase.Controls.CustomControls.SortNameItem>();
            sortNameItems.Add(new fmWPFBase.Controls.CustomControls.SortNameItem("col_name", "BlankName", new Sylenix.Utils.LocString("Form_Dialog_NewBlank_Name", "Name")));
            sortNameItems.Add(new fmWPFBase.Controls.CustomControls.SortNameItem("col_blankType", "BlankTypeName", new Sylenix.Utils.LocString("Milling_BlankType", "Blank type")));
            sortNameItems.Add(new fmWPFBase.Controls.CustomControls.SortNameItem("col_material", "MaterialScalingName", new Sylenix.Utils.LocString("General_Material", "Material")));
            sortNameItems.Add(new fmWPFBase.Controls.CustomControls.SortNameItem("col_color", "ColorString", new Sylenix.Utils.LocString("General_Color", "Color")));
            if (mTypeDefault != BlankTypeDefault.Block && mTypeDefault != BlankTypeDefault.Prefab)
            {
                sortNameItems.Add(new fmWPFBase.Controls.CustomControls.SortNameItem("col_height", "BlankHeight", new Sylenix.Utils.LocString("Math_Height", "Height")));
            }
            sortNameItems.Add(new fmWPFBase.Controls.CustomControls.SortNameItem("col_lastwritetime", "LastWriteTime", new Sylenix.Utils.LocString("Form_Dialog_LoadBlank_LastSaved", "Last saved")));

            ViewModel.SortNameItemCollection = sortNameItems;
            if (sortNameItems != null && sortNameItems.Count > 0)
            {
                ViewModel.SelectedSortNameItem = sortNameItems[0];
            }

            // store the default project listview state
            this.mProjectsLVDefaultState = this.projectsLV.GetStateAsString(this.mListGridView);

            // default column and sorting order
            const string DefaultSortColumn = "col_lastwritetime";
            const ListSortDirection initialDirection = ListSortDirection.Descending;

            // declare a local variable for manipulating the listview sorting after initialisation
            var newSortColumn = DefaultSortColumn;
            var newSortDirection = initialDirection;

            // Sorting with having list, thumbnails in list and table view
            if (this.ViewModel.ViewMode == BlankViewMode.List || this.ViewModel.ViewMode == BlankViewMode.ImageList)
            {
                // In list modes the recorded list state is applied to projectsLV, and
                // UpdateSorting then copies the resulting sort into the view model and the custom
                // comparer.
                fmWPFBase.Settings.UserActionRecordings.InitListViewState(ProjectManagerControl.UserActionKeyView, this.projectsLV, this.mListGridView, DefaultSortColumn, initialDirection);
                this.UpdateSorting();
            }
            else if (this.ViewModel.ViewMode == BlankViewMode.Tiles || this.ViewModel.ViewMode == BlankViewMode.Symbol)
            {
                fmWPFBase.Settings.UserActionRecordings.InitListViewState(ProjectManagerControl.UserActionKeyView, this.projectsLV, this.mListGridView, DefaultSortColumn, initialDirection);
                // In tile modes only the recorded column and direction are read. If the column
                // matches no sort item, for example col_height when the type is Block, si stays
                // null, and that null is passed to SetSorting.
                fmWPFBase.Settings.UserActionRecordings.GetListViewSorting(ProjectManagerControl.UserActionKeyView, ref newSortColumn, ref newSortDirection);

                SortNameItem si = null;

                if (sortNameItems != null && sortNameItems.Count > 0)
                {
                    foreach (SortNameItem item in sortNameItems)
                    {
                        if (item != null && item.ID == newSortColumn)
                        {
                            var prop = item.Property;
                            si = item;
                            break;
                        }
                    }
                }
                ViewModel.SetSorting(si, newSortDirection);
            }
        }

        /// <summary>
        /// Saves, at most once, the list state with the selected sort item and direction, the view
        /// and grouping modes as strings, and when settings exist the empty-blank index and the
        /// single-element and environment flags. It then releases the grid view and sets the flag
        /// that blocks later calls.
        /// </summary>
        public void ReleaseUserActionRecordings()
        {
            if (this.mUserActionRecordingsReleased)
            {
                return;
            }

            // handle view mode recording // style <-> columns
            // save whole ListView state @view mode list
            fmWPFBase.Settings.UserActionRecordings.ReleaseListViewState(ProjectManagerControl.UserActionKeyView, this.projectsLV, this.mListGridView, ViewModel.SelectedSortNameItem, ViewModel.SortDirection);

            // reference for reinitializing
            fmWPFBase.Settings.UserActionRecordings.SetFromString(ProjectManagerControl.UserActionKeyViewMode, (String)ViewModeToStringConverter.ConvertValue(this.ViewModel.ViewMode, typeof(string), null, null));

            // reference for reinitializing
            fmWPFBase.Settings.UserActionRecordings.SetFromString(ProjectManagerControl.UserActionKeyGroupingMode, (String)GroupingModeToStringConverter.ConvertValue(this.ViewModel.GroupingMode, typeof(string), null, null));

            // Settings for Filterpanel
            var settings = Sylenix.AppBase.Application.Instance?.AppSettings;
            if (this.filterPanel != null && settings != null)
            {
                // for the enum filter items
                if (this.filterPanel.ViewModel.ContainsFilter(ID_EmptyBlanks))
                {
                    Object filterValue = this.filterPanel.ViewModel.GetFilterValue(ID_EmptyBlanks);
                    enumItem enumItemEF = filterValue != null ? filterValue as enumItem : null;

                    // The stored int is the parsed index ID, which InitializeFilter reads back as
                    // emptyIndex.
                    if (enumItemEF != null)
                    {
                        ((Sylenix.Dental.Properties)settings).SetValue(ProjectManagerControl.Value_Empty, int.Parse(enumItemEF.ID));
                    }
                }
                if (this.filterPanel.ViewModel.ContainsFilter(ID_SingleElement))
                {
                    Object filterValue = this.filterPanel.ViewModel.GetFilterValue(ID_SingleElement);
                    // The bool is stored as its ToString text, True or False, under the
                    // Value_SingleElement and Value_Environment names.
                    if (filterValue != null)
                    {
                        ((Sylenix.Dental.Properties)settings).SetValue(ProjectManagerControl.Value_SingleElement, ((bool)filterValue).ToString());
                    }
                }
                if (this.filterPanel.ViewModel.ContainsFilter(ID_Environment))
                {
                    Object filterValue = this.filterPanel.ViewModel.GetFilterValue(ID_Environment);
                    if (filterValue != null)
                    {
                        ((Sylenix.Dental.Properties)settings).SetValue(ProjectManagerControl.Value_Environment, ((bool)filterValue).ToString());
                    }
                }
            }

            // Releases the grid view from the column visibility manager only after its list state
            // has been saved above.
            fmWPFBase.Utilities.GridViewColumnVisibilityManager.GridViewReleased(this.mListGridView);

            //NOTE: (ACE-1114) setting may not changed once
            this.mUserActionRecordingsReleased = true;
        }

        #endregion // ViewMode & GroupingMode user action recording


    }
}
