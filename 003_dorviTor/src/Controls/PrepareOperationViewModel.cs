/*
 * View model for a preparation panel that works on a set of nested parts. The host passes the
 * parts through SetFixedParts, calls OnLoaded, OnLoadedPost, OnUnloaded and OnClosing in turn, and
 * binds to the properties, each of which raises PropertyChanged when its inputs change. The parts
 * taken from the global selection, or the single fixed part, become SelectedParts. That rebuilds
 * PrepareModes and its Workflow-only subset PrepareModesBasic. Opening a mode through
 * SelectedPrepareMode recomputes the previous and next wizard steps, which end with the synthetic
 * CheckOKMode. OnClose or OnCancel then hands control to the next wizard step, loading the parts
 * into the tray blank when the load workflow is active.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using InfoBox;
using Sylenix.AppBase;
using Sylenix.Dental;
using Sylenix.Utils;
using fmUtilities;
using fmWPFBase.Commands;
using fmWPFBase.Image;
using fmWPFBase.Utilities;
using fmWPFApp;
using fmWPFApp.Interaction;
using fmWPFApp.Interaction.WPF;
using fmInterfaceBase;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Graphics;
using fmHyperDent;
using fmHyperDent.AppLogic;
using bridaLia;
using bridaLia.AppLogic;
using bridaLia.Controls;
using bridaLia.DataBinding;
using dorviTor.Commands;
using fmHyperDentExpress.Companion;

namespace dorviTor.Controls
{
    /// <summary>
    /// Implements IPrepareOperationViewModel. The instance attaches to global objects: the
    /// selection, the blank model, the command handler, the key handler and the SetPrepareMode
    /// event. OnUnloaded and OnClosing must both run to detach them again.
    /// </summary>
    public sealed class PrepareOperationViewModel : INotifyPropertyChanged, IPrepareOperationViewModel
    {
        /// <summary>
        /// Set by the first OnClosing call. A second call then returns at once, so handlers are not
        /// detached twice and the fixed parts are not autosaved again.
        /// </summary>
        bool mClosingReceived;
        /// <summary>
        /// The blank model and selection are taken from the command context at construction. They
        /// are kept so that OnClosing detaches from these same instances, even if the context later
        /// holds others.
        /// </summary>
        private BlankModel mInitialModel;
        private ObjectSelection mInitialSelection;
        private FrameworkElement mCurrentControl;

        /// <summary>
        /// Subscribes to the current selection and blank model when they exist and creates the four
        /// commands. Only EditAccept and OK get CanExecute callbacks; StartWizard and CancelWizard
        /// can always execute. Every subscription made here is removed in OnClosing.
        /// </summary>
        public PrepareOperationViewModel()
        {
            // The selection may be null, and then selection changes are never followed by this
            // instance.
            ObjectSelection selection = ((Globals)Globals.GetInstance()).GetCommandContext().Selection;
            if (selection != null)
            {
                selection.Changed += new ChangedHandler(OnSelectionChanged);
                mInitialSelection = selection;
            }

            BlankModel blankModel = ((Globals)Globals.GetInstance()).GetCommandContext().BlankModel;
            if (blankModel != null)
            {
                blankModel.ObjectAdded += new ObjectAddedHandler(OnObjectAdded);
                blankModel.ObjectRemoved += new ObjectRemovedHandler(OnObjectRemoved);
                mInitialModel = blankModel;
            }

            StartWizardCommand = new RelayCommand(Execute_StartWizard);
            CancelWizardCommand = new RelayCommand(Execute_CancelWizard);
            EditAcceptCommand = new RelayCommand(Execute_EditAccept, CanExecute_EditAccept);
            OKCommand = new RelayCommand(Execute_OK, CanExecute_OK);

            // Lets a SetPrepareMode command open a mode of this panel by key through
            // OnSetToPrepareMode.
            SetPrepareMode.SetToPrepareMode += OnSetToPrepareMode;
        }

        /// <summary>
        /// Builds the Workflow subset from whatever PrepareModes holds and raises notifications so
        /// bindings read the current state. It then replays the current selection through
        /// OnSelectionChanged and hooks the command handler and key handler.
        /// </summary>
        public void OnLoaded()
        {
            SetBasicPrepareModes();

            NotifyPropertyChanged("SelectedPrepareMode");
            NotifyPropertyChanged("NextPrepareModeItem");
            NotifyPropertyChanged("IsPrepareModeSelected");
            NotifyPropertyChanged("IsModeOrSelectionActiveSelected");
            NotifyPropertyChanged("IsWizardShown");
            // The part-dependent properties are announced here only when exactly one part is
            // selected; OnSelectionChanged below raises them again whenever a selection exists.
            if (SelectedPart != null)
            {
                NotifyPropertyChanged("PartIcon");
                NotifyPropertyChanged("PartName");
                NotifyPropertyChanged("OperationsEnabled");
                NotifyPropertyChanged("OperationsPrepEnabled");
                NotifyPropertyChanged("WizardPrevEnabled");
                NotifyPropertyChanged("WizardNextEnabled");
                NotifyPropertyChanged("WizardCancelShown");
            }
            var selection = ((Globals)Globals.GetInstance()).GetCommandContext().Selection;
            // A null selection makes OnSelectionChanged return without doing anything.
            OnSelectionChanged(selection);

            var commandHandler = CommandHandler.GetInstance();
            if (commandHandler != null)
            {
                // These handlers are removed in OnUnloaded, not in OnClosing, so each OnLoaded
                // needs a matching OnUnloaded or the handlers run twice.
                commandHandler.CommandRunningEvent += new CommandHandler.CommandRunning(OnCommandRunning);
                commandHandler.CommandEndedEvent += new CommandHandler.CommandEnded(OnCommandEnded);
            }

            // The key handler is deregistered only in OnClosing.
            AppNavigations.Instance.RegisterKeyDown(AppKeyDown);
        }

        /// <summary>
        /// Returns true when it has opened a mode or started the wizard, and false when the panel
        /// stays idle. Feature data objects from the current scene view take priority: a matching
        /// mode is opened, otherwise it moves to NextPrepareModeItem as it currently stands.
        /// Failing that, the wizard starts on its own only when exactly one part is selected,
        /// StartWithAutomaticWizard is set and that part has an error message.
        /// </summary>
        public bool OnLoadedPost()
        {
            var fdObjects = FeatureDataObjects;
            if (!fdObjects.IsNullOrEmpty())
            {
                if (!ChangeToFeatureDataObjectPrepareMode(fdObjects))
                    ChangeToNextPrepareMode();

                return true;
            }

            var nestedPart = SelectedPart?.Part;
            if (nestedPart != null && StartWithAutomaticWizard && nestedPart.HasErrorMessage())
            {
                Execute_StartWizard();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removing a newly created delegate works because delegates compare equal by target and
        /// method, so this detaches the handlers added in OnLoaded.
        /// </summary>
        public void OnUnloaded()
        {
            var commandHandler = CommandHandler.GetInstance();
            if (commandHandler != null)
            {
                commandHandler.CommandRunningEvent -= new CommandHandler.CommandRunning(OnCommandRunning);
                commandHandler.CommandEndedEvent -= new CommandHandler.CommandEnded(OnCommandEnded);
            }
        }

        public BlankModel InitialModel => mInitialModel;

        public ObjectSelection InitialSelection => mInitialSelection;

        /// <summary>
        /// Tears down what the constructor, OnLoaded and SetFixedParts attached. It clears the
        /// initial selection, empties both mode lists, autosaves each fixed part and clears
        /// PartsToPrepare.
        /// </summary>
        public void OnClosing()
        {
            if (mClosingReceived)
                return;

            mClosingReceived = true;

            AppNavigations.Instance.DeregisterKeyDown(AppKeyDown);
            SetPrepareMode.SetToPrepareMode -= OnSetToPrepareMode;
            if (mInitialSelection != null)
            {
                mInitialSelection.Changed -= new ChangedHandler(OnSelectionChanged);
                // The selection is cleared only after the handler is removed, so
                // OnSelectionChanged does not run for this clearing.
                mInitialSelection.Clear();
            }
            if (mInitialModel != null)
            {
                mInitialModel.ObjectAdded -= new ObjectAddedHandler(OnObjectAdded);
                mInitialModel.ObjectRemoved -= new ObjectRemovedHandler(OnObjectRemoved);
            }
            // Detaches from the selected parts' own events directly instead of through the
            // SelectedParts setter, which would rebuild the mode lists and publish PartsToPrepare
            // again.
            if (!mSelectedParts.IsNullOrEmpty())
            {
                foreach (var item in mSelectedParts)
                {
                    var itemPart = item?.Part;
                    if (itemPart != null)
                    {
                        itemPart.FieldChanged -= OnPartFieldChanged;
                        itemPart.ObjectAdded -= OnPartObjectAdded;
                        itemPart.ObjectRemoved -= OnPartObjectRemoved;
                    }
                }
            }

            // The mode lists are emptied in place; the collections themselves stay assigned.
            if (PrepareModesBasic != null)
                PrepareModesBasic.Clear();

            if (PrepareModes != null)
                PrepareModes.Clear();

            if (FixedParts != null)
            {
                foreach (var nPart in FixedParts)
                {
                    if (nPart != null)
                    {
                        if (nPart.Messages != null)
                            nPart.Part.Messages.MessagesChanged -= OnMessagesChanged;

                        // Save part in case of wizard cancel to preserve e.g. restored features.
                        var ps = new PartSaver(nPart);
                        ps.DoAutosave();
                    }
                }
            }

            // Done last, so the global no longer refers to the selected parts once the panel is
            // closed.
            PrepareObjectGlobals.Instance.PartsToPrepare = null;
        }

        /// <summary>
        /// Starts true and is kept as the inverse of IsEditAcceptAvailable by that property's
        /// setter.
        /// </summary>
        private bool mIsOKAvailable = true;

        /// <summary>
        /// Checks if OK command should be available.
        /// </summary>
        public bool IsOKAvailable
        {
            get => mIsOKAvailable;
            set
            {
                if (mIsOKAvailable != value)
                {
                    mIsOKAvailable = value;
                    NotifyPropertyChanged("IsOKAvailable");
                    NotifyPropertyChanged("ModeCanBeClosed");
                }
            }
        }

        public RelayCommand OKCommand { get; set; }

        /// <summary>
        /// With a mode open, OK closes that mode; in the wizard it also ends the wizard, which
        /// shows all parts again. With no mode open, it clears the initial selection and ends every
        /// running command.
        /// </summary>
        public void Execute_OK()
        {
            if (IsPrepareModeSelected)
            {
                if (IsWizardEnabled)
                    Execute_CancelWizard();
                else SelectedPrepareMode = null;
            }
            else
            {
                InitialSelection?.Clear();

                // end all active commands
                CommandHandler.GetInstance()?.EndAllCommands();
            }
        }

        /// <summary>
        /// The OK command can run only while OKEnabled is true; SetOKEnabled is a method form of
        /// the same setter.
        /// </summary>
        public bool CanExecute_OK() => OKEnabled;

        public void SetOKEnabled(bool enabled) => OKEnabled = enabled;

        private bool mOKEnabled = true;
        public bool OKEnabled
        {
            get => mOKEnabled;
            set
            {
                if (mOKEnabled != value)
                {
                    mOKEnabled = value;
                    NotifyPropertyChanged("OKEnabled");
                    NotifyPropertyChanged("ModeCanBeClosed");
                    // Tells the OK command to query CanExecute_OK again for the new value.
                    OKCommand?.RaiseCanExecuteChanged(null);
                }
            }
        }

        private void OnObjectAdded(object sender, object obj)
        {
        }

        /// <summary>
        /// When a removed nested part is one of the selected parts, its handlers are detached and
        /// it is dropped from mSelectedParts directly. No notifications are raised and the mode
        /// lists are not rebuilt.
        /// </summary>
        private void OnObjectRemoved(object sender, object obj)
        {
            if (obj is NestedPart np)
            {
                if (!mSelectedParts.IsNullOrEmpty())
                {
                    foreach (var item in mSelectedParts)
                    {
                        var itemPart = item?.Part;
                        if (itemPart != null && item == np)
                        {
                            itemPart.FieldChanged -= OnPartFieldChanged;
                            itemPart.ObjectAdded -= OnPartObjectAdded;
                            itemPart.ObjectRemoved -= OnPartObjectRemoved;

                            mSelectedParts.Remove(item);

                            // Leaving the loop right after Remove keeps foreach from advancing an
                            // enumerator over the modified list, which would throw.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The part-related properties are announced again for every selection change, since
        /// OperationsEnabled and OperationsPrepEnabled read the command context's selection
        /// directly. SelectedParts is replaced only in the multi-part case below; with one fixed
        /// part it stays as SetFixedParts set it.
        /// </summary>
        private void OnSelectionChanged(object pSender)
        {
            if (pSender == null)
                return;

            if (pSender is ObjectSelection selection)
            {
                // With several fixed parts, the selection decides which of them are worked on,
                // unless an open mode supports only one part. That mode keeps its part even when
                // the selection moves elsewhere.
                if (HasMultipleParts && !IsSinglePartPrepareModeSelected)
                {
                    // extract parts from selection
                    SelectedParts = GetSelectedParts(selection);

                    // display multi-part message
                    NotifyPropertyChanged("SelectedPrepareMode");
                }

                NotifyPropertyChanged("PartIcon");
                NotifyPropertyChanged("PartName");

                NotifyPropertyChanged("OperationsEnabled");
                NotifyPropertyChanged("OperationsPrepEnabled");

                NotifyPropertyChanged("WizardPrevEnabled");
                NotifyPropertyChanged("WizardNextEnabled");
                NotifyPropertyChanged("WizardCancelShown");
            }
        }

        /// <summary>
        /// Maps every selected object to the nested part it belongs to and returns the distinct
        /// parts in selection order. Nested parts are taken as they are and info entities through
        /// their NestedPart. Prep lines, screw channels, feature curves, pontic positions, mill
        /// boundaries and implant interface corners go through the blank model's FindPartOf. Null
        /// objects, other types and lookups without a result are skipped. Example: selecting part P
        /// and a prep line of P yields [P] once.
        /// </summary>
        private List<NestedPart> GetSelectedParts(ObjectSelection selection)
        {
            if (selection == null)
                return new List<NestedPart>(0);

            var objs = selection.GetObjects();
            if (objs == null)
                return new List<NestedPart>(0);

            // Looked up once for all objects; when it is null, the FindPartOf branches add
            // nothing.
            var blankModel = ((Globals)Globals.GetInstance())?.GetCommandContext()?.BlankModel;

            // The object count is the upper bound on distinct parts, so it serves as the capacity.
            List<NestedPart> parts = new List<NestedPart>(objs.Length);
            foreach (var obj in objs)
            {
                if (obj == null)
                    continue;

                if (obj is NestedPart np && !parts.Contains(np))
                    parts.Add(np);
                else if (obj is PartInfoEntity pie && !parts.Contains(pie.NestedPart))
                    parts.Add(pie.NestedPart);
                else if (obj is PrepLine pl)
                {
                    var plNp = blankModel?.FindPartOf(pl);
                    if (plNp != null && !parts.Contains(plNp))
                        parts.Add(plNp);
                }
                else if (obj is ScrewChannel sc)
                {
                    var scNp = blankModel?.FindPartOf(sc);
                    if (scNp != null && !parts.Contains(scNp))
                        parts.Add(scNp);
                }
                else if (obj is FeatureCurve fc)
                {
                    var fcNp = blankModel?.FindPartOf(fc);
                    if (fcNp != null && !parts.Contains(fcNp))
                        parts.Add(fcNp);
                }
                else if (obj is PonticPos pp)
                {
                    var ppNp = blankModel?.FindPartOf(pp);
                    if (ppNp != null && !parts.Contains(ppNp))
                        parts.Add(ppNp);
                }
                else if (obj is MillBoundary mb)
                {
                    var mbNp = blankModel?.FindPartOf(mb);
                    if (mbNp != null && !parts.Contains(mbNp))
                        parts.Add(mbNp);
                }
                else if (obj is ImplantInterfaceCorner tic)
                {
                    var ticNp = blankModel?.FindPartOf(tic);
                    if (ticNp != null && !parts.Contains(ticNp))
                        parts.Add(ticNp);
                }
            }

            return parts;
        }

        /// <summary>
        /// Returns true when PrepareModes holds a mode with this key and that mode was opened. The
        /// sub-key is stored before the search, so it stays set even when no mode matches, until
        /// TakePrepareModeSubKey reads it.
        /// </summary>
        private bool OnSetToPrepareMode(string modeKey, string subKey)
        {
            if (String.IsNullOrEmpty(modeKey))
                return false;

            mPrepareModeSubKey = subKey;

            if (PrepareModes != null)
            {
                foreach (var item in PrepareModes)
                {
                    if (item != null && item.ModeKey == modeKey)
                    {
                        SelectedPrepareMode = item;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Null unless the current scene view is a PrepareNestedSceneView.
        /// </summary>
        public List<object> FeatureDataObjects
        {
            get
            {
                var curView = ModelViewHandler.Instance?.CurrentSceneView as PrepareNestedSceneView;
                return curView?.FeatureDataObjects;
            }
        }

        /// <summary>
        /// One selected part with a Part shows its type image. Any other non-empty selection shows
        /// the list symbol, and no selection shows the select symbol.
        /// </summary>
        public ImageSource PartIcon
        {
            get
            {
                var nPart = SelectedPart;
                if (nPart?.Part != null)
                {
                    return ObjectImages.GetTypeImage(nPart.Part.Type);
                }
                else if (SelectedParts != null && SelectedParts.Count > 0)
                {
                    return ImageHandler.GetImage("listMode_symbols_32");
                }
                else
                    return ImageHandler.GetImage("Select_32");
            }
        }

        /// <summary>
        /// Follows the same cases as PartIcon, giving the part name, a translated "Various", or a
        /// translated "No part selected".
        /// </summary>
        public string PartName
        {
            get
            {
                var nPart = SelectedPart;
                if (nPart?.Part != null)
                    return nPart.Part.Name;
                else if (!SelectedParts.IsNullOrEmpty())
                    return MultiLanguageUtil.TranslateStringID("General_Various", "Various");
                else
                    return MultiLanguageUtil.TranslateStringID("ModelView_Info_NoPart", "No part selected");
            }
        }

        /// <summary>
        /// Any field change other than autofeaturedetected on a selected part sets
        /// AutoDetectedFeaturesApproved, which clears the auto-detected flag on every selected
        /// part. A part type change also rebuilds PrepareModes and PrepareModesBasic, since
        /// PrepareMode builds the mode items from the part.
        /// </summary>
        private void OnPartFieldChanged(object sender, string field)
        {
            if (sender is NestedPart || sender is Part)
            {
                if (field != "autofeaturedetected")
                    AutoDetectedFeaturesApproved = true;
            }

            if (field == "parttype")
            {
                NotifyPropertyChanged("PartIcon");
                EvaluatePrepareModes();
                SetBasicPrepareModes();
            }
        }
        /// <summary>
        /// Adding or removing an object on a selected part clears the auto-detected flags of all
        /// selected parts, the same way a field change does.
        /// </summary>
        private void OnPartObjectAdded(object sender, object added)
        {
            if (sender is NestedPart || sender is Part)
            {
                AutoDetectedFeaturesApproved = true;
            }
        }
        private void OnPartObjectRemoved(object sender, object removed)
        {
            if (sender is NestedPart || sender is Part)
            {
                AutoDetectedFeaturesApproved = true;
            }
        }

        /// <summary>
        /// True when SelectedParts holds exactly one part, or when the command context has exactly
        /// one nested part selected.
        /// </summary>
        public bool OperationsEnabled
        {
            get
            {
                if (SelectedPart != null)
                    return true;

                if (((Globals)Globals.GetInstance()).GetCommandContext()?.ExactlyOneObjectSelected<NestedPart>() != null)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Like OperationsEnabled, except that a single selected prep line also enables it.
        /// </summary>
        public bool OperationsPrepEnabled
        {
            get
            {
                if (SelectedPart != null)
                    return true;

                if (((Globals)Globals.GetInstance()).GetCommandContext().ExactlyOneObjectSelected<NestedPart>() != null)
                    return true;

                if (((Globals)Globals.GetInstance()).GetCommandContext().ExactlyOneObjectSelected<PrepLine>() != null)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// False at the first workflow step, and whenever UpdatePrevious found no earlier workflow
        /// mode.
        /// </summary>
        public bool WizardPrevEnabled => PreviousPrepareModeItem != null;

        /// <summary>
        /// Next is offered for any following ordinary mode, but for the final CheckOKMode only when
        /// WizardStep_OK permits the OK step. WizardCancelShown is its counterpart at the end. With
        /// CheckOKMode next, exactly one of the two is true; with an ordinary mode next, both are.
        /// </summary>
        public bool WizardNextEnabled => NextPrepareModeItem != null && (NextPrepareModeItem != CheckOKMode ||
            WizardStep_OK.IsOkStepPermitted);

        public bool WizardCancelShown => NextPrepareModeItem != null && (NextPrepareModeItem != CheckOKMode ||
            !WizardStep_OK.IsOkStepPermitted);

        public double ItemWidth => 59;
        public double ItemHeight => 29;

        /// <summary>
        /// Each text is looked up by string ID, with the English text as the fallback.
        /// </summary>
        public string InfoLabel => MultiLanguageUtil.TranslateStringID("Compact_Wizard_InfoTitle", "Continue with one of these steps:");
        public string InfoText => MultiLanguageUtil.TranslateStringID("Compact_Wizard_InfoDescr", 
            "● Check part(s) and select features\n● Starting a preparation mode from the toolbar\n● Launch the wizard to guide through necessary steps");

        public string WizardQuestLabel => MultiLanguageUtil.TranslateStringID("Compact_Wizard_FreeWizardTitle", "Free and Wizard - What's the difference?");
        public string WizardQuestText => MultiLanguageUtil.TranslateStringID("Compact_Wizard_FreeWizardDescr", 
            "In Free mode, you are able to select and modify part features for your models. All preparation modes can be accesses directly.\n" +
            "The wizard will guide you through all important steps by using 'Next'. You have the flexibility to move back and foreward, but also reach optional modes.");

        /// <summary>
        /// The control shown for the open mode; its DataContext supplies SupportsEditModel.
        /// </summary>
        public FrameworkElement CurrentControl
        {
            get { return mCurrentControl; }
            set
            {
                if (mCurrentControl != value)
                {
                    mCurrentControl = value;
                    NotifyPropertyChanged("CurrentControl");
                }
            }
        }

        /// <summary>
        /// Null when no control is set or its DataContext does not implement ISupportsEditModel. In
        /// that case the edit-accept command cannot execute and command events change nothing.
        /// </summary>
        public ISupportsEditModel SupportsEditModel => CurrentControl?.DataContext as ISupportsEditModel;

        private ObservableCollection<PrepareModeItem> mPrepareModes;
        /// <summary>
        /// The icon properties are announced again here, although the previous and next items
        /// themselves change only in UpdateWorkflowRelatedItems.
        /// </summary>
        public ObservableCollection<PrepareModeItem> PrepareModes
        {
            get { return mPrepareModes; }
            set
            {
                if (mPrepareModes != value)
                {
                    mPrepareModes = value;
                    NotifyPropertyChanged("PrepareModes");
                    NotifyPropertyChanged("PreviousPrepareModeIcon");
                    NotifyPropertyChanged("PreviousPrepareModeIconNeg");
                    NotifyPropertyChanged("NextPrepareModeIcon");
                    NotifyPropertyChanged("NextPrepareModeIconNeg");
                }
            }
        }

        private PrepareModeItem mSelectedPrepareMode;

        /// <summary>
        /// Null means no mode is open. Each change recomputes the previous and next wizard items.
        /// It also resets IsEditAcceptAvailable, which in turn makes OK available again.
        /// </summary>
        public PrepareModeItem SelectedPrepareMode
        {
            get { return mSelectedPrepareMode; }
            set
            {
                if (mSelectedPrepareMode != value)
                {
                    mSelectedPrepareMode = value;
                    NotifyPropertyChanged("SelectedPrepareMode");
                    NotifyPropertyChanged("IsPrepareModeSelected");
                    NotifyPropertyChanged("IsModeOrSelectionActiveSelected");
                    NotifyPropertyChanged("IsWizardShown");
                    NotifyPropertyChanged("ModeCanBeClosed");

                    // depending on mode..
                    UpdateWorkflowRelatedItems();

                    // A newly opened mode starts with no pending edit to accept.
                    IsEditAcceptAvailable = false;
                }
            }
        }

        /// <summary>
        /// While this is true, command running and ended events are ignored, so commands run during
        /// the set-up of a new mode do not toggle edit-accept.
        /// </summary>
        private bool mIsNewPrepareModeInit;
        public bool IsNewPrepareModeInit
        {
            get { return mIsNewPrepareModeInit; }
            set
            {
                if (mIsNewPrepareModeInit != value)
                {
                    mIsNewPrepareModeInit = value;
                    NotifyPropertyChanged("IsNewPrepareModeInit");
                }
            }
        }

        public bool IsPrepareModeSelected => SelectedPrepareMode != null;

        /// <summary>
        /// True only when a mode is open and that mode does not support several parts;
        /// OnSelectionChanged then leaves SelectedParts alone.
        /// </summary>
        public bool IsSinglePartPrepareModeSelected => SelectedPrepareMode != null && !SelectedPrepareMode.SupportMultipleParts;

        /// <summary>
        /// The wizard start area is shown only when no mode is open and exactly one part is
        /// selected.
        /// </summary>
        public bool IsWizardShown => !IsPrepareModeSelected && SelectedPart != null;

        private bool mIsFreeModeSelected;

        /// <summary>
        /// Set from outside this class; it feeds only IsModeOrSelectionActiveSelected and
        /// ModeCanBeClosed.
        /// </summary>
        public bool IsFreeModeSelected
        {
            get { return mIsFreeModeSelected; }
            set
            {
                if (mIsFreeModeSelected != value)
                {
                    mIsFreeModeSelected = value;
                    NotifyPropertyChanged("IsFreeModeSelected");
                    NotifyPropertyChanged("IsModeOrSelectionActiveSelected");
                    NotifyPropertyChanged("ModeCanBeClosed");
                }
            }
        }

        public bool IsModeOrSelectionActiveSelected => IsPrepareModeSelected || IsFreeModeSelected;

        /// <summary>
        /// Closing is offered only outside the wizard, with a mode or free mode active, OK enabled
        /// and no edit waiting for acceptance.
        /// </summary>
        public bool ModeCanBeClosed => IsModeOrSelectionActiveSelected && !IsWizardEnabled && OKEnabled && IsOKAvailable;

        /// <summary>
        /// Runs on every mode change. The label, icon and wizard button properties announced here
        /// all derive from the two items set by UpdatePrevious and UpdateNext.
        /// </summary>
        private void UpdateWorkflowRelatedItems()
        {
            UpdatePrevious();
            UpdateNext();

            NotifyPropertyChanged("PreviousPrepareModeIcon");
            NotifyPropertyChanged("PreviousPrepareModeIconNeg");
            NotifyPropertyChanged("NextPrepareModeIcon");
            NotifyPropertyChanged("NextPrepareModeIconNeg");

            NotifyPropertyChanged("PreviousPrepareModeLabel");
            NotifyPropertyChanged("NextPrepareModeLabel");

            NotifyPropertyChanged("WizardPrevEnabled");
            NotifyPropertyChanged("WizardNextEnabled");
            NotifyPropertyChanged("WizardCancelShown");
        }

        /// <summary>
        /// Finds the workflow step before the open mode. Take PrepareModes as [A(workflow),
        /// X(special), B(workflow), C(workflow)], so PrepareModesBasic is [A, B, C]. No open mode
        /// gives C, the last step. B gives A, and A gives null. X is not in the basic list, so it
        /// counts as following the nearest workflow mode above it in PrepareModes and gives A.
        /// CheckOKMode is in neither list and gives null.
        /// </summary>
        private void UpdatePrevious()
        {
            if (PrepareModesBasic.IsNullOrEmpty() || PrepareModes.IsNullOrEmpty())
            {
                PreviousPrepareModeItem = null;
                return;
            }

            PrepareModeItem item = null;

            try
            {
                if (SelectedPrepareMode == null)
                    item = PrepareModesBasic[PrepareModesBasic.Count - 1];
                else
                {
                    int index = -1;
                    int modeIdx = PrepareModesBasic.IndexOf(SelectedPrepareMode);

                    // check for instance of special mode being part of workflow, in this case plug it into orders
                    if (modeIdx == -1)
                    {
                        modeIdx = PrepareModes.IndexOf(SelectedPrepareMode);

                        // means special mode, now determine if it is part of workflow
                        if (modeIdx != -1)
                        {
                            bool specWorkfFound = false;
                            PrepareModeItem specMode = null;
                            // Walks up from the special mode to the nearest workflow mode. If
                            // there is none, index stays -1 and there is no previous step.
                            for (int i = modeIdx - 1; i >= 0; i--)
                            {
                                var specItem = PrepareModes[i];
                                if (specItem != null && specItem.Category == PrepareModeCategory.Workflow)
                                {
                                    specWorkfFound = true;
                                    specMode = specItem;
                                    break;
                                }
                            }

                            if (specWorkfFound && specMode != null)
                            {
                                // get mode before this mode
                                index = PrepareModesBasic.IndexOf(specMode);
                            }
                        }
                    }
                    else
                        index = modeIdx - 1;

                    if (index < 0)
                        item = null;
                    else
                        item = PrepareModesBasic[index];
                }
            }
            catch (System.Exception ex)
            {
                InformationBoxButtons btn = InformationBoxButtons.OK;
                InformationBoxIcon icon = InformationBoxIcon.Error;
                string capt = ((Globals)Globals.GetInstance()).TranslatedAppName;

                string msg = ex.Message;

                CustomMessageBox.ShowMessageBox(msg, capt, btn, icon);
            }

            PreviousPrepareModeItem = item;
        }
        /// <summary>
        /// Mirror of UpdatePrevious looking forward, and it needs only PrepareModesBasic to be
        /// non-empty. With the same lists, no open mode gives A, the first step, and A gives B. C
        /// gives CheckOKMode, and X gives B, the nearest workflow mode below it. A special mode
        /// with no workflow mode below it, or CheckOKMode itself, also gives CheckOKMode.
        /// </summary>
        private void UpdateNext()
        {
            if (PrepareModesBasic.IsNullOrEmpty())
            {
                NextPrepareModeItem = null;
                return;
            }

            PrepareModeItem item = null;

            try
            {
                if (SelectedPrepareMode == null)
                    item = PrepareModesBasic[0];
                else
                {
                    int index = -1;
                    int modeIdx = PrepareModesBasic.IndexOf(SelectedPrepareMode);

                    // check for instance of special mode being part of workflow, in this case plug it into orders
                    if (modeIdx == -1)
                    {
                        modeIdx = PrepareModes.IndexOf(SelectedPrepareMode);

                        // means special mode, now determine if it is part of workflow
                        if (modeIdx != -1)
                        {
                            bool specWorkfFound = false;
                            PrepareModeItem specMode = null;
                            // Walks down from the special mode to the nearest workflow mode. If
                            // none is found, index stays -1 and the step below becomes
                            // CheckOKMode.
                            for (int i = modeIdx + 1; i < PrepareModes.Count; i++)
                            {
                                var specItem = PrepareModes[i];
                                if (specItem != null && specItem.Category == PrepareModeCategory.Workflow)
                                {
                                    specWorkfFound = true;
                                    specMode = specItem;
                                    break;
                                }
                            }

                            if (specWorkfFound && specMode != null)
                            {
                                // get mode after this mode
                                index = PrepareModesBasic.IndexOf(specMode);
                            }
                        }
                    }
                    else
                        index = modeIdx + 1;

                    // An index past the end means the workflow is finished, so the synthetic
                    // completion step follows.
                    if (index < 0 || index >= PrepareModesBasic.Count)
                        item = CheckOKMode;
                    else
                        item = PrepareModesBasic[index];
                }
            }
            catch (System.Exception ex)
            {
                InformationBoxButtons btn = InformationBoxButtons.OK;
                InformationBoxIcon icon = InformationBoxIcon.Error;
                string capt = ((Globals)Globals.GetInstance()).TranslatedAppName;

                string msg = ex.Message;

                CustomMessageBox.ShowMessageBox(msg, capt, btn, icon);
            }

            NextPrepareModeItem = item;
        }

        private PrepareModeItem mPreviousPrepareModeItem;
        public PrepareModeItem PreviousPrepareModeItem
        {
            get { return mPreviousPrepareModeItem; }
            set
            {
                if (mPreviousPrepareModeItem != value)
                {
                    mPreviousPrepareModeItem = value;
                    NotifyPropertyChanged("PreviousPrepareModeItem");
                }
            }
        }

        private PrepareModeItem mNextPrepareModeItem;
        public PrepareModeItem NextPrepareModeItem
        {
            get { return mNextPrepareModeItem; }
            set
            {
                if (mNextPrepareModeItem != value)
                {
                    mNextPrepareModeItem = value;
                    NotifyPropertyChanged("NextPrepareModeItem");
                }
            }
        }

        /// <summary>
        /// Without a previous step the icons fall back to the acceptNo image, while the next-step
        /// icons are simply null.
        /// </summary>
        public ImageSource PreviousPrepareModeIcon
        {
            get
            {
                if (PreviousPrepareModeItem != null)
                    return PreviousPrepareModeItem.Icon;
                else
                    return ImageHandler.GetImage("acceptNo_32");
            }
        }
        public ImageSource PreviousPrepareModeIconNeg
        {
            get
            {
                if (PreviousPrepareModeItem != null)
                    return PreviousPrepareModeItem.IconNeg;
                else
                    return ImageHandler.GetImage("acceptNo_32", true);
            }
        }
        public ImageSource NextPrepareModeIcon
        {
            get
            {
                if (NextPrepareModeItem != null)
                    return NextPrepareModeItem.Icon;
                else
                    return null;
            }
        }
        public ImageSource NextPrepareModeIconNeg
        {
            get
            {
                if (NextPrepareModeItem != null)
                    return NextPrepareModeItem.IconNeg;
                else
                    return null;
            }
        }

        /// <summary>
        /// Both labels show a translated "-" when there is no item.
        /// </summary>
        public string PreviousPrepareModeLabel
        {
            get
            {
                if (PreviousPrepareModeItem == null)
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                else
                    return PreviousPrepareModeItem.Label;
            }
        }
        public string NextPrepareModeLabel
        {
            get
            {
                if (NextPrepareModeItem == null)
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
                else
                    return NextPrepareModeItem.Label;
            }
        }

        private ObservableCollection<PrepareModeItem> mPrepareModesBasic;
        public ObservableCollection<PrepareModeItem> PrepareModesBasic
        {
            get { return mPrepareModesBasic; }
            set
            {
                if (mPrepareModesBasic != value)
                {
                    mPrepareModesBasic = value;
                    NotifyPropertyChanged("PrepareModesBasic");
                    NotifyPropertyChanged("PreviousPrepareModeIcon");
                    NotifyPropertyChanged("PreviousPrepareModeIconNeg");
                    NotifyPropertyChanged("NextPrepareModeIcon");
                    NotifyPropertyChanged("NextPrepareModeIconNeg");
                }
            }
        }

        /// <summary>
        /// Always assigns a new collection, so after the first call PrepareModesBasic is never
        /// null, and it is empty when PrepareModes is null. Items keep their order from
        /// PrepareModes; UpdatePrevious and UpdateNext rely on that order.
        /// </summary>
        private void SetBasicPrepareModes()
        {
            List<PrepareModeItem> basicItems = new List<PrepareModeItem>();
            if (PrepareModes != null)
            {
                foreach (var item in PrepareModes)
                {
                    if (item != null && item.Category == PrepareModeCategory.Workflow)
                        basicItems.Add(item);
                }
            }
            PrepareModesBasic = new ObservableCollection<PrepareModeItem>(basicItems);
        }

        private PrepareModeItem mCheckOKMode;
        /// <summary>
        /// Created on first use and reused afterwards, so the reference comparisons in
        /// WizardNextEnabled and WizardCancelShown hold. It belongs to neither mode list and marks
        /// the end of the wizard.
        /// </summary>
        public PrepareModeItem CheckOKMode
        {
            get
            {
                if (mCheckOKMode == null)
                    mCheckOKMode = new PrepareModeItem("checkOK", MultiLanguageUtil.TranslateStringID("Compact_Wizard_Complete", "Complete wizard"), "accept_neg_64", PrepareModeCategory.Workflow, false);

                return mCheckOKMode;
            }
        }

        /// <summary>
        /// Both methods only copy the neighbour computed on the last mode change; a null neighbour
        /// closes the open mode.
        /// </summary>
        public void ChangeToPreviousPrepareMode()
        {
            SelectedPrepareMode = PreviousPrepareModeItem;
        }
        public void ChangeToNextPrepareMode()
        {
            SelectedPrepareMode = NextPrepareModeItem;
        }

        /// <summary>
        /// In the wizard the part type decision moves on to the next step; outside it, the mode is
        /// closed.
        /// </summary>
        public void OnPartTypeDecision()
        {
            if (IsWizardEnabled)
                ChangeToNextPrepareMode();
            else SelectedPrepareMode = null;
        }

        /// <summary>
        /// The first object of the last ChangeToFeatureDataObjectPrepareMode call; it is set even
        /// when no mode matched.
        /// </summary>
        public object FeatureDataObject { get; private set; }

        private string mPrepareModeSubKey;

        /// <summary>
        /// The sub-key (e.g. the type of feature curve) of the mode a SetPrepareMode command asked
        /// for last; read once by the panel that builds the mode's control.
        /// </summary>
        public string TakePrepareModeSubKey()
        {
            string subKey = mPrepareModeSubKey;
            mPrepareModeSubKey = null;
            return subKey;
        }

        /// <summary>
        /// The first object decides the mode key, and a mode with that key must exist in
        /// PrepareModes for the method to return true. An empty or null list, or a null first
        /// object, returns false without touching FeatureDataObject.
        /// </summary>
        private bool ChangeToFeatureDataObjectPrepareMode(List<object> featureDataObjects)
        {
            if (featureDataObjects.IsNullOrEmpty())
                return false;

            var first = featureDataObjects[0];
            if (first == null)
                return false;

            FeatureDataObject = first;

            string key = String.Empty;
            // For a nested part, the partType mode is chosen only if some non-null object in the
            // list implements IPartType. Otherwise the key stays empty and no mode is opened.
            if (CommonUtil.IsFromBaseType(typeof(NestedPart), first))
            {
                foreach (var obj in featureDataObjects.WhereNotNull())
                {
                    if (obj is IPartType pt)
                    {
                        key = "partType";
                        break;
                    }
                }
            }
            else if (first is PrepLine pl)
                key = "prepLine";
            else if (first is PonticPos pp)
                key = "pontic";
            else if (first is FeatureCurve fc)
                key = "featureCurve";
            else if (first is ScrewChannel sc)
            {
                // A screw channel of undefined type opens the implantInterface mode; any other
                // type opens the hole mode.
                if (sc.Type == ScrewChannelType.Undefined)
                    key = "implantInterface";
                else
                    key = "hole";
            }
            else if (first is Locator loc)
                key = "locator";
            else if (first is String str)
            {
                key = str;
                // A string names the mode key directly, and a second string, if present, becomes
                // the sub-key read by TakePrepareModeSubKey. Example: ["featureCurve", "x"]
                // selects the featureCurve mode with sub-key x.
                mPrepareModeSubKey = featureDataObjects.Count > 1 ? featureDataObjects[1] as string : null;
            }

            if (!String.IsNullOrEmpty(key) && PrepareModes != null)
            {
                foreach (var item in PrepareModes.WhereNotNull())
                {
                    if (item.ModeKey == key)
                    {
                        SelectedPrepareMode = item;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Indicates if to start with automatic wizard handling.
        /// </summary>
        public bool StartWithAutomaticWizard { get; set; }

        /// <summary>
        /// Indicates if to continue the workflow after the last work step.
        /// </summary>
        public bool ContinueWorkflowAfterLastPrepareMode { get; set; }

        /// <summary>
        /// Read from the shared WizardStep_PreparePartInqueue_OK instance, which OnClose and
        /// OnCancel reset.
        /// </summary>
        public bool IsLoadPartWorkflow => WizardStep_PreparePartInqueue_OK.Instance.PartsLoadIntoBlank;

        /// <summary>
        /// True when another blank can be loaded or an existing blank can take parts; false when
        /// there is no load handler.
        /// </summary>
        public bool CanLoadInBlank
        {
            get
            {
                var loadHandler = LoadObjectHandler.Instance;
                return loadHandler != null && (loadHandler.CanLoadMoreBlanks || loadHandler.CanLoadIntoExistingBlanks());
            }
        }

        public List<NestedPart> FixedParts { get; private set; }

        /// <summary>
        /// Decides whether the selection chooses among the parts and whether the multi-part mode
        /// list can be used.
        /// </summary>
        public bool HasMultipleParts => FixedParts != null && FixedParts.Count > 1;

        /// <summary>
        /// Copies the given list, so later changes to the caller's list do not reach FixedParts;
        /// null becomes an empty list. Several parts are nested into the initial blank model and
        /// left for the selection to choose from. One part, or none, becomes SelectedParts
        /// directly, from a separate copy. Then it subscribes to each part's messages and sets
        /// HasPartMessages when any part has an error message.
        /// </summary>
        public void SetFixedParts(List<NestedPart> nParts)
        {
            FixedParts = nParts != null ? new List<NestedPart>(nParts) : new List<NestedPart>(0);
            if (HasMultipleParts)
            {
                // SelectedParts is not touched in this branch; it changes only when
                // OnSelectionChanged picks parts.
                fmHyperDent.AppLogic.AutoNester.NestPartsInBlank(InitialModel, FixedParts, NestingLocation.Back, true, true);
            }
            else SelectedParts = nParts != null ? new List<NestedPart>(nParts) : new List<NestedPart>(0);

            bool newMsgsAvail = false;
            if (FixedParts != null)
            {
                foreach (var nPart in FixedParts)
                {
                    if (nPart?.Part?.Messages != null)
                    {
                        nPart.Part.Messages.MessagesChanged += OnMessagesChanged;

                        if (!newMsgsAvail && nPart.Part.HasErrorMessage())
                            newMsgsAvail = true;
                    }
                }
            }
            HasPartMessages = newMsgsAvail;

            NotifyPropertyChanged("CanLoadPartsInBlank");

            NotifyPropertyChanged("WizardNextEnabled");
            NotifyPropertyChanged("WizardCancelShown");
            NotifyPropertyChanged("HasMultipleParts");
        }

        /// <summary>
        /// Recomputes HasPartMessages over all fixed parts on any message change, without using the
        /// sender, then announces CanLoadPartsInBlank and the wizard button properties again.
        /// </summary>
        private void OnMessagesChanged(object sender)
        {
            bool newMsgsAvail = false;
            if (FixedParts != null)
            {
                foreach (var nPart in FixedParts)
                {
                    if (nPart?.Part?.Messages != null && !newMsgsAvail && nPart.Part.HasErrorMessage())
                        newMsgsAvail = true;
                }
            }
            HasPartMessages = newMsgsAvail;

            NotifyPropertyChanged("CanLoadPartsInBlank");

            NotifyPropertyChanged("WizardNextEnabled");
            NotifyPropertyChanged("WizardCancelShown");
        }

        /// <summary>
        /// Set only when exactly one part is selected. Zero or several parts give null, which the
        /// single-part properties treat as no part.
        /// </summary>
        public NestedPart SelectedPart
        {
            get
            {
                if (SelectedParts == null || SelectedParts.Count != 1)
                    return null;
                else return SelectedParts[0];
            }
        }

        private List<NestedPart> mSelectedParts;
        /// <summary>
        /// Moves the part event handlers from the old list to the new one and rebuilds both mode
        /// lists for the new parts. It publishes the list as PartsToPrepare and announces every
        /// property derived from the selection again. There is no equality check, so assigning the
        /// same list detaches and reattaches the same handlers.
        /// </summary>
        public List<NestedPart> SelectedParts
        {
            get { return mSelectedParts; }
            set
            {
                if (mSelectedParts != null)
                {
                    foreach (var item in mSelectedParts)
                    {
                        var itemPart = item?.Part;
                        if (itemPart != null)
                        {
                            itemPart.FieldChanged -= OnPartFieldChanged;
                            itemPart.ObjectAdded -= OnPartObjectAdded;
                            itemPart.ObjectRemoved -= OnPartObjectRemoved;
                        }
                    }
                }

                mSelectedParts = value;

                NotifyPropertyChanged("SelectedParts");
                if (mSelectedParts != null)
                {
                    foreach (var item in mSelectedParts)
                    {
                        var itemPart = item?.Part;
                        if (itemPart != null)
                        {
                            itemPart.FieldChanged += OnPartFieldChanged;
                            itemPart.ObjectAdded += OnPartObjectAdded;
                            itemPart.ObjectRemoved += OnPartObjectRemoved;
                        }
                    }
                }

                // Must follow the assignment, because both lists are built from the new
                // SelectedParts.
                EvaluatePrepareModes();
                SetBasicPrepareModes();

                PrepareObjectGlobals.Instance.PartsToPrepare = mSelectedParts;

                NotifyPropertyChanged("SelectedPart");
                NotifyPropertyChanged("PartIcon");
                NotifyPropertyChanged("PartName");

                NotifyPropertyChanged("OperationsEnabled");
                NotifyPropertyChanged("OperationsPrepEnabled");

                NotifyPropertyChanged("WizardPrevEnabled");
                NotifyPropertyChanged("WizardNextEnabled");
                NotifyPropertyChanged("WizardCancelShown");
                NotifyPropertyChanged("IsWizardShown");

                NotifyPropertyChanged("AutoDetectedFeaturesShown");
                NotifyPropertyChanged("AutoDetectedFeaturesFixedShown");
                NotifyPropertyChanged("AutoDetectedFeaturesApproved");
            }
        }

        /// <summary>
        /// With several fixed parts, the mode list depends on how many are selected. None gives the
        /// multi-part list for an empty set, one gives the single-part list for that part, and more
        /// give the multi-part list for all of them. With one fixed part, the single-part list is
        /// built from SelectedPart, which is null unless exactly one part is selected.
        /// </summary>
        private void EvaluatePrepareModes()
        {
            if (HasMultipleParts)
            {
                int count = mSelectedParts?.Count ?? 0;
                if (count == 0)
                    PrepareModes = new ObservableCollection<PrepareModeItem>(PrepareMode.GetPrepareModeItemsMultipleParts(new List<NestedPart>(0)));
                else if (count == 1)
                    PrepareModes = new ObservableCollection<PrepareModeItem>(PrepareMode.GetPrepareModeItems(SelectedPart));
                else PrepareModes = new ObservableCollection<PrepareModeItem>(PrepareMode.GetPrepareModeItemsMultipleParts(SelectedParts));
            }
            else PrepareModes = new ObservableCollection<PrepareModeItem>(PrepareMode.GetPrepareModeItems(SelectedPart));
        }

        public void ZoomToParts(IModelView modelView)
        {
            var modelScene = modelView?.Controller?.Scene;
            if (modelScene != null)
                modelScene.ZoomAllImmediate();
        }

        /// <summary>
        /// Hides everything first, so only the selected parts stay visible; ShowAll undoes this.
        /// </summary>
        public void ShowCurrentParts(IModelView modelView)
        {
            var modelScene = modelView?.Controller?.Scene;
            if (modelScene != null)
            {
                modelScene.HideAll();

                if (SelectedParts != null)
                {
                    foreach (var part in SelectedParts)
                        modelScene.Show(part, true);
                }
            }
        }

        public void ShowAll(IModelView modelView)
        {
            var modelScene = modelView?.Controller?.Scene;
            if (modelScene != null)
            {
                modelScene.ShowAll();
            }
        }

        /// <summary>
        /// Ctrl+A is always marked handled, but it selects all fixed parts only when no mode is
        /// open. The two selection flags are saved and restored in finally, so an exception in
        /// Clear or Add cannot leave them changed.
        /// </summary>
        private void AppKeyDown(KeyEventArgs e)
        {
            bool ctrlPressed = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            if (e.Key == Key.A && ctrlPressed)
            {
                if (SelectedPrepareMode == null && mInitialSelection != null)
                {
                    var oldDisableChanges = mInitialSelection.DisableChanges;
                    var oldEnableSelChange = mInitialSelection.EnableSelectionChangedEvent;

                    try
                    {
                        mInitialSelection.DisableChanges = false;
                        mInitialSelection.EnableSelectionChangedEvent = false;

                        mInitialSelection.Clear();
                        if (FixedParts != null)
                        {
                            foreach (var nPart in FixedParts)
                            {
                                if (nPart != null)
                                    mInitialSelection.Add(nPart);
                            }
                        }
                    }
                    finally
                    {
                        mInitialSelection.DisableChanges = oldDisableChanges;
                        mInitialSelection.EnableSelectionChangedEvent = oldEnableSelChange;
                    }
                }

                e.Handled = true;
            }
        }

        private bool mHasPartMessages = false;
        public bool HasPartMessages
        {
            get => mHasPartMessages;
            set
            {
                if (mHasPartMessages != value)
                {
                    mHasPartMessages = value;
                    NotifyPropertyChanged("HasPartMessages");
                }
            }
        }

        /// <summary>
        /// Loading is never blocked outside the load-part workflow. Inside it, any fixed part whose
        /// auto-detected features are not yet approved blocks loading. Otherwise a blank must be
        /// loadable and no fixed part may have an error message.
        /// </summary>
        public bool CanLoadPartsInBlank
        {
            get
            {
                if (IsLoadPartWorkflow)
                {
                    if (FixedParts != null)
                    {
                        foreach (var nPart in FixedParts.WhereNotNull())
                        {
                            if (nPart.Part != null && nPart.Part.IsAutoFeatureDetected)
                                return false;
                        }
                    }

                    return CanLoadInBlank && !HasPartMessages;
                }
                else return true;
            }
        }

        public void OnOKClose()
        {
            WizardStepManager.Instance.SetToWizardStep(WizardStep_OK.ID);
        }

        /// <summary>
        /// Ends the panel by moving to the next wizard step, LoadParts when part status in queue is
        /// enabled and CheckUp otherwise. In the load-into-blank workflow, the fixed parts are
        /// first checked against the blank height. They are then added to the first tray blank, the
        /// step named by NextStepID follows, and the workflow flag is reset.
        /// </summary>
        public void OnClose()
        {
            var appSettings = Sylenix.AppBase.Application.Instance?.AppSettings;

            // Without setting info, IsDisabled falls back to true and the option counts as
            // disabled. With info present and not disabled, an unset value counts as enabled and a
            // stored value is used as the bool.
            bool partStatInqueueDisabled = appSettings.GetInfo("partstatinqueue")?.IsDisabled ?? true;
            var partStatInqueueSetting = appSettings?.GetValue("partstatinqueue");
            bool partStatInqueueEnabled = !partStatInqueueDisabled && (partStatInqueueSetting != null ? (bool)partStatInqueueSetting : true);

            // release parts
            // try loading part together if a blank is existing
            if (WizardStep_PreparePartInqueue_OK.Instance.PartsLoadIntoBlank)
            {
                // A copy, so parts dropped after the height question remain in FixedParts.
                var useParts = FixedParts != null ? new List<NestedPart>(FixedParts) : new List<NestedPart>(0);

                var blankModel = ModelViewHandler.Instance?.CheckUpSceneView?.Model;
                // The height check runs only when the check-up model holds exactly one blank model
                // and that blank is neither a single-element nor a prefab-abutment blank.
                if (blankModel != null && FixedParts != null && blankModel.CountBlankmodels() == 1)
                {
                    var blank = blankModel.GetBlankmodelAt(0)?.GetBlank();
                    var blankType = blank?.Type;
                    var geom = blankType?.Geom;
                    if (geom != null && !geom.IsSingleElementBlank && !geom.IsPrefabAbutmentBlank)
                    {
                        List<NestedPart> heightCheckNestedParts = new List<NestedPart>(FixedParts.Count);
                        foreach (var nPart in FixedParts)
                        {
                            // Example: with a usable height of 20 and parts needing 18, 22 and 25,
                            // the last two are listed.
                            if (nPart != null && nPart.RequiredHeight > blankType.UsableHeight)
                                heightCheckNestedParts.Add(nPart);
                        }

                        // A single part that is too high gets its own question. Declining cancels
                        // the whole close through OnCancel, and no part is loaded.
                        if (heightCheckNestedParts.Count == 1)
                        {
                            var hcNestedPart = heightCheckNestedParts[0];
                            var hcMsg = new LocString("Compact_Prepare_PartLargerBlankHeight", "Part height '[pheight] mm' of '[name]' is larger than usable blank height '[bheight] mm'. Continue loading of part?");
                            hcMsg.InsertParameter("pheight", StringUtil.GetFormattedText((decimal)hcNestedPart.RequiredHeight, 2));
                            hcMsg.InsertParameter("name", hcNestedPart.Part.Name);
                            hcMsg.InsertParameter("bheight", StringUtil.GetFormattedText((decimal)blankType.UsableHeight, 2));

                            var hcBtn = InformationBoxButtons.OKCancel;
                            var hcIcon = InformationBoxIcon.Question;
                            var hcDecisionStyles = new InformationBoxDecisionStyle[] { new InformationBoxDecisionStyle() { Decision = InformationBoxResult.OK, IsAction = true }, new InformationBoxDecisionStyle() { Decision = InformationBoxResult.Cancel, IsAction = false } };

                            var hcResult = CustomMessageBox.ShowMessageBox(hcMsg.GetString(),
                                ((Globals)Globals.GetInstance()).TranslatedAppName, hcBtn, hcIcon, hcDecisionStyles);

                            // Only an explicit OK continues; any other result of the box counts as
                            // declining.
                            if (hcResult != InformationBoxResult.OK)
                            {
                                OnCancel();
                                return;
                            }
                        }
                        else if (heightCheckNestedParts.Count > 1)
                        {
                            // With several parts too high, one message lists each name and height.
                            // Declining removes only those parts from useParts, and the others are
                            // still loaded.
                            StringBuilder hcSB = new StringBuilder();
                            var hcMsg = new LocString("Compact_Prepare_PartLargerUsableHeight", "Height of the following parts is larger than usable blank height '[bheight] mm'. Should these parts be considered for loading?");
                            hcMsg.InsertParameter("bheight", StringUtil.GetFormattedText((decimal)blankType.UsableHeight, 2));
                            hcSB.Append(hcMsg.GetString());

                            foreach (var nPart in heightCheckNestedParts)
                            {
                                hcSB.AppendLine();
                                hcSB.Append("● ");
                                var hcNamePart = new LocString("Compact_Prepare_PartHeightList", "[name] - [pheight] mm");
                                hcNamePart.InsertParameter("name", nPart.Part.Name);
                                hcNamePart.InsertParameter("pheight", StringUtil.GetFormattedText((decimal)nPart.RequiredHeight, 2));
                                hcSB.Append(hcNamePart.GetString());
                            }

                            var hcBtn = InformationBoxButtons.OKCancel;
                            var hcIcon = InformationBoxIcon.Question;
                            var hcDecisionStyles = new InformationBoxDecisionStyle[] { new InformationBoxDecisionStyle() { Decision = InformationBoxResult.OK, IsAction = true }, new InformationBoxDecisionStyle() { Decision = InformationBoxResult.Cancel, IsAction = false } };

                            var hcResult = CustomMessageBox.ShowMessageBox(hcSB.ToString(),
                                ((Globals)Globals.GetInstance()).TranslatedAppName, hcBtn, hcIcon, hcDecisionStyles);

                            if (hcResult != InformationBoxResult.OK)
                            {
                                foreach (var nPart in heightCheckNestedParts)
                                {
                                    useParts.Remove(nPart);
                                }
                            }
                        }
                    }
                }

                // Makes the same step choice as OnCancel and the else branch below, before the
                // parts are added to the tray blank.
                if (partStatInqueueEnabled)
                    WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadParts.ID);
                else WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);

                // Parts go into the first blank of the tray model. Without a tray model or blank
                // none are added, but the steps still change.
                var trayModel = ModelViewHandler.Instance?.TraySceneView?.Model;
                if (trayModel != null)
                {
                    var trayBlank = trayModel.GetBlankmodelAt(0);
                    if (trayBlank != null)
                    {
                        foreach (var nPart in useParts.WhereNotNull())
                        {
                            trayBlank.AddPart(nPart.Part);
                        }
                    }
                }

                // either load directly or with part in queue
                var nextStep = WizardStep_PreparePartInqueue_OK.Instance.NextStepID;
                // Any other NextStepID leaves the step as it was set above.
                if (nextStep == WizardStep_LoadBlank.ID)
                    WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadBlank.ID);
                else if (nextStep == WizardStep_LoadPartsIntoBlank.ID)
                    WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadPartsIntoBlank.ID);

                // Reset so that IsLoadPartWorkflow and a later close no longer see the load
                // workflow as active.
                WizardStep_PreparePartInqueue_OK.Instance.SetPartsLoadIntoBlank(false);
            }
            else
            {
                if (partStatInqueueEnabled)
                    WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadParts.ID);
                else WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
            }
        }

        /// <summary>
        /// Moves to the same step as OnClose without loading anything, and ends the load-into-blank
        /// workflow if it was active. The setting is read the same way as in OnClose.
        /// </summary>
        public void OnCancel()
        {
            var appSettings = Sylenix.AppBase.Application.Instance?.AppSettings;

            bool partStatInqueueDisabled = appSettings.GetInfo("partstatinqueue")?.IsDisabled ?? true;
            var partStatInqueueSetting = appSettings?.GetValue("partstatinqueue");
            bool partStatInqueueEnabled = !partStatInqueueDisabled && (partStatInqueueSetting != null ? (bool)partStatInqueueSetting : true);

            if (partStatInqueueEnabled)
                WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadParts.ID);
            else WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);

            if (WizardStep_PreparePartInqueue_OK.Instance.PartsLoadIntoBlank)
                WizardStep_PreparePartInqueue_OK.Instance.SetPartsLoadIntoBlank(false);
        }

        private bool mIsWizardEnabled;
        /// <summary>
        /// True between Execute_StartWizard and Execute_CancelWizard. It decides whether OK and
        /// part type decisions advance to the next step or close the mode.
        /// </summary>
        public bool IsWizardEnabled
        {
            get => mIsWizardEnabled;
            set
            {
                if (mIsWizardEnabled != value)
                {
                    mIsWizardEnabled = value;
                    NotifyPropertyChanged("IsWizardEnabled");
                    NotifyPropertyChanged("ModeCanBeClosed");
                }
            }
        }

        public RelayCommand StartWizardCommand { get; set; }
        /// <summary>
        /// Opens the first workflow mode only when there are at least two workflow modes. With one
        /// or none, SelectedPrepareMode becomes null while the wizard flag stays set. Then only the
        /// selected parts are shown in the current scene view.
        /// </summary>
        public void Execute_StartWizard()
        {
            IsWizardEnabled = true;

            // start first wizard mode
            SelectedPrepareMode = PrepareModesBasic != null && PrepareModesBasic.Count > 1 ? PrepareModesBasic[0] : null;

            ShowCurrentParts(ModelViewHandler.Instance?.CurrentSceneView?.ModelView);
        }

        public RelayCommand CancelWizardCommand { get; set; }
        /// <summary>
        /// Turns the wizard off, closes the open mode and shows all parts again.
        /// </summary>
        public void Execute_CancelWizard()
        {
            IsWizardEnabled = false;
            SelectedPrepareMode = null;

            ShowAll(ModelViewHandler.Instance?.CurrentSceneView?.ModelView);
        }

        /// <summary>
        /// Complete the wizard if an additional step does not exist or was cancelled.
        /// </summary>
        public void CompleteWizard()
        {
            // With exactly one selected part, it marks that part's presentation as
            // wizard-completed and clears its auto-detected flag. With several or no selected
            // parts, only the closing of the wizard and the clearing of the selection happen.
            var cmdContext = ((Globals)Globals.GetInstance())?.GetCommandContext();

            if (SelectedPart != null)
            {
                var pres = cmdContext?.Scene.GetPresentation(SelectedPart) as NestedPartPresentation;
                if (pres?.InfoEntity != null)
                    pres.InfoEntity.WizardCompleted = true;

                if (SelectedPart.Part != null)
                    SelectedPart.Part.IsAutoFeatureDetected = false;

                NotifyPropertyChanged("AutoDetectedFeaturesApproved");
                NotifyPropertyChanged("CanLoadPartsInBlank");
            }

            Execute_CancelWizard();

            // Clear selection after wizard in order to allow easier workflow when manually using OK or Close command.
            var selection = cmdContext?.Selection;
            if (selection == null)
                return;

            selection.Clear();
        }

        /// <summary>
        /// Does nothing while a new mode is being set up, when there is no edit model, or when the
        /// edit model reports its commands ended. Otherwise the edit model decides whether the
        /// running command makes an edit pending. If it does, Accept becomes available and OK
        /// unavailable; OnCommandEnded reverses this when the edit model reports the command
        /// finished.
        /// </summary>
        private void OnCommandRunning(Command command)
        {
            if (IsNewPrepareModeInit)
                return;

            if (SupportsEditModel?.IsCommandsEnded ?? false)
            {
                return;
            }

            if (SupportsEditModel?.CommandRunning(command) ?? false)
            {
                IsEditAcceptAvailable = true;
            }
        }
        private void OnCommandEnded(Command command)
        {
            if (IsNewPrepareModeInit)
                return;

            if (SupportsEditModel?.IsCommandsEnded ?? false)
            {
                return;
            }

            if (SupportsEditModel?.CommandEnded(command) ?? false)
            {
                IsEditAcceptAvailable = false;
            }
        }

        private bool mIsEditAcceptAvailable;
        /// <summary>
        /// Each change makes the accept command query CanExecute_EditAccept again and sets OK
        /// availability to the inverse value.
        /// </summary>
        public bool IsEditAcceptAvailable
        {
            get => mIsEditAcceptAvailable;
            set
            {
                if (mIsEditAcceptAvailable != value)
                {
                    mIsEditAcceptAvailable = value;
                    NotifyPropertyChanged("IsEditAcceptAvailable");
                    EditAcceptCommand?.RaiseCanExecuteChanged(null);
                    IsOKAvailable = !IsEditAcceptAvailable;
                }
            }
        }
        public RelayCommand EditAcceptCommand { get; set; }
        public void Execute_EditAccept()
        {
            // Both methods forward to the edit model of the current control; without one nothing
            // happens and the command cannot execute.
            SupportsEditModel?.EditAccept();
        }
        public bool CanExecute_EditAccept()
        {
            return SupportsEditModel?.CanEditAccept() ?? false;
        }

        /// <summary>
        /// True when any selected part still has auto-detected features.
        /// </summary>
        public bool AutoDetectedFeaturesShown
        {
            get
            {
                if (SelectedParts != null)
                {
                    foreach (var item in SelectedParts.WhereNotNull())
                    {
                        if (item.Part != null && item.Part.IsAutoFeatureDetected)
                            return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Shown for the fixed parts only when the selected parts do not already show the notice,
        /// so at most one of the two notices is true.
        /// </summary>
        public bool AutoDetectedFeaturesFixedShown
        {
            get
            {
                if (AutoDetectedFeaturesShown)
                    return false;

                if (FixedParts != null)
                {
                    foreach (var item in FixedParts.WhereNotNull())
                    {
                        if (item.Part != null && item.Part.IsAutoFeatureDetected)
                            return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The getter counts as approved when no selected part is flagged as auto-detected, and it
        /// is true when no parts are selected. The setter writes the inverse flag to every selected
        /// part, not just the flagged ones, so setting false marks all of them as auto-detected.
        /// </summary>
        public bool AutoDetectedFeaturesApproved
        {
            get
            {
                if (SelectedParts != null)
                {
                    foreach (var item in SelectedParts.WhereNotNull())
                    {
                        if (item.Part != null && item.Part.IsAutoFeatureDetected)
                            return false;
                    }
                }

                return true;
            }
            set
            {
                bool val = !value;
                if (SelectedParts != null)
                {
                    foreach (var item in SelectedParts.WhereNotNull())
                    {
                        if (item.Part != null)
                        {
                            item.Part.IsAutoFeatureDetected = val;
                        }
                    }
                }

                NotifyPropertyChanged("AutoDetectedFeaturesApproved");
                NotifyPropertyChanged("CanLoadPartsInBlank");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Empty or null names are ignored. Every call in this class passes an explicit name, since
        /// many notifications are raised from methods rather than from the property itself.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (String.IsNullOrEmpty(propertyName))
                return;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
