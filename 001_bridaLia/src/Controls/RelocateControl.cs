/*
 * A user control that shows fixture slots so a blank's slot can be chosen. It creates a
 * RelocateViewModel as its DataContext and passes slot index, mode, closing and release calls
 * through to it. While loaded, it registers an application-wide key handler and moves focus to its
 * first element. When the user picks a slot that already holds another blank, in blank or relocate
 * mode on a multi-slot fixture, it asks before overwriting and puts the old selection back if the
 * answer is not Yes. Destroy unhooks every handler and closes the view model.
 */
using fmHyperDent.AppLogic;
using Sylenix.Utils;
using fmWPFApp.Interaction.WPF;
using fmWPFBase.Utilities;
using InfoBox;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace bridaLia.Controls
{
    /// <summary>
    /// Interaction logic for RelocateControl.xaml
    /// </summary>
    public partial class RelocateControl : System.Windows.Controls.UserControl, fmWPFBase.Interfaces.IDestroyable
    {
        /// <summary>
        /// The parameterless constructor opens the control in slot selection mode.
        /// </summary>
        public RelocateControl()
            : this(SlotMode.SlotSelection)
        {

        }
        public RelocateControl(SlotMode slotMode)
        {
            InitializeComponent();

            // The view model exists before SlotMode is set and before PropertyChanged is
            // subscribed, so ViewModel stays non-null unless DataContext is replaced later.
            DataContext = new RelocateViewModel();
            ViewModel.SlotMode = slotMode;
            ViewModel.PropertyChanged += OnViewModelPropertyChanged;
            // OnLoadedFirst is attached first and removes itself, so it runs only on the first
            // Loaded.
            Loaded += OnLoadedFirst;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoadedFirst;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Registered on every Loaded and deregistered on Unloaded, so the key handler is
            // active only while the control is in the visual tree.
            AppNavigations.Instance.RegisterKeyDown(new KeyDownHandler(AppKeyDown));

            // focus on first element
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            AppNavigations.Instance.DeregisterKeyDown(new KeyDownHandler(AppKeyDown));
        }

        /// <summary>
        /// OnClosing and OnRelease are passed to the view model only when DataContext still holds
        /// one.
        /// </summary>
        public void OnClosing()
        {
            if (ViewModel != null)
            {
                ViewModel.OnClosing();
            }
        }

        public void OnRelease()
        {
            if (ViewModel != null)
            {
                ViewModel.OnRelease();
            }
        }

        /// <summary>
        /// Gets the related view model.
        /// </summary>
        public RelocateViewModel ViewModel
        {
            get
            {
                if (DataContext == null)
                {
                    return null;
                }
                // The as-cast yields null when DataContext holds another type, so every caller
                // null-checks ViewModel.
                return DataContext as RelocateViewModel;
            }
        }

        /// <summary>
        /// Returns -1 when there is no view model, and a set is then ignored.
        /// </summary>
        public int SelectedSlotIdx
        {
            get
            {
                if(ViewModel == null)
                {
                    return -1;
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
                if(ViewModel == null)
                {
                    // Without a view model, falls back to SlotSelection, the same mode the default
                    // constructor uses.
                    return SlotMode.SlotSelection;
                }
                return ViewModel.SlotMode;
            }
        }
        #region Handle ViewModel property changed

        /// <summary>
        /// Both recognised property names land in empty branches because the XAML bindings refresh
        /// the view; other names are ignored.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "SelectedItem")
                {
                    //updated in xaml with binding
                } 
                else if (e.PropertyName == "Orientation")
                {
                    //updated in xaml with binding
                }
            }
            catch (Exception excep)
            {
                CustomMessageBox.ShowMessageBox(excep.Message, new object[] { Globals.GetInstance().TranslatedAppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error });
            }
        }

        /// <summary>
        /// True only while OnSelectionChanged assigns the previous item back, so the
        /// SelectionChanged raised by that assignment returns at once.
        /// </summary>
        private bool mRevertingSelection;

        private void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (ViewModel == null || e == null || mRevertingSelection)
            {
                return;
            }
            try
            {
                // Only the first removed and the first added item are considered; a selection
                // change with nothing removed gives a null old item.
                FixtureSlotItem oldSelectedSlotItem = e.RemovedItems != null && e.RemovedItems.Count > 0 ? e.RemovedItems[0] as FixtureSlotItem : null;
                FixtureSlotItem newSelectedSlotItem = e.AddedItems != null && e.AddedItems.Count > 0 ? e.AddedItems[0] as FixtureSlotItem : null;
                if(oldSelectedSlotItem !=null && newSelectedSlotItem!=null && oldSelectedSlotItem == newSelectedSlotItem)
                {
                    // without changed
                    return;
                }
                bool applySelectedChange = true;
                fmInterfaceBase.Commands.CommandContext context = Globals.GetInstance().GetCommandContext();
                // When the view model's InitSelectedItemTrigger is set, no prompt is shown and the
                // change is kept.
                if (!ViewModel.InitSelectedItemTrigger )
                {
                    //  1. user changed the selection item thru clicks
                    // RelocateBlank to handle the multi-slot tooth replacement
                    if (SlotMode == SlotMode.SlotBlank || SlotMode == SlotMode.SlotRelocate)
                    {
                        // A prompt is possible only with a command context, a multi-slot fixture
                        // that has a selected fixture, and a non-null new slot item.
                        if (context != null && context.Fixture_IsMultiSlot() && context.Fixture_Selected() !=null
                            && newSelectedSlotItem !=null)
                        {
                            Sylenix.Dental.Blank blank = newSelectedSlotItem.BlankInst;
                            // A slot without a blank instance is accepted without asking.
                            if( blank != null)
                            {
                                // not current's relocateblankmodel item and selected new location has tooth
                                if (ViewModel.BlankModelToRelocate != null && newSelectedSlotItem.BlankModel != null && ViewModel.BlankModelToRelocate == newSelectedSlotItem.BlankModel)
                                {
                                }
                                else
                                {
                                    // Reached when the slot's blank model is not the one being
                                    // relocated, or either is null. For example, moving blank A
                                    // onto the slot of blank B prompts, but clicking A's own slot
                                    // does not. Any answer other than Yes cancels the change.
                                    LocString msg = new LocString("Form_Dialog_SlotBlankOverwrite", "Blank '[p1]' is located at this slot. Overwrite?");
                                    msg.InsertParameter("p1", blank.DisplayName);
                                    if (CustomMessageBox.ShowMessageBox(msg.GetString(), new object[] { fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Msg_Title_Warning", "Warning"), InformationBoxButtons.YesNo, InformationBoxIcon.Warning }) != InformationBoxResult.Yes)
                                    {
                                        applySelectedChange = false;
                                    }
                                }
                             }
                        }
                    }
                }
                if (!applySelectedChange)
                {
                    // Setting the old item back raises another SelectionChanged;
                    // oldSelectedSlotItem may be null, which clears the selection, and the
                    // reverting flag stops a second prompt while the old item comes back.
                    mRevertingSelection = true;
                    try
                    {
                        ViewModel.SelectedItem = oldSelectedSlotItem;
                    }
                    finally
                    {
                        mRevertingSelection = false;
                    }
                }
            }
            catch (Exception excep)
            {
                // Errors from the prompt or from the revert are shown in a message box instead of
                // propagating to WPF.
                CustomMessageBox.ShowMessageBox(excep.Message, new object[] { Globals.GetInstance().TranslatedAppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error });
            }
        }

        /// <summary>
        /// SlotStepControl subscribes to this event to close its step when a slot item is
        /// double-clicked.
        /// </summary>
        public delegate void ProjectItemDoubleClick(FixtureSlotItem slotItem);
        public event ProjectItemDoubleClick ProjectItemDoubleClickEvent;

        /// <summary>
        /// Registered with AppNavigations while loaded; it currently handles no keys.
        /// </summary>
        private void AppKeyDown(KeyEventArgs e)
        {
        }

        /// <summary>
        /// Hooks called by SlotStepControl when it loads and closes; both are empty here.
        /// </summary>
        public void InitUserActionRecordings()
        {

        }

        public void ReleaseUserActionRecordings()
        {

        }


        #endregion

        #region IDestroyable
        /// <summary>
        /// Removing the Loaded and Unloaded handlers first keeps a later load from registering the
        /// key handler again; the view model is then unsubscribed and closed, as OnClosing would
        /// do.
        /// </summary>
        public void Destroy()
        {
            Loaded -= OnLoadedFirst;
            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;

            if(AppNavigations.Instance != null)
            {
                AppNavigations.Instance.DeregisterKeyDown(new KeyDownHandler(AppKeyDown));
            }
            if(ViewModel != null)
            {
                ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                ViewModel.OnClosing();
            }
        }
        #endregion
    }
}
