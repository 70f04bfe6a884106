/*
 * Drives an interactive undercut-editing command on one part and gives a WPF dialog its settings,
 * result list and selection. The constructor resolves the part, builds the relay commands and
 * loads the category mappings. OnLoadedFirst reads the persisted generation parameters from the
 * app-wide key/value store, saves the scene view, subscribes to selection and operation-info
 * events, and starts EditUndercuts. OnClosing writes the parameters back and restores the view,
 * and OnRelease detaches the selection handler. Selection is mirrored both ways between
 * PreplineCollection and the scene. Two boolean flags stop each direction from re-triggering the
 * other.
 */
using Sylenix.Dental;
using Sylenix.Geo;
using fmHyperDent.Commands;
using bridaLia.Commands;
using bridaLia.DataBinding;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Operation;
using fmWPFBase;
using fmWPFBase.Commands;
using fmWPFBase.Process;
using fmWPFBase.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using static fmInterfaceBase.Interaction.Operation.IOperationInfo;

namespace bridaLia.Controls
{
    /// <summary>
    /// Bindable state for the dialog. As IOperationInfo it reports NPart as the object in focus
    /// while the operation runs.
    /// </summary>
    public class UndercutSetViewModel : INotifyPropertyChanged, IOperationInfo
    {
        // delegates
        public delegate void OKCloseHandler(object sender);

        /// <summary>
        /// Command context fetched once in the constructor and used for model lookup, scene and
        /// selection. Every use goes through a null-conditional or a null check, so a missing
        /// context turns those steps into no-ops.
        /// </summary>
        protected CommandContext mCc;

        /// <summary>
        /// Resolved once: the part that owns the preselected prepline, otherwise the single
        /// selected free NestedPart. It is null when neither is found. It is handed to
        /// EditUndercuts and reported by FocusedObjectsInOperation.
        /// </summary>
        public NestedPart NPart { get; }

        /// <summary>
        /// The prepline the dialog was opened for, if any. UpdatePreplineCollection prefers it as
        /// the selection and then clears it to null, so it only affects the first rebuild. While it
        /// is non-null, OnSelectedPreplineChanged does not enable the command's set-view step.
        /// </summary>
        protected PrepLine mPreSelected;
        /// <summary>
        /// Opaque scene view captured in OnLoadedFirst and handed back in OnClosing. It stays null
        /// when there was no part or scene, and then no restore happens.
        /// </summary>
        protected Object mSavedView;

        // shows 'setup' expander
        private bool mIsExpandedSetup;

        /// <summary>
        /// Lazy cache behind HasCategoryMappings. Null means the mapping set has not been queried
        /// yet.
        /// </summary>
        public bool? mHasCategoryMappings;
        /// <summary>
        /// Category number used by CreateAsPrepline when no mappings exist. It is held as a decimal
        /// for a numeric control and truncated to int on use.
        /// </summary>
        private decimal mCategoryCreationMode;
        /// <summary>
        /// Mirrors the command's report that a contour is waiting to be accepted. Its setter keeps
        /// IsOKAvailable as the inverse.
        /// </summary>
        private bool mCanAcceptContour;
        private CategoryMapping mSelectedCategoryMapping;

        /// <summary>
        /// Start mode handed to EditUndercuts. It also decides whether the category or the
        /// automatic-generation panel is shown.
        /// </summary>
        private SurfaceInitMode mDrawInitMode;

        /// <summary>
        /// Upper bound for the tilt deviation. InitUserActionRecordings clamps the last entered
        /// MaxDeviation to it. These constructor values are only defaults that stored values
        /// replace.
        /// </summary>
        private decimal mTiltAngle_Maximum;
        private decimal mMaxDeviation;
        private decimal mMinArea;
        private decimal mMinDepth;
        private decimal mFuzzyness;

        // shows 'category' expander
        private bool mIsExpandedCategory;

        /// <summary>
        /// Threshold passed to automatic generation, displayed in millimetres by
        /// CategoryThresholdText.
        /// </summary>
        private decimal mCategoryThreshold;

        /// <summary>
        /// Plain category numbers, used only when HasCategoryMappings is false. Otherwise the
        /// Selected...Lower/Higher mappings supply the numbers.
        /// </summary>
        private decimal mCategoryLower;
        private CategoryMapping mSelectedCategoryMappingLower;
        private decimal mCategoryHigher;
        private CategoryMapping mSelectedCategoryMappingHigher;

        /// <summary>
        /// Axis restriction for generation. None means unrestricted and is the initial value.
        /// </summary>
        private AxisId mAxisLock;

        /// <summary>
        /// Rebuilt list of generated results. Index 0 is always the empty selection item, and real
        /// results follow, numbered from 1.
        /// </summary>
        private ObservableCollection<PreplineItem> mPreplineCollection;
        private PreplineItem mSelectedPrepline;
        /// <summary>
        /// Set while the list selection is being pushed to the scene, so OnSelectionChanged ignores
        /// the echo.
        /// </summary>
        private bool mSelectedPreplineChanged;
        /// <summary>
        /// Set while a scene selection change is applied to the list, so OnSelectedPreplineChanged
        /// does not push it back.
        /// </summary>
        private bool mObjectSelectionChanged;

        /// <summary>
        /// Enables the OK button. It starts true and is kept equal to !CanAcceptContour.
        /// </summary>
        private bool mIsOKAvailable;


        /// <summary>
        /// Sets defaults, resolves the part and the context, creates the commands, then loads the
        /// category mappings. With three mappings the selected and lower entries get mapping [0]
        /// and the higher one gets [1]. With one mapping all three get [0], and with none all three
        /// are null.
        /// </summary>
        public UndercutSetViewModel(PrepLine preSelected)
        {
            mCategoryCreationMode = 1;
            mDrawInitMode = SurfaceInitMode.AutoFromUndercuts; // with tilting the module start with auto-udas
            mTiltAngle_Maximum = 90M;
            mMaxDeviation = 40M;
            mMinArea = 0.010M;
            mMinDepth = 0.005M;
            mFuzzyness = 0.0M;
            mCategoryThreshold = 0.5M;
            mCategoryLower = 1;
            mCategoryHigher = 2;
            mIsOKAvailable = true;

            mCc = Globals.GetInstance().GetCommandContext();
            if (preSelected != null)
                NPart = mCc?.Model?.FindPartOf(preSelected);
            else
                NPart = mCc?.ExactlyOneFreeObjectSelected<NestedPart>();
            mPreSelected = preSelected;

            // The commands must exist before SelectedPrepline is first assigned, because its
            // setter calls DeletePreplineCommand without a null check.
            PreviousPreplineCommand = new RelayCommand(Execute_PreviousPrepline, CanExecute_PreviousPrepline);
            NextPreplineCommand = new RelayCommand(Execute_NextPrepline, CanExecute_NextPrepline);
            DeletePreplineCommand = new RelayCommand(Execute_DeletePrepline, CanExecute_DeletePrepline);
            GenerateAutoUDACommand = new RelayCommand(Execute_GenerateAutoUDA, CanExecute_GenerateAutoUDA);
            ResetAutoUDACommand = new RelayCommand(Execute_ResetAutoUDA, CanExecute_ResetAutoUDA);

            CategoryMappingType myCatMapType = CatMapType;

            // GetAll may return null. An empty list is substituted, so CategoryMappings is never
            // null after construction.
            CategoryMapping[] catMappings = new CategoryMappingSet().GetAll(myCatMapType);
            CategoryMappings = catMappings == null ? new List<CategoryMapping>(0) : new List<CategoryMapping>(catMappings);
            SelectedCategoryMapping = (CategoryMappings.Count > 0) ? CategoryMappings[0] : null;
            SelectedCategoryMappingLower = (CategoryMappings.Count > 0) ? CategoryMappings[0] : null;
            // The higher category prefers the second mapping so that lower and higher differ
            // whenever at least two mappings exist.
            SelectedCategoryMappingHigher = (CategoryMappings.Count > 1) ? CategoryMappings[1] : ((CategoryMappings.Count > 0) ? CategoryMappings[0] : null);
        }

        /// <summary>
        /// First-load setup. Stored values are applied first. The view is then saved before the
        /// command can move the camera, so OnClosing returns to the view from before the dialog.
        /// The part draw mode ensured here is removed again in OnClosing.
        /// </summary>
        public void OnLoadedFirst()
        {
            // init with user-action-recordings

            InitUserActionRecordings();

            // save current view

            ModelScene curScene = mCc?.Scene;
            // The view is saved only when a part was resolved. Without a part there is nothing to
            // restore later.
            if ((NPart?.Part != null) && (curScene != null))
                mSavedView = curScene.SaveView();

            // events

            ObjectSelection selection = mCc?.Selection;
            // This handler keeps the list in step with scene picks. OnRelease must detach it.
            if (selection != null)
                selection.Changed += OnSelectionChanged;

            var globals = Globals.GetInstance();
            if (globals != null)
                globals.GetOperationInfo += OnGetOperationInfo;

            // finally start with init-mode
            ExecuteCommand(DrawInitMode);

            // Paired with RemovePartDrawModeUndercuts in OnClosing.
            CommandHandler.GetInstance()?.CommandExe(new EnsurePartDrawModeUndercuts());
        }

        public void OnLoaded()
        {
        }

        public void OnUnloaded()
        {
        }

        /// <summary>
        /// Tear-down on close: persist the parameters, drop the draw mode, unregister operation
        /// info, restore the saved view. The selection handler is detached separately in OnRelease.
        /// </summary>
        public void OnClosing()
        {
            // Runs first, while the properties still hold the user's final entries.
            ReleaseUserActionRecordings();

            CommandHandler.GetInstance()?.CommandExe(new RemovePartDrawModeUndercuts());

            var globals = Globals.GetInstance();
            if (globals != null)
                globals.GetOperationInfo -= OnGetOperationInfo;

            // restore saved view
            ModelScene curScene = mCc?.Scene;
            // Restores only when OnLoadedFirst actually saved a view.
            if ((curScene != null) && (mSavedView != null))
                curScene.RestoreView(mSavedView);
        }

        /// <summary>
        /// Counterpart of the selection subscription in OnLoadedFirst. Without it the selection
        /// object would keep calling into a closed dialog.
        /// </summary>
        public void OnRelease()
        {
            // events

            ObjectSelection selection = mCc?.Selection;
            if (selection != null)
                selection.Changed -= OnSelectionChanged;
        }

        // --------------------------------------------------------------------

        private void InitUserActionRecordings()
        {
            // Without the global store nothing is loaded, and every constructor default stays in
            // place.
            AppGlobals ag = AppGlobals.Instance();
            if (ag == null)
                return;

            // A selected fixture's "ptiltaxis" property takes precedence. "xonly" or "xpref" gives
            // X, "yonly" or "ypref" gives Y, and any other value leaves AxisLock unchanged. Only
            // without a fixture are the stored lock flags read.
            Fixture curFix = Globals.GetInstance()?.GetCommandContext()?.Fixture_Selected();
            if (curFix != null)
            {
                object v = curFix?.Type?.Properties?.GetValue("ptiltaxis");
                if (v != null)
                {
                    string vStr = (string)v;
                    if (vStr == "xonly" || vStr == "xpref")
                        AxisLock = AxisId.X;
                    else if (vStr == "yonly" || vStr == "ypref")
                        AxisLock = AxisId.Y;
                }
            }
            else
            {
                // When the stored lock flag is true, the Y flag picks Y and otherwise X. A false
                // or missing lock flag leaves the lock at None.
                object val = ag?.GetValue("tiltingLockToAxis");
                if ((val != null) && ((bool)val))
                {
                    val = ag?.GetValue("tiltingUseYAxis");
                    bool yUsed = (val != null) && ((bool)val);

                    val = ag?.GetValue("tiltingLockAxis");

                    AxisLock = yUsed ? AxisId.Y : AxisId.X;
                }
            }

            // The stored bound is applied only when positive. A stored 0 keeps the constructor's
            // 90.
            double dblTiltAngle_Maximum = (double)ag.GetValue("tiltingMaxAngleUpperBound");
            if (dblTiltAngle_Maximum > 0)
                TiltAngle_Maximum = (decimal)dblTiltAngle_Maximum;

            // A selected machine tool's "maxtiltangle" sets MaxDeviation as is. Without a machine
            // tool, the last entered angle is clamped to the bound. With bound 60, a stored 75
            // becomes 60 and a stored 45 stays 45. A stored 0 keeps the default 40.
            Machinetool curMachTool = Globals.GetInstance()?.GetCommandContext()?.Machine_Selected();
            if (curMachTool != null)
            {
                object machToolMaxTiltAngle = curMachTool.Properties?.GetValue("maxtiltangle");
                if (machToolMaxTiltAngle != null)
                {
                    double machToolMaxTiltAngleDbl = (double)machToolMaxTiltAngle;
                    MaxDeviation = (decimal)machToolMaxTiltAngleDbl;
                }
            }
            else
            {
                double dblMaxDeviation = (double)ag.GetValue("tiltingMaxAngleLastEntered");
                if (dblMaxDeviation > 0)
                {
                    if (dblMaxDeviation <= (double)TiltAngle_Maximum)
                        MaxDeviation = (decimal)dblMaxDeviation;
                    else
                        MaxDeviation = TiltAngle_Maximum;
                }
            }

            // Stored as doubles and converted to decimal for the numeric controls. A missing key
            // falls back to the constructor default.
            object objMinArea = ag.GetValue("autoUDAMinArea");
            MinArea = (objMinArea != null) ? (decimal)(double)objMinArea : 0.010M;

            object objMinDepth = ag.GetValue("autoUDAMinDepth");
            MinDepth = (objMinDepth != null) ? (decimal)(double)objMinDepth : 0.005M;

            // ReleaseUserActionRecordings writes this same key, so the two must stay in agreement.
            object objFuzzyness = ag.GetValue("ucdcm_fuzzyness"); // old name different to 'autoUDAFuzzyness'
            Fuzzyness = (objFuzzyness != null) ? (decimal)(double)objFuzzyness : 0.0M;

            object objCategoryThreshold = ag.GetValue("autoUDACategoryThreshold");
            CategoryThreshold = (objCategoryThreshold != null) ? (decimal)(double)objCategoryThreshold : 0.5M;

            // Categories are stored as numbers. With mappings, the first mapping whose Number
            // matches is selected; for example, a stored 3 among numbers 1, 2, 3 selects the
            // third. If none matches, the constructor's choice stays. Without mappings, the number
            // goes straight into CategoryLower.
            object objCategoryLower = ag.GetValue("autoUDACategoryLower");
            if (HasCategoryMappings)
            {
                int catLowerID = (objCategoryLower != null) ? (int)objCategoryLower : 1;

                if (CategoryMappings != null)
                {
                    foreach (CategoryMapping catMap in CategoryMappings)
                    {
                        if (catMap != null && catMap.Number == catLowerID)
                        {
                            SelectedCategoryMappingLower = catMap;
                            break;
                        }
                    }
                }
            }
            else
                CategoryLower = (objCategoryLower != null) ? (int)objCategoryLower : 1;

            object objCategoryHigher = ag.GetValue("autoUDACategoryHigher");
            if (HasCategoryMappings)
            {
                // A missing higher key falls back to number 1 in the mapping case and to 2 in the
                // plain case.
                int catHigherID = (objCategoryHigher != null) ? (int)objCategoryHigher : 1;

                if (CategoryMappings != null)
                {
                    foreach (CategoryMapping catMap in CategoryMappings)
                    {
                        if (catMap != null && catMap.Number == catHigherID)
                        {
                            SelectedCategoryMappingHigher = catMap;
                            break;
                        }
                    }
                }
            }
            else
                CategoryHigher = (objCategoryHigher != null) ? (int)objCategoryHigher : 2;
        }

        /// <summary>
        /// Writes back every key InitUserActionRecordings reads, apart from the upper bound, so the
        /// next opening starts from these values. An axis lock that came from the fixture is
        /// written to the generic lock keys too.
        /// </summary>
        private void ReleaseUserActionRecordings()
        {
            AppGlobals ag = AppGlobals.Instance();
            if (ag == null)
                return;

            // Any lock stores true plus whether it was Y. None stores false for both keys.
            if (AxisLock != AxisId.None)
            {
                ag?.SetValue("tiltingLockToAxis", true);
                ag?.SetValue("tiltingUseYAxis", (AxisLock == AxisId.Y));
            }
            else
            {
                ag?.SetValue("tiltingLockToAxis", false);
                ag?.SetValue("tiltingUseYAxis", false);
            }
            // Stored whatever its source was, including a value that came from the machine tool.
            ag?.SetValue("tiltingMaxAngleLastEntered", (double)MaxDeviation);
            ag?.SetValue("autoUDAMinArea", (double)MinArea);
            ag?.SetValue("autoUDAMinDepth", (double)MinDepth);
            ag?.SetValue("ucdcm_fuzzyness", (double)Fuzzyness);
            ag?.SetValue("autoUDACategoryThreshold", (double)CategoryThreshold);
            // With mappings, the selected mapping's Number is stored. If nothing is selected, the
            // key keeps its previous value.
            if (HasCategoryMappings)
            {
                if (SelectedCategoryMappingLower != null)
                    ag?.SetValue("autoUDACategoryLower", SelectedCategoryMappingLower.Number);
            }
            else
                ag?.SetValue("autoUDACategoryLower", (int)CategoryLower);

            if (HasCategoryMappings)
            {
                if (SelectedCategoryMappingHigher != null)
                    ag?.SetValue("autoUDACategoryHigher", SelectedCategoryMappingHigher.Number);
            }
            else
                ag?.SetValue("autoUDACategoryHigher", (int)CategoryHigher);
        }

        // --------------------------------------------------------------------

        public bool IsExpandedSetup
        {
            // Expander state. It is not persisted.
            get { return mIsExpandedSetup; }
            set
            {
                if (mIsExpandedSetup != value)
                {
                    mIsExpandedSetup = value;
                    NotifyPropertyChanged(nameof(IsExpandedSetup));
                }
            }
        }

        /// <summary>
        /// Starts EditUndercuts unless one is already among the current commands. Handlers are
        /// attached before CommandExe so events raised during start-up reach this view model. The
        /// command is then read back through CurCmd, not through eu, to initialise existing
        /// automatic results and fill the list. If it is not the current command, the list gets
        /// only the empty item.
        /// </summary>
        private void ExecuteCommand(SurfaceInitMode drawInitMode)
        {
            List<Command> curCmds = CommandHandler.GetInstance()?.CurrentCommands;
            if (curCmds != null)
            {
                foreach (Command curCmd in curCmds)
                {
                    if (curCmd != null && (curCmd is EditUndercuts))
                        return; // command EditUndercuts is already active, nothing to do
                }
            }

            EditUndercuts eu = new EditUndercuts()
            {
                Part = NPart,
                InitMode = drawInitMode
            };
            eu.CommandEnded += OnCommandEnded;
            eu.CanAcceptContour += OnCanAcceptContour;
            eu.UDAAdded += OnUDAAdded;
            eu.UDARemoved += OnUDARemoved;
            // No contour is pending yet, which makes IsOKAvailable true again through the setter.
            CanAcceptContour = false;
            CommandHandler.GetInstance()?.CommandExe(eu);

            CurCmd?.InitExistingAutoGenUDAs();
            UpdatePreplineCollection(CurCmd?.AutoGenUDAs);
        }

        /// <summary>
        /// Detaches everything ExecuteCommand attached, so a finished command no longer calls into
        /// this view model. CommandEnded is removed from any command type, the other three only
        /// from an EditUndercuts.
        /// </summary>
        private void OnCommandEnded(Command which)
        {
            if (which == null)
                return;
            which.CommandEnded -= OnCommandEnded;
            EditUndercuts euCmd = which as EditUndercuts;
            if (euCmd != null)
            {
                euCmd.CanAcceptContour -= OnCanAcceptContour;
                euCmd.UDAAdded -= OnUDAAdded;
                euCmd.UDARemoved -= OnUDARemoved;
            }
        }

        /// <summary>
        /// Looked up on every access. It is null while any other command type is current, which
        /// turns every call made through it into a no-op.
        /// </summary>
        public EditUndercuts CurCmd => CommandHandler.GetInstance()?.CurrentCommand as EditUndercuts;

        /// <summary>
        /// Cancels a running MovePrepLine before list or generation actions. Other command types
        /// are left alone.
        /// </summary>
        private void CheckEndOtherCommands()
        {
            // - maybe a PrepLine is moved, then the feature detector is setuped with prepline-selection
            // (because 'set perspective'), but actually also because 'move prepline' is done...

            MovePrepLine eCmd1 = CommandHandler.GetInstance()?.CurrentCommand as MovePrepLine;
            eCmd1?.CancelCommand();

            return;
        }

        /// <summary>
        /// Forwards only the flag, which drives CanAcceptContour and, through it, IsOKAvailable.
        /// </summary>
        private void OnCanAcceptContour(object sender, WorkingSurface surface, bool canAccept)
        {
            CanAcceptContour = canAccept;
        }

        /// <summary>
        /// True only in PickUndercut mode. The DrawInitMode setter raises the change notification
        /// for it.
        /// </summary>
        public bool CategoryShown => (DrawInitMode == SurfaceInitMode.PickUndercut);

        private CategoryMappingType CatMapType => CategoryMappingType.AutoUDA;

        /// <summary>
        /// Queried once and cached for the view model's lifetime, so mapping changes made later are
        /// not seen.
        /// </summary>
        public bool HasCategoryMappings
        {
            get
            {
                if (mHasCategoryMappings == null)
                    mHasCategoryMappings = new CategoryMappingSet().HasMapping(CatMapType);
                return mHasCategoryMappings.Value;
            }
        }

        /// <summary>
        /// Raises a notification only on a real change, like the other simple setters here.
        /// </summary>
        public decimal CategoryCreationMode
        {
            get { return mCategoryCreationMode; }
            set
            {
                if (mCategoryCreationMode != value)
                {
                    mCategoryCreationMode = value;
                    NotifyPropertyChanged(nameof(CategoryCreationMode));
                }
            }
        }

        /// <summary>
        /// OK stays available exactly while no contour is pending. When the command reports true,
        /// OK is disabled until CreateAsPrepline or ExecuteCommand sets the flag back to false.
        /// </summary>
        public bool CanAcceptContour
        {
            get { return mCanAcceptContour; }
            set
            {
                if (mCanAcceptContour != value)
                {
                    mCanAcceptContour = value;
                    NotifyPropertyChanged(nameof(CanAcceptContour));

                    IsOKAvailable = !CanAcceptContour;
                }
            }
        }

        /// <summary>
        /// Finishes the pending contour through DoCreate, then gives the last entry of the part's
        /// prepline array a category. That entry is the selected mapping's Number, or 1 when none
        /// is selected, or CategoryCreationMode truncated, so 2.0 gives 2. It does nothing without
        /// a current EditUndercuts.
        /// </summary>
        public void CreateAsPrepline()
        {
            EditUndercuts curCmd = CurCmd;
            if (curCmd != null)
            {
                curCmd.DoCreate();
                if (NPart?.Part != null)
                {
                    PrepLine[] prepLines = NPart.Part.GetPrepLines();
                    if (prepLines != null && prepLines.Length > 0)
                    {
                        PrepLine prepLine = prepLines[prepLines.Length - 1];
                        if (prepLine != null)
                        {
                            if (HasCategoryMappings)
                                prepLine.Category = (SelectedCategoryMapping != null) ? SelectedCategoryMapping.Number : 1;
                            else
                                prepLine.Category = (int)CategoryCreationMode;
                        }
                    }
                }
                // Clearing the flag re-enables OK after creation.
                CanAcceptContour = false;
            }
        }

        /// <summary>
        /// Filled once in the constructor and never null afterwards.
        /// </summary>
        public List<CategoryMapping> CategoryMappings { get; private set; }

        /// <summary>
        /// Reference comparison, so a different mapping object with equal content still raises a
        /// change.
        /// </summary>
        public CategoryMapping SelectedCategoryMapping
        {
            get { return mSelectedCategoryMapping; }
            set
            {
                if (!ReferenceEquals(mSelectedCategoryMapping, value))
                {
                    mSelectedCategoryMapping = value;
                    NotifyPropertyChanged(nameof(SelectedCategoryMapping));
                }
            }
        }

        /// <summary>
        /// Resets the current command. It has no effect while another command is current.
        /// </summary>
        public void CancelCreation()
        {
            CurCmd?.Reset();
        }

        /// <summary>
        /// Besides its own notification, it raises every property derived from the mode.
        /// OnDrawInitModeChanged then switches the running command's mode instead of starting a new
        /// command.
        /// </summary>
        public SurfaceInitMode DrawInitMode
        {
            get { return mDrawInitMode; }
            set
            {
                if (mDrawInitMode != value)
                {
                    mDrawInitMode = value;
                    NotifyPropertyChanged(nameof(DrawInitMode));
                    NotifyPropertyChanged(nameof(DrawInitModeAsString));
                    NotifyPropertyChanged(nameof(CategoryShown));
                    NotifyPropertyChanged(nameof(AutoUDAShown));

                    OnDrawInitModeChanged(mDrawInitMode);
                }
            }
        }

        /// <summary>
        /// A pending prepline move is cancelled before the mode changes. When no EditUndercuts is
        /// current, only the stored value changes, and OnLoadedFirst uses it at start.
        /// </summary>
        private void OnDrawInitModeChanged(SurfaceInitMode drawInitMode)
        {
            CheckEndOtherCommands();

            if (CurCmd != null)
                CurCmd.InitMode = drawInitMode;
        }

        /// <summary>
        /// Translated label with English fallback. Any mode other than the two listed gives an
        /// empty string.
        /// </summary>
        public string DrawInitModeAsString
        {
            get
            {
                switch (DrawInitMode)
                {
                    case SurfaceInitMode.PickUndercut:
                        return MultiLanguageUtil.TranslateStringID("Form_Operation_FeatureDetect_InitMode_PickUndercut", "Select from undercut area");
                    case SurfaceInitMode.AutoFromUndercuts:
                        return MultiLanguageUtil.TranslateStringID("Form_Operation_FeatureDetect_AutoUDAFromUndercuts", "Create automatic UDAs from undercuts");
                    default:
                        return String.Empty;
                }
            }
        }

        /// <summary>
        /// True only in AutoFromUndercuts, the constructor's default mode.
        /// </summary>
        public bool AutoUDAShown => (DrawInitMode == SurfaceInitMode.AutoFromUndercuts);

        /// <summary>
        /// Used only as the clamp bound while stored values are loaded. Editing it later does not
        /// re-clamp MaxDeviation.
        /// </summary>
        public decimal TiltAngle_Maximum
        {
            get { return mTiltAngle_Maximum; }
            set
            {
                if (mTiltAngle_Maximum != value)
                {
                    mTiltAngle_Maximum = value;
                    NotifyPropertyChanged(nameof(TiltAngle_Maximum));
                }
            }
        }

        /// <summary>
        /// Maximum tilt in degrees, passed to GenerateAutoUDA and persisted on close. Its text form
        /// is raised together with it.
        /// </summary>
        public decimal MaxDeviation
        {
            get { return mMaxDeviation; }
            set
            {
                if (mMaxDeviation != value)
                {
                    mMaxDeviation = value;
                    NotifyPropertyChanged(nameof(MaxDeviation));
                    NotifyPropertyChanged(nameof(MaxDeviationText));
                }
            }
        }

        /// <summary>
        /// Recomputed on every read, using the application's decimal-digit setting plus the
        /// translated degree unit.
        /// </summary>
        public string MaxDeviationText => MultiLanguageUtil.FormatDecimalNumber((double)MaxDeviation, Globals.GetInstance().NrDecimalDigits) + " " + MultiLanguageUtil.TranslateStringID("Math_Degrees_Short", "deg");

        /// <summary>
        /// Minimum area for generated results. It is passed as a double to GenerateAutoUDA and
        /// persisted.
        /// </summary>
        public decimal MinArea
        {
            get { return mMinArea; }
            set
            {
                if (mMinArea != value)
                {
                    mMinArea = value;
                    NotifyPropertyChanged(nameof(MinArea));
                }
            }
        }

        /// <summary>
        /// Minimum depth for generated results. It is passed as a double to GenerateAutoUDA and
        /// persisted.
        /// </summary>
        public decimal MinDepth
        {
            get { return mMinDepth; }
            set
            {
                if (mMinDepth != value)
                {
                    mMinDepth = value;
                    NotifyPropertyChanged(nameof(MinDepth));
                }
            }
        }

        /// <summary>
        /// Passed as the last argument of GenerateAutoUDA and persisted under the fuzzyness key.
        /// </summary>
        public decimal Fuzzyness
        {
            get { return mFuzzyness; }
            set
            {
                if (mFuzzyness != value)
                {
                    mFuzzyness = value;
                    NotifyPropertyChanged(nameof(Fuzzyness));
                }
            }
        }

        /// <summary>
        /// Expander state. It is not persisted.
        /// </summary>
        public bool IsExpandedCategory
        {
            get { return mIsExpandedCategory; }
            set
            {
                if (mIsExpandedCategory != value)
                {
                    mIsExpandedCategory = value;
                    NotifyPropertyChanged(nameof(IsExpandedCategory));
                }
            }
        }

        /// <summary>
        /// Raises CategoryThresholdText as well, so the millimetre label follows the value.
        /// </summary>
        public decimal CategoryThreshold
        {
            get { return mCategoryThreshold; }
            set
            {
                if (mCategoryThreshold != value)
                {
                    mCategoryThreshold = value;
                    NotifyPropertyChanged(nameof(CategoryThreshold));
                    NotifyPropertyChanged(nameof(CategoryThresholdText));
                }
            }
        }

        /// <summary>
        /// Same formatting as MaxDeviationText, with a millimetre unit.
        /// </summary>
        public string CategoryThresholdText => MultiLanguageUtil.FormatDecimalNumber((double)CategoryThreshold, Globals.GetInstance().NrDecimalDigits) + " " + MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm");

        /// <summary>
        /// Used only in the no-mapping case. It is truncated to int for generation and storage.
        /// </summary>
        public decimal CategoryLower
        {
            get { return mCategoryLower; }
            set
            {
                if (mCategoryLower != value)
                {
                    mCategoryLower = value;
                    NotifyPropertyChanged(nameof(CategoryLower));
                    NotifyPropertyChanged(nameof(CategoryLowerText));
                }
            }
        }

        /// <summary>
        /// Used only when mappings exist. It raises CategoryLowerText because that text reads this
        /// value in the mapping case.
        /// </summary>
        public CategoryMapping SelectedCategoryMappingLower
        {
            get { return mSelectedCategoryMappingLower; }
            set
            {
                if (!ReferenceEquals(mSelectedCategoryMappingLower, value))
                {
                    mSelectedCategoryMappingLower = value;
                    NotifyPropertyChanged(nameof(SelectedCategoryMappingLower));
                    NotifyPropertyChanged(nameof(CategoryLowerText));
                }
            }
        }

        /// <summary>
        /// With mappings it shows the selected mapping's ToString, or "1" when none is selected.
        /// Without mappings it shows the decimal, so a stored 3 displays as "3".
        /// </summary>
        public string CategoryLowerText
        {
            get
            {
                if (HasCategoryMappings)
                {
                    if (SelectedCategoryMappingLower == null)
                        return 1.ToString();
                    return SelectedCategoryMappingLower.ToString();
                }
                return CategoryLower.ToString();
            }
        }

        /// <summary>
        /// Counterpart of CategoryLower for the higher category.
        /// </summary>
        public decimal CategoryHigher
        {
            get { return mCategoryHigher; }
            set
            {
                if (mCategoryHigher != value)
                {
                    mCategoryHigher = value;
                    NotifyPropertyChanged(nameof(CategoryHigher));
                    NotifyPropertyChanged(nameof(CategoryHigherText));
                }
            }
        }

        /// <summary>
        /// Counterpart of SelectedCategoryMappingLower for the higher category.
        /// </summary>
        public CategoryMapping SelectedCategoryMappingHigher
        {
            get { return mSelectedCategoryMappingHigher; }
            set
            {
                if (!ReferenceEquals(mSelectedCategoryMappingHigher, value))
                {
                    mSelectedCategoryMappingHigher = value;
                    NotifyPropertyChanged(nameof(SelectedCategoryMappingHigher));
                    NotifyPropertyChanged(nameof(CategoryHigherText));
                }
            }
        }

        /// <summary>
        /// Same rule as CategoryLowerText, applied to the higher category.
        /// </summary>
        public string CategoryHigherText
        {
            get
            {
                if (HasCategoryMappings)
                {
                    if (SelectedCategoryMappingHigher == null)
                        return 1.ToString();
                    return SelectedCategoryMappingHigher.ToString();
                }
                return CategoryHigher.ToString();
            }
        }

        /// <summary>
        /// Always enabled, because its CanExecute returns true.
        /// </summary>
        public RelayCommand GenerateAutoUDACommand { get; set; }

        /// <summary>
        /// Cancels a move, then force-deletes the previous results before it looks for the
        /// operation container. Without a container it returns with those results already gone.
        /// Categories come from the mapping numbers, defaulting to 1, or from the truncated
        /// decimals. The list is rebuilt after generation.
        /// </summary>
        private void Execute_GenerateAutoUDA()
        {
            CheckEndOtherCommands();
            ResetAutoUDA(true);

            FrameworkElement operationContainer = (Globals.GetInstance().GetMainAppWindow() as bridaLiaWindow)?.GetOperationContainer() as FrameworkElement;

            if (operationContainer == null)
                return;

            int lowerCategory = 1, higherCategory = 1;

            if (HasCategoryMappings)
            {
                lowerCategory = (SelectedCategoryMappingLower != null) ? SelectedCategoryMappingLower.Number : 1;
                higherCategory = (SelectedCategoryMappingHigher != null) ? SelectedCategoryMappingHigher.Number : 1;
            }
            else
            {
                lowerCategory = (int)CategoryLower;
                higherCategory = (int)CategoryHigher;
            }

            // The progress panel covers only the generation call and is disposed even if
            // generation throws.
            using (new ProcessPanel(operationContainer))
            {
                // Parameter order must match the command's GenerateAutoUDA signature. Every
                // decimal is converted to double here.
                CurCmd?.GenerateAutoUDA(AxisLock, (double)MaxDeviation, (double)MinArea, (double)MinDepth, (double)CategoryThreshold, lowerCategory, higherCategory, (double)Fuzzyness);
            }
            UpdatePreplineCollection(CurCmd?.AutoGenUDAs);
        }

        private bool CanExecute_GenerateAutoUDA()
        {
            return true;
        }

        /// <summary>
        /// Enabled only when the list holds at least one real result beyond the empty item.
        /// </summary>
        public RelayCommand ResetAutoUDACommand { get; set; }

        private void Execute_ResetAutoUDA()
        {
            ResetAutoUDA(false);
        }

        /// <summary>
        /// A count of 1 means only the empty item exists, so there is nothing to reset.
        /// </summary>
        private bool CanExecute_ResetAutoUDA()
        {
            if (PreplineCollection == null)
                return false;
            if (PreplineCollection.Count <= 1) // also not show 'empty' item
                return false;
            return true;
        }

        /// <summary>
        /// Non-forced from the button, forced before generation. The list is rebuilt only when the
        /// command reports that it deleted something, and a missing command counts as false.
        /// </summary>
        private void ResetAutoUDA(bool force)
        {
            CheckEndOtherCommands();

            if (CurCmd?.DeleteResultPrepLines(force) ?? false)
                UpdatePreplineCollection(CurCmd?.AutoGenUDAs);
        }

        /// <summary>
        /// Raises AxisLockText as well, so the displayed name follows.
        /// </summary>
        public AxisId AxisLock
        {
            get { return mAxisLock; }
            set
            {
                if (mAxisLock != value)
                {
                    mAxisLock = value;
                    NotifyPropertyChanged(nameof(AxisLock));
                    NotifyPropertyChanged(nameof(AxisLockText));
                }
            }
        }

        /// <summary>
        /// Any enum value beyond None, X and Y falls to the translated "None" label.
        /// </summary>
        public string AxisLockText
        {
            get
            {
                switch (AxisLock)
                {
                    case AxisId.None: // not restricted
                        return MultiLanguageUtil.TranslateStringID("Form_Operation_TiltPart_NotRestricted", "Not restricted");
                    case AxisId.X:
                        return MultiLanguageUtil.TranslateStringID("Math_XAxis", "X-axis");
                    case AxisId.Y:
                        return MultiLanguageUtil.TranslateStringID("Math_YAxis", "Y-axis");
                    default:
                        return MultiLanguageUtil.TranslateStringID("General_None", "None");
                }
            }
        }

        /// <summary>
        /// Null, empty or unknown keys are ignored, and the current lock stays.
        /// </summary>
        public void SetAxisLockFromKey(string axisKey /* "Both" or "XOnly" or "YOnly" */)
        {
            if (String.IsNullOrEmpty(axisKey))
                return;

            if (axisKey == "Both")
                AxisLock = AxisId.None;
            else if (axisKey == "XOnly")
                AxisLock = AxisId.X;
            else if (axisKey == "YOnly")
                AxisLock = AxisId.Y;
        }

        // --------------------------------------------------------------------

        private void OnUDAAdded(PrepLine udaResult)
        {
            // Moving to the empty item first clears the scene selection. It also makes
            // UpdatePreplineCollection find no prior result, so after the rebuild the selection
            // lands on item 0.
            SelectedPrepline = PreplineCollection?.Count > 0? PreplineCollection[0] : null; // only one should be selected!

            UpdatePreplineCollection(CurCmd?.AutoGenUDAs);
        }

        /// <summary>
        /// Rebuilding keeps the previously selected result selected if it still exists.
        /// </summary>
        private void OnUDARemoved(PrepLine udaResult)
        {
            UpdatePreplineCollection(CurCmd?.AutoGenUDAs);
        }

        /// <summary>
        /// Rebuilds the list as the empty item plus one numbered item per non-null result, then
        /// reselects the previous result if present. For example, results [A, null, B] with B
        /// selected give [empty, A(1), B(2)], with B's item selected again. The preselected
        /// prepline outranks the current selection and is used only once.
        /// </summary>
        private void UpdatePreplineCollection(List<PrepLine> udaResults)
        {
            PrepLine curSel = mPreSelected;
            if (curSel == null)
                curSel = SelectedPrepline?.PrepLine;

            PreplineItem newItem4CurSel = null;

            // Clearing first also clears the scene selection. It guarantees that the final
            // assignment is a reference change, so the setter fires and pushes the new selection.
            SelectedPrepline = null;

            List<PreplineItem> newPrepLineObList = new List<PreplineItem>();
            PreplineItem selItem = PreplineItem.CreateEmptySelectionItem();
            newPrepLineObList.Add(selItem);
            if (udaResults != null)
            {
                int curCount = 1;
                foreach (PrepLine curResult in udaResults)
                {
                    if (curResult != null)
                    {
                        PreplineItem newItem = new PreplineItem(curResult, curCount);
                        if ((curSel != null) && (curSel == curResult))
                            newItem4CurSel = newItem;

                        newPrepLineObList.Add(newItem);
                        curCount++;
                    }
                }
            }
            // The setter destroys the old items, so none of them may be kept after this line.
            this.PreplineCollection = new ObservableCollection<PreplineItem>(newPrepLineObList);
            // Element 0 always exists here, so the fallback index is valid.
            SelectedPrepline = (newItem4CurSel != null) ? newItem4CurSel : this.PreplineCollection[0];

            mPreSelected = null;
        }

        /// <summary>
        /// No equality check: every assignment destroys each old item and raises the count text and
        /// the command availability. The items are owned by the collection they were built for.
        /// </summary>
        public ObservableCollection<PreplineItem> PreplineCollection
        {
            get { return mPreplineCollection; }
            set
            {
                // detach handlers
                if (mPreplineCollection != null)
                {
                    foreach (PreplineItem pl in mPreplineCollection)
                    {
                        if (pl != null)
                            pl.Destroy();
                    }
                }

                mPreplineCollection = value;
                NotifyPropertyChanged(nameof(PreplineCollection));
                NotifyPropertyChanged(nameof(PreplineAmountText));

                ResetAutoUDACommand?.RaiseCanExecuteChanged();

                PreviousPreplineCommand?.RaiseCanExecuteChanged();
                NextPreplineCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Reference-guarded. A real change refreshes delete availability and pushes the selected
        /// prepline into the scene selection.
        /// </summary>
        public PreplineItem SelectedPrepline
        {
            get { return mSelectedPrepline; }
            set
            {
                if (!ReferenceEquals(mSelectedPrepline, value))
                {
                    mSelectedPrepline = value;
                    NotifyPropertyChanged(nameof(SelectedPrepline));

                    // Called without a null check, which is why the constructor creates the
                    // commands first.
                    DeletePreplineCommand.RaiseCanExecuteChanged();

                    OnSelectedPreplineChanged(SelectedPrepline?.PrepLine);
                }
            }
        }

        /// <summary>
        /// Counts results without the empty item, so four items give " of 3". A null or empty
        /// collection gives " of 0".
        /// </summary>
        public string PreplineAmountText => " " + MultiLanguageUtil.TranslateStringID("Form_Operation_FeatureDetect_Of", "of") +
                                            " " + ((PreplineCollection != null) && (PreplineCollection.Count > 0) ? (PreplineCollection.Count - 1).ToString() : 0.ToString());

        public RelayCommand PreviousPreplineCommand { get; set; }

        /// <summary>
        /// Steps backwards with wrap-around over all items, including the empty one. With four
        /// items and selection 0 or none, it goes to 3; from 2 it goes to 1. Any exception is
        /// swallowed, so a bad index leaves the selection unchanged.
        /// </summary>
        private void Execute_PreviousPrepline()
        {
            if ((PreplineCollection == null) || (PreplineCollection.Count < 1))
                return;

            CheckEndOtherCommands();

            try
            {
                int curSelIndex = (SelectedPrepline != null) ? SelectedPrepline.CollectionIndex : 0;

                if (curSelIndex <= 0)
                    SelectedPrepline = PreplineCollection[PreplineCollection.Count - 1];
                else
                    SelectedPrepline = PreplineCollection[curSelIndex - 1];
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Enabled whenever the collection has any item, even when that is only the empty item.
        /// </summary>
        private bool CanExecute_PreviousPrepline()
        {
            return (PreplineCollection != null) && (PreplineCollection.Count > 0);
        }

        public RelayCommand NextPreplineCommand { get; set; }

        /// <summary>
        /// Steps forwards with wrap-around. With four items, index 3 goes to 0 and index 1 goes to
        /// 2. A missing selection counts as index 0, so it moves to item 1.
        /// </summary>
        private void Execute_NextPrepline()
        {
            if ((PreplineCollection == null) || (PreplineCollection.Count < 1))
                return;

            CheckEndOtherCommands();

            try
            {
                int curSelIndex = (SelectedPrepline != null) ? SelectedPrepline.CollectionIndex : 0;

                if (curSelIndex >= PreplineCollection.Count - 1)
                    SelectedPrepline = PreplineCollection[0];
                else
                    SelectedPrepline = PreplineCollection[curSelIndex + 1];
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same rule as the previous-item command.
        /// </summary>
        private bool CanExecute_NextPrepline()
        {
            return (PreplineCollection != null) && (PreplineCollection.Count > 0);
        }

        public RelayCommand DeletePreplineCommand { get; set; }

        /// <summary>
        /// The empty item and items without a prepline are ignored. The list is rebuilt only when
        /// the command reports a deletion.
        /// </summary>
        private void Execute_DeletePrepline()
        {
            if (SelectedPrepline == null)
                return;
            if (SelectedPrepline.IsEmptySelectionItem || SelectedPrepline.PrepLine == null)
                return;

            CheckEndOtherCommands();

            if (CurCmd?.DeleteSelectedPrepLine() ?? false)
                UpdatePreplineCollection(CurCmd?.AutoGenUDAs);
        }

        /// <summary>
        /// Mirrors the guards in Execute_DeletePrepline, so the button is disabled on the empty
        /// item.
        /// </summary>
        private bool CanExecute_DeletePrepline()
        {
            if (SelectedPrepline == null)
                return false;
            if (SelectedPrepline.IsEmptySelectionItem || SelectedPrepline.PrepLine == null)
                return false;

            return true;
        }

        /// <summary>
        /// Pushes the list selection into the scene. It is skipped when the change came from the
        /// scene itself. The flag and the suppressed change event keep OnSelectionChanged from
        /// echoing it back. The finally block restores the selection's read-only and event settings
        /// even if Clear or Add throws.
        /// </summary>
        private void OnSelectedPreplineChanged(PrepLine selPrepline)
        {
            if (mObjectSelectionChanged) // to avoid notifications cause of 'back channel' selection the App
                return;

            ObjectSelection mySel = mCc?.Selection;
            if (mySel != null)
            {
                bool savedSelReadOnly = mySel.DisableChanges;
                bool savedSelChanges = mySel.EnableSelectionChangedEvent;
                try
                {
                    mSelectedPreplineChanged = true;

                    // The set-view switch is on only during this one update, and only when the
                    // dialog was not opened for an existing prepline.
                    if ((mPreSelected == null) && (CurCmd != null))
                        CurCmd.IsSetViewToUDAEnabled = true; // always set a perspective for viewing when prepline selected, but not when this view is called by existing Feature, then just use existing!

                    mySel.DisableChanges = false;
                    mySel.EnableSelectionChangedEvent = false;

                    mySel.Clear();
                    if (selPrepline != null)
                        mySel.Add(selPrepline);
                }
                finally
                {
                    mySel.DisableChanges = savedSelReadOnly;
                    mySel.EnableSelectionChangedEvent = savedSelChanges;
                    mSelectedPreplineChanged = false;

                    if (CurCmd != null)
                        CurCmd.IsSetViewToUDAEnabled = false; // always reset the one time only!
                }
            }
        }

        /// <summary>
        /// Applies a scene selection to the list. The last PrepLine among the selected objects
        /// wins, so [part, P1, P2] selects P2. With no prepline the empty item is selected. A
        /// prepline that is not in the list leaves the list selection unchanged.
        /// </summary>
        private void OnSelectionChanged(object sender)
        {
            if (sender == null)
                return;

            if (mSelectedPreplineChanged) // to avoid notifications cause of 'back channel' selection the App
                return;

            try
            {
                mObjectSelectionChanged = true;

                ObjectSelection selObj = sender as ObjectSelection;
                if (selObj != null)
                {
                    // if PrepLine is part of the list then set it in preplineCollection as selected
                    PrepLine curPrepLine = null;
                    object[] selectObjs = selObj.GetObjects();
                    if (selectObjs != null && selectObjs.Length > 0)
                    {
                        foreach (var curOb in selectObjs)
                        {
                            if (curOb != null)
                            {
                                PrepLine curPrepLine2 = curOb as PrepLine;
                                if (curPrepLine2 != null)
                                    curPrepLine = curPrepLine2;
                            }
                        }
                    }

                    if (curPrepLine == null)
                    {
                        SelectedPrepline = ((PreplineCollection != null) && (PreplineCollection.Count > 0)) ? PreplineCollection[0] : null;
                    }
                    else
                    {
                        if (PreplineCollection != null)
                        {
                            foreach (PreplineItem pl in PreplineCollection)
                            {
                                if (pl != null && pl.PrepLine != null && pl.PrepLine == curPrepLine)
                                {
                                    SelectedPrepline = pl;
                                    return;
                                }
                            }
                        }
                        else
                            SelectedPrepline = null;
                    }
                }
            }
            finally
            {
                mObjectSelectionChanged = false;
            }
        }

        /// <summary>
        /// Kept as the inverse of CanAcceptContour, so the dialog cannot close while a contour is
        /// pending.
        /// </summary>
        public bool IsOKAvailable
        {
            get { return mIsOKAvailable; }
            set
            {
                if (mIsOKAvailable != value)
                {
                    mIsOKAvailable = value;
                    NotifyPropertyChanged(nameof(IsOKAvailable));
                }
            }
        }

        public event OKCloseHandler OKClose;

        /// <summary>
        /// Only raises OKClose. Persisting happens in OnClosing.
        /// </summary>
        public void OnOK()
        {
            OKClose?.Invoke(this);
        }

        // IOperationInfo

        private IOperationInfo OnGetOperationInfo()
        {
            // Registered on Globals in OnLoadedFirst and removed in OnClosing, so this instance
            // answers only while open.
            return this;
        }

        /// <summary>
        /// A new list on each read. It holds NPart even when that is null.
        /// </summary>
        public List<Object> FocusedObjectsInOperation
        {
            get { return new List<Object>() { NPart }; }
        }

        /// <summary>
        /// A freshly constructed Matrix3d on each read, so the operation adds only what that
        /// default value represents.
        /// </summary>
        public Matrix3d AdditionalTrafoInOperation
        {
            get { return new Matrix3d(); }
        }

        //

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers pass names explicitly, so one setter can raise notifications for dependent
        /// properties. Null or empty names are ignored.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]string propertyName = null)
        {
            if (String.IsNullOrEmpty(propertyName))
                return;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
