/*
 * Hosts the connector-setting panel: it wires a ConnectorViewModel to a named mode bar, a profile
 * choice row and a parameter button, and shows itself only between the matching start and end mode
 * calls. OnStartMode attaches to the mode bar, waiting for a layout pass if the bar is not built
 * yet, and OnEndMode ends all commands and collapses the panel. Mode changes from the bar go to
 * the view model, which starts the matching command. Two flags keep the view model's selected
 * profile and the profile row's selection in step without the two change handlers feeding each
 * other. In companion mode, changes to the selected part are forwarded through a static
 * consistency event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Sylenix.Dental;
using fmHyperDent.Commands;
using fmWPFBase.Controls.UserControls;
using fmWPFBase.Controls;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;
using fmWPFApp.Controls;
using fmInterfaceBase.Commands;

namespace bridaLia.Controls
{
    public partial class ConnectorControl : UserControl, IDestroyable
    {
        /// <summary>
        /// The view model is created here rather than in markup, so ViewModel is never null until
        /// DataContext is replaced. Named children are only looked up once the control has loaded.
        /// </summary>
        public ConnectorControl()
        {
            InitializeComponent();

            DataContext = new ConnectorViewModel();
            this.ViewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);

            Loaded += new RoutedEventHandler(ConnectorControl_Loaded);
        }

        /// <summary>
        /// Returns null when DataContext has been replaced by something that is not a
        /// ConnectorViewModel.
        /// </summary>
        public ConnectorViewModel ViewModel
        {
            get
            {
                if (DataContext == null)
                    return null;

                return DataContext as ConnectorViewModel;
            }
        }

        private void ConnectorControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooks itself first so the child wiring below runs only on the first Loaded, even
            // if the control is later unloaded and loaded again.
            Loaded -= new RoutedEventHandler(ConnectorControl_Loaded);

            ModeChoiceButton profiButton = VisualUtil.FindChild<ModeChoiceButton>(this, "ConnectorProfiButton");
            if (profiButton != null)
                profiButton.Click += new RoutedEventHandler(connectorProfiButton_Click);

            // The profile row keeps its own view model, so its selection changes are handled by
            // listening to that view model rather than to the row.
            SingleChoiceControlRow profileRow = VisualUtil.FindChild<SingleChoiceControlRow>(this, "ConnectorProfileRow");
            if (profileRow != null)
                profileRow.ViewModel.PropertyChanged += new PropertyChangedEventHandler(ProfileRowViewModel_PropertyChanged);
        }

        /// <summary>
        /// Set while a selection is being pushed from this control's view model into the profile
        /// row. It lets ProfileRowViewModel_PropertyChanged ignore the echo that this push causes.
        /// </summary>
        private bool mSelectedItemVMtoProfileVMActive = false;
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The row gets a new ObservableCollection copy, so later edits to one list do not show
            // in the other. Because Collection's setter compares references, only a fresh list
            // from the view model arrives here.
            if (e.PropertyName == "Collection")
            {
                SingleChoiceControlRow profileRow = VisualUtil.FindChild<SingleChoiceControlRow>(this, "ConnectorProfileRow");
                if (profileRow != null)
                    profileRow.ViewModel.Collection = new ObservableCollection<object>(ViewModel.Collection);
            }
            else if (e.PropertyName == "SelectedItem")
            {
                // Skips the push when the change came from the profile row itself. Otherwise the
                // row would be written again with the value it just sent.
                if (!mSelectedItemProfileVMtoVMActive)
                {
                    try
                    {
                        mSelectedItemVMtoProfileVMActive = true;
                        SingleChoiceControlRow profileRow = VisualUtil.FindChild<SingleChoiceControlRow>(this, "ConnectorProfileRow");
                        if (profileRow != null)
                            profileRow.ViewModel.SelectedItem = ViewModel.SelectedItem;
                    }
                    finally
                    {
                        mSelectedItemVMtoProfileVMActive = false;
                    }
                }
            }
        }

        private bool mSelectedItemProfileVMtoVMActive = false;
        /// <summary>
        /// A string selection is the "New..." entry that GetProfiles appends to the list. It opens
        /// the settings dialog instead of becoming the active profile.
        /// </summary>
        private void ProfileRowViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) 
        {
            if (e.PropertyName == "SelectedItem")
            {
                if (!mSelectedItemVMtoProfileVMActive)
                {
                    try
                    {
                        mSelectedItemProfileVMtoVMActive = true;

                        SingleChoiceControlRow profileRow = VisualUtil.FindChild<SingleChoiceControlRow>(this, "ConnectorProfileRow");
                        if (profileRow != null)
                        {
                            if (profileRow.ViewModel.SelectedItem is String)
                            {
                                CommandHandler.GetInstance().CommandExe(new ShowBuildingElementSettingsDialog());
                                // The flag is cleared before RefreshProfiles so that the profile
                                // it picks passes through ViewModel_PropertyChanged back into the
                                // row, replacing the "New..." selection. The row's echo is then
                                // ignored by the other flag.
                                mSelectedItemProfileVMtoVMActive = false;
                                ViewModel.RefreshProfiles();
                            }                         
                            else
                            {
                                // Setting this pushes the new profile's values into any running
                                // connector command (see UpdateConnectorCommandParameters).
                                ViewModel.SelectedItem = profileRow.ViewModel.SelectedItem;
                            }
                        }
                    }
                    finally
                    {
                        mSelectedItemProfileVMtoVMActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Parts whose add and remove events were subscribed in companion mode. Destroy unhooks
        /// each of them.
        /// </summary>
        private List<NestedPart> mPartsConnectedTo = new List<NestedPart>();
        /// <summary>
        /// Reacts only to the two connector start keys; other mode keys leave the panel unchanged.
        /// </summary>
        public void OnStartMode(CommandContext cc, string modeKey, params object[] pars)
        {
            if (modeKey == "StartSetConnector" || modeKey == "StartSetConnectorCompanion")
            {
                ModeChoiceBar connectorModeBar = VisualUtil.FindChild<ModeChoiceBar>(this, "ConnectorModeBar");
                if (connectorModeBar != null)
                {
                    StartConnectorMode(connectorModeBar);
                }                    
                else
                {
                    // The mode bar is not yet in the visual tree, for example before the template
                    // is applied, so setup waits for the next layout pass. The handler removes
                    // itself so it runs once.
                    EventHandler startModeWhenReadyMethod = null;
                    startModeWhenReadyMethod = (ds, de) =>
                    {
                        LayoutUpdated -= startModeWhenReadyMethod;

                        connectorModeBar = VisualUtil.FindChild<ModeChoiceBar>(this, "ConnectorModeBar");
                        StartConnectorMode(connectorModeBar);
                    };

                    LayoutUpdated += startModeWhenReadyMethod;
                }

                // Companion mode also watches the part that is selected now, and runs a
                // consistency check at once so listeners start from the current state.
                if (modeKey == "StartSetConnectorCompanion")
                {
                    NestedPart aNestedPart = this.ViewModel.NestedPart;
                    if (aNestedPart != null)
                    {
                        mPartsConnectedTo.Add(aNestedPart);
                        aNestedPart.ObjectAdded += new ObjectAddedHandler(Part_ObjectAdded);
                        aNestedPart.ObjectRemoved += new ObjectRemovedHandler(Part_ObjectRemoved);
                        CheckConsistency(aNestedPart);
                    }
                }

                Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Reacts only to the two connector end keys. Any exception while ending commands or
        /// unhooking is swallowed, so the panel still collapses.
        /// </summary>
        public void OnEndMode(CommandContext cc, string modeKey, params object[] pars)
        {
            if (modeKey == "EndSetConnector" || modeKey == "EndSetConnectorCompanion")
            {
                try
                {
                    CommandHandler.GetInstance().EndAllCommands();

                    if (modeKey == "EndSetConnectorCompanion")
                    {
                        // The part is read again from the current selection, so only the part
                        // selected at end time is unhooked here.
                        NestedPart aNestedPart = this.ViewModel.NestedPart;
                        if (aNestedPart != null)
                        {
                            aNestedPart.ObjectAdded -= new ObjectAddedHandler(Part_ObjectAdded);
                            aNestedPart.ObjectRemoved -= new ObjectRemovedHandler(Part_ObjectRemoved);
                        }
                    }
                }
                catch (Exception) { }

                Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows only the modes the view model marks visible, then activates FirstActiveMode only
        /// if that mode is also visible. Example: with Automatic and Traverse visible and
        /// FirstActiveMode "Manual", the bar shows "auto" and "trav" and no mode is activated.
        /// </summary>
        private void StartConnectorMode(ModeChoiceBar connectorModeBar)
        {
            if (connectorModeBar == null)
                return;

            mConnectorModeBar = connectorModeBar;
            mConnectorModeBar.ModeChangedEvent += new ModeChoiceBar.ModeChangedHandler(OnModeChanged);

            List<string> visibleModeKeys = new List<string>();
            if (ViewModel != null)
            {
                if (ViewModel.AutomaticVisible)
                    visibleModeKeys.Add("auto");
                if (ViewModel.ManualVisible)
                    visibleModeKeys.Add("manu");
                if (ViewModel.TraverseVisible)
                    visibleModeKeys.Add("trav");
            }
            mConnectorModeBar.VisibleModeKeys = visibleModeKeys;

            if(ViewModel != null && !string.IsNullOrEmpty(ViewModel.FirstActiveMode))
            {
                switch(ViewModel.FirstActiveMode)
                {
                    case "Automatic":
                        if (ViewModel.AutomaticVisible)
                            mConnectorModeBar.SetActiveMode("auto");
                        break;
                    case "Manual":
                        if (ViewModel.ManualVisible)
                            mConnectorModeBar.SetActiveMode("manu");
                        break;
                    case "Traverse":
                        if (ViewModel.TraverseVisible)
                            mConnectorModeBar.SetActiveMode("trav");
                        break;
                }
            }

            // Profiles are loaded only after the mode bar is set up. Selecting the first profile
            // can therefore update a command already started by SetActiveMode.
            if (ViewModel != null)
                ViewModel.OnLoaded();
        }

        /// <summary>
        /// The key goes to the view model, which starts the matching command or ends all commands
        /// for an empty key. An empty key also hides the content grid.
        /// </summary>
        private void OnModeChanged(string modeKey)
        {
            ViewModel.ActiveModeKey = modeKey;

            bool showContent = !string.IsNullOrEmpty(modeKey);
            Grid contentPanel = VisualUtil.FindChild<Grid>(this, "ContentPanel");
            if (contentPanel != null)
                contentPanel.Visibility = showContent ? Visibility.Visible : Visibility.Collapsed;
        }

        private void connectorProfiButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null) return;
            ModeChoiceButton button = sender as ModeChoiceButton;
            if (button == null) return;

            // The checked state of the toggle decides whether the parameter host is connected or
            // disconnected.
            if (button.IsChecked.Value)
                ShowParameters();
            else HideParameters();
        }

        private void ShowParameters()
        {
            Grid parameterHost = VisualUtil.FindChild<Grid>(this, "ConnectorParametersHost");
            if(parameterHost != null)
            {
                ConnectToParameterPanel(parameterHost);
            }
        }

        private void HideParameters()
        {
            Grid parameterHost = VisualUtil.FindChild<Grid>(this, "ConnectorParametersHost");
            if (parameterHost != null)
            {
                DisconnectFromParameterPanel(parameterHost);
            }
        }

        private void ConnectToParameterPanel(Grid parent)
        {

        }

        private void DisconnectFromParameterPanel(Grid parent)
        {

        }

        /// <summary>
        /// Both part events pass the changed part as the first argument. Any non-part value is
        /// ignored.
        /// </summary>
        private void Part_ObjectAdded(object parent, object sender)
        {
            if (parent == null) return;
            NestedPart aNestedPart = parent as NestedPart;
            if (aNestedPart == null) return;
            CheckConsistency(aNestedPart);
        }

        private void Part_ObjectRemoved(object parent, object sender)
        {
            if (parent == null) return;
            NestedPart aNestedPart = parent as NestedPart;
            if (aNestedPart == null) return;
            CheckConsistency(aNestedPart);
        }

        /// <summary>
        /// Static, so every subscriber is told about consistency checks from every ConnectorControl
        /// instance.
        /// </summary>
        public delegate void ConnectorCheckConsistencyHandler(NestedPart nPart);
        public static event ConnectorCheckConsistencyHandler ConnectorCheckConsistencyEvent;
        private void CheckConsistency(NestedPart nPart)
        {
            if (ConnectorCheckConsistencyEvent != null)
                ConnectorCheckConsistencyEvent(nPart);
        }

        /// <summary>
        /// Every handler added by this control is removed. Removing a new delegate instance works
        /// because delegates with the same target and method compare equal.
        /// </summary>
        public void Destroy()
        {
            Loaded -= new RoutedEventHandler(ConnectorControl_Loaded);

            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= new PropertyChangedEventHandler(ViewModel_PropertyChanged);
                ViewModel.Destroy();
            }

            ModeChoiceButton profiButton = VisualUtil.FindChild<ModeChoiceButton>(this, "ConnectorProfiButton");
            if (profiButton != null)
                profiButton.Click -= new RoutedEventHandler(connectorProfiButton_Click);

            SingleChoiceControlRow profileRow = VisualUtil.FindChild<SingleChoiceControlRow>(this, "ConnectorProfileRow");
            if (profileRow != null && profileRow.ViewModel != null)
                profileRow.ViewModel.PropertyChanged -= new PropertyChangedEventHandler(ProfileRowViewModel_PropertyChanged);

            if(mConnectorModeBar != null)
                mConnectorModeBar.ModeChangedEvent -= new ModeChoiceBar.ModeChangedHandler(OnModeChanged);

            if(mPartsConnectedTo != null)
            {
                foreach(var part in mPartsConnectedTo)
                {
                    if (part != null)
                    {
                        part.ObjectAdded -= new ObjectAddedHandler(Part_ObjectAdded);
                        part.ObjectRemoved -= new ObjectRemovedHandler(Part_ObjectRemoved);
                    }
                }                    
            }
        }

        private ModeChoiceBar mConnectorModeBar = null;
    }
}
