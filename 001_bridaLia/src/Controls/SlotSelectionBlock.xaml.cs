/*
 * Forwards the slot index, a forced index and the slot mode to the SlotSelectionViewModel of the
 * inner slotSelection element, and returns fallback values when that element or its view model is
 * absent.
 */
using fmHyperDent.AppLogic;
using System.Windows;
using System.Windows.Controls;

namespace bridaLia.Controls
{
    /// <summary>
    /// Interaction logic for SlotSelection.
    /// </summary>
    public partial class SlotSelectionBlock : UserControl
    {
        public SlotSelectionBlock()
        {
            InitializeComponent();
        }

        public SlotSelectionViewModel ViewModel
        {
            get
            {
                if (slotSelection == null)
                {
                    return null;
                }
                else
                {
                    return slotSelection.ViewModel;
                }
            }
        }

        /// <summary>
        /// Reads -1 when no view model can be reached, and writes are then dropped.
        /// </summary>
        public int SelectedSlotIdx
        {
            get
            {
                if (ViewModel == null)
                {
                    return -1;
                }
                else
                {
                    return ViewModel.SelectedSlotIdx;
                }
            }
            set
            {
                if (ViewModel != null)
                {
                    ViewModel.SelectedSlotIdx = value;
                }
            }
        }

        /// <summary>
        /// Sets the slot directly through the view model, without the overwrite prompt that
        /// SelectedSlotIdx can show.
        /// </summary>
        public void ForceSetSelectedSlotIdx(int idx)
        {
            if (ViewModel != null)
            {
                ViewModel.ForceSetSelectedSlotIdx(idx);
            }
        }

        public SlotMode SlotMode
        {
            get
            {
                if ( ViewModel == null )
                { 
                    // Falls back to SlotSelection when no view model can be reached, which is also
                    // the view model's own initial mode.
                    return SlotMode.SlotSelection;
                }
                return ViewModel.SlotMode;
            }
            set
            {
                if (ViewModel != null)
                {
                    ViewModel.SlotMode = value;
                }
            }
        }



    }
}
