/*
 * Gathers read-only facts about the current machining setup and exposes them to a WPF view through
 * INotifyPropertyChanged: machine tool, fixture, blank name, file path, type, material, height,
 * slot, external ID and charge. Most values are not stored. Each getter walks from the global
 * command context or the domain model on every read, so the class mainly decides when to raise
 * change notifications. Initialize subscribes to the model view handler, the model's add, remove
 * and field events, the object selection and the app settings, and OnClosing removes each of those
 * subscriptions. A few display flags read from app settings are cached in nullable fields and
 * cleared when the matching setting changes.
 */
using Sylenix.Dental;
using bridaLia.AppLogic;
using fmInterfaceBase.AppLogic;
using fmInterfaceBase.Commands;
using fmWPFApp;
using fmWPFBase.Commands;
using fmWPFBase.Utilities;
using InfoBox;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using Application = Sylenix.AppBase.Application;
using MultiLanguageUtil = fmWPFBase.Utilities.MultiLanguageUtil;

namespace fmHyperDentExpress.Controls
{
    // The compact program shows this too: the globals are those of the running program.
    using Globals = bridaLia.Globals;

    /// <summary>
    /// Instances subscribe to longer-lived objects in Initialize and unsubscribe only in OnClosing.
    /// An instance dropped without OnClosing therefore stays referenced by those event sources.
    /// </summary>
    public sealed class EnvironmentViewModel : INotifyPropertyChanged
    {
        public const string ID = "EnvironmentInfo";

        /// <summary>
        /// Null means "not yet computed". The IsMultiFixture getter fills this on first read, and
        /// ReleaseIsMultiFixture clears it whenever a fixture is added to or removed from the
        /// model.
        /// </summary>
        private bool? mIsMultiFixture;
        /// <summary>
        /// Backing field for IsEnvironmentUsed; in this class it is assigned only from
        /// OnModelViewChanged.
        /// </summary>
        private bool mIsEnvironmentUsed;
        /// <summary>
        /// Read lazily from the environmentMachiningInfoMode setting. Unlike the two flags below,
        /// nothing here resets it, so it keeps its first value for the lifetime of the object.
        /// </summary>
        private bool? mUseSelectMachining;
        private bool mIsExpanded;
        /// <summary>
        /// Lazily read setting caches. OnGlobalsFieldChanged sets them back to null when the
        /// matching setting changes, so the next read fetches the setting again.
        /// </summary>
        private bool? mShowExternalIDInput;
        private bool? mShowChargeInput;

        /// <summary>
        /// Only the commands are created here. No event subscriptions exist until Initialize is
        /// called.
        /// </summary>
        public EnvironmentViewModel()
        {
            CopyBlankPathCommand = new RelayCommand(Execute_CopyBlankPath);
            OpenBlankPathCommand = new RelayCommand(Execute_OpenBlankPath);
        }

        /// <summary>
        /// Call this once before relying on change notifications. Each call adds every handler
        /// again, because += on an event does not skip handlers that are already attached.
        /// </summary>
        public void Initialize()
        {
            // Register ModelView for notification of when ModelView changes are made e.g. because a new project has been loaded
            var modelViewChanged = ModelViewHandler.Instance;
            // When there is no handler instance, no scene view, model or selection is found
            // either. Only the app settings subscription at the end is then made.
            if (modelViewChanged != null)
                modelViewChanged.ModelViewChangedEvent += OnModelViewChanged;

            #region Register model and selection structures
            // Register model for notifications when objects are added or removed from its model tree.
            // Register selection for notifications when a selected object has changed.
            CheckUpSceneView sceneView = modelViewChanged?.CheckUpSceneView;
            // This is the model that OnClosing later unsubscribes from. OnModelViewChanged neither
            // reassigns Model nor moves these handlers.
            Model = sceneView?.Model;

            if (Model != null)
            {
                Model.ObjectAdded += OnObjectAdded;
                Model.ObjectRemoved += OnObjectRemoved;
                Model.FieldChanged += OnFieldChanged;
            }

            Selection = sceneView?.ObjectSelection;
            if (Selection != null)
                Selection.Changed += OnSelectionChanged;
            #endregion // Register model and selection structures

            ListenToAppGlobals();
        }

        /// <summary>
        /// Nothing happens on load; all setup is done in Initialize.
        /// </summary>
        public void OnLoaded()
        {
        }

        /// <summary>
        /// Undoes the subscriptions made in Initialize. Each source is null-checked, so this does
        /// nothing harmful when Initialize found no model, selection or handler.
        /// </summary>
        public void OnClosing()
        {
            if (Model != null)
            {
                Model.ObjectAdded -= OnObjectAdded;
                Model.ObjectRemoved -= OnObjectRemoved;
                Model.FieldChanged -= OnFieldChanged;
            }

            if (Selection != null)
                Selection.Changed -= OnSelectionChanged;

            var modelViewChanged = ModelViewHandler.Instance;
            if (modelViewChanged != null)
                modelViewChanged.ModelViewChangedEvent -= OnModelViewChanged;

            DetachFromAppGlobals();

            // Release handles
            Model = null;
            // With Model and Selection cleared, a second OnClosing skips the model and selection
            // unsubscribes.
            Selection = null;
        }

        #region Domain objects

        /// <summary>
        /// These are the objects subscribed to in Initialize. Most display properties below read
        /// through the global command context instead of through Model.
        /// </summary>
        public DomainModel Model { get; private set; }
        public ObjectSelection Selection { get; private set; }

        /// <summary>
        /// Adding a BlankModel, a Blank or a Fixture raises the same set of blank-related
        /// notifications. A fixture also raises SlotPos and invalidates the cached multi-fixture
        /// flag. Any other added object raises nothing.
        /// </summary>
        private void OnObjectAdded(object sender, object obj)
        {
            // updates, if a new fixture and/or new blank is added to the model
            if (obj is BlankModel)
            {
                NotifyPropertyChanged("MachineToolName");
                NotifyPropertyChanged("FixtureName");
                NotifyPropertyChanged("BlankName");
                NotifyPropertyChanged("BlankPath");
                NotifyPropertyChanged("HasBlank");
                NotifyPropertyChanged("BlankType");
                NotifyPropertyChanged("ExternalID");
                NotifyPropertyChanged("Charge");
                NotifyPropertyChanged("BlankMaterial");
                NotifyPropertyChanged("BlankHeight");
            }
            else if (obj is Blank)
            {
                NotifyPropertyChanged("MachineToolName");
                NotifyPropertyChanged("FixtureName");
                NotifyPropertyChanged("BlankName");
                NotifyPropertyChanged("BlankPath");
                NotifyPropertyChanged("HasBlank");
                NotifyPropertyChanged("BlankType");
                NotifyPropertyChanged("ExternalID");
                NotifyPropertyChanged("Charge");
                NotifyPropertyChanged("BlankMaterial");
                NotifyPropertyChanged("BlankHeight");
            }
            else if (obj is Fixture)
            {
                NotifyPropertyChanged("MachineToolName");
                NotifyPropertyChanged("FixtureName");
                NotifyPropertyChanged("BlankName");
                NotifyPropertyChanged("BlankPath");
                NotifyPropertyChanged("HasBlank");
                NotifyPropertyChanged("BlankType");
                NotifyPropertyChanged("ExternalID");
                NotifyPropertyChanged("Charge");
                NotifyPropertyChanged("BlankMaterial");
                NotifyPropertyChanged("BlankHeight");
                NotifyPropertyChanged("SlotPos");
                // The cache must be null before IsMultiFixture is notified. Otherwise a view
                // rereading the property would get the old cached value.
                ReleaseIsMultiFixture();
                NotifyPropertyChanged("IsMultiFixture");
            }
        }

        /// <summary>
        /// Mirrors OnObjectAdded for removals, including the reset of the multi-fixture cache when
        /// a fixture goes away.
        /// </summary>
        private void OnObjectRemoved(object sender, object obj)
        {
            // updates, if a fixture and/or blank is removed from the model
            if (obj is BlankModel)
            {
                NotifyPropertyChanged("MachineToolName");
                NotifyPropertyChanged("FixtureName");
                NotifyPropertyChanged("BlankName");
                NotifyPropertyChanged("BlankPath");
                NotifyPropertyChanged("HasBlank");
                NotifyPropertyChanged("BlankType");
                NotifyPropertyChanged("ExternalID");
                NotifyPropertyChanged("Charge");
                NotifyPropertyChanged("BlankMaterial");
                NotifyPropertyChanged("BlankHeight");
            }
            else if (obj is Blank)
            {
                NotifyPropertyChanged("MachineToolName");
                NotifyPropertyChanged("FixtureName");
                NotifyPropertyChanged("BlankName");
                NotifyPropertyChanged("BlankPath");
                NotifyPropertyChanged("HasBlank");
                NotifyPropertyChanged("BlankType");
                NotifyPropertyChanged("ExternalID");
                NotifyPropertyChanged("Charge");
                NotifyPropertyChanged("BlankMaterial");
                NotifyPropertyChanged("BlankHeight");
            }
            else if (obj is Fixture)
            {
                NotifyPropertyChanged("MachineToolName");
                NotifyPropertyChanged("FixtureName");
                NotifyPropertyChanged("BlankName");
                NotifyPropertyChanged("BlankPath");
                NotifyPropertyChanged("HasBlank");
                NotifyPropertyChanged("BlankType");
                NotifyPropertyChanged("ExternalID");
                NotifyPropertyChanged("Charge");
                NotifyPropertyChanged("BlankMaterial");
                NotifyPropertyChanged("BlankHeight");
                NotifyPropertyChanged("SlotPos");
                ReleaseIsMultiFixture();
                NotifyPropertyChanged("IsMultiFixture");
            }
        }

        /// <summary>
        /// Field names are matched exactly, in lower case, and any other name is ignored.
        /// "modified" refreshes BlankPath and HasBlank because both depend on the filename of the
        /// blank's model database.
        /// </summary>
        private void OnFieldChanged(object value, string fieldName)
        {
            if (fieldName == "machinetool" ||
                fieldName == "fixture" ||
                fieldName == "fixtureslot" ||
                fieldName == "fixtureinstance")
            {
                // update machine and fixture info
                NotifyPropertyChanged("MachineToolName");
                NotifyPropertyChanged("FixtureName");
            }
            else if (fieldName == "lsmachine")
            {
                // update machine info
                NotifyPropertyChanged("LSMachineName");
            }
            else if (fieldName == "modified")
            {
                // update blank info
                NotifyPropertyChanged("BlankPath");
                NotifyPropertyChanged("HasBlank");
            }
        }

        /// <summary>
        /// IsEnvironmentUsed becomes false when the new scene view, its model view or its model is
        /// null. Machine tool and fixture names are not notified here; the model's FieldChanged
        /// event refreshes them.
        /// </summary>
        private void OnModelViewChanged(SceneView sceneView, bool isFirstUse)
        {
            // set environment settings visible or hide it in case no model is being used
            IsEnvironmentUsed = sceneView?.ModelView?.Model != null;

            // update interface information
            NotifyPropertyChanged("BlankName");
            NotifyPropertyChanged("BlankType");
            NotifyPropertyChanged("BlankPath");
            NotifyPropertyChanged("HasBlank");
            NotifyPropertyChanged("ExternalID");
            NotifyPropertyChanged("Charge");
            NotifyPropertyChanged("BlankMaterial");
            NotifyPropertyChanged("BlankHeight");
            NotifyPropertyChanged("SlotPos");

        }

        /// <summary>
        /// Selection changes refresh the blank fields only in milling projects with a multi-slot
        /// fixture; otherwise they raise nothing. IsMultiFixture returns its cached value,
        /// reflecting the fixture state as of the last fixture add or remove.
        /// </summary>
        private void OnSelectionChanged(object pSender)
        {
            if (!IsMillingProject)
                return;

            if (!IsMultiFixture)
                return;

            NotifyPropertyChanged("BlankName");
            NotifyPropertyChanged("BlankType");
            NotifyPropertyChanged("BlankPath");
            NotifyPropertyChanged("HasBlank");

            NotifyPropertyChanged("ExternalID");
            NotifyPropertyChanged("Charge");

            NotifyPropertyChanged("BlankMaterial");
            NotifyPropertyChanged("BlankHeight");

            NotifyPropertyChanged("SlotPos");
        }

        #endregion // Domain objects

        #region Model Properties

        /// <summary>
        /// Every fallback text in this region is the translation of General_Filter_None, with "-"
        /// as its default. Here it is used when there is no model or no machine tool.
        /// </summary>
        public string MachineToolName => Model?.GetMachinetool()?.Name ?? MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");

        /// <summary>
        /// Example: a fixture named "F1" with InstanceId "2" gives "F1 (2)". A null or empty
        /// InstanceId gives just "F1".
        /// </summary>
        public string FixtureName
        {
            get
            {
                Fixture fixture = Model?.GetFixture();
                if (fixture != null)
                {
                    StringBuilder fname = new StringBuilder();
                    fname.Append(fixture.Name);
                    if (!string.IsNullOrEmpty(fixture.InstanceId))
                    {
                        fname.Append(" (");
                        fname.Append(fixture.InstanceId);
                        fname.Append(")");
                    }
                    return fname.ToString();
                }
                return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
            }
        }

        public string LSMachineName => Model?.GetLSMachine()?.Name ?? MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");

        /// <summary>
        /// The blank is found through the global command context rather than Model. The other blank
        /// getters below use the same lookup, also passing true.
        /// </summary>
        public string BlankName => (Globals.GetInstance() as Globals)?.GetCommandContext()?.GetBlankModelFromContext(true)?.GetBlank()?.DisplayName ?? MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");

        /// <summary>
        /// Returns the filename of the model database that holds the context's blank model. Falls
        /// back to the General_Filter_None text when there is no blank model, no database, or an
        /// empty filename.
        /// </summary>
        public string BlankPath
        {
            get
            {
                var ctx = (Globals.GetInstance() as Globals)?.GetCommandContext();
                BlankModel blankModel = ctx?.GetBlankModelFromContext(true);

                string blankPath = null;
                if (blankModel != null)
                {
                    ModelDatabase mdb = ctx?.Model?.GetModelDatabase(blankModel);
                    blankPath = mdb?.Filename;
                }

                if (string.IsNullOrEmpty(blankPath))
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");

                return blankPath;
            }
        }

        /// <summary>
        /// Same lookup as BlankPath, reduced to a bool: true only when a database for the blank
        /// model exists and has a non-empty filename.
        /// </summary>
        public bool HasBlank
        {
            get
            {
                var ctx = (Globals.GetInstance() as Globals)?.GetCommandContext();
                BlankModel blankModel = ctx?.GetBlankModelFromContext(true);

                ModelDatabase mdb = blankModel != null ? ctx?.Model?.GetModelDatabase(blankModel) : null;
                return !string.IsNullOrEmpty(mdb?.Filename);
            }
        }

        public string BlankType
        {
            get
            {
                var blankType = (Globals.GetInstance() as Globals)?.GetCommandContext()?.GetBlankModelFromContext(true)?.GetBlank()?.Type;
                if (blankType == null)
                    return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");

                return blankType.DisplayName;
            }
        }

        /// <summary>
        /// Without a scaling requirement this is the plain material name; a null Mat counts as no
        /// scaling. With scaling, each axis factor is converted to a scale code and formatted to
        /// ScaleCodeDecimalPlaces. Differing X and Z factors give "Name (x=a, y=b, z=c)"; otherwise
        /// only the X code is shown, as "Name (a)".
        /// </summary>
        public string BlankMaterial
        {
            get
            {
                var blank = (Globals.GetInstance() as Globals)?.GetCommandContext()?.GetBlankModelFromContext(true)?.GetBlank();
                if (blank != null)
                {
                    if (blank.Mat != null && blank.Mat.ScalingRequired)
                    {
                        StringBuilder material = new StringBuilder();
                        material.Append(blank.MaterialName);
                        material.Append(" (");

                        string x = fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(ScaleCodeManager.ScaleFactorToScaleCode(blank.ScalingX), ScaleCodeManager.ScaleCodeDecimalPlaces());
                        string y = fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(ScaleCodeManager.ScaleFactorToScaleCode(blank.ScalingY), ScaleCodeManager.ScaleCodeDecimalPlaces());
                        string z = fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(ScaleCodeManager.ScaleFactorToScaleCode(blank.ScalingZ), ScaleCodeManager.ScaleCodeDecimalPlaces());

                        // The raw factors are compared before conversion, and only X against Z. A
                        // blank whose factors differ only in Y still shows the single X code.
                        if (blank.ScalingX != blank.ScalingZ)
                            material.Append("x=" + x + ", y=" + y + ", z=" + z);
                        else
                            material.Append(x);

                        material.Append(")");
                        return material.ToString();
                    }
                    else
                        return blank.MaterialName;
                }

                return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
            }
        }

        /// <summary>
        /// Takes the height from the blank type's geometry and formats it with the application's
        /// NrDecimalDigits. A space and the translated short millimetre unit follow the number.
        /// </summary>
        public string BlankHeight
        {
            get
            {
                var blatGeom = (Globals.GetInstance() as Globals)?.GetCommandContext()?.GetBlankModelFromContext(true)?.GetBlank()?.Type?.Geom;
                if (blatGeom != null)
                {
                    return fmWPFBase.Utilities.MultiLanguageUtil.FormatDecimalNumber(blatGeom.Height, fmHyperDent.Globals.NrDecimalDigits()) +
                        " " + fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");
                }
                return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
            }
        }

        /// <summary>
        /// Looks up the context blank model's slot index in the selected fixture's type and returns
        /// that slot's name. Falls back when there is no blank model, no selected fixture, or no
        /// slot info for the index.
        /// </summary>
        public string SlotPos
        {
            get
            {
                var ctx = (Globals.GetInstance() as Globals)?.GetCommandContext();
                FixtureType fixtureType = ctx?.Fixture_Selected()?.Type ?? null;
                int? slotIndex = ctx?.GetBlankModelFromContext(true)?.FixtureSlotIdx ?? null;
                if (slotIndex != null)
                {
                    FixtureSlotInfo slotInfo = fixtureType?.GetFixtureSlotInfo((uint)slotIndex);
                    if (slotInfo != null)
                        return slotInfo.Name;
                }
                return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
            }
        }

        /// <summary>
        /// Computed from the command context on first read, and false when there is no context.
        /// Kept until ReleaseIsMultiFixture clears it.
        /// </summary>
        public bool IsMultiFixture
        {
            get
            {
                if (mIsMultiFixture == null)
                    mIsMultiFixture = (Globals.GetInstance() as Globals)?.GetCommandContext()?.Fixture_IsMultiSlot() ?? false;

                return (bool)mIsMultiFixture;
            }
        }

        private void ReleaseIsMultiFixture() => mIsMultiFixture = null;

        /// <summary>
        /// The setter raises PropertyChanged only on an actual change. CallerMemberName supplies
        /// the property name.
        /// </summary>
        public bool IsEnvironmentUsed
        {
            get { return mIsEnvironmentUsed; }
            set
            {
                if (mIsEnvironmentUsed != value)
                {
                    mIsEnvironmentUsed = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Reads the setting as an int and treats a missing value as 0; only 1 makes this true. The
        /// first read also sets IsExpanded to the same value, which raises its notification if that
        /// changes IsExpanded.
        /// </summary>
        public bool UseSelectMachining
        {
            get
            {
                if (mUseSelectMachining == null)
                {
                    object value = Application.Instance?.AppSettings?.GetValue("environmentMachiningInfoMode");
                    int pVal = value != null ? (int)value : 0;
                    mUseSelectMachining = (pVal == 1);
                    IsExpanded = (bool)mUseSelectMachining;
                }
                return (bool)mUseSelectMachining;
            }
        }

        /// <summary>
        /// Besides the view, UseSelectMachining sets this on its first read.
        /// </summary>
        public bool IsExpanded
        {
            get { return mIsExpanded; }
            set
            {
                if (mIsExpanded != value)
                {
                    mIsExpanded = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Falls back to the default value of ProjectType when there is no command context or
        /// model.
        /// </summary>
        ProjectType PType => (Globals.GetInstance() as Globals)?.GetCommandContext()?.Model?.GetProjectType() ?? default(ProjectType);
        public bool IsMillingProject => PType == ProjectType.PT_Milling;
        public bool IsHybridProject => PType == ProjectType.PT_Hybrid;

        /// <summary>
        /// Lets callers force a refresh: project kind first, then the fields that kind displays.
        /// Milling refreshes all display fields except HasBlank and LSMachineName. Hybrid refreshes
        /// LSMachineName plus machine, fixture, blank name, path and material. Any other project
        /// type raises only the two kind notifications.
        /// </summary>
        public void UpdateData()
        {
            NotifyPropertyChanged("IsMillingProject");
            NotifyPropertyChanged("IsHybridProject");

            if (IsMillingProject)
            {
                NotifyPropertyChanged("MachineToolName");
                NotifyPropertyChanged("FixtureName");
                NotifyPropertyChanged("BlankName");
                NotifyPropertyChanged("BlankPath");
                NotifyPropertyChanged("BlankType");
                NotifyPropertyChanged("BlankMaterial");
                NotifyPropertyChanged("BlankHeight");
                NotifyPropertyChanged("SlotPos");
                NotifyPropertyChanged("ExternalID");
                NotifyPropertyChanged("Charge");
            }
            if (IsHybridProject)
            {
                NotifyPropertyChanged("LSMachineName");
                NotifyPropertyChanged("MachineToolName");
                NotifyPropertyChanged("FixtureName");
                NotifyPropertyChanged("BlankName");
                NotifyPropertyChanged("BlankPath");
                NotifyPropertyChanged("BlankMaterial");
            }
        }

        /// <summary>
        /// Returns an empty string while the setting hides the input, so a hidden field shows
        /// nothing rather than the fallback text. Otherwise it returns the blank's external ID, or
        /// the fallback when that ID is null or empty.
        /// </summary>
        public string ExternalID
        {
            get
            {
                if (!ShowExternalIDInput)
                    return string.Empty;
                
                var externalId = (Globals.GetInstance() as Globals)?.GetCommandContext()?.GetBlankModelFromContext(true)?.GetBlank()?.ExternalID;
                if(!string.IsNullOrEmpty(externalId))
                    return externalId;
                
                return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
            }
        }

        /// <summary>
        /// A missing setting means the input is shown. A present value is cast to bool.
        /// </summary>
        public bool ShowExternalIDInput
        {
            get
            {
                if (mShowExternalIDInput == null)
                {
                    object value = Application.Instance?.AppSettings?.GetValue("savedBlanks_BlankIDParams_ExtID");
                    mShowExternalIDInput = value == null || (bool)value;
                }

                return mShowExternalIDInput ?? true;
            }
        }

        /// <summary>
        /// Same pattern as ExternalID: empty while hidden, then the blank's charge, otherwise the
        /// fallback text.
        /// </summary>
        public string Charge
        {
            get
            {
                if (!ShowChargeInput)
                    return string.Empty;
                
                var charge = (Globals.GetInstance() as Globals)?.GetCommandContext()?.GetBlankModelFromContext(true)?.GetBlank()?.Charge;
                if (!string.IsNullOrEmpty(charge))
                {
                    return charge;
                }

                return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
            }
        }

        /// <summary>
        /// When ShowChargeInput is true exactly one of these two is true, depending on
        /// ShowExternalIDInput. When it is false, both are false.
        /// </summary>
        public bool ShowChargeInputWithExtID => ShowChargeInput && ShowExternalIDInput;
        public bool ShowChargeInputWithoutExtID => ShowChargeInput && !ShowExternalIDInput;

        public bool ShowChargeInput
        {
            get
            {
                if (mShowChargeInput == null)
                {
                    object value = Application.Instance?.AppSettings?.GetValue("savedBlanks_BlankIDParams_Charge");
                    mShowChargeInput = value == null || (bool)value;
                }

                return mShowChargeInput ?? true;
            }
        }

        #endregion // Model Properties

        #region App Globals signals

        /// <summary>
        /// Does nothing when there is no application instance or settings object. OnClosing undoes
        /// this through DetachFromAppGlobals.
        /// </summary>
        public void ListenToAppGlobals()
        {
            var appGlobals = Application.Instance?.AppSettings;
            if (appGlobals == null)
                return;

            appGlobals.FieldChanged += OnGlobalsFieldChanged;
        }

        public void DetachFromAppGlobals()
        {
            var appGlobals = Application.Instance?.AppSettings;
            if (appGlobals == null)
                return;

            appGlobals.FieldChanged -= OnGlobalsFieldChanged;
        }

        /// <summary>
        /// Both the incoming name and the compared keys are lowered with the invariant culture, so
        /// matching ignores case. A null or empty name becomes empty and matches neither branch.
        /// Events whose sender is not AppGlobals, and changes to any other setting, are ignored.
        /// </summary>
        void OnGlobalsFieldChanged(object sender, string name)
        {
            try
            {
                if (!(sender is AppGlobals))
                    return;

                name = !string.IsNullOrEmpty(name) ? name.ToLower(CultureInfo.InvariantCulture) : string.Empty;

                // reset member flags 
                if (name == "savedBlanks_BlankIDParams_ExtID".ToLower(CultureInfo.InvariantCulture))
                {
                    // Clearing the cache before notifying makes bound views read the new setting.
                    // Both derived charge flags depend on ShowExternalIDInput, so they are
                    // notified too.
                    mShowExternalIDInput = null;
                    NotifyPropertyChanged("ShowExternalIDInput");
                    NotifyPropertyChanged("ShowChargeInputWithoutExtID");
                    NotifyPropertyChanged("ShowChargeInputWithExtID");
                }
                else if (name == "savedBlanks_BlankIDParams_Charge".ToLower(CultureInfo.InvariantCulture))
                {
                    // Same reset for the charge flag. Both derived flags also depend on
                    // ShowChargeInput.
                    mShowChargeInput = null;
                    NotifyPropertyChanged("ShowChargeInput");
                    NotifyPropertyChanged("ShowChargeInputWithoutExtID");
                    NotifyPropertyChanged("ShowChargeInputWithExtID");
                }
            }
            catch (Exception ex)
            {
                // An exception thrown while handling the change is shown in an error box with a
                // localised title instead of propagating to the object that raised the event.
                var strTitle = new Sylenix.Utils.LocString("Msg_Title_Error", "Error");
                CustomMessageBox.ShowMessageBox(ex.Message, strTitle.GetString(), InformationBoxButtons.Ok, InformationBoxIcon.Error);
            }
        }

        #endregion // App Globals signals

        /// <summary>
        /// Both commands are created in the constructor and call the Execute_ methods below.
        /// </summary>
        public RelayCommand CopyBlankPathCommand { get; set; }
        /// <summary>
        /// Copies the current BlankPath text to the clipboard when it is not empty.
        /// </summary>
        public void Execute_CopyBlankPath()
        {
            string blankPath = BlankPath;
            if (!string.IsNullOrEmpty(blankPath))
            {
                ClipboardUtil.SetTextToClipboard(blankPath);
            }
        }

        public RelayCommand OpenBlankPathCommand { get; set; }
        /// <summary>
        /// Starts Windows Explorer with "/select," so it opens the folder containing the file with
        /// the file highlighted. The quotes keep a path with spaces intact. A failure to start the
        /// process is swallowed and nothing is reported.
        /// </summary>
        public void Execute_OpenBlankPath()
        {
            string blankPath = BlankPath;
            if (!string.IsNullOrEmpty(blankPath))
            {
                try
                {
                    string arg = "/select, \"" + blankPath + "\"";
                    System.Diagnostics.Process.Start("explorer.exe", arg);
                }
                catch (Exception)
                {
                }
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Null or empty names raise nothing. Called without an argument, CallerMemberName fills in
        /// the calling property, which is how the setters announce themselves.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName))
                return;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion // INotifyPropertyChanged
    }
}
