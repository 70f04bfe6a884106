/*
 * Builds the list of fixture slots offered when a blank is relocated, and tracks which slot is
 * chosen. The Collection getter reads the command context's selected multi-slot fixture the first
 * time it is used. It lays the slots out on a row/column grid and pairs each slot with the blank
 * model it holds, and publishes RowCount and ColumnCount as a side effect. The selection is stored
 * as an item but read and set by slot index through SelectedSlotIdx, which the constructor uses to
 * preselect the slot of the currently selected blank. Changing SlotMode drops the built items so
 * they are rebuilt, and carries the selected slot index across.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using fmHyperDent.AppLogic;
using bridaLia.AppLogic;
using fmInterfaceBase.Commands;
using Sylenix.Dental;

namespace bridaLia.Controls
{
    public class RelocateViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Only stored and returned here; nothing in this class reads it to build or filter the
        /// slots.
        /// </summary>
        private BlankModel mBlankModelToRelocate = null;

        /// <summary>
        /// Null until Collection is first read; the SlotMode setter resets it to null to force a
        /// rebuild.
        /// </summary>
        private ObservableCollection<FixtureSlotItem> mCollection = null;

        private FixtureSlotItem mSelectedItem = null;

        /// <summary>
        /// True only while InitializePreselectedSlot runs; the finally block clears it on every
        /// exit path, including the early return.
        /// </summary>
        private bool mInitSelectedItemTrigger = false;

        /// <summary>
        /// Stays at the enum's default until a caller sets it, so items built during construction
        /// carry that default.
        /// </summary>
        private SlotMode mSlotMode;

        /// <summary>
        /// Written by the Collection build rather than by callers; both stay 0 when no multi-slot
        /// fixture is found.
        /// </summary>
        private int mRowCount = 0;
        private int mColumnCount = 0;

        public RelocateViewModel()
        {
            // pre select the slot idx (if possible)
            InitializePreselectedSlot();
        }

        private void InitializePreselectedSlot()
        {
            try
            {
                InitSelectedItemTrigger = true;

                BlankModel blankModel = Globals.GetInstance().GetCommandContext().GetBlankModelFromSelection();
                if (blankModel != null)
                {
                    Blank blank = blankModel.GetBlank();
                    // Single-element blanks return here before any slot is looked up, so nothing
                    // is preselected; the finally block still resets the trigger.
                    if (blank != null && blank.Type != null && blank.Type.Geom != null && blank.Type.Geom.IsSingleElementBlank)
                    {
                        // do not pre-select single element blanks (2308-0001)
                        return;
                    }

                    int slotIdx = Globals.GetInstance().GetCommandContext().GetSlotPositionFromBlankModel(blankModel);
                    // A negative position means the context found no slot for this blank, and
                    // nothing is selected.
                    if (slotIdx >= 0)
                    {
                        // This setter builds Collection if needed and selects the item whose slot
                        // info index equals slotIdx; with no match the selection stays empty.
                        // Because it runs inside the constructor, PropertyChanged has no
                        // subscribers yet.
                        SelectedSlotIdx = slotIdx;
                    }
                }
            }
            finally
            {
                InitSelectedItemTrigger = false;
            }
        }

        // methods

        public void OnClosing()
        {
        }

        public void OnRelease()
        {
        }

        public BlankModel BlankModelToRelocate
        {
            get { return mBlankModelToRelocate; }
            set { mBlankModelToRelocate = value; }
        }

        public ObservableCollection<FixtureSlotItem> Collection
        {
            get
            {
                // Built once and cached. When no multi-slot fixture is selected, the empty
                // collection is cached too and is not rebuilt until SlotMode changes.
                if (mCollection == null)
                {
                    // filter all blanks in the current fixture
                    mCollection = new ObservableCollection<FixtureSlotItem>();

                    CommandContext commandContext = Globals.GetInstance().GetCommandContext();
                    if (commandContext != null && commandContext.Model != null && commandContext.Fixture_IsMultiSlot())
                    {
                        Fixture fixture = commandContext.Fixture_Selected();
                        FixtureType fixtureType = fixture?.Type;
                        if (fixture != null && fixtureType != null)
                        {
                            FixtureTypeViewInfo viewInfo = FixtureTypeViewInfo.GetFromFixtureType(fixtureType);
                            
                            // Holds 1-based slot numbers in display order: entry k names the slot
                            // shown at position k.
                            List<int> viewSlotOrderIndexes = new List<int>();

                            int rowCount = 0;
                            int columnCont = 0;

                            if (viewInfo != null)
                            {
                                // With view info, the grid has one row per list in Rows and as
                                // many columns as the longest row. The display order is the rows
                                // read left to right, top to bottom. Null rows still count toward
                                // rowCount but add no entries.
                                rowCount = viewInfo.Rows?.Count ?? 0;
                                columnCont = 0;

                                if (viewInfo.Rows != null)
                                {
                                    foreach (List<int> row in viewInfo.Rows)
                                    {
                                        if (row != null)
                                        {
                                            columnCont = Math.Max(columnCont, row.Count);

                                            foreach (int entry in row)
                                            {
                                                viewSlotOrderIndexes.Add(entry);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // default, based on the nr of slots
                                for (uint i = 0; i < fixture.NrOfSlots; ++i)
                                {
                                    viewSlotOrderIndexes.Add((int)i + 1);
                                }

                                // Near-square default grid. For 7 slots, floor(2.65)=2 rows and
                                // ceil(2.65)=3 columns give 6 cells, too few, so a third row is
                                // added. For 5 slots, 2 x 3 = 6 cells already suffice.
                                rowCount = (int)Math.Floor(Math.Sqrt(fixture.NrOfSlots));
                                columnCont = (int)Math.Ceiling(Math.Sqrt(fixture.NrOfSlots));
                                if (rowCount * columnCont < fixture.NrOfSlots)
                                {
                                    ++rowCount;
                                }
                            }

                            for (uint slotIdx = 0; slotIdx < fixture.NrOfSlots; ++slotIdx)
                            {
                                // Maps the display position to a 0-based slot index through the
                                // 1-based order list, or uses the position itself when the list is
                                // too short. Any index outside the fixture's slots falls back to
                                // slot 0.
                                uint idx = viewSlotOrderIndexes != null && viewSlotOrderIndexes.Count > slotIdx ? (uint)(viewSlotOrderIndexes[(int)slotIdx] - 1) : slotIdx;
                                idx = idx < fixture.NrOfSlots ? idx : 0;

                                // The default placement fills columns first. With 2 rows,
                                // positions 0, 1, 2, 3 land at (0,0), (1,0), (0,1), (1,1). The
                                // division is already integer, so Math.Floor changes nothing.
                                int rowIdx = rowCount > 0 ? (int)slotIdx % rowCount : 0;
                                int columnIdx = rowCount > 0 ? (int)Math.Floor((double)(slotIdx / rowCount)) : 0;
                                
                                // When rows come from the view info, the cell is instead the row
                                // and column where the slot's 1-based number is listed, overriding
                                // the default placement.
                                if (viewInfo != null && viewInfo.Rows != null)
                                {
                                    int order = (int)(viewSlotOrderIndexes != null && viewSlotOrderIndexes.Count > slotIdx ? (uint)viewSlotOrderIndexes[(int)slotIdx] : slotIdx);

                                    int calcRow = 0;
                                    int calcColumn = 0;
                                    bool resultDone = false;

                                    // Only non-null rows advance calcRow. If the number is never
                                    // found, the loop ends with calcRow equal to the count of
                                    // non-null rows and calcColumn equal to the last row's length,
                                    // which is a cell past the listed grid.
                                    foreach (List<int> row in viewInfo.Rows)
                                    {
                                        if (row != null)
                                        {
                                            calcColumn = 0;

                                            foreach (int entry in row)
                                            {
                                                if (entry == order)
                                                {
                                                    resultDone = true;
                                                    break;
                                                }

                                                ++calcColumn;
                                            }

                                            if (resultDone)
                                            {
                                                break;
                                            }

                                            ++calcRow;
                                        }
                                    }

                                    rowIdx = calcRow;
                                    columnIdx = calcColumn;
                                }

                                FixtureSlotInfo slotInfo = fixtureType.GetFixtureSlotInfo(idx);
                                // Null for an empty slot, and the item is still added. Slots
                                // without slot info are skipped, so the collection can hold fewer
                                // items than NrOfSlots.
                                BlankModel blankModel = commandContext.Model.GetBlankmodelAt(idx);

                                if (slotInfo != null)
                                {
                                    mCollection.Add(new bridaLia.DataBinding.FixtureSlotItemExt(slotInfo, blankModel, SlotMode, viewInfo?.ImagesDir ?? string.Empty, rowIdx, columnIdx));
                                }
                            }

                            // Setting these raises their change notifications from inside the
                            // Collection getter.
                            RowCount = rowCount;
                            ColumnCount = columnCont;
                        }
                    }
                }

                return mCollection;
            }
        }

        public FixtureSlotItem SelectedItem
        {
            get { return mSelectedItem; }
            set
            {
                // Raises SelectedItem only on a real change; RelocateWindow listens for it to
                // enable Apply.
                if (mSelectedItem != value)
                {
                    mSelectedItem = value;
                    NotifyPropertyChanged("SelectedItem");
                }
            }
        }

        public bool InitSelectedItemTrigger
        {
            get { return mInitSelectedItemTrigger; }
            set { mInitSelectedItemTrigger = value; }
        }

        public int SelectedSlotIdx
        {
            get
            {
                // -1 means no selection. Otherwise this is the slot info index, not the item's
                // position in Collection.
                if (SelectedItem == null || SelectedItem.SlotInfo == null)
                {
                    return -1;
                }

                return (int)SelectedItem.SlotInfo.Index;
            }

            set
            {
                // Reading Collection here builds it if needed. Matching is by slot info index; a
                // value with no match, such as -1, leaves the current selection unchanged.
                if (this.Collection != null)
                {
                    foreach (FixtureSlotItem item in this.Collection)
                    {
                        if (item != null && item.SlotInfo != null && item.SlotInfo.Index == value)
                        {
                            SelectedItem = item;

                            break;
                        }
                    }
                }
            }
        }

        public SlotMode SlotMode
        {
            get
            {
                return mSlotMode;
            }

            set
            {
                if (mSlotMode != value)
                {
                    mSlotMode = value;
                    if (mCollection != null)
                    {
                        // items carry the slot mode, so rebuild them and keep the chosen slot
                        int selectedSlotIdx = SelectedSlotIdx;
                        // Raising Collection after nulling the field lets bindings re-read the
                        // getter and receive new items. The SelectedSlotIdx assignment that
                        // follows builds them if no binding did, and selects the new item with the
                        // saved index. If nothing was selected, -1 matches no item and the
                        // selection stays null.
                        mCollection = null;
                        NotifyPropertyChanged("Collection");
                        SelectedSlotIdx = selectedSlotIdx;
                    }
                    NotifyPropertyChanged("SlotMode");
                }
            }
        }

        public int RowCount
        {
            get
            {
                return mRowCount;
            }

            set
            {
                if (mRowCount != value)
                {
                    mRowCount = value;
                    NotifyPropertyChanged("RowCount");
                }
            }
        }

        public int ColumnCount
        {
            get
            {
                return mColumnCount;
            }

            set
            {
                if (mColumnCount != value)
                {
                    mColumnCount = value;
                    NotifyPropertyChanged("ColumnCount");
                }
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
