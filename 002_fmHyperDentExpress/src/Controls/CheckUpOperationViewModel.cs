/*
 * Mirrors the domain model's blanks and nested parts into a grouped tree collection for the
 * check-up view. It keeps the tree selection and the shared object selection in step in both
 * directions. It also builds a grouped list of pre-calculation messages and exposes availability
 * flags for the calculate, batch and slicing actions. The lifecycle runs in order: the constructor
 * subscribes to model events, OnLoadedFirst builds the tree, OnLoaded and OnUnloaded attach and
 * detach the selection, requery and settings handlers, and OnClosing also drops the model events.
 * Two guard flags stop the two selection directions from echoing into each other. Nullable caches
 * and the message list are recomputed lazily after the handlers reset them.
 */
using Sylenix.AppBase;
using Sylenix.Dental;
using Sylenix.Utils;
using fmHyperDentExpress.Commands;
using fmHyperDentExpress.Companion;
using bridaLia;
using bridaLia.AppLogic;
using bridaLia.Commands;
using bridaLia.DataBinding;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Components;
using fmWPFApp;
using fmWPFApp.LinkItem;
using fmWPFBase.Utilities;
using InfoBox;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Application = Sylenix.AppBase.Application;

using Color = System.Drawing.Color;
namespace fmHyperDentExpress.Controls
{
    // The compact program shows this too: the globals are those of the running program.
    using Globals = bridaLia.Globals;

    /// <summary>
    /// Viewmodel for <see cref="CheckUpOperationUC"/>
    /// </summary>
    public sealed class CheckUpOperationViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets current object selection
        /// </summary>
        public ObjectSelection Selection
        {
            // Reads the command context on every access instead of caching it. It returns whatever
            // selection the context holds at that moment, or null while no context exists.
            get
            {
                CommandContext ctx = Globals.GetInstance().GetCommandContext();
                if (ctx != null)
                    return ctx.Selection;
                return null;
            }
        }

        /// <summary>
        /// Gets current model
        /// </summary>
        public DomainModel Model
        {
            // Like Selection, this resolves the context on each read, so it can differ from
            // mInitialModel. It returns null when there is no context.
            get
            {
                CommandContext ctx = Globals.GetInstance().GetCommandContext();
                if (ctx != null)
                    return ctx.Model;
                return null;
            }
        }

        #region Initialize + UnInitialize

        /// <summary>
        /// The selection captured in the constructor. OnLoaded attaches the Changed handler to this
        /// instance and OnUnloaded detaches it from the same instance, so detaching always matches
        /// attaching even if Selection later returns another object.
        /// </summary>
        private Sylenix.Dental.ObjectSelection mInitialSelection;
        /// <summary>
        /// The model whose ObjectAdded, ObjectRemoved and FieldChanged events the constructor
        /// subscribes to. OnClosing unsubscribes from it, and IsSupportProjectSLM reads the project
        /// type from it rather than from the current Model.
        /// </summary>
        private Sylenix.Dental.DomainModel mInitialModel;

        /// <summary>
        /// Backing store for the tree items. When the collection is replaced, the setter destroys
        /// every old item that is not carried over into the new one.
        /// </summary>
        private ObservableCollection<PartBlankItem> mPartBlankCollection = null;
        private ObservableCollection<PartBlankItem> mPartBlankSelectedItems = null;
        /// <summary>
        /// True while SynchronizeObjectSelection writes the tree selection into the object
        /// selection. OnSelectionChanged returns early while it is set, so that write is not mapped
        /// back into PartBlankSelectedItems.
        /// </summary>
        private bool mPBSelectedItemsToObjectSelectionActive = false;

        private ObservableCollection<MessageItemGroupedByParts> mRunCalculateMessages = null;

        /// <summary>
        /// These two caches are filled on first read and never cleared in this class, so they keep
        /// their first computed value for the life of the view model.
        /// </summary>
        private bool? mIsCalculateTPMillingUsed = null;
        private bool? mIsBatchManagerTPMillingUsed = null;

        /// <summary>
        /// Null means not yet computed. OnCommandManagerRequerySuggested sets all three back to
        /// null, and the next getter call asks the command handler again.
        /// </summary>
        private bool? mIsCalcAvailable = null;
        private bool? mIsBatchAvailable = null;
        private bool? mIsSlicingAvailable = null;

        /// <summary>
        /// Null until first read. OnFieldChanged resets it when the useMessageHighlighting setting
        /// changes.
        /// </summary>
        private bool? mUseMessageHighlighting = null;

        /// <summary>
        /// The stored expander state. IsPartBrowserExpanded reports it only while
        /// IsPartBrowserShown is true.
        /// </summary>
        private bool mIsPartBrowserExpanded = false;
        /// <summary>
        /// Starts at -1 until the view writes a height through PartBrowserHeight.
        /// </summary>
        private double mPartBrowserHeight = -1;

        /// <summary>
        /// Captures the selection and model that exist at construction. If there is no command
        /// context at this point, neither is stored: no model events arrive, and OnLoaded attaches
        /// no selection handler.
        /// </summary>
        public CheckUpOperationViewModel()
        {
            ObjectSelection pSelection = Selection;
            if (pSelection != null)
            {
                mInitialSelection = pSelection;
            }

            DomainModel pModel = Model;
            if (pModel != null)
            {
                pModel.ObjectAdded += DomainModel_OnObjectAdded;
                pModel.ObjectRemoved += DomainModel_OnObjectRemoved;
                pModel.FieldChanged += DomainModel_FieldChanged;

                mInitialModel = pModel;
            }
        }

        /// <summary>
        /// Builds the tree items. OnSelectionChanged searches PartBlankCollection, so if this has
        /// not run when OnLoaded maps the selection, the mapping finds no collection and sets an
        /// empty selected list.
        /// </summary>
        public void OnLoadedFirst()
        {
            UpdatePartBlankCollection();
        }

        public void OnLoaded()
        {
            // The availability flags refresh whenever WPF re-evaluates commands, because the
            // handler clears their caches.
            CommandManager.RequerySuggested += OnCommandManagerRequerySuggested;

            if (mInitialSelection != null)
            {
                mInitialSelection.Changed += OnSelectionChanged;
            }
            // The Changed event reports only later changes, so the current selection is pushed
            // into the tree once here. A null Selection makes OnSelectionChanged return
            // immediately.
            OnSelectionChanged(Selection);

            // Runs after the selection rebuild so that the items just selected refresh their
            // dependent properties.
            UpdatePartBlankItemProperties();

            var appSettings = AppGlobals.Instance();
            if (appSettings != null)
                appSettings.FieldChanged += OnFieldChanged;

            // HasCalculation is not cached and raises no event of its own, so it is notified on
            // load to make the binding read it again.
            NotifyPropertyChanged("HasCalculation");
        }

        /// <summary>
        /// Mirrors OnLoaded. Model event subscriptions stay in place, so an unloaded view still has
        /// its tree rebuilt on model changes and is current when it is loaded again.
        /// </summary>
        public void OnUnloaded()
        {
            CommandManager.RequerySuggested -= OnCommandManagerRequerySuggested;

            if (mInitialSelection != null)
            {
                mInitialSelection.Changed -= OnSelectionChanged;
            }

            var appSettings = AppGlobals.Instance();
            if (appSettings != null)
                appSettings.FieldChanged -= OnFieldChanged;
        }

        /// <summary>
        /// Full teardown. Because mInitialSelection is cleared here, a later OnLoaded would not
        /// reattach the selection handler.
        /// </summary>
        public void OnClosing()
        {
            OnUnloaded();

            mInitialSelection = null;

            if (mInitialModel != null)
            {
                mInitialModel.ObjectAdded -= DomainModel_OnObjectAdded;
                mInitialModel.ObjectRemoved -= DomainModel_OnObjectRemoved;
                mInitialModel.FieldChanged -= DomainModel_FieldChanged;
            }
            mInitialModel = null;
        }

        /// <summary>
        /// The edit, new and existing-project flags are not cached, so they only need a
        /// notification. The three cached flags are cleared before notifying so that the rebinding
        /// reads fresh values. IsAllCalcOptionsAvailable reads those caches and is therefore
        /// notified last.
        /// </summary>
        private void OnCommandManagerRequerySuggested(object sender, EventArgs e)
        {
            NotifyPropertyChanged("IsEditPartAvailable");
            NotifyPropertyChanged("IsNewPartAvailable");
            NotifyPropertyChanged("IsExistingProjectAvailable");

            mIsCalcAvailable = null;
            NotifyPropertyChanged("IsCalcAvailable");

            mIsBatchAvailable = null;
            NotifyPropertyChanged("IsBatchAvailable");

            mIsSlicingAvailable = null;
            NotifyPropertyChanged("IsSlicingAvailable");
            NotifyPropertyChanged("IsSupportProjectSLM");

            NotifyPropertyChanged("IsAllCalcOptionsAvailable");
        }

        #endregion

        #region Part and blank tree view items

        public ObservableCollection<PartBlankItem> PartBlankCollection
        {
            get
            {
                return mPartBlankCollection;
            }
            set
            {
                // Takes a snapshot of the old items before the field is replaced. Example: the old
                // items are {A, B} and the new ones are {A, C}; B is destroyed and A is kept
                // because the new collection contains it.
                List<PartBlankItem> pOldItems = mPartBlankCollection != null ? mPartBlankCollection.ToList() : null;

                mPartBlankCollection = value;

                if (mPartBlankCollection != null)
                {
                    // The default view belongs to each collection instance, so grouping by
                    // GroupKey must be set up for every new collection. Clearing first prevents a
                    // second group description when the same instance is assigned again.
                    CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(mPartBlankCollection);
                    PropertyGroupDescription groupDescription = new PropertyGroupDescription("GroupKey");
                    view.GroupDescriptions.Clear();
                    view.GroupDescriptions.Add(groupDescription);
                }

                if (pOldItems != null)
                {
                    foreach (PartBlankItem oOldItem in pOldItems)
                    {
                        if (oOldItem != null)
                        {
                            if (mPartBlankCollection == null || !mPartBlankCollection.Contains(oOldItem))
                                oOldItem.Destroy();
                        }
                    }
                }

                // Raised only after grouping and item cleanup, so bound controls see the new
                // collection fully prepared.
                NotifyPropertyChanged("PartBlankCollection");
            }
        }

        /// <summary>
        /// Walks the blanks by index. Each listed part reuses its existing item when one holds the
        /// same NestedPart reference, or gets a new item otherwise. A blank with no listed parts
        /// gets a single blank-only item. Example: blank 0 has P (listed), Q (hidden) and R
        /// (listed), so P gets position 0 and R gets 1; blank 1 has no parts and gets one item with
        /// blank index 1.
        /// </summary>
        private void UpdatePartBlankCollectionInternal()
        {
            ObservableCollection<PartBlankItem> pNewCollection = new ObservableCollection<PartBlankItem>();

            if (Model != null)
            {
                // Model resolves the context again on each evaluation, and the count is reread on
                // every iteration.
                for (uint i = 0; i < Model.CountBlankmodels(); i++)
                {
                    BlankModel pBlankModel = Model.GetBlankmodelAt(i);
                    if (pBlankModel != null)
                    {
                        bool bNested = false;
                        NestedPart[] pNestedParts = pBlankModel.GetParts();
                        if (pNestedParts != null && pNestedParts.Length > 0)
                        {
                            uint IndexValue = 0;
                            foreach (NestedPart pNestedPart in pNestedParts)
                            {
                                // A part is listed only if it has a Part, is not deleted and is
                                // marked ShowInBrowser. Hidden or deleted parts do not advance
                                // IndexValue.
                                if (pNestedPart != null && pNestedPart.Part != null && !pNestedPart.IsDeleted() && pNestedPart.ShowInBrowser)
                                {
                                    bool bFound = false;
                                    // Looks up an existing item by reference equality on the
                                    // NestedPart. Reusing it keeps the item's state and spares it
                                    // from being destroyed by the setter.
                                    if (mPartBlankCollection != null && mPartBlankCollection.Count > 0)
                                    {
                                        foreach (PartBlankItem PartBlank1 in mPartBlankCollection)
                                        {
                                            if (PartBlank1 != null && PartBlank1.Part == pNestedPart)
                                            {
                                                List<NestedPart> lstLastNestedPartsToPrepare = PrepareObjectGlobals.Instance.LastPartsToPrepare;
                                                if (lstLastNestedPartsToPrepare != null)
                                                {
                                                    foreach (NestedPart lstNestedPartsToPrepare in lstLastNestedPartsToPrepare)
                                                    {
                                                        if (lstNestedPartsToPrepare != null && !lstNestedPartsToPrepare.IsDeleted() && lstNestedPartsToPrepare.Part != null && !lstNestedPartsToPrepare.Part.IsDeleted() && lstNestedPartsToPrepare.Part == pNestedPart.Part)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                }
                                                // A reused item gets its blank index and position
                                                // refreshed, because parts before it may have been
                                                // added or removed.
                                                PartBlank1.Reupdate(i, IndexValue);
                                                pNewCollection.Add(PartBlank1);
                                                IndexValue++;
                                                bNested = true;
                                                bFound = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (!bFound)
                                    {
                                        pNewCollection.Add(new PartBlankItem(pNestedPart, IndexValue, i));
                                        IndexValue++;
                                        bNested = true;
                                    }
                                }
                            }
                        }
                        // This is also true when a blank has parts but none of them is listed, so
                        // such a blank appears as its own item.
                        if (!bNested)
                        {
                            pNewCollection.Add(new PartBlankItem(pBlankModel, i));
                        }
                    }
                }
            }

            // Any exception from the setter is shown in an error box and not rethrown. The setter
            // assigns the field before grouping and cleanup, so the field may already hold the new
            // collection when the error appears.
            try
            {
                PartBlankCollection = pNewCollection;
            }
            catch (Exception ex)
            {
                LocString cTitle = new LocString("Msg_Title_Error", "Error");

                CustomMessageBox.ShowMessageBox(ex.Message, cTitle.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the rebuild synchronously on the application's UI thread, where
        /// the bound collection view lives, and blocks the caller until the rebuild is finished.
        /// </summary>
        private void UpdatePartBlankCollection()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                UpdatePartBlankCollectionInternal();
            });
        }

        /// <summary>
        /// Only the currently selected items are refreshed, not the whole tree.
        /// </summary>
        private void UpdatePartBlankItemProperties()
        {
            if (PartBlankSelectedItems != null)
            {
                foreach (var itm in PartBlankSelectedItems)
                {
                    if (itm != null)
                        itm.UpdateDependentProperties();
                }
            }
        }

        /// <summary>
        /// The setter always replaces the collection and notifies, with no equality check, so the
        /// view receives a change on every selection sync.
        /// </summary>
        public ObservableCollection<PartBlankItem> PartBlankSelectedItems
        {
            get
            {
                return mPartBlankSelectedItems;
            }
            set
            {
                mPartBlankSelectedItems = value;

                NotifyPropertyChanged("PartBlankSelectedItems");
            }
        }

        /// <summary>
        /// True only while OnSelectionChanged is writing PartBlankSelectedItems, and reset in a
        /// finally block. Bound code can use it to tell that the change came from the object
        /// selection.
        /// </summary>
        public bool PBObjectSelectionToSelectedItemsActive { get; private set; }

        /// <summary>
        /// Maps the object selection onto tree items. Only the sender's nullness is checked; the
        /// objects themselves are read from Selection. Nested parts are matched by ID and then by
        /// FixtureSlotIdx. Blanks are matched by reference against blank-only items. Each object
        /// selects at most one item.
        /// </summary>
        private void OnSelectionChanged(object pSender)
        {
            if (mPBSelectedItemsToObjectSelectionActive)
                return;

            if (pSender == null)
                return;

            List<object> pSelected = new List<object>();
            var pSelectionPntr = Selection;
            if (pSelectionPntr != null)
            {
                object[] pSelectedObjects = pSelectionPntr.GetObjects();
                if (pSelectedObjects != null)
                {
                    pSelected.AddRange(pSelectedObjects);
                }
            }

            try
            {
                PBObjectSelectionToSelectedItemsActive = true;

                ObservableCollection<PartBlankItem> pNewCollection = new ObservableCollection<PartBlankItem>();
                if (PartBlankCollection != null && pSelected != null)
                {
                    foreach (object pObject in pSelected)
                    {
                        if (pObject != null)
                        {
                            var pNestedPart = pObject as NestedPart;
                            if (pNestedPart != null)
                            {
                                foreach (PartBlankItem pBlankItem in PartBlankCollection)
                                {
                                    if (pBlankItem != null && pBlankItem.Part != null && pBlankItem.Part.ID == pNestedPart.ID)
                                    {
                                        // Matching IDs can occur in several fixture slots, so the
                                        // slot must also match unless either side has no model.
                                        // Example: the selected part has ID 7 in slot 2, so an
                                        // item with ID 7 in slot 1 is skipped and the one in slot
                                        // 2 is chosen.
                                        if (pBlankItem.Part.Model == null || pNestedPart.Model == null || pBlankItem.Part.Model.FixtureSlotIdx == pNestedPart.Model.FixtureSlotIdx)
                                        {
                                            pNewCollection.Add(pBlankItem);
                                            break;
                                        }
                                    }
                                }
                            }

                            var pBlank = pObject as BlankModel;
                            if (pBlank != null)
                            {
                                foreach (PartBlankItem pBlankItem in PartBlankCollection)
                                {
                                    if (pBlankItem != null)
                                    {
                                        // Only blank-only items match. Selecting a blank whose
                                        // parts are listed as items therefore selects nothing for
                                        // that blank.
                                        if (pBlankItem.IsEmpty && pBlankItem.Model == pBlank)
                                        {
                                            if (pBlankItem.Model == null || pBlank == null || pBlankItem.Model.FixtureSlotIdx == pBlank.FixtureSlotIdx)
                                            {
                                                pNewCollection.Add(pBlankItem);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                PartBlankSelectedItems = pNewCollection;
            }
            finally
            {
                PBObjectSelectionToSelectedItemsActive = false;
            }
        }

        /// <summary>
        /// Writes the tree selection into the object selection. A null list leaves the selection
        /// untouched. Otherwise the selection is cleared and rebuilt: a blank-only item adds its
        /// blank model, and a part item adds its part only when the current model still holds a
        /// part with that ID.
        /// </summary>
        public void SynchronizeObjectSelection(IList selectedItems)
        {
            try
            {
                mPBSelectedItemsToObjectSelectionActive = true;

                if (selectedItems != null)
                {
                    var pSelectionPntr = Selection;
                    var pModelPntr = Model;

                    if (pSelectionPntr != null)
                    {
                        // Clear runs before change events are suppressed. Any Changed event it
                        // raises is ignored by OnSelectionChanged, because the guard flag is
                        // already set.
                        pSelectionPntr.Clear();

                        bool bEnableSelectionChangedEvent = pSelectionPntr.EnableSelectionChangedEvent;
                        pSelectionPntr.EnableSelectionChangedEvent = false;

                        foreach (object selItem in selectedItems)
                        {
                            if (selItem != null)
                            {
                                PartBlankItem pBI = selItem as PartBlankItem;
                                // Entries that are not PartBlankItem, such as group headers, are
                                // skipped.
                                if (pBI == null)
                                    continue;
                                if (pBI.IsEmpty)
                                {
                                    if (pBI.Model != null)
                                    {
                                        pSelectionPntr.Add(pBI.Model);
                                    }
                                }
                                else
                                {
                                    bool bFoundPart = false;
                                    if (pModelPntr != null)
                                    {
                                        // Checks by ID against the model's current parts. A tree
                                        // item whose part has left the model is therefore not put
                                        // back into the selection.
                                        NestedPart[] pParts = pModelPntr.GetParts();
                                        if (pParts != null && pParts.Length > 0)
                                        {
                                            foreach (NestedPart part in pParts)
                                            {
                                                if (part != null && part.ID == pBI.Part.ID)
                                                {
                                                    bFoundPart = true;

                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    if (bFoundPart)
                                    {
                                        pSelectionPntr.Add(pBI.Part);
                                    }
                                }
                            }
                        }

                        pSelectionPntr.EnableSelectionChangedEvent = true;
                        // Ends with the flag at the value read before the loop. A caller that had
                        // already disabled change events keeps them disabled.
                        pSelectionPntr.EnableSelectionChangedEvent = bEnableSelectionChangedEvent;
                    }
                }
            }
            finally
            {
                // The flag is cleared even if adding to the selection throws, so
                // OnSelectionChanged does not stay blocked.
                mPBSelectedItemsToObjectSelectionActive = false;
            }
        }

        #region Domainmodel events

        /// <summary>
        /// Adding any of these four object types triggers a full rebuild. Other object types leave
        /// the tree as it is.
        /// </summary>
        private void DomainModel_OnObjectAdded(object sender, object obj)
        {
            if (obj is NestedPart)
            {
                UpdatePartBlankCollection();
            }
            else if (obj is BlankModel)
            {
                UpdatePartBlankCollection();
            }
            else if (obj is Blank)
            {
                UpdatePartBlankCollection();
            }
            else if (obj is Fixture)
            {
                UpdatePartBlankCollection();
            }
        }

        /// <summary>
        /// Removal triggers the same full rebuild for the same four types. The setter then destroys
        /// the items whose objects are gone.
        /// </summary>
        private void DomainModel_OnObjectRemoved(object sender, object obj)
        {
            if (obj is NestedPart)
            {
                UpdatePartBlankCollection();
            }
            else if (obj is BlankModel)
            {
                UpdatePartBlankCollection();
            }
            else if (obj is Blank)
            {
                UpdatePartBlankCollection();
            }
            else if (obj is Fixture)
            {
                UpdatePartBlankCollection();
            }
        }

        /// <summary>
        /// Only the "fixtureslot" field triggers a rebuild. Other field changes leave the tree
        /// unchanged.
        /// </summary>
        private void DomainModel_FieldChanged(object sender, string fieldName)
        {
            if (fieldName == "fixtureslot")
            {
                UpdatePartBlankCollection();
            }
        }

        #endregion

        #endregion

        #region Header of expander

        /// <summary>
        /// Built on first read and cached until OnMessagesUpdate clears it. Without a command
        /// context the getter returns null and caches nothing. Messages are added in this order:
        /// environment checks, lock notices for parts sent to the batch, the
        /// missing-uncalculated-part warning, then part messages sorted as errors, warnings and
        /// info.
        /// </summary>
        public ObservableCollection<MessageItemGroupedByParts> RunCalculateMessages
        {
            get
            {
                if (mRunCalculateMessages != null)
                {
                    return mRunCalculateMessages;
                }
                else
                {
                    Globals app = Globals.GetInstance();
                    CommandContext ctx = app?.GetCommandContext();
                    if (ctx == null)
                        return null;

                    ObservableCollection<MessageItemGroupedByParts> coll = new ObservableCollection<MessageItemGroupedByParts>();

                    // => Singlepartcalc
                    bool? forceSinglePartCalculation = Application.Instance?.AppSettings?.GetValue("forceSinglePartCalculation") as bool?;
                    // The cast with "as bool?" yields null for a missing or non-bool setting, so
                    // no message is produced. The error appears only when more than one part would
                    // be calculated: two parts add it, one part does not.
                    if (forceSinglePartCalculation == true)
                    {
                        List<NestedPart> pForcedCalcParts = RunCalculateToolpaths.GetCalcParts(ctx, out List<NestedPart> pForcedCalcBlanks);
                        if (pForcedCalcParts != null && pForcedCalcParts.Count > 1)
                        {
                            coll.Add(new MessageItemGroupedByParts(MessageSeverity.MSeverityError, MultiLanguageUtil.TranslateStringID("Msg_ForcedSinglePartCalc", "Single part calculation is forced."), MultiLanguageUtil.TranslateStringID("Menu_Settings_General", "General"), Color.Black, LinkItemManager.Instance?.GetLinkItems(Sylenix.Dental.MessageTypes.Environment_SinglePartCalculationForced, null)));
                        }
                    }

                    // => Objektberechnung ausstehend
                    if (!app.allowMultipleCalculations)
                    {
                        // Checked only when multiple calculations are not allowed. Otherwise a
                        // running calculation produces no message.
                        if (RunCalculateToolpaths.IsCalculating())
                        {
                            coll.Add(new MessageItemGroupedByParts(MessageSeverity.MSeverityError, MultiLanguageUtil.TranslateStringID("Msg_AlreadyRunningCalc", "A calculation is already running."), MultiLanguageUtil.TranslateStringID("Menu_Settings_General", "General"), Color.Black, LinkItemManager.Instance?.GetLinkItems(Sylenix.Dental.MessageTypes.Environment_CalculationAlreadyRunning, null)));
                        }
                    }

                    // PROJECT_SMALGAN projects check the laser sintering machine as well as the
                    // milling machine, fixture and blank, with their own message types, and warn
                    // when the batch manager is used. A null model compares unequal, so it takes
                    // the else branch.
                    if (ctx.Model?.GetProjectType() == ProjectType.PROJECT_SMALGAN)
                    {
                        // => LS-Maschine
                        if (!ctx.LSMachine_IsSelected())
                        {
                            coll.Add(new MessageItemGroupedByParts(MessageSeverity.MSeverityError, MultiLanguageUtil.TranslateStringID("Msg_NotAvailableLSMachine", "Laser sintering machine is not available."),
                                MultiLanguageUtil.TranslateStringID("General_Environment", "Environment"), Color.Black, LinkItemManager.Instance?.GetLinkItems(Sylenix.Dental.MessageTypes.Environment_LS_LSMachineNotSet, null)));
                        }

                        // => Fräsmaschine
                        if (!ctx.Machine_IsSelected())
                        {
                            coll.Add(new MessageItemGroupedByParts(MessageSeverity.MSeverityError, MultiLanguageUtil.TranslateStringID("Msg_NotAvailableMillMachine", "Milling machine is not available."),
                                MultiLanguageUtil.TranslateStringID("General_Environment", "Environment"), Color.Black, LinkItemManager.Instance?.GetLinkItems(Sylenix.Dental.MessageTypes.Environment_LS_MachineNotSet, null)));
                        }

                        // => Generator
                        if (!ctx.Fixture_IsSelected())
                        {
                            coll.Add(new MessageItemGroupedByParts(MessageSeverity.MSeverityError, MultiLanguageUtil.TranslateStringID("Msg_NotAvailableFixture", "Fixture is not available."),
                                MultiLanguageUtil.TranslateStringID("General_Environment", "Environment"), Color.Black, LinkItemManager.Instance?.GetLinkItems(Sylenix.Dental.MessageTypes.Environment_LS_FixtureNotSet, null)));
                        }

                        // => Bauraum
                        if (!ctx.Blank_IsSelected())
                        {
                            coll.Add(new MessageItemGroupedByParts(MessageSeverity.MSeverityError, MultiLanguageUtil.TranslateStringID("Msg_NotAvailableInstallSpace", "Installation space is not available."),
                                MultiLanguageUtil.TranslateStringID("General_Environment", "Environment"), Color.Black, LinkItemManager.Instance?.GetLinkItems(Sylenix.Dental.MessageTypes.Environment_LS_BlankNotSet, null)));
                        }

                        if (IsBatchManagerTPMillingUsed)
                        {
                            // => no support Batch for hybrid projects
                            coll.Add(new MessageItemGroupedByParts(MessageSeverity.MSeverityWarning, MultiLanguageUtil.TranslateStringID("Msg_NotAvailableBatchInHybrid", "No support for hybrid projects in Production Center."),
                                MultiLanguageUtil.TranslateStringID("General_Environment", "Environment"), Color.Black, null));
                        }
                    }
                    else
                    {
                        // => Fräsmaschine
                        if (!ctx.Machine_IsSelected())
                        {
                            coll.Add(new MessageItemGroupedByParts(MessageSeverity.MSeverityError, MultiLanguageUtil.TranslateStringID("Msg_NotAvailableMachine", "Machine is not available."),
                                MultiLanguageUtil.TranslateStringID("General_Environment", "Environment"), Color.Black, LinkItemManager.Instance?.GetLinkItems(Sylenix.Dental.MessageTypes.Environment_MachineNotSet, null)));
                        }

                        // => Generator
                        if (!ctx.Fixture_IsSelected())
                        {
                            coll.Add(new MessageItemGroupedByParts(MessageSeverity.MSeverityError, MultiLanguageUtil.TranslateStringID("Msg_NotAvailableFixture", "Fixture is not available."),
                                MultiLanguageUtil.TranslateStringID("General_Environment", "Environment"), Color.Black, LinkItemManager.Instance?.GetLinkItems(Sylenix.Dental.MessageTypes.Environment_FixtureNotSet, null)));
                        }

                        // => Rohling
                        if (!ctx.Blank_IsSelected())
                        {
                            coll.Add(new MessageItemGroupedByParts(MessageSeverity.MSeverityError, MultiLanguageUtil.TranslateStringID("Msg_NotAvailableBlank", "Blank is not available."),
                                MultiLanguageUtil.TranslateStringID("General_Environment", "Environment"), Color.Black, LinkItemManager.Instance?.GetLinkItems(Sylenix.Dental.MessageTypes.Environment_BlankNotSet, null)));
                        }
                    }

                    List<NestedPart> pPartsList = null;

                    // In All mode, the calculated parts and the blanks from the out list are
                    // joined, with capacity sized up front. Example: 3 parts and 1 blank give a
                    // capacity of 4. Any other mode uses the selected NestedParts from the
                    // context.
                    RunCalculateToolpaths.PartsToCalcMode eMode = RunCalculateToolpaths.PartsToCalc(ctx);
                    if (eMode == RunCalculateToolpaths.PartsToCalcMode.All)
                    {
                        List<NestedPart> pCalcParts = RunCalculateToolpaths.GetCalcParts(ctx, out List<NestedPart> pCalcBlanks);

                        int partCount = 0;
                        if (pCalcParts != null)
                            partCount += pCalcParts.Count;
                        if (pCalcBlanks != null)
                            partCount += pCalcBlanks.Count;

                        pPartsList = new List<NestedPart>(partCount);
                        if (pCalcParts != null)
                            pPartsList.AddRange(pCalcParts);
                        if (pCalcBlanks != null)
                            pPartsList.AddRange(pCalcBlanks);
                    }
                    else
                    {
                        pPartsList = ctx.AtLeastOneObjectSelected<NestedPart>();
                    }

                    if (pPartsList != null)
                    {
                        // => At least one part
                        if (eMode == RunCalculateToolpaths.PartsToCalcMode.Selected && pPartsList.Count == 0)
                        {
                            coll.Add(new MessageItemGroupedByParts(MessageSeverity.MSeverityWarning, MultiLanguageUtil.TranslateStringID("ModelView_Info_NoPart", "No part selected"),
                                MultiLanguageUtil.TranslateStringID("General_Environment", "Environment"), Color.Black, LinkItemManager.Instance?.GetLinkItems(Sylenix.Dental.MessageTypes.Environment_NoPartSelected, null)));
                        }

                        // => At least one part without toolpaths
                        int iSelectedUncalculatedParts = 0;
                        List<MessageItem> pObjectMessages = new List<MessageItem>();
                        foreach (NestedPart pNestedPart in pPartsList)
                        {
                            // Deleted parts and parts that already have toolpaths are skipped
                            // entirely. Of the rest, system-locked parts are skipped silently.
                            // Calculation-locked parts get a warning straight into the output, so
                            // it comes before all part messages.
                            if (pNestedPart != null && !pNestedPart.IsDeleted() && !pNestedPart.GetToolPathsExist())
                            {
                                if (pNestedPart.GetSystemLocked())
                                {
                                    continue;
                                }

                                if (pNestedPart.GetForCalculationLocked())
                                {
                                    coll.Add(new MessageItemGroupedByParts(MessageSeverity.MSeverityWarning, MultiLanguageUtil.TranslateStringID("ModelView_Info_PartCalcInBatch", "Part is already send to Production Center for calculation."),                                    pNestedPart.Part.Name, Color.Black, null));
                                }
                                else
                                {
                                    // Only parts that reach this branch count as uncalculated. A
                                    // user-locked part still counts here even though it also gets
                                    // a lock warning.
                                    iSelectedUncalculatedParts++;

                                    var pNestedMessages = pNestedPart.Messages;
                                    if (pNestedMessages != null)
                                    {
                                        foreach (ObjectMessageItem pMessage in pNestedMessages) // Message von der Komponente oder NestedPart
                                        {
                                            if (pMessage != null)
                                            {
                                                pObjectMessages.Add(new MessageItemGroupedByParts(pMessage.Severity, pMessage.Message.GetString(), pNestedPart.Part.Name, Color.Black, LinkItemManager.Instance?.GetLinkItems(pMessage.ID, pMessage.Message), ctx, pNestedPart));
                                            }
                                        }
                                    }
        
                                    // => Part gesperrt ?
                                    if (pNestedPart.GetUserLocked())
                                    {
                                        pObjectMessages.Add(new MessageItemGroupedByParts(MessageSeverity.MSeverityWarning, MultiLanguageUtil.TranslateStringID("Command_General_Locked", "Part is locked - please unlock."),
                                            pNestedPart.Part.Name, Color.Black, LinkItemManager.Instance?.GetLinkItems(Sylenix.Dental.MessageTypes.Environment_PartLocked, null), ctx, pNestedPart));
                                    }
                                }
                            }
                        }
                        // Example: both listed parts already have toolpaths, so the count stays 0
                        // and the warning is added. Parts that are system-locked or
                        // calculation-locked also leave the count unchanged.
                        if (pPartsList.Count > 0 && iSelectedUncalculatedParts == 0)
                        {
                            coll.Add(new MessageItemGroupedByParts(MessageSeverity.MSeverityWarning, MultiLanguageUtil.TranslateStringID("ModelView_Info_NoPartUncalculated", "At least one uncalculated part should be selected"),
                                MultiLanguageUtil.TranslateStringID("General_Environment", "Environment"), Color.Black, LinkItemManager.Instance?.GetLinkItems(Sylenix.Dental.MessageTypes.Environment_NoUncalculatedPartSelected, null)));
                        }

                        // => Fehler und Warnungen der Bauteile
                        foreach (MessageItemGroupedByParts pMessage2 in pObjectMessages)
                        {
                            if (pMessage2 != null)
                            {
                                if (pMessage2.ItemSeverity == MessageSeverity.MSeverityError)
                                    coll.Add(pMessage2);
                            }
                        }

                        foreach (MessageItemGroupedByParts pMessage2 in pObjectMessages)
                        {
                            if (pMessage2 != null)
                            {
                                if (pMessage2.ItemSeverity == MessageSeverity.MSeverityWarning)
                                    coll.Add(pMessage2);
                            }
                        }

                        foreach (MessageItemGroupedByParts pMessage2 in pObjectMessages)
                        {
                            if (pMessage2 != null)
                            {
                                if (pMessage2.ItemSeverity == MessageSeverity.MSeverityInfo)
                                    coll.Add(pMessage2);
                            }
                        }
                    }

                    // Grouping by MessageGroup is set on the new collection's view before it is
                    // cached, so the first binding already shows groups.
                    var pCollectionView = (CollectionView)CollectionViewSource.GetDefaultView(coll);
                    pCollectionView.GroupDescriptions.Clear();
                    pCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("MessageGroup"));

                    mRunCalculateMessages = coll;
                    return mRunCalculateMessages;
                }
            }
        }

        /// <summary>
        /// Drops the cache and notifies. The binding's next read of RunCalculateMessages rebuilds
        /// the list from the current context.
        /// </summary>
        public void OnMessagesUpdate()
        {
            mRunCalculateMessages = null;
            NotifyPropertyChanged("RunCalculateMessages");
        }

        /// <summary>
        /// Reading RunCalculateMessages may build the list first. Messages are bucketed by ItemID,
        /// and each bucket is written as the ID line followed by one bullet line per message text.
        /// Example: two messages with ID "X" produce "X", "● text1", "● text2". Buckets with an
        /// empty ID are left out, and with no messages an empty string is still placed on the
        /// clipboard.
        /// </summary>
        public void OnCopyToClipboard()
        {
            StringBuilder sbSB = new StringBuilder();

            if (RunCalculateMessages != null)
            {
                Dictionary<string, List<MessageItemGroupedByParts>> messageGroups = new Dictionary<string, List<MessageItemGroupedByParts>>();

                foreach (MessageItemGroupedByParts pMessage in RunCalculateMessages)
                {
                    if (pMessage != null)
                    {
                        List<MessageItemGroupedByParts> m3;
                        if (messageGroups.TryGetValue(pMessage.ItemID, out m3))
                        {
                            m3.Add(pMessage);
                        }
                        else
                        {
                            m3 = new List<MessageItemGroupedByParts>();
                            m3.Add(pMessage);
                            messageGroups.Add(pMessage.ItemID, m3);
                        }
                    }
                }

                foreach (string groupKey2 in messageGroups.Keys)
                {
                    List<MessageItemGroupedByParts> pMessages;
                    if (!string.IsNullOrEmpty(groupKey2) && messageGroups.TryGetValue(groupKey2, out pMessages))
                    {
                        sbSB.AppendLine(groupKey2);

                        if (pMessages != null)
                        {
                            foreach (MessageItemGroupedByParts pMessage2 in pMessages)
                            {
                                if (pMessage2 != null)
                                {
                                    sbSB.Append("● ");
                                    sbSB.AppendLine(pMessage2.ItemText);
                                }
                            }
                        }
                    }
                }
            }

            ClipboardUtil.SetTextToClipboard(sbSB.ToString());
        }

        /// <summary>
        /// Asks every non-null tree item to re-evaluate its enabled state, without rebuilding the
        /// collection.
        /// </summary>
        public void CheckItemsEnabled()
        {
            if (PartBlankCollection != null)
            {
                foreach (PartBlankItem item2 in PartBlankCollection)
                {
                    if (item2 != null)
                    {
                        item2.CheckEnabled();
                    }
                }
            }
        }

        #endregion

        #region Configuration part of expander

        /// <summary>
        /// Not cached. It is read each time the binding queries it, which
        /// OnCommandManagerRequerySuggested triggers.
        /// </summary>
        public bool IsEditPartAvailable
        {
            get
            {
                return WizardStep_PreparePartNested.Instance.CanBeExecuted;
            }
        }

        public bool IsNewPartAvailable
        {
            get
            {
                bool enabled = false;
                CommandHandler pHandler = CommandHandler.GetInstance();
                if (pHandler != null)
                {
                    CommandContext ctx = Globals.GetInstance().GetCommandContext();

                    // All three checks must pass: the wizard step, the command's own check and the
                    // handler's context check. Without a command handler the result is false.
                    enabled = WizardStep_LoadParts.Instance.CanBeExecuted && StepCmd_PartLoad.CanBeExecuted(ctx) && pHandler.CommandCanBeExecutedInContext(typeof(StepCmd_PartLoad), ctx);
                }
                return enabled;
            }
        }

        public bool IsExistingProjectAvailable
        {
            get
            {
                bool enabled = false;
                CommandHandler pHandler = CommandHandler.GetInstance();
                if (pHandler != null)
                {
                    CommandContext ctx = Globals.GetInstance().GetCommandContext();

                    enabled = WizardStep_OpenBlank.Instance.CanBeExecuted && StepCmd_BlankLoad.CanBeExecuted(ctx) && pHandler.CommandCanBeExecutedInContext(typeof(StepCmd_BlankLoad), ctx);
                }
                return enabled;
            }
        }

        public bool IsSupportProjectSLM
        {
            get
            {
                // Uses the model captured at construction. A null model or any other project type
                // returns false, and only PROJECT_SMALGAN and PROJECT_SMALS return true.
                var projectType = mInitialModel?.GetProjectType();
                if (projectType != ProjectType.PROJECT_SMALGAN && projectType != ProjectType.PROJECT_SMALS)
                    return false;
                return true;
            }
        }

        public bool IsCalculateTPMillingUsed
        {
            get
            {
                if (!mIsCalculateTPMillingUsed.HasValue)
                {
                    // => Sonderfall hyperDent_cl: Menüs "Berechnung" oder "Stapelbearbeitung"
                    if (hyperDENT.cl("productionCenter"))
                    {
                        // When the productionCenter check passes, a calculateBatchMode of 0 or a
                        // missing setting means direct calculation is used, and any other value,
                        // such as 1, means it is not. When the check fails, direct calculation is
                        // always used.
                        object calculateBatchMode = Application.Instance?.AppSettings?.GetValue("calculateBatchMode");
                        int iSelectedBtn = calculateBatchMode != null ? (int)calculateBatchMode : 0;
                        mIsCalculateTPMillingUsed = iSelectedBtn == 0;
                    }
                    else
                    {
                        mIsCalculateTPMillingUsed = true;
                    }
                }
                return mIsCalculateTPMillingUsed.Value;
            }
        }

        public bool IsBatchManagerTPMillingUsed
        {
            get
            {
                if (!mIsBatchManagerTPMillingUsed.HasValue)
                {
                    // Computed once and kept. It also decides the hybrid-project warning in
                    // RunCalculateMessages.
                    mIsBatchManagerTPMillingUsed = hyperDENT.cl("productionCenter");
                }
                return mIsBatchManagerTPMillingUsed.Value;
            }
        }

        public bool IsCalcAvailable
        {
            get
            {
                if (!mIsCalcAvailable.HasValue)
                {
                    bool enabled = false;
                    CommandHandler pHandler = CommandHandler.GetInstance();
                    if (pHandler != null)
                    {
                        CommandContext ctx = Globals.GetInstance()?.GetCommandContext();
                        // The command's own check and the handler's context check must both pass.
                        // A null context is passed through as is.
                        enabled = RunCalculateToolpaths.CanBeExecuted(ctx) && pHandler.CommandCanBeExecutedInContext(typeof(RunCalculateToolpaths), ctx);
                    }

                    mIsCalcAvailable = enabled;
                }
                return mIsCalcAvailable.Value;
            }
        }

        public bool IsBatchAvailable
        {
            get
            {
                if (!mIsBatchAvailable.HasValue)
                {
                    bool enabled = false;
                    CommandHandler pHandler = CommandHandler.GetInstance();
                    if (pHandler != null)
                    {
                        CommandContext ctx = Globals.GetInstance()?.GetCommandContext();
                        // Same pattern as IsCalcAvailable, for sending to the batch manager. The
                        // value stays cached until the next requery.
                        enabled = RunCalculateToolpathsInBatchManager.CanBeExecuted(ctx) && pHandler.CommandCanBeExecutedInContext(typeof(RunCalculateToolpathsInBatchManager), ctx);
                    }

                    mIsBatchAvailable = enabled;
                }
                return mIsBatchAvailable.Value;
            }
        }

        public bool IsSlicingAvailable
        {
            get
            {
                if (!mIsSlicingAvailable.HasValue)
                {
                    bool enabled = false;
                    CommandHandler pHandler = CommandHandler.GetInstance();
                    if (pHandler != null)
                    {
                        CommandContext ctx = Globals.GetInstance()?.GetCommandContext();
                        // Same pattern for slicing. The value stays cached until the next requery.
                        enabled = RunCalculateSlicing.CanBeExecuted(ctx) && pHandler.CommandCanBeExecutedInContext(typeof(RunCalculateSlicing), ctx);
                    }

                    mIsSlicingAvailable = enabled;
                }
                return mIsSlicingAvailable.Value;
            }
        }

        public bool IsAllCalcOptionsAvailable
        {
            get
            {
                // Each mode in use must have its action available. Example: in an SLM project with
                // slicing unavailable the result is false whatever the other flags are. In a
                // non-SLM project using direct calculation that is available, without the batch
                // manager, the result is true.
                if (IsSupportProjectSLM && !IsSlicingAvailable)
                    return false;

                if (IsCalculateTPMillingUsed && !IsCalcAvailable)
                    return false;

                if (IsBatchManagerTPMillingUsed && !IsBatchAvailable)
                    return false;

                return true;
            }
        }

        public bool UseMessageHighlighting
        {
            get
            {
                if (!mUseMessageHighlighting.HasValue)
                {
                    object value = Application.Instance?.AppSettings?.GetValue("useMessageHighlighting");
                    // Defaults to true when the setting is missing.
                    mUseMessageHighlighting = value != null ? (bool)value : true;
                }
                return mUseMessageHighlighting.Value;
            }
        }

        public bool IsInqueueUsed
        {
            get
            {
                return false;
            }
        }

        public bool IsPartBrowserShown
        {
            get
            {
                return false;
            }
        }

        public bool IsPartBrowserExpanded
        {
            get
            {
                // IsPartBrowserShown returns false, so this reads false whatever was stored. The
                // setter still stores the value and notifies.
                return IsPartBrowserShown && mIsPartBrowserExpanded;
            }
            set
            {
                mIsPartBrowserExpanded = value;
                NotifyPropertyChanged("IsPartBrowserExpanded");
            }
        }

        public double PartBrowserHeight
        {
            get
            {
                return mPartBrowserHeight;
            }
            set
            {
                // Exact comparison of doubles. Writing the same height again raises no
                // notification.
                if (mPartBrowserHeight != value)
                {
                    mPartBrowserHeight = value;
                    NotifyPropertyChanged("PartBrowserHeight");
                }
            }
        }

        public double BrowserContentSplitterSize
        {
            get
            {
                // Returns 20 when the touch manipulation setting is true, and 5 when it is false,
                // missing or the settings instance is null.
                if (AppGlobals.Instance() != null)
                {
                    object bEnableTouchManipulation = AppGlobals.Instance().GetValue("enableTouchManipulation");
                    if ((bEnableTouchManipulation != null ? (bool)bEnableTouchManipulation : false))
                        return 20.0;
                }
                return 5.0;
            }
        }

        /// <summary>
        /// Switches straight to the part loading step. This method makes no availability check; the
        /// view's binding to IsNewPartAvailable is what gates it.
        /// </summary>
        public void OnLoadPart()
        {
            WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadParts.ID);
        }

        public void OnSlicing()
        {
            WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp_CalculateSlicing.ID);
        }

        /// <summary>
        /// Switches to the toolpath calculation step of the check-up. Like the other navigation
        /// methods, it performs no check of its own.
        /// </summary>
        public void OnCalculate()
        {
            WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp_CalculateToolpaths.ID);
        }

        public void OnBatch()
        {
            WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp_SendToBatch.ID);
        }

        public void OnEnvMachineFixture()
        {
            WizardStepManager.Instance.SetToWizardStep(WizardStep_EnvMachineFixture.ID);
        }

        public bool HasCalculation
        {
            get
            {
                // Not cached. It returns false when there is no calculation handler.
                return CalculationHandler.Instance?.HasCalculation ?? false;
            }
        }

        private void OnFieldChanged(object sender, string name)
        {
            // The comparison uses lower-case names, so this handler matches only settings reported
            // in lower case. A highlighting change clears the cache and notifies the availability
            // flags; UseMessageHighlighting itself is reread on its next access.
            if (name == "useMessageHighlighting".ToLower())
            {
                mUseMessageHighlighting = null;

                NotifyPropertyChanged("IsCalcAvailable");
                NotifyPropertyChanged("IsBatchAvailable");
                NotifyPropertyChanged("IsSlicingAvailable");
                NotifyPropertyChanged("IsAllCalcOptionsAvailable");
            }
            else if (name == "partBrowserShown".ToLower())
            {
                // Both are notified because IsPartBrowserExpanded depends on IsPartBrowserShown.
                NotifyPropertyChanged("IsPartBrowserShown");
                NotifyPropertyChanged("IsPartBrowserExpanded");
            }
        }

        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// Callers pass property names as string literals, so renaming a property means updating
        /// every matching string here.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
