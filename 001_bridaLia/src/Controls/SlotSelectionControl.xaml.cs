/*
 * Shows the fixture slots as a tile list inside a drop-down, and closes the drop-down when the
 * selection changes from outside the list. The constructor creates a SlotSelectionViewModel as
 * DataContext, which already preselects a slot, and only then subscribes to its PropertyChanged.
 * Opening the drop-down re-assigns the current selection while InitSelectedItemTrigger is set.
 * Bound views therefore refresh without the overwrite prompt and without the drop-down closing
 * itself. Destroy detaches the list and drop-down handlers and calls the view model's OnClosing.
 */
using fmHyperDent.AppLogic;
using fmWPFBase.Interfaces;
using InfoBox;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

namespace bridaLia.Controls
{
    /// <summary>
    /// Interaction logic for SlotSelection.
    /// </summary>
    public partial class SlotSelectionControl : System.Windows.Controls.UserControl, IDestroyable
    {
        public SlotSelectionControl()
        {
            InitializeComponent();
            this.DataContext = new SlotSelectionViewModel();
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;

            // The list style comes from the application's global resources, and the view and item
            // container style come from this control's resource lookup. The as casts give null
            // when a resource has another type.
            this.slotLV.Style = Globals.GetInstance().GetResource("ListViewTileTemplate") as Style;
            this.slotLV.View = this.FindResource("ListViewPlainView_Tiles") as fmWPFBase.Controls.LayoutControls.PlainView;
            this.slotLV.ItemContainerStyle = this.FindResource("ListViewItemContainerTemplateSlotItem") as Style;

            this.slotDD.Opened += OnDropDownOpened;
            
        }

       

        public SlotSelectionViewModel ViewModel
        {
            get
            {
                if ( this.DataContext == null)
                {
                    return null;
                }
               
                return this.DataContext as SlotSelectionViewModel;
            }
        }

        /// <summary>
        /// Reads 0, not -1, when the DataContext is not a SlotSelectionViewModel.
        /// </summary>
        public int SelectedSlotIdx
        {
            get
            {
                if (ViewModel == null)
                {
                    return 0;
                }
                return ViewModel.SelectedSlotIdx;
            }
            set
            {
                if (ViewModel != null)
                {
                    ViewModel.SelectedSlotIdx = value;
                }
            }
        }

        public SlotMode SlotMode
        {
            get
            {
                if ( ViewModel == null)
                {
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

        /// <summary>
        /// Closes the open drop-down whenever SelectedItem changes outside an
        /// InitSelectedItemTrigger phase. Errors raised here are shown in a message box titled with
        /// the translated application name.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "SelectedItem")
                {
                    if (!ViewModel.InitSelectedItemTrigger)
                    {
                        if (slotDD != null && slotDD.IsOpen)
                        {
                            // close drop down when selection changed from property
                            // and not when selection is through list
                            slotDD.CloseDropDown_FromExternal();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Closes the open drop-down after a click in the list, but only while an item is selected.
        /// </summary>
        private void OnListMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel.SelectedItem != null)
            {
                if (slotDD != null && slotDD.IsOpen)
                {
                    // Close drop down after selection was changed
                    slotDD.CloseDropDown_FromExternal();
                }
            }
        }

        /// <summary>
        /// Assigning null and then the same item forces two SelectedItem notifications, because the
        /// setter only notifies on a change, so the list re-syncs with the current selection.
        /// Neither assignment prompts: a null value never does, and the trigger suppresses the
        /// prompt for the item.
        /// </summary>
        private void OnDropDownOpened(object sender, RoutedEventArgs e)
        {

            try
            {
                ViewModel.InitSelectedItemTrigger = true;
                FixtureSlotItem item = ViewModel.SelectedItem;
                ViewModel.SelectedItem = null;
                ViewModel.SelectedItem = item;
            }
            finally
            {
                // Reset in finally, so a failing assignment cannot leave the prompt switched off.
                ViewModel.InitSelectedItemTrigger = false;
            }

        }


        public void Destroy()
        {
            if (this.slotLV != null)
            {
                this.slotLV.MouseUp -= OnListMouseUp;
            }
            if (this.slotDD != null)
            {
                this.slotDD.Opened -= OnDropDownOpened;
            }
            
            if ( ViewModel != null )
            {
                ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                ViewModel.OnClosing();
            }
        }

    }
}
