/*
 * Lists the slots of the selected multi-slot fixture, tracks which slot is selected, and asks
 * before selecting a slot that already holds a blank. On construction it preselects the slot of
 * the currently selected blank model. That model comes from GetExternalBlankModelSelectionEvent if
 * it yields one, and otherwise from the command context. Collection is built on first read and
 * then kept. SelectedItem is the single point where a selection is checked, confirmed or refused,
 * and SelectedSlotIdx maps indices onto it. InitSelectedItemTrigger turns the confirmation off for
 * programmatic selections, and ForceSetSelectedSlotIdx bypasses the setter entirely.
 */
using fmHyperDent.AppLogic;
using bridaLia.DataBinding;
using fmInterfaceBase.AppLogic;
using fmInterfaceBase.Commands;
using fmWPFBase.Utilities;
using Sylenix.Dental;
using Sylenix.Utils;
using InfoBox;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;

namespace bridaLia.Controls
{
    public class SlotSelectionViewModel : INotifyPropertyChanged
    {      
        /// <summary>
        /// Static hook for supplying the selected blank model from elsewhere. With several handlers
        /// attached, only the last handler's return value is used.
        /// </summary>
        public delegate BlankModel GetExternalBlankModelSelectionHandler();
        public static event GetExternalBlankModelSelectionHandler GetExternalBlankModelSelectionEvent;
        
        public SlotSelectionViewModel()
        {
            InitializePreselectedSlot();
        }


        /// <summary>
        /// Set the selectedIdx to the slot of the blankModel that contains the selected element if any
        /// </summary>
        private void InitializePreselectedSlot()
        {
            try
            {
                InitSelectedItemTrigger = true;
                BlankModel selectedBlankModel = null;
                if (GetExternalBlankModelSelectionEvent != null)
                {
                    selectedBlankModel = GetExternalBlankModelSelectionEvent();
                }

                if (selectedBlankModel == null)
                {
                    selectedBlankModel = Globals.GetInstance().GetCommandContext().GetBlankModelFromSelection();
                }


                if (selectedBlankModel != null)
                {                    
                    Blank blank = selectedBlankModel.GetBlank();
                    if (blank != null)
                    {
                        BlankGeometry geom = blank.Type != null ? blank.Type.Geom : null;

                        if (geom != null && geom.IsSingleElementBlank)
                        {
                            // Do not increment slots (QC)
                            return;
                        }
                    }
                    int slot = Globals.GetInstance().GetCommandContext().GetSlotPositionFromBlankModel(selectedBlankModel);
                    if (slot >= 0)
                    {
                        // Reading Collection here builds it during construction, while SlotMode
                        // still has its initial SlotSelection value, so every item is created with
                        // that mode.
                        SelectedSlotIdx = slot;
                    }                    
                }
            }
            finally
            {
                InitSelectedItemTrigger = false;
            }
        }

        public void OnClosing()
        {        
        }


        #region Public Properties

        /// <summary>
        /// Built once on first read and not rebuilt later. It stays empty when there is no context
        /// or model, when the fixture is not multi-slot, or when no fixture or type is selected.
        /// Slots without slot info are skipped, so later slots move up: if slot 1 lacks info, slot
        /// 2 sits at index 1.
        /// </summary>
        public ObservableCollection<FixtureSlotItem> Collection
        {
            get
            {
                if (mCollection == null)
                {
                    mCollection = new ObservableCollection<FixtureSlotItem>();
                    CommandContext context = Globals.GetInstance().GetCommandContext();
                    if (context != null && context.Model != null && context.Fixture_IsMultiSlot())
                    {
                        Fixture fixture = context.Fixture_Selected();
                        FixtureType type = fixture != null ? fixture.Type : null;
                         

                        if (fixture != null && type != null)
                        {
                            for (uint i = 0; i < fixture.NrOfSlots; i++)
                            {
                                FixtureSlotInfo fsInfo = type.GetFixtureSlotInfo(i);
                                BlankModel bm = context.Model.GetBlankmodelAt(i);
                                Blank blankAtSlot = bm?.GetBlank();
                                if (fsInfo != null)
                                {
                                    mCollection.Add( new FixtureSlotItemExt(fsInfo, bm, SlotMode));
                                }
                            }
                        }
                    }
                }
                return mCollection;
            }
        }

        /// <summary>
        /// When a change is refused, the old item is kept, mSelectedItemChangeDenied is set, and
        /// both notifications still fire so bound views snap back. The next assignment, whatever
        /// its value, is then swallowed: it only clears the flag and notifies again. Example: slot
        /// 0 is selected, the user picks slot 2, which holds a blank, and answers No. SelectedItem
        /// stays slot 0 and the following set is ignored.
        /// </summary>
        public FixtureSlotItem SelectedItem
        {
            get { return mSelectedItem; }
            set
            {
                if (mSelectedItemChangeDenied)
                {
                    mSelectedItemChangeDenied = false;
                    this.NotifyPropertyChanged("SelectedItem");
                    this.NotifyPropertyChanged("SelectedItemText");
                    return;
                }
                if (mSelectedItem != value)
                {
                    bool selectionOk = true;
                    CommandContext context = Globals.GetInstance().GetCommandContext();
                    // Confirmation is asked only for a user selection in SlotSelection mode on a
                    // selected multi-slot fixture, and only when the chosen slot holds a blank.
                    // Any answer other than Yes refuses the change.
                    if (!InitSelectedItemTrigger && 
                        this.SlotMode == SlotMode.SlotSelection &&
                        context != null && 
                        context.Fixture_IsMultiSlot() &&
                        context.Fixture_Selected() != null && 
                        value != null)
                    {
                        Blank blank = value.BlankInst;
                        if (blank != null)
                        {
                            LocString prompt = new LocString("Form_Dialog_SlotBlankOverwrite", "Blank '[p1]' is located at this slot. Overwrite?");
                            prompt.InsertParameter("p1", blank.DisplayName);
                            if ( InfoBox.CustomMessageBox.ShowMessageBox(prompt.GetString(), new object[] { fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Msg_Title_Warning", "Warning"),
                                                              InformationBoxButtons.YesNo, InformationBoxIcon.Warning}) != InformationBoxResult.Yes)
                            {
                                selectionOk = false;
                            }
                        }
                    }

                    if ( selectionOk)
                    {
                        mSelectedItem = value;
                    }
                    else
                    {
                        mSelectedItemChangeDenied = true;
                    }

                    this.NotifyPropertyChanged("SelectedItem");
                    this.NotifyPropertyChanged("SelectedItemText");

                }

            }
        }

        /// <summary>
        /// The callers here set this true around programmatic assignments and reset it in a finally
        /// block. While it is set, the overwrite prompt is skipped and the control does not close
        /// its drop-down.
        /// </summary>
        public bool InitSelectedItemTrigger
        {
            get { return mInitSelectedItemTrigger; }
            set { mInitSelectedItemTrigger = value; }
        }

        /// <summary>
        /// Text for the current selection, with a translated None when nothing is selected.
        /// </summary>
        public String SelectedItemText
        {
            get
            {
                if (SelectedItem == null)
                {
                    return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_None", "None");
                }
                return SelectedItem.ToString();
            }
        }

        /// <summary>
        /// Reads -1 when nothing is selected or the item is not in Collection. Out-of-range writes
        /// are ignored.
        /// </summary>
        public int SelectedSlotIdx
        {
            get
            {
                if (Collection == null)
                {
                    return -1;
                }
                return Collection.IndexOf(SelectedItem);
            }
            set
            {
                if (Collection != null && value >= 0 && Collection.Count > value)
                {
                    this.SelectedItem = Collection[value];
                }
            }
        }

        /// <summary>
        /// Selects by index without the change check, the prompt or the denial flag, and always
        /// notifies. A pending denial flag is left as it is.
        /// </summary>
        public void ForceSetSelectedSlotIdx( int idx )
        {
            if (Collection != null && idx >= 0 && Collection.Count > idx)
            {
                mSelectedItem = Collection[idx];
                this.NotifyPropertyChanged("SelectedItem");
                this.NotifyPropertyChanged("SelectedItemText");
            }
        }

        /// <summary>
        /// Changing the mode affects prompting from then on. Items already in Collection were built
        /// with the mode that was current when the collection was created.
        /// </summary>
        public SlotMode SlotMode
        {
            get { return mSlotMode; }
            set
            {
                if (mSlotMode != value)
                {
                    mSlotMode = value;
                    this.NotifyPropertyChanged("SlotMode");
                }
            }
        }
        #endregion

        
        #region Private

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion


        #region Private Members

        private ObservableCollection<FixtureSlotItem> mCollection;
        private FixtureSlotItem mSelectedItem;
        private bool mSelectedItemChangeDenied = false;
        private bool mInitSelectedItemTrigger = false;
        private SlotMode mSlotMode = SlotMode.SlotSelection;

        #endregion
    }
}
