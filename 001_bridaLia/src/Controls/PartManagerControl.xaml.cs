/*
 * Shows the parts of an input queue in a list that can switch between a detail grid, a grid with
 * thumbnails and a symbol view. It adds a filter panel for part type and material, a 3D preview of
 * the selected part, and buttons to apply, cancel, refresh or remove parts. The constructor builds
 * the filters, creates a PartManagerViewModel as DataContext and restores the stored view mode.
 * Most later behavior runs from the view model's PropertyChanged events, which swap the list's
 * style and view, apply sorting, update the preview and start or stop the blinking pending-changes
 * hint. Each filtering pass reads the panel's current values into a FilterPartParams object, hands
 * it to the view model and reports the resulting item count back to the panel. The public
 * InitUserActionRecordings, ReleaseUserActionRecordings, OnClosing and OnRelease restore and store
 * the user's list state, detach every handler and destroy the preview.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace bridaLia.Controls
{
    /// <summary>
    /// Interaction logic for PartManagerControl.xaml
    /// </summary>
    public partial class PartManagerControl : UserControl
    {
        /// <summary>
        /// Looked up once as the resource "blinkStoryboard" in the first Loaded pass. It is started
        /// on updateHintImage while changes are pending and stopped otherwise or on unload. Every
        /// use checks it for null, because the lookup gives null when the resource is missing.
        /// </summary>
        private Storyboard mBlinkStoryboard;
        /// <summary>
        /// True only while UpdateSorting runs. During that time, sort-property changes raised by
        /// the view model are applied as WPF SortDescriptions rather than through SetSorting, so
        /// the sort the list view already shows is not pushed back into it.
        /// </summary>
        private bool UpdateSortingActive;
        /// <summary>
        /// The detail grid view shared by the List and ImageList modes. HandleCustomListViewInits
        /// inserts part-information columns into it. Its column CollectionChanged handler must be
        /// detached before the field is replaced, as PreInitViewMode and OnDefaultViewClick do.
        /// </summary>
        private GridView mListGridView;
        /// <summary>
        /// Item view used in Tiles mode, loaded from resources in PreInitViewMode.
        /// </summary>
        private fmWPFBase.Controls.LayoutControls.PlainView mTilePlainView;
        /// <summary>
        /// Item view used in Symbol mode, loaded from resources in PreInitViewMode.
        /// </summary>
        private fmWPFBase.Controls.LayoutControls.PlainView mSymbolPlainView;
        /// <summary>
        /// List state captured in InitUserActionRecordings before any stored user state is applied,
        /// so OnDefaultViewClick can return to it. It stays null until InitUserActionRecordings has
        /// run.
        /// </summary>
        private string mPartsLVDefaultState;
        /// <summary>
        /// Makes ReleaseUserActionRecordings write the stored list state only once, however often
        /// it is called.
        /// </summary>
        private bool mUserActionRecordingsReleased;

        /// <summary>
        /// The order matters. InitializeComponent must create filterPanel and partsLV before
        /// InitializeFilter uses them. The DataContext must be set before subscribing, because the
        /// ViewModel property returns null without it. PreInitViewMode runs after the subscription,
        /// so the ViewMode it sets reaches OnViewModelPropertyChanged and configures the list.
        /// </summary>
        public PartManagerControl()
        {
            this.InitializeComponent();

            // Adds the "parttype" and "material" filters to the panel before any filtering pass
            // reads them.
            this.InitializeFilter();

            // Set datacontext
            this.DataContext = new PartManagerViewModel();

            // register events
            this.ViewModel.PropertyChanged += this.OnViewModelPropertyChanged;

            // pre init the view mode so certain user setting are correct
            this.PreInitViewMode();

            // register loading event
            this.Loaded += OnLoadedFirst;
            // OnLoadedFirst removes itself after its first run. OnLoaded and OnUnloaded run on
            // every load and unload, so the key handler is added and removed each time.
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;

            // register events
            bridaLia.Controls.DeletePartItem.PartItemDeletedEvent +=
                new bridaLia.Controls.DeletePartItem.PartItemDeletedHandler(this.OnPartItemDeleted);

            // item menu: delete the part right-clicked (selected), which DeletePartItem reads from its menu item
            ContextMenu itemMenu = new ContextMenu();
            // Binds the menu's DataContext to the SelectedItem of its PlacementTarget, the parts
            // list, through a self-relative binding. The menu therefore always works on the part
            // that is selected when it opens.
            itemMenu.SetBinding(FrameworkElement.DataContextProperty, new System.Windows.Data.Binding("PlacementTarget.SelectedItem") { RelativeSource = System.Windows.Data.RelativeSource.Self });
            // Adds one entry whose factory wraps the bound item in a DeletePartItem. Deletions
            // announced through DeletePartItem.PartItemDeletedEvent reach OnPartItemDeleted, which
            // filters the list again.
            ProjectManagerControl.AddItemCommand(itemMenu, DeletePartItem.GetLabel(null), item => new DeletePartItem { MItem = item });
            this.partsLV.ContextMenu = itemMenu;
        }

        /// <summary>
        /// One-time setup that needs the visual tree: the view model's first-load work, the mode
        /// bar hook, the column-change hook and the storyboard lookup.
        /// </summary>
        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first, so this handler never runs again, even if the control is
            // unloaded and loaded again.
            this.Loaded -= this.OnLoadedFirst;

            if (this.ViewModel != null)
            {
                this.ViewModel.OnLoadedFirst();
            }

            // register event for mode bar
            var modBar = fmWPFBase.Utilities.VisualUtil.FindChild<fmWPFApp.Controls.ModeChoiceBar>(this, "partsViewMode");
            if (modBar != null)
            {
                // The mode bar can only be found by name in the visual tree once the control is
                // loaded. It is set here to the view mode PreInitViewMode already restored,
                // because that restore ran before the bar existed.
                modBar.ActiveModeKey = ViewModeToString(this.ViewModel.ViewMode);
                modBar.ModeChangedEvent += this.OnViewModeChangedEvent;
            }

            // register column collection changed event
            if (this.mListGridView != null)
            {
                // Subscribed only now, after HandleCustomListViewInits has already inserted its
                // columns during construction, so those inserts never reach
                // OnColumnsCollectionChanged.
                this.mListGridView.Columns.CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnColumnsCollectionChanged);
            }

            // The lookup is cached, so a later first-load pass keeps an already found storyboard.
            if (this.mBlinkStoryboard == null)
            {
                // Store handle to storyboard
                this.mBlinkStoryboard = this.TryFindResource("blinkStoryboard") as Storyboard;
            }
        }

        /// <summary>
        /// Runs on every Loaded event and registers the F5 handler with the application's key
        /// navigation. OnUnloaded removes it again.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                // Lets the view model do its per-load work before key handling becomes active.
                this.ViewModel.OnLoaded();
            }

            // Register key down event
            fmWPFApp.Interaction.WPF.AppNavigations.Instance.RegisterKeyDown(new fmWPFApp.Interaction.WPF.KeyDownHandler(this.AppKeyDown));
        }

        /// <summary>
        /// Undoes OnLoaded on each unload: the view model's unload work, the F5 handler and the
        /// blinking hint animation.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                // Called before the key handler is removed, mirroring OnLoaded in reverse.
                this.ViewModel.OnUnloaded();
            }

            // Deregister key down event
            fmWPFApp.Interaction.WPF.AppNavigations.Instance.DeregisterKeyDown(new fmWPFApp.Interaction.WPF.KeyDownHandler(this.AppKeyDown));

            if (this.mBlinkStoryboard != null)
            {
                // The cast picks the Stop overload for a FrameworkElement. This matches the
                // element the storyboard was started on in the ChangesPending branch.
                this.mBlinkStoryboard.Stop((FrameworkElement) this.updateHintImage);
            }
        }

        /// <summary>
        /// Defers the first focus and scroll until a layout pass has finished, because the list
        /// items do not yet have their sizes when the template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // make sure to wait for layout update
            EventHandler layoutReadyMethod = null;
            // The delegate variable is declared as null first so the lambda can refer to itself
            // and unsubscribe.
            layoutReadyMethod = (object ds, EventArgs de) =>
                {
                    // LayoutUpdated fires after every layout pass, including the one UpdateLayout
                    // below can cause. Removing the handler first keeps this block to a single run
                    // per template application.
                    this.LayoutUpdated -= layoutReadyMethod;

                    // very strange: without this wait a srcoll to one item sometimes shows the following ones
                    fmWPFBase.Utilities.WindowUtil.WaitForRendering();

                    // update layout
                    this.partsLV.UpdateLayout();

                    // focus the listview
                    this.partsLV.Focus();

                    // Brings the current selection into view, or scrolls to the top when nothing
                    // is selected.
                    if (this.ViewModel.SelectedItem != null)
                    {
                        this.partsLV.ScrollIntoView(this.ViewModel.SelectedItem);
                    }
                    else
                    {
                        this.partsLV.ScrollToTopOfView();
                    }
                };
            this.LayoutUpdated += layoutReadyMethod;
        }

        /// <summary>
        /// Returns null whenever the DataContext is missing or is not a PartManagerViewModel. Many
        /// handlers check for that before using it.
        /// </summary>
        public PartManagerViewModel ViewModel
        {
            get
            {
                // The null check is covered by the as-cast below, which also yields null for a
                // null DataContext.
                if (this.DataContext == null)
                {
                    return null;
                }

                return this.DataContext as PartManagerViewModel;
            }
        }

        #region Filter

        /// <summary>
        /// Created lazily on first use by InitializeFilter through the property below.
        /// </summary>
        private fmHyperDent.AppLogic.FilterOperations mFilterOperations;
        /// <summary>
        /// Returns the same instance each time, creating it on first access.
        /// </summary>
        private fmHyperDent.AppLogic.FilterOperations FilterOperations
        {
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
        /// Builds the part-type list filter and the material tree filter from the filter
        /// operations, then hooks the panel's update and clear events. Each call adds both filters,
        /// so it is meant to run once, from the constructor.
        /// </summary>
        private void InitializeFilter()
        {
            // Check intended blank type
            var curBlank = Globals.GetInstance().GetCommandContext().GetBlankModelFromContext(true);
            // Reads the current blank model from the command context. Its intended material later
            // picks the preselected material node.
            var blankType = (curBlank != null) ? curBlank.IntendedBlankType : null;

            // Initialize part types filter
            this.FilterOperations.InitializePartTypes();

            var partTypes = this.FilterOperations.GetPartTypes();

            var items = new List<DataBinding.PartTypeItem>();
            // An item built with null is placed first in the list and passed as the filter's
            // initial values, so the part-type filter starts without a chosen type.
            var allItem = new DataBinding.PartTypeItem(null);
            items.Add(allItem);
            if (partTypes != null)
            {
                foreach (var partType in partTypes)
                {
                    // Null part types are skipped, so each real entry in the list wraps a non-null
                    // type.
                    if (partType != null)
                    {
                        items.Add(new DataBinding.PartTypeItem(partType));
                    }
                }
            }

            // Gives null when the resource is missing; the null is then passed on to AddFilter.
            var itemTemplateSelector = this.TryFindResource("PartTypeItemTemplateSelector") as DataTemplateSelector;

            // The key "parttype" must match the key FilterPartItems reads; any other key would
            // leave the part-type filter without effect.
            this.filterPanel.AddFilter(
                "parttype", fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_PartType", "Part type"), "",
                allItem, allItem, items, itemTemplateSelector, false);

            // Initialize material filter
            var materialProfile = (curBlank != null) ? curBlank.IntendedMaterial : null;

            // The materials are initialized right before they are read, in the same order as the
            // part types above.
            this.FilterOperations.InitializeMaterials();

            var materials = this.FilterOperations.GetMaterials();

            var materialHierarchies = new List<ComboBoxTree.ITreeViewItemModel>();
            ComboBoxTree.ITreeViewItemModel selectedMaterialHierarchy;
            // Turns the flat material list into tree models and chooses the node for the blank's
            // intended material as the selection. The out parameter replaces the list created just
            // above.
            DataBinding.MaterialHierarchyManager.BuildMaterialHierarchies(materials, materialProfile, false, out materialHierarchies, out selectedMaterialHierarchy);

            // Uses the key "material", which FilterPartItems reads back, expecting a
            // MaterialHierarchyViewModel whose DataModel is a Material. Unlike TryFindResource,
            // FindResource throws when the template resource is missing.
            this.filterPanel.AddFilterComboTree(
                "material", fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Material", "Material"), "",
                selectedMaterialHierarchy, null, materialHierarchies, this.FindResource("materialTreeViewDataTemplate") as HierarchicalDataTemplate, true);

            // register event
            this.filterPanel.FilterValuesUpdatedEvent += this.OnFilterValuesUpdated;
            // Both changing and clearing filter values lead to the same full filtering pass.
            this.filterPanel.FilterValuesClearedEvent += this.OnFilterValuesCleared;
        }

        /// <summary>
        /// Signature for PartItemDoubleClickEvent, which receives the selected part.
        /// </summary>
        public delegate void PartItemDoubleClick(bridaLia.DataBinding.PartItem pItem);

        // show part in edit mode
        public event PartItemDoubleClick PartItemDoubleClickEvent;

        /// <summary>
        /// ContainerFromElement maps the clicked element up to its ListViewItem and gives null for
        /// headers or empty space. The event is raised only for a real item, with a selection
        /// present and at least one subscriber.
        /// </summary>
        private void OnPartsMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click on a part (not on a header or empty space) shows the selected part.
            if (ItemsControl.ContainerFromElement(this.partsLV, e.OriginalSource as DependencyObject) is ListViewItem && this.ViewModel.SelectedItem != null && this.PartItemDoubleClickEvent != null)
            {
                // Passes the view model's selection, which the click on an item has already set.
                this.PartItemDoubleClickEvent(this.ViewModel.SelectedItem);
            }
        }

        /// <summary>
        /// Refreshes the list after a part was deleted through the item context menu.
        /// </summary>
        private void OnPartItemDeleted(bridaLia.DataBinding.PartItem pItem)
        {
            // Filter part items
            this.FilterPartItems(true);
        }

        /// <summary>
        /// Result passed to PartLoadFinish. Only Apply and Cancel are raised here; None is not.
        /// </summary>
        public enum FinishStatus
        {
            None,
            /// <summary>
            /// Raised by the apply button, which the SelectedItem branch enables only while a part
            /// is selected.
            /// </summary>
            Apply,
            /// <summary>
            /// Raised by the cancel button.
            /// </summary>
            Cancel
        }

        /// <summary>
        /// Signature for PartLoadFinish, which carries the finishing status.
        /// </summary>
        public delegate void PartLoadFinishHandler(FinishStatus status);
        /// <summary>
        /// Raised by the apply and cancel buttons; null when nobody subscribed.
        /// </summary>
        public event PartLoadFinishHandler PartLoadFinish;

        /// <summary>
        /// Reports Apply to the host, if it subscribed.
        /// </summary>
        private void OnApplyButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.PartLoadFinish != null)
            {
                // The host decides what applying means; this control only reports the choice.
                this.PartLoadFinish(FinishStatus.Apply);
            }
        }

        /// <summary>
        /// Reports Cancel to the host, if it subscribed.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.PartLoadFinish != null)
            {
                // The same event as Apply, told apart only by the status value.
                this.PartLoadFinish(FinishStatus.Cancel);
            }
        }

        #endregion

        /// <summary>
        /// Raised by the filter panel when a value changes.
        /// </summary>
        private void OnFilterValuesUpdated()
        {
            // Filter part items
            this.FilterPartItems(true);
        }

        /// <summary>
        /// Raised by the filter panel when all values are cleared. It filters with whatever
        /// defaults the panel now reports.
        /// </summary>
        private void OnFilterValuesCleared()
        {
            // Filter part items
            this.FilterPartItems(true);
        }

        /// <summary>
        /// Reads each filter from the panel. A missing filter or a null value keeps the default: no
        /// part type, no material, unassigned parts included and no name. The values are packed
        /// into FilterPartParams, the view model filters its collection, and the panel shows the
        /// new item count.
        /// </summary>
        private void FilterPartItems(bool filterValuesToCache)
        {
            // Part type
            bool hasParttypeFilter = this.filterPanel.ViewModel.ContainsFilter("parttype");
            DataBinding.PartTypeItem filterPartType = null;
            if (hasParttypeFilter)
            {
                object objPartType = this.filterPanel.ViewModel.GetFilterValue("parttype");
                if (objPartType != null)
                {
                    // The as-cast gives null for any other type, which leaves the part type
                    // unfiltered.
                    filterPartType = objPartType as DataBinding.PartTypeItem;
                }
            }

            // Material
            bool hasMaterialFilter = this.filterPanel.ViewModel.ContainsFilter("material");
            Sylenix.Dental.Material filterMaterial = null;
            if (hasMaterialFilter)
            {
                object mats = this.filterPanel.ViewModel.GetFilterValue("material");
                var mat = (mats != null) ? (mats as DataBinding.MaterialHierarchyViewModel) : null;
                if (mat != null)
                {
                    // Reaches the Material through the tree node's DataModel. A node whose model
                    // is not a Material leaves the material unfiltered.
                    filterMaterial = (mat.DataModel != null) ? (mat.DataModel as Sylenix.Dental.Material) : null;
                }
            }

            // Include unassigned material parts
            bool hasUnssignedParts = this.filterPanel.ViewModel.ContainsFilter("unassignedparts");
            // Defaults to true, so parts without a material are shown unless an "unassignedparts"
            // filter says otherwise. The same flag is also used below for parts without a color.
            bool inclUnsignedMaterial = true;
            if (hasUnssignedParts)
            {
                object objIncUnassignedMat = this.filterPanel.ViewModel.GetFilterValue("unassignedparts");
                if (objIncUnassignedMat != null)
                {
                    // The stored value must be a boxed bool; any other type makes this unboxing
                    // cast throw.
                    inclUnsignedMaterial = (bool)objIncUnassignedMat;
                }
            }

            // name
            bool hasName = this.filterPanel.ViewModel.ContainsFilter("name");
            string filtername = null;
            if (hasName)
            {
                object l = this.filterPanel.ViewModel.GetFilterValue("name");
                if (l != null)
                {
                    filtername = l as string;
                }
            }

            // Height maximum
            double realtiveScaleOfBlank = 1.0;
            // The blank's Z scaling becomes the height scale factor, 1.0 without a blank. For
            // example, a blank with ScalingZ 1.2 passes 1.2.
            var blank = Globals.GetInstance().GetCommandContext().GetBlankFromContext();
            if (blank != null)
            {
                realtiveScaleOfBlank = blank.ScalingZ;
            }

            // Readiness None, no colors and a disabled maximum-height check are fixed here. Only
            // part type, material, name, the unassigned flag and the scale factor vary between
            // calls.
            var filterParams = new FilterPartParams
            {
                // Readiness
                Readiness = DataBinding.FeatureDataReadiness.None,

                // Material filter values
                Material = filterMaterial,

                // Parttype filter values
                PartType = filterPartType != null ? filterPartType.PartType : null,

                // Misc flag values
                IncUnassignedMaterial = inclUnsignedMaterial,

                // Color filter values
                Colors = null,
                IncUnassignedColor = inclUnsignedMaterial,

                // Height scale factor
                Heightscalefactor = realtiveScaleOfBlank,

                // Name from quick filter
                Name = filtername,

                // Maximum height filter values
                MaxHeightFilterValid = false,
                MaxHeightUseEnvironment = false,
                MaxHeight = 0
            };

            // The view model replaces the contents of Collection, so the count read next reflects
            // this filtering pass.
            this.ViewModel.FilterPartItems(filterParams);

            // Keeps the panel's displayed count in step with the filtered list.
            this.filterPanel.ViewModel.SetItemCount(this.ViewModel.Collection.Count);
        }

        #region View mode

        /// <summary>
        /// Reports the control as a ListItem automation peer so UI automation can find it.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
          // overriden so it can be identified
          // in automated UI Tests
            return new fmWPFBase.Utilities.MockAutomationPeer(this, AutomationControlType.ListItem);
        }

        /// <summary>
        /// Maps view-model property changes onto the list, the preview and the buttons. Any
        /// exception is shown as an error message box instead of escaping the event.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Clears the style, view and item style first so no setting from the old mode
                // survives into the new one. A mode without a branch below, such as None, leaves
                // all three cleared.
                if (e.PropertyName == "ViewMode")
                {
                    // reset style
                    this.partsLV.Style = null;

                    // reset view
                    this.partsLV.View = null;

                    // reset item style
                    this.partsLV.ItemContainerStyle = null;

                    // update to new values
                    PartManagerViewModes viewmde = this.ViewModel.ViewMode;
                    // List and ImageList share the grid view, styles and sorting and differ only
                    // in whether the thumbnail column is shown.
                    if (viewmde == PartManagerViewModes.List)
                    {
                        // set style
                        this.partsLV.Style = Globals.GetInstance().GetResource("ListViewListTemplate") as Style;

                        // set view
                        this.partsLV.View = this.mListGridView;

                        // set item style
                        this.partsLV.ItemContainerStyle = this.TryFindResource("ListItemContainerStyle") as Style;

                        // Grid modes allow horizontal scrolling for wide columns. The Symbol and
                        // Tiles modes below disable it.
                        ScrollViewer.SetHorizontalScrollBarVisibility(this.partsLV, ScrollBarVisibility.Auto);

                        // sorting of data items
                        var sortCol = this.ViewModel.SelectedSortNameItem;
                        // Grid modes sort through the list view by column ID, such as "col_name",
                        // using an empty ID when no sort item is selected.
                        this.partsLV.SetSorting(sortCol != null ? sortCol.ID : string.Empty, this.ViewModel.SortDirection);

                        // column visibility
                        fmWPFBase.Utilities.GridViewColumnVisibilityManager.ShowColumn(this.mListGridView, "col_thumbnail", false);
                    }
                    else if (viewmde == PartManagerViewModes.ImageList)
                    {
                        // set style
                        this.partsLV.Style = Globals.GetInstance().GetResource("ListViewListTemplate") as Style;

                        // set view
                        this.partsLV.View = this.mListGridView;

                        // set item style
                        this.partsLV.ItemContainerStyle = this.TryFindResource("ListItemContainerStyle") as Style;

                        ScrollViewer.SetHorizontalScrollBarVisibility(this.partsLV, ScrollBarVisibility.Auto);

                        // sorting of data items
                        var sortCol = this.ViewModel.SelectedSortNameItem;
                        this.partsLV.SetSorting(sortCol != null ? sortCol.ID : string.Empty, this.ViewModel.SortDirection);

                        // column visibility
                        fmWPFBase.Utilities.GridViewColumnVisibilityManager.ShowColumn(this.mListGridView, "col_thumbnail", true);
                    }
                    else if (viewmde == PartManagerViewModes.Symbol)
                    {
                        // set style
                        this.partsLV.Style = Globals.GetInstance().GetResource("ListViewTileTemplate") as Style;

                        // set view
                        this.partsLV.View = this.mSymbolPlainView;

                        // set item style
                        this.partsLV.ItemContainerStyle = this.TryFindResource("SymbolItemContainerStyle") as Style;

                        // Horizontal scrolling is disabled in the Symbol and Tiles modes, so items
                        // are laid out within the visible width.
                        ScrollViewer.SetHorizontalScrollBarVisibility(this.partsLV, ScrollBarVisibility.Disabled);
                    }
                    else if (viewmde == PartManagerViewModes.Tiles)
                    {
                        // set style
                        this.partsLV.Style = Globals.GetInstance().GetResource("ListViewTileTemplate") as Style;

                        // set view
                        this.partsLV.View = this.mTilePlainView;

                        // set item style
                        this.partsLV.ItemContainerStyle = this.TryFindResource("TileItemContainerStyle") as Style;

                        ScrollViewer.SetHorizontalScrollBarVisibility(this.partsLV, ScrollBarVisibility.Disabled);
                    }

                    // update view mode button
                    if (!this.mViewModeChangedEventActive)
                    {
                        var modBar = fmWPFBase.Utilities.VisualUtil.FindChild<fmWPFApp.Controls.ModeChoiceBar>(this, "partsViewMode");
                        if (modBar != null)
                        {
                            modBar.ActiveModeKey = ViewModeToString(this.ViewModel.ViewMode);
                        }
                    }

                    // update additional grid view stuff
                    fmWPFBase.Utilities.GridViewColumnVisibilityManager.UpdateListView(this.partsLV);

                    // update list view size
                    // updates items size
                    this.partsLV.UpdateLayout();

                    // scroll to selected item
                    this.partsLV.ScrollIntoView(this.ViewModel.SelectedItem);
                }
                else if (e.PropertyName == "SelectedSortNameItem" || e.PropertyName == "SortDirection")
                {
                    // IMPORTANT: for lists TileView and SymbolView use WPF's Sorting!
                    if (this.UpdateSortingActive || this.ViewModel.ViewMode == PartManagerViewModes.Tiles || this.ViewModel.ViewMode == PartManagerViewModes.Symbol)
                    {
                        // use WPF sorting
                        if (this.ViewModel != null && this.partsLV != null && this.partsLV.Items != null && this.partsLV.Items.SortDescriptions != null)
                        {
                            // Replaces all sort descriptions with one on the item property. For
                            // example, the item with ID "col_name" sorts by "PartName", and an
                            // empty property name is used when no item is selected.
                            var sortCol = this.ViewModel.SelectedSortNameItem;
                            this.partsLV.Items.SortDescriptions.Clear();
                            this.partsLV.Items.SortDescriptions.Add(new SortDescription(sortCol != null ? sortCol.Property : string.Empty, this.ViewModel.SortDirection));
                        }
                    }
                    else
                    {
                        // sorting of data items
                        var sortCol = this.ViewModel.SelectedSortNameItem;
                        // In grid modes outside UpdateSorting, sorting goes through the list view
                        // by column ID.
                        this.partsLV.SetSorting(sortCol != null ? sortCol.ID : string.Empty, this.ViewModel.SortDirection);
                    }
                }
                else if (e.PropertyName == "SelectedItem")
                {
                    // Scrolls only when there is a selection.
                    if (this.ViewModel != null && this.ViewModel.SelectedItem != null && this.partsLV != null)
                    {
                        this.partsLV.ScrollIntoView(this.ViewModel.SelectedItem);
                    }

                    // The preview only loads a part while it is switched on. With nothing selected
                    // it gets an empty path.
                    if (this.ViewModel.ShowModelPreview)
                    {
                        this.partModelView.SetPart((this.ViewModel.SelectedItem != null) ?
                            this.ViewModel.SelectedItem.PartFile : string.Empty);

                        if (this.ViewModel.ShowModelMeasure)
                        {
                            // The measuring box is redrawn for the new part when measuring is
                            // shown.
                            this.partModelView.SetDrawModeBoundingBox(this.ViewModel.MeasureCoord);
                        }

                        // Copies the preview's NestedPart back into the view model after each part
                        // change.
                        this.ViewModel.NestedPart = this.partModelView.NestedPart;
                    }

                    if (this.ViewModel != null)
                    {
                        // Apply is enabled only while a part is selected.
                        this.applyButton.IsEnabled = (this.ViewModel.SelectedItem != null);
                    }
                }
                else if (e.PropertyName == "Collection")
                {

                }
                else if (e.PropertyName == "ShowModelPreview")
                {
                    // Switching the preview on loads the selected part. Switching it off passes
                    // null rather than an empty path.
                    if (this.ViewModel.ShowModelPreview)
                    {
                        this.partModelView.SetPart((this.ViewModel.SelectedItem != null) ?
                            this.ViewModel.SelectedItem.PartFile : string.Empty);
                    }
                    else
                    {
                        // Clears the preview when it is hidden.
                        this.partModelView.SetPart(null);
                    }

                    // Keeps NestedPart in step with what the preview now holds.
                    this.ViewModel.NestedPart = this.partModelView.NestedPart;
                }
                else if (e.PropertyName == "MeasureCoord")
                {
                    // Redraws the bounding box with the new measuring setting.
                    this.partModelView.SetDrawModeBoundingBox(this.ViewModel.MeasureCoord);
                }
                else if (e.PropertyName == "ChangesPending")
                {
                    // update button blinking hint
                    if (this.ViewModel != null ? this.ViewModel.ChangesPending : false)
                    {
                        if (this.mBlinkStoryboard != null)
                        {
                            // The storyboard is started as controllable, the third argument. This
                            // is needed so the later Stop on the same element can stop it.
                            this.mBlinkStoryboard.Begin(this.updateHintImage, HandoffBehavior.Compose, true);
                        }

                        // While changes are pending, the update button's tooltip explains the
                        // blinking hint; it is set to null again once they are gone.
                        this.updateButton.ToolTip = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Compact_InqueueList_PendingChanges", "Changes are pending");
                    }
                    else
                    {
                        if (this.mBlinkStoryboard != null)
                        {
                            // Stops the blinking once no changes are pending.
                            this.mBlinkStoryboard.Stop(this.updateHintImage);
                        }

                        this.updateButton.ToolTip = null;
                    }
                }
                else if (e.PropertyName == "FilterExpanded")
                {
                    // update buttons orientation
                    if (this.InqueueButtonsPanel != null)
                    {
                        // An expanded filter stacks the queue buttons vertically; a collapsed
                        // filter lays them out in a row.
                        this.InqueueButtonsPanel.Orientation = this.ViewModel.FilterExpanded ? Orientation.Vertical : Orientation.Horizontal;
                    }
                }
            }
            catch (Exception ex)
            {
                // Shows the exception text in an error box with the application name as title.
                InfoBox.CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName,
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reloads the grid view, switches to List so the grid is active while its default column
        /// state is restored, syncs sorting, and finally ends in Symbol mode.
        /// </summary>
        private void OnDefaultViewClick(object sender, RoutedEventArgs e)
        {
            // set list grid view as detail view
            if (this.mListGridView != null)
            {
                // Detaches from the current grid view so the handler is not left on it.
                this.mListGridView.Columns.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.OnColumnsCollectionChanged);
            }

            // FindResource throws when "ListViewGridView_Details" is missing, so the line below
            // never sees null.
            this.mListGridView = this.FindResource("ListViewGridView_Details") as GridView;

            // Attaches the column-change handler to the freshly loaded grid view.
            this.mListGridView.Columns.CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnColumnsCollectionChanged);

            if (this.ViewModel != null)
            {
                // List mode is set first so the grid view is the list's active view while its
                // state is restored below.
                this.ViewModel.ViewMode = PartManagerViewModes.List;
            }

            // reset sort order and column widths
            if (this.partsLV != null)
            {
                // Restores the state captured in InitUserActionRecordings, with "col_name"
                // ascending as the fallback sort.
                this.partsLV.SetStateFromString(this.mPartsLVDefaultState, "col_name", ListSortDirection.Ascending);

                // Copies the restored sort into the view model and the collection view.
                this.UpdateSorting();
            }

            // set tile view as image view
            if (this.ViewModel != null)
            {
                // The default view ends in Symbol mode, because this second change replaces the
                // List mode set above.
                this.ViewModel.ViewMode = PartManagerViewModes.Symbol;
            }
        }

        /// <summary>
        /// True while a mode change from the mode bar is applied. It keeps
        /// OnViewModelPropertyChanged from writing the key back to the bar.
        /// </summary>
        bool mViewModeChangedEventActive = false;

        /// <summary>
        /// Applies a mode key from the mode bar, or from PreInitViewMode, to the view model.
        /// </summary>
        private void OnViewModeChangedEvent(string modeKey)
        {
            try
            {
                this.mViewModeChangedEventActive = true;

                // Unknown keys map to None, which clears the list's style and view without setting
                // new ones.
                this.ViewModel.ViewMode = StringToViewMode(modeKey);
            }
            finally
            {
                // Resets the flag even if applying the mode throws.
                this.mViewModeChangedEventActive = false;
            }
        }

        /// <summary>
        /// Refreshes the column layout only when the two indexes differ. A Move from index 3 to 1,
        /// an Add or a Remove, where one index is -1, trigger it. A Replace, with both indexes
        /// equal, or a Reset, with both at -1, does not.
        /// </summary>
        private void OnColumnsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewStartingIndex != e.OldStartingIndex)
            {
                // only necessary if new column is not added at the end of the collection
                fmWPFBase.Utilities.GridViewColumnVisibilityManager.UpdateListView(this.partsLV);
            }
        }

        /// <summary>
        /// These keys are used both by the mode bar and by the stored setting
        /// "partManagerListView_Mode", so they must stay in step with StringToViewMode.
        /// </summary>
        private string ViewModeToString(PartManagerViewModes viewMode)
        {
            if (viewMode == PartManagerViewModes.List)
            {
                return "list";
            }
            else if (viewMode == PartManagerViewModes.ImageList)
            {
                return "imglist";
            }
            else if (viewMode == PartManagerViewModes.Symbol)
            {
                return "symbol";
            }
            else if (viewMode == PartManagerViewModes.Tiles)
            {
                return "tiles";
            }

            // Any mode without a key, such as None, gives "none".
            return "none";
        }

        /// <summary>
        /// The inverse of ViewModeToString; for example "imglist" gives ImageList.
        /// </summary>
        private PartManagerViewModes StringToViewMode(string modeKey)
        {
            if (modeKey == "list")
            {
                return PartManagerViewModes.List;
            }
            else if (modeKey == "imglist")
            {
                return PartManagerViewModes.ImageList;
            }
            else if (modeKey == "symbol")
            {
                return PartManagerViewModes.Symbol;
            }
            else if (modeKey == "tiles")
            {
                return PartManagerViewModes.Tiles;
            }

            // Unknown keys, including "none", map to None.
            return PartManagerViewModes.None;
        }

        /// <summary>
        /// Reads the list view's current sort column and direction, for example "col_height"
        /// descending. It selects the sort item with the same ID, sets the view model's direction
        /// and installs the matching comparer on the collection's default view. Nothing changes
        /// when the list view has no sort column.
        /// </summary>
        private void UpdateSorting()
        {
            if (this.partsLV == null || this.ViewModel == null)
            {
                return;
            }

            try
            {
                // While this is set, the view-model property changes raised below are applied as
                // WPF SortDescriptions.
                this.UpdateSortingActive = true;

                string sortCol;
                ListSortDirection sortDir;
                this.partsLV.GetSorting(out sortCol, out sortDir);
                if (!string.IsNullOrEmpty(sortCol))
                {
                    var sortNameItems = this.ViewModel.SortNameItemCollection;
                    if (sortNameItems != null)
                    {
                        foreach (var item in sortNameItems)
                        {
                            if (item != null && item.ID == sortCol)
                            {
                                // The first item whose ID matches wins; if no item matches, the
                                // previous selection stays.
                                this.ViewModel.SelectedSortNameItem = item;
                                break;
                            }
                        }
                    }

                    // Set even when no sort item matched the column.
                    this.ViewModel.SortDirection = sortDir;

                    // update sorting hint
                    var lvc = System.Windows.Data.CollectionViewSource.GetDefaultView(this.ViewModel.Collection) as System.Windows.Data.ListCollectionView;
                    // A CustomSort comparer can only be set on a ListCollectionView, so other view
                    // types skip this step.
                    if (lvc != null)
                    {
                        if (lvc.CustomSort == null)
                        {
                            // The comparer is created once and reused; later calls only update its
                            // column and direction.
                            lvc.CustomSort = new PartItemSortComparer();
                        }

                        (lvc.CustomSort as PartItemSortComparer).Column = sortCol;
                        (lvc.CustomSort as PartItemSortComparer).Direction = sortDir;

                        // Refresh sorts again with the updated column and direction.
                        lvc.Refresh();
                    }
                }
            }
            finally
            {
                // Cleared in finally so a failure cannot leave later sort changes handled the WPF
                // way.
                this.UpdateSortingActive = false;
            }
        }

        /// <summary>
        /// Syncs the view model and the collection view with the list view's sort after a header
        /// click.
        /// </summary>
        private void OnColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            this.UpdateSorting();
        }

        #endregion

        #region Key down events

        /// <summary>
        /// F5 filters the list again and marks the key as handled.
        /// </summary>
        private void AppKeyDown(KeyEventArgs e)
        {
            // Update parts (F5)
            if (e.Key == Key.F5)
            {
                this.FilterPartItems(true);
                // Marks the key as handled so it is not processed further.
                e.Handled = true;
            }
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Switches F5 handling on or off. Enabling deregisters before registering, so the handler
        /// is registered anew from a clean state.
        /// </summary>
        public virtual void EnableInteraction(bool enable)
        {
            if (enable)
            {
                // Re-register key down event
                fmWPFApp.Interaction.WPF.AppNavigations.Instance.DeregisterKeyDown(new fmWPFApp.Interaction.WPF.KeyDownHandler(this.AppKeyDown));
                // Registered again after the deregistration above.
                fmWPFApp.Interaction.WPF.AppNavigations.Instance.RegisterKeyDown(new fmWPFApp.Interaction.WPF.KeyDownHandler(this.AppKeyDown));
            }
            else
            {
                // Deregister key down event
                fmWPFApp.Interaction.WPF.AppNavigations.Instance.DeregisterKeyDown(new fmWPFApp.Interaction.WPF.KeyDownHandler(this.AppKeyDown));
            }
        }

        #endregion

        /// <summary>
        /// Loads the grid and plain views, adds the part-information columns and applies the stored
        /// view mode. It runs in the constructor, before the control is loaded.
        /// </summary>
        private void PreInitViewMode()
        {
            // preinit list view mode buttons, so stored view mode can be properly set
            // set list grid view as detail view
            if (this.mListGridView != null)
            {
                // In the constructor the field is still null, so nothing is detached here.
                this.mListGridView.Columns.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.OnColumnsCollectionChanged);
            }

            // The three views are loaded before the mode is applied, so the branch for the
            // restored mode finds its view.
            this.mListGridView = this.FindResource("ListViewGridView_Details") as GridView;

            // set tilePlainView
            this.mTilePlainView = this.FindResource("ListViewPlainView_Tiles") as fmWPFBase.Controls.LayoutControls.PlainView;

            // set symbolPlainView
            this.mSymbolPlainView = this.FindResource("ListViewPlainView_Symbol") as fmWPFBase.Controls.LayoutControls.PlainView;

            // init columns
            this.HandleCustomListViewInits();

            // restore mode
            string modeKey = fmWPFBase.Settings.UserActionRecordings.GetAsString("partManagerListView_Mode", ViewModeToString(PartManagerViewModes.Symbol),
               false);

            // tiles mode not supported any more
            if (modeKey == ViewModeToString(PartManagerViewModes.Tiles))
            {
                // A stored "tiles" key is replaced by "symbol", so Tiles mode is never restored
                // from the stored setting.
                modeKey = ViewModeToString(PartManagerViewModes.Symbol);
            }

            // Goes through the mode-bar handler so the flag stops a write-back to the bar, which
            // does not exist yet. Without a stored value, "symbol" is used.
            this.OnViewModeChangedEvent(modeKey);
        }

        /// <summary>
        /// Adds one text column per part information that is visible or mandatory, placed in front
        /// of the grid's last two columns.
        /// </summary>
        private void HandleCustomListViewInits()
        {
            if (this.mListGridView != null)
            {
                // part information
                var partinfos = new Sylenix.Dental.PartInformationSet().GetAll();
                // Without part information, the grid keeps only its columns defined in XAML.
                if (partinfos != null && partinfos.Length > 0)
                {
                    // add part data information columns
                    foreach (var partinfo in partinfos)
                    {
                        if (partinfo != null)
                        {
                            // Uses the same rule as the sort items in InitUserActionRecordings, so
                            // every added column has a sort item with the same "col_" ID.
                            if (partinfo.Hidden == false || partinfo.Mandatory)
                            {
                                // column
                                var c = new GridViewColumn();
                                fmWPFBase.Controls.CustomControls.ListViewUtil.SetName(c, "col_" + partinfo.Name);
                                // Starts at 85 units wide and cannot be shrunk below 25.
                                c.Width = 85;
                                Itenso.Windows.Controls.ListViewLayout.RangeColumn.SetMinWidth(c, 25);

                                // header
                                var gvh = new GridViewColumnHeader();
                                // The header keeps the part information name in Tag and shows its
                                // label.
                                gvh.Tag = partinfo.Name;
                                gvh.Content = partinfo.Label;
                                gvh.Style = gvh.TryFindResource("ListViewColumnHeaderStyle") as Style;
                                c.Header = gvh;

                                // body
                                string partInfoName = partinfo.Name;
                                // The factory runs later for each cell and binds the TextBlock's
                                // text to the path named by the part information. It captures the
                                // local name copy rather than the loop variable.
                                DataTemplate ct = fmWPFBase.Utilities.TemplateGenerator.CreateDataTemplate(
                                    () =>
                                    {
                                        var cItem = new TextBlock();
                                        cItem.VerticalAlignment = VerticalAlignment.Center;
                                        fmWPFBase.Utilities.TextBlockUtils.SetAutoTooltip(cItem, true);
                                        cItem.SetBinding(TextBlock.TextProperty, partInfoName);

                                        return cItem;
                                    });
                                c.CellTemplate = ct;

                                // insert column before column detail
                                int insertingPos = ((this.mListGridView.Columns.Count - 2) >= 0) ? (this.mListGridView.Columns.Count - 2) : 0;
                                // Inserts before the last two columns. For example, with 6 columns
                                // the first new column goes to index 4, making 7, and the next
                                // goes to index 5, so the new columns keep their order.
                                this.mListGridView.Columns.Insert(insertingPos, c);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the sort items, captures the default list state, restores stored sorting for the
        /// current mode, may swap the layout columns and sets the preview, then filters once.
        /// </summary>
        public void InitUserActionRecordings()
        {
            // Fill sorting items
            var sortNameItems = new ObservableCollection<fmWPFBase.Controls.CustomControls.SortNameItem>();

            // Each item holds a column ID, the item property used for WPF sorting and a label. For
            // example, "col_name" sorts by "PartName".
            sortNameItems.Add(new fmWPFBase.Controls.CustomControls.SortNameItem("col_name", "PartName", new Sylenix.Utils.LocString("Form_Dialog_NewBlank_Name", "Name")));
            sortNameItems.Add(new fmWPFBase.Controls.CustomControls.SortNameItem("col_material", "Material", new Sylenix.Utils.LocString("General_Material", "Material")));
            sortNameItems.Add(new fmWPFBase.Controls.CustomControls.SortNameItem("col_height", "PartHeight", new Sylenix.Utils.LocString("Math_Height", "Height")));
            sortNameItems.Add(new fmWPFBase.Controls.CustomControls.SortNameItem("col_projectName", "ProjectName", new Sylenix.Utils.LocString("General_Project", "Project")));

            // dynamic part information items
            var partinfos = new Sylenix.Dental.PartInformationSet().GetAll();
            if (partinfos != null && partinfos.Length > 0)
            {
                foreach (var partinfo in partinfos)
                {
                    if (partinfo != null)
                    {
                        if (partinfo.Hidden == false || partinfo.Mandatory)
                        {
                            // Dynamic items follow the same visible-or-mandatory rule as the
                            // columns, and their property is the part information name.
                            sortNameItems.Add(new fmWPFBase.Controls.CustomControls.SortNameItem("col_" + partinfo.Name, partinfo.Name, new Sylenix.Utils.LocString(partinfo.Label)));
                        }
                    }
                }
            }

            // fixed items
            sortNameItems.Add(new fmWPFBase.Controls.CustomControls.SortNameItem("col_lastwritetime", "LastWriteTime", new Sylenix.Utils.LocString("Form_Dialog_LoadBlank_LastSaved", "Last saved")));
            // The two fixed items always end the list, after any dynamic ones.
            sortNameItems.Add(new fmWPFBase.Controls.CustomControls.SortNameItem("col_file", "PartFile", new Sylenix.Utils.LocString("Menu_File", "File")));

            // Replaces the view model's whole sort item collection.
            this.ViewModel.SortNameItemCollection = sortNameItems;

            // init sort option
            if (sortNameItems != null && sortNameItems.Count > 0)
            {
                // Name is preselected here; the stored or default sort below can replace it.
                this.ViewModel.SelectedSortNameItem = sortNameItems[0];
            }

            // set defaults state
            this.mPartsLVDefaultState = this.partsLV.GetStateAsString(this.mListGridView);

            // init user action recording
            string sortCol = "col_lastwritetime";
            // Newest first by last write time is the fallback when no sort was stored.
            System.ComponentModel.ListSortDirection sortDir = ListSortDirection.Descending;

            if (this.ViewModel.ViewMode == PartManagerViewModes.List ||
                this.ViewModel.ViewMode == PartManagerViewModes.ImageList)
            {
                // In grid modes the stored state is applied to the list view. UpdateSorting then
                // copies the resulting sort into the view model.
                fmWPFBase.Settings.UserActionRecordings.InitListViewState("partManagerListView",
                    this.partsLV, this.mListGridView, sortCol, sortDir);

                this.UpdateSorting();
            }
            else if (this.ViewModel.ViewMode == PartManagerViewModes.Tiles ||
                this.ViewModel.ViewMode == PartManagerViewModes.Symbol)
            {
                // Plain modes still restore the grid state, but the sort is read separately and
                // set on the view model, because no grid headers are showing.
                fmWPFBase.Settings.UserActionRecordings.InitListViewState("partManagerListView",
                    this.partsLV, this.mListGridView, sortCol, sortDir);

                fmWPFBase.Settings.UserActionRecordings.GetListViewSorting("partManagerListView", ref sortCol, ref sortDir);

                fmWPFBase.Controls.CustomControls.SortNameItem selItem = null;
                if (sortNameItems != null && sortNameItems.Count > 0)
                {
                    foreach (var item in sortNameItems)
                    {
                        if (item != null && item.ID == sortCol)
                        {
                            selItem = item;
                            break;
                        }
                    }
                }

                // selItem stays null when the stored column ID is not among the sort items.
                this.ViewModel.SetSorting(selItem, sortDir);
            }

            // swap button and window column widths
            if (this.baseGrid != null && Globals.GetInstance().OperationAlignment == HorizontalAlignment.Left)
            {
                // changed base grid header
                List<ColumnDefinition> baseGridDefs = new List<ColumnDefinition>();
                // Reverses the first two column definitions and moves operationGrid to column 0
                // and listGrid to column 1.
                baseGridDefs.Add(this.baseGrid.ColumnDefinitions[1]);
                baseGridDefs.Add(this.baseGrid.ColumnDefinitions[0]);
                this.baseGrid.ColumnDefinitions.Clear();
                foreach (var def in baseGridDefs)
                {
                    if (def != null)
                    {
                        this.baseGrid.ColumnDefinitions.Add(def);
                    }
                }

                // change child indexes of widgets
                Grid.SetColumn(this.operationGrid, 0);
                Grid.SetColumn(this.listGrid, 1);
            }

            // init preview
            bool showPreview = true;
            // The stored value must be a bool; without one the preview defaults to shown.
            if (Sylenix.Dental.AppGlobals.Instance() != null && Sylenix.Dental.AppGlobals.Instance().GetValue("defaultShowPreview") != null)
            {
                showPreview = (bool)Sylenix.Dental.AppGlobals.Instance().GetValue("defaultShowPreview");
            }

            // Raises ShowModelPreview, which loads the selected part into the preview when it is
            // switched on.
            this.ViewModel.ShowModelPreview = showPreview;

            // immediately update lists
            this.FilterPartItems(false);
        }

        /// <summary>
        /// Stores the list state, sort, view mode and preview choice, and releases the
        /// automatically named grid columns.
        /// </summary>
        public void ReleaseUserActionRecordings()
        {
            if (this.mUserActionRecordingsReleased)
            {
                return;
            }

            // store variables
            fmWPFBase.Settings.UserActionRecordings.ReleaseListViewState("partManagerListView",
                this.partsLV, this.mListGridView, this.ViewModel.SelectedSortNameItem, this.ViewModel.SortDirection);

            // Saved as a mode key, which PreInitViewMode reads back the next time.
            fmWPFBase.Settings.UserActionRecordings.SetFromString("partManagerListView_Mode",
                this.ViewModeToString(this.ViewModel.ViewMode));

            // store preview option
            var globals = Sylenix.Dental.AppGlobals.Instance();
            if (globals != null)
            {
                // Saved globally, and read back by InitUserActionRecordings as
                // "defaultShowPreview".
                globals.SetValue("defaultShowPreview", this.ViewModel.ShowModelPreview);
            }

            // release all columns with automatical name
            fmWPFBase.Utilities.GridViewColumnVisibilityManager.GridViewReleased(this.mListGridView);

            // Set only at the end, so if a step above throws, a later call tries again.
            this.mUserActionRecordingsReleased = true;
        }

        #region Inqueue

        /// <summary>
        /// The update button filters the list again, picking up changes to the queue.
        /// </summary>
        private void OnUpdateInqueueClick(object sender, RoutedEventArgs e)
        {
            // Filter part items
            this.FilterPartItems(true);
        }

        /// <summary>
        /// Asks for confirmation, removes the selected part's file from the queue, tells the view
        /// model about the manual change and filters the list again.
        /// </summary>
        private void OnRemoveFromInqueueClick(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel.SelectedItem != null)
            {
                // Confirm deletion
                var deleteText = new Sylenix.Utils.LocString("Form_Dialog_LoadPart_Delete",
                   string.Format("Delete part '{0}' from input queue?", this.ViewModel.SelectedItem.PartName));
                // Puts the part name into the "p1" parameter of the translated text. The formatted
                // string is only the untranslated fallback.
                deleteText.InsertParameter("p1", this.ViewModel.SelectedItem.PartName);

                // Only a Yes answer continues; No or closing the box returns without removing
                // anything.
                if (InfoBox.CustomMessageBox.ShowMessageBox(deleteText.GetString(),
                   fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Msg_Title_Warning", "Warning"),
                   InfoBox.InformationBoxButtons.YesNo, InfoBox.InformationBoxIcon.Warning) != InfoBox.InformationBoxResult.Yes)
                {
                   return;
                }

               // Nothing is removed without a view model and part manager.
               if ((this.ViewModel != null) && (this.ViewModel.PartManager != null))
                {
                    // remove from input queue
                    this.ViewModel.PartManager.DeleteFromNew(this.ViewModel.SelectedItem.PartFile);

                    // Informs the view model before filtering again.
                    this.ViewModel.OnInqueueManualManipulation();

                    // Filter part items
                    this.FilterPartItems(true);
                }
            }
        }

        #endregion

        /// <summary>
        /// Loads each file, copies it into the queue and autosaves it, then adds and selects the
        /// new items. It returns false for a null list, an empty list, a missing part manager or
        /// the first file that fails to load; otherwise it returns AddToNew's result for the last
        /// file.
        /// </summary>
        public bool AddPartsToInqueue(List<string> partFilePaths)
        {
            if (partFilePaths == null)
            {
                return false;
            }

            bool success = false;

            if (this.ViewModel != null && this.ViewModel.PartManager != null)
            {
                foreach (string partFilePath in partFilePaths)
                {
                    // The null-conditional gives null both for a failed load and for a result
                    // without a part.
                    var part = bridaLia.AppLogic.ObjectImages.LoadPart(partFilePath)?.Part;
                    if (part == null)
                    {
                        // Returns at once; files already added stay in the queue, and
                        // HandleAddedParts is not called.
                        return false;
                    }

                    // copy in to queue directory
                    success = this.ViewModel.PartManager.AddToNew(partFilePath, part);

                    // save back
                    var saver = new Sylenix.Dental.PartSaver(part);
                    // Each loaded part is autosaved right after it is added to the queue.
                    saver.DoAutosave();
                }

                // Runs once for the whole list after all files were added.
                this.HandleAddedParts(partFilePaths);
            }

            return success;
        }

        /// <summary>
        /// Adds the files as list items, selects the first one and scrolls it into view.
        /// </summary>
        private void HandleAddedParts(List<string> partFilePaths)
        {
            this.AddProjectItems(partFilePaths);
            // Selects by the first file path; an empty list passes null.
            this.ViewModel.TrySelectItem((partFilePaths != null) && (partFilePaths.Count > 0) ? partFilePaths[0] : null);

            if (this.partsLV != null)
            {
               DataBinding.PartItem item = this.ViewModel.SelectedItem;
               if (item != null)
               {
                  this.partsLV.ScrollIntoView(item);
               }
            }
        }

        /// <summary>
        /// Adds the files to the view model's collection with the current blank's height scale and
        /// updates the panel's count.
        /// </summary>
        private void AddProjectItems(List<string> partFilePaths)
        {
            if (this.ViewModel != null)
            {
                // Uses the same scale rule as FilterPartItems: ScalingZ of the current blank,
                // otherwise 1.0.
                double realtiveScaleOfBlank = 1.0;
                var blank = Globals.GetInstance().GetCommandContext().GetBlankFromContext();
                if (blank != null)
                {
                    realtiveScaleOfBlank = blank.ScalingZ;
                }

                // The added items get the same height scale a filtering pass would apply.
                this.ViewModel.AddProjectItems(partFilePaths, realtiveScaleOfBlank);
                this.ViewModel.OnInqueueManualManipulation();
            }

            if (this.filterPanel != null)
            {
                // Update number of items in project
                this.filterPanel.ViewModel.SetItemCount(this.ViewModel.Collection.Count);
            }
        }

        /// <summary>
        /// Detaches every handler the constructor and OnLoadedFirst attached and lets the view
        /// model close. It neither stores the user state nor destroys the preview.
        /// </summary>
        public void OnClosing()
        {
            this.Loaded -= this.OnLoadedFirst;
            this.Loaded -= this.OnLoaded;
            this.Unloaded -= this.OnUnloaded;
            fmWPFApp.Interaction.WPF.AppNavigations.Instance.DeregisterKeyDown(new fmWPFApp.Interaction.WPF.KeyDownHandler(this.AppKeyDown));

            bridaLia.Controls.DeletePartItem.PartItemDeletedEvent -=
                new bridaLia.Controls.DeletePartItem.PartItemDeletedHandler(this.OnPartItemDeleted);

            if (this.mListGridView != null)
            {
                // Method-group removal of the handler the column collection was given in
                // OnLoadedFirst, PreInitViewMode or OnDefaultViewClick.
                this.mListGridView.Columns.CollectionChanged -= this.OnColumnsCollectionChanged;
            }

            // unregister event for mode bar
            var modBar = fmWPFBase.Utilities.VisualUtil.FindChild<fmWPFApp.Controls.ModeChoiceBar>(this, "partsViewMode");
            if (modBar != null)
            {
                modBar.ModeChangedEvent -= this.OnViewModeChangedEvent;
            }

            if (this.ViewModel != null)
            {
                this.ViewModel.PropertyChanged -= this.OnViewModelPropertyChanged;
                // Unsubscribed first, so nothing raised while the view model closes reaches this
                // control.
                this.ViewModel.OnClosing();
            }

            if (this.filterPanel != null)
            {
                // Deregister filter events
                this.filterPanel.FilterValuesUpdatedEvent -= this.OnFilterValuesUpdated;
                this.filterPanel.FilterValuesClearedEvent -= this.OnFilterValuesCleared;
            }
        }

        /// <summary>
        /// Releases the view model and destroys the preview. The reference is set to null
        /// afterwards, so a second call skips the destroy step.
        /// </summary>
        public void OnRelease()
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.OnRelease();
            }

            if (this.partModelView != null)
            {
                this.partModelView.Destroy();
                // Drops the reference, so the null check above guards a second call.
                this.partModelView = null;
            }
        }
    }
}
