/*
 * Runs a panel that rotates, tilts and moves the selected nested parts inside a blank, and exposes
 * its state through INotifyPropertyChanged for binding. The host hands over a CommandContext via
 * SetCommandContext; from then on every selection change flows through OnSelectionChanged into the
 * SelectedParts setter. That setter rewires per-part FieldChanged handlers and focus flags, and
 * merges the parts' user lock flags into the LockPlacement properties. OnLoadedFirst reads
 * defaults from the machine, the fixture, app settings and hyperDENT.cl, and OnClosing writes some
 * of them back to app settings. Each action method runs a command and then calls
 * TriggerModificationApplied on the current TiltPartInBlankMode command.
 */
using Sylenix.Dental;
using Sylenix.Graphics;
using fmUtilities;
using fmInterfaceBase;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Components;
using fmWPFApp;
using fmWPFBase.Utilities;
using fmHyperDent;
using fmHyperDent.Commands;
using bridaLia.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace bridaLia.Controls
{
    /// <summary>
    /// Holds no resources of its own, but subscriptions made in OnLoaded and SetCommandContext stay
    /// alive until OnUnloaded and OnRelease undo them.
    /// </summary>
    public class TiltPartInBlankViewModel : INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// Constant string identifier exposed by the class; nothing in this class reads it.
        /// </summary>
        public const string ID = "TiltPartInBlank";

        #endregion

        #region Constructor

        public TiltPartInBlankViewModel()
        { }

        #endregion

        #region Type Definitions
    
        /// <summary>
        /// Signature for OKClose; the sender is always this view model.
        /// </summary>
        public delegate void OKCloseHandler(object sender);
        /// <summary>
        /// None is the value before InitOperationMode runs, and OnLoadedFirst switches it to
        /// Rotate.
        /// </summary>
        public enum OperationMode
        {
            None,
            Rotate,
            Tilt,
            ZMove
        };
        public enum TiltAxisRestriction
        {
            ArbitraryAxis,
            RotationAxis
        };
        public enum TiltMinimizing
        {
            Height,
            Inclination
        };
        /// <summary>
        /// Center leaves the part where it is in Z, while the two edge modes place it against the
        /// blank top or bottom, shifted by ZMoveOffset.
        /// </summary>
        public enum MovePartZMode
        {
            Center,
            TopEdge,
            BottomEdge
        };

        #endregion

        #region Events and Handlers

        public event OKCloseHandler OKClose;
        /// <summary>
        /// Raises OKClose with this instance as sender and does nothing when no handler is
        /// attached.
        /// </summary>
        public void OnOK()
        {
            OKClose?.Invoke(this);
        }

        #endregion

        #region Interface

        /// <summary>
        /// The order matters here. Stored defaults are loaded first. The change handlers are then
        /// called directly with the current values, because the setters only fire on an actual
        /// change. Values still at their field defaults would otherwise never update the dependent
        /// enabled flags.
        /// </summary>
        public void OnLoadedFirst()
        {
            InitUserActionRecordings();
            InitOperationMode();
            OnAxisLockChanged(this.AxisLock, this.AxisLock);
            OnMinimizingChanged(this.Minimizing);
            OnTiltAxisChanged(this.TiltAxis);
        }

        /// <summary>
        /// Must be balanced by OnUnloaded. Loading twice without unloading would attach
        /// OnCommandRunning twice.
        /// </summary>
        public void OnLoaded()
        {
            var ch = fmInterfaceBase.Commands.CommandHandler.GetInstance();
            if (ch == null)
                return;
            // From here on, every command start updates OperationPanelEnabled through
            // CheckOperationPanelEnabled.
            ch.CommandRunningEvent += OnCommandRunning;
        }

        public void OnUnloaded()
        {
            var ch = fmInterfaceBase.Commands.CommandHandler.GetInstance();
            if (ch == null)
                return;
            ch.CommandRunningEvent -= OnCommandRunning;
        }

        public void OnClosing()
        {
            ReleaseUserActionRecordings();
        }

        /// <summary>
        /// Undoes what SetCommandContext and the SelectedParts setter attached. SelectedParts
        /// itself is left as it is, so the parts are detached but still listed.
        /// </summary>
        public void OnRelease()
        {
            var sel = mCc?.Selection;
            if (sel != null)
                sel.Changed -= OnSelectionChanged;
            if (SelectedParts != null)
            {
                foreach (var part in SelectedParts)
                {
                    if (part != null)
                    {
                        part.FieldChanged -= OnNPartFieldChanged;
                        // Clears the highlight that the SelectedParts setter put on each part's
                        // presentation.
                        if (mCc.Scene.GetPresentation(part) is NestedPartPresentation np)
                            np.InfoEntity.IsFocused = false;
                        // Requests a redraw once per part so that the removed focus becomes
                        // visible.
                        mCc.Scene.raise_SceneInvalid();
                    }
                }
            }
        }

        /// <summary>
        /// Fills MaxTiltAngle, AxisLock, LockTiltAxis, ZMoveOffset and the license-dependent flags.
        /// A selected machine or fixture takes priority over values remembered in app settings.
        /// </summary>
        private void InitUserActionRecordings()
        {
            // Ermittelt über das Setup den anzunehmenden Standardwert für den maximalen Kippwinkel.
            var machine = mCc?.Machine_Selected();
            if (machine != null)
            {
                var value = machine.Properties?.GetValue("maxtiltangle");
                if (value != null)
                    this.MaxTiltAngle = (double) value;
            }
            else
            {
                // Used only on the path without a machine. For example, with the default bound of
                // 20 a remembered 25 becomes 20, a remembered 12 stays 12, and 0 or a negative
                // value leaves MaxTiltAngle unchanged.
                var tiltMaxAngleUpperBound = this.TiltingMaxAngleUpperBound;
                var tiltingMaxAngleLastEntered = (double) (Sylenix.AppBase.Application.Instance?.AppSettings
                    ?.GetValue("tiltingMaxAngleLastEntered"));
                if (tiltingMaxAngleLastEntered > 0)
                {
                    if (tiltingMaxAngleLastEntered <= tiltMaxAngleUpperBound)
                        this.MaxTiltAngle = tiltingMaxAngleLastEntered;
                    else
                        this.MaxTiltAngle = tiltMaxAngleUpperBound;
                }
            }

            // Ermittelt über die Vorrichtung, welche Rotationsachse als Standardwert vorausgewählt
            // ist und ob die Auswahl der Rotationsachse gesperrt ist.
            var clampingFixture = mCc?.Fixture_Selected();
            if (clampingFixture != null)
            {
                var pTiltAxis = clampingFixture?.Type?.Properties?.GetValue("ptiltaxis");
                if (pTiltAxis != null)
                {
                    // The fixture value selects an axis: X for "xonly" or "xpref", and Y for
                    // "yonly" or "ypref". Only the "only" variants also set LockTiltAxis. Any
                    // other string leaves AxisLock and LockTiltAxis unchanged.
                    string tiltAxisFix = (string) pTiltAxis;
                    if (tiltAxisFix == "xonly" || tiltAxisFix == "xpref")
                    {
                        this.AxisLock = ERotAxis.X;
                        if (tiltAxisFix == "xonly")
                            this.LockTiltAxis = true;
                    }
                    else if (tiltAxisFix == "yonly" || tiltAxisFix == "ypref")
                    {
                        this.AxisLock = ERotAxis.Y;
                        if (tiltAxisFix == "yonly")
                            this.LockTiltAxis = true;
                    }
                }
            }
            else
            {
                // Without a fixture, the app settings written by ReleaseUserActionRecordings are
                // restored. This happens only when tiltingLockToAxis is true; otherwise the axis
                // stays at its current value.
                var appGlobals = Sylenix.AppBase.Application.Instance?.AppSettings;
                if ((bool) (appGlobals?.GetValue("tiltingLockToAxis") ?? false))
                {
                    var yAxis = (bool) (appGlobals?.GetValue("tiltingUseYAxis") ?? false);
                    var lockAxis = (bool) (appGlobals?.GetValue("tiltingLockAxis") ?? false);
                    this.AxisLock = yAxis ? ERotAxis.Y : ERotAxis.X;
                    this.LockTiltAxis = lockAxis;
                }
            }

            {
                var tiltingZMoveOffsetLastEntered = Sylenix.AppBase.Application.Instance?.AppSettings
                    ?.GetValue("tiltingZMoveOffsetLastEntered");
                // Assigning through the setter also calls MovePartInZ. With MovePartZ still at its
                // default of Center, this moves nothing but does call TriggerModificationApplied.
                this.ZMoveOffset = (double) tiltingZMoveOffsetLastEntered;
            }

            // Checks which options are allowed by the license
            var permitted = true;
            // The two results control the options below. If neither is true, tilting is disabled.
            // If only the height one is false, the panel is forced to minimize inclination.
            bool hasHeightLicense = hyperDENT.cl("heightmin");
            bool hasInclinationLicense = hyperDENT.cl("inclinationmin");
            if (!hasHeightLicense && !hasInclinationLicense)
            {
                permitted = false;
            }
            if (!permitted)
            {
                // Setting AxisLock to NONE goes through OnAxisLockChanged. That disables the axis
                // controls, clears LockTiltAxis and resets TiltAxis to ArbitraryAxis.
                this.AxisLock = ERotAxis.NONE;
                // TiltPartLicensed stays false on this path. Because of that, CheckTiltPartEnabled
                // never turns TiltPartEnabled back on.
                this.TiltPartEnabled = false;
            }
            else
            {
                // The TiltPartLicensed setter runs CheckTiltPartEnabled, which enables tilting
                // unless the axis is locked and a selected part is already tilted.
                this.TiltPartLicensed = true;
            }
            if (!hasHeightLicense)
            {
                this.Minimizing = TiltMinimizing.Inclination;
                this.MinimizeHeightEnabled = false;
            }
        }

        /// <summary>
        /// Mirrors InitUserActionRecordings so that the next opening without machine or fixture
        /// starts from these values. For example, AxisLock Y stores tiltingLockToAxis true and
        /// tiltingUseYAxis true, and the next load then sets AxisLock back to Y.
        /// </summary>
        private void ReleaseUserActionRecordings()
        {
            var appGlobals = Sylenix.AppBase.Application.Instance?.AppSettings;
            if (appGlobals == null)
                return;

            // The Z offset is stored every time, while the tilt values below are stored only while
            // tilting is enabled.
            appGlobals.SetValue("tiltingZMoveOffsetLastEntered", this.ZMoveOffset);

            if (this.TiltPartEnabled)
            {
                appGlobals.SetValue("tiltingMaxAngleLastEntered", MaxTiltAngle);
                appGlobals.SetValue("tiltingLockAxis", LockTiltAxis);
                if (AxisLock != ERotAxis.NONE)
                {
                    appGlobals.SetValue("tiltingLockToAxis", true);
                    appGlobals.SetValue("tiltingUseYAxis", AxisLock == ERotAxis.Y);
                }
                else
                {
                    appGlobals.SetValue("tiltingLockToAxis", false);
                    appGlobals.SetValue("tiltingUseYAxis", false);
                }
            }
        }

        /// <summary>
        /// Subscribes to the context's selection and runs the handler once right away, so the
        /// current selection is picked up without waiting for a change.
        /// </summary>
        public void SetCommandContext(CommandContext cc)
        {
            mCc = cc;
            var sel = mCc?.Selection;
            if (sel != null)
            {
                sel.Changed += OnSelectionChanged;
                OnSelectionChanged(sel);
                mCc.Scene.raise_SceneInvalid();
            }
        }

        /// <summary>
        /// Turns the selected objects into a list of NestedPart. Each object counts either as a
        /// part itself or, through IDomainChild, by its DomainParent. A sender that is not an
        /// ObjectSelection yields an empty list and so clears the selection.
        /// </summary>
        private void OnSelectionChanged(object pSender)
        {
            var newParts = new List<NestedPart>();
            if (pSender is ObjectSelection sel)
            {
                var objs = sel.GetObjects();
                if (objs != null)
                {
                    foreach (var obj in objs)
                    {
                        if (obj != null)
                        {
                            var part = obj as NestedPart;
                            if (part == null && obj is IDomainChild child)
                                part = child.DomainParent as NestedPart;
                            if (part != null)
                            {
                                // Without a context every found part is accepted; with one, only
                                // parts the model allows to edit are accepted.
                                if (mCc == null || mCc.Model.CanEdit(part))
                                    newParts.Add(part);
                            }
                        }
                    }
                }
            }
            this.SelectedParts = newParts;
        }

        /// <summary>
        /// Assigning a list detaches the old parts' handlers and focus before the new list is
        /// stored. It then raises notifications and the lock aggregation, and finally attaches
        /// handlers and focus to the new parts.
        /// </summary>
        public List<NestedPart> SelectedParts 
        { 
            get => mSelectedParts;
            set
            {
                if (mSelectedParts != null)
                {
                    foreach (var part in mSelectedParts)
                    {
                        if (part != null)
                        {
                            part.FieldChanged -= OnNPartFieldChanged;
                            // Accesses mCc.Scene directly, so assigning a list that holds parts
                            // requires SetCommandContext to have been called first.
                            if (mCc.Scene.GetPresentation(part) is NestedPartPresentation np)
                                np.InfoEntity.IsFocused = false;
                        }
                    }
                }
                mSelectedParts = value;
                try
                {
                    // While this flag is true, the LockPlacement change handlers return early. The
                    // merged values that OnSelectedPartsChanged writes are then shown without
                    // being pushed back into the parts.
                    SelectedPartsChanged = true;
                    NotifyPropertyChanged(nameof(SelectedParts));
                    NotifyPropertyChanged(nameof(HasParts));
                    NotifyPropertyChanged(nameof(IsMultipleParts));
                    NotifyPropertyChanged(nameof(AtLeastOnePartTilted));
                    OnSelectedPartsChanged(SelectedParts);
                    if (mSelectedParts != null)
                    {
                        foreach (var part in mSelectedParts)
                        {
                            if (part != null)
                            {
                                part.FieldChanged += OnNPartFieldChanged;
                                if (mCc.Scene.GetPresentation(part) is NestedPartPresentation np)
                                    np.InfoEntity.IsFocused = true;
                            }
                        }
                    }
                }
                finally
                {
                    // Reset in finally so that a throwing handler cannot leave the lock properties
                    // permanently unable to write to parts.
                    SelectedPartsChanged = false;
                }                
            }
        }

        /// <summary>
        /// False for a null list as well as for an empty one.
        /// </summary>
        public bool HasParts => SelectedParts?.Count > 0;

        public bool IsMultipleParts => SelectedParts?.Count > 1;

        public bool SelectedPartsChanged { get; private set; }

        /// <summary>
        /// Merges each lock flag across the parts into a bool?. The first non-null part sets the
        /// starting values, and any later part that disagrees sets that flag to null. For example,
        /// RotationUserLock values true, true give true, while true, false give null. An empty or
        /// null list leaves all three at false.
        /// </summary>
        private void OnSelectedPartsChanged(List<NestedPart> selectedParts)
        {
            CheckTiltPartEnabled();
            bool uninitialized = true;
            bool? lockPlacementRotation = false;
            bool? lockPlacementXYPosition = false;
            bool? lockPlacementZPosition = false;
            if (selectedParts != null)
            {
                foreach (var part in selectedParts)
                {
                    if (part != null)
                    {
                        if (uninitialized)
                        {
                            lockPlacementRotation = part.RotationUserLock;
                            lockPlacementXYPosition = part.XYPositionUserLock;
                            lockPlacementZPosition = part.ZPositionUserLock;
                            uninitialized = false;
                        }
                        else
                        {
                            if (lockPlacementRotation != null && lockPlacementRotation != part.RotationUserLock)
                                lockPlacementRotation = null;
                            if (lockPlacementXYPosition != null && lockPlacementXYPosition != part.XYPositionUserLock)
                                lockPlacementXYPosition = null;
                            if (lockPlacementZPosition != null && lockPlacementZPosition != part.ZPositionUserLock)
                                lockPlacementZPosition = null;
                        }
                    }
                }
            }
            this.LockPlacementRotation = lockPlacementRotation;
            this.LockPlacementXYPosition = lockPlacementXYPosition;
            this.LockPlacementZPosition = lockPlacementZPosition;
        }

        /// <summary>
        /// Stops at the first tilted part. It returns false for a null list, an empty list or a
        /// list of only null entries.
        /// </summary>
        public bool AtLeastOnePartTilted 
        {
            get
            {
                if (SelectedParts == null)
                    return false;
                bool atLeastOnePartTilted = false;
                foreach (var part in SelectedParts)
                {
                    if (part != null)
                    {
                        if (part.IsTilted())
                        {
                            atLeastOnePartTilted = true;
                            break;
                        }
                    }
                }
                return atLeastOnePartTilted;
            }
        }

        /// <summary>
        /// Only a change of the tilt transformation can change AtLeastOnePartTilted, so only that
        /// field triggers a recheck of TiltPartEnabled.
        /// </summary>
        private void OnNPartFieldChanged(object sender, string prop)
        {
            if (string.IsNullOrEmpty(prop))
                return;

            if (prop == "tilttransformation")
            {
                CheckTiltPartEnabled();
            }
        }

        private void InitOperationMode()
        {
            OperMode = OperationMode.Rotate;
        }

        /// <summary>
        /// Setting the same mode again raises no notifications.
        /// </summary>
        public OperationMode OperMode 
        {
            get
            {
                return mOperMode;
            }
            set
            {
                if (mOperMode != value)
                {
                    mOperMode = value;
                    NotifyPropertyChanged(nameof(OperMode));
                    NotifyPropertyChanged(nameof(IsRotateMode));
                    NotifyPropertyChanged(nameof(IsTiltMode));
                    NotifyPropertyChanged(nameof(IsZMoveMode));
                }
            }
        }

        /// <summary>
        /// The setter ignores the assigned value, so even assigning false selects this mode.
        /// </summary>
        public bool IsRotateMode 
        { 
            get => OperMode == OperationMode.Rotate; 
            set => OperMode = OperationMode.Rotate; 
        } 
        public bool IsTiltMode 
        { 
            get => OperMode == OperationMode.Tilt; 
            set => OperMode = OperationMode.Tilt; 
        } 
        public bool IsZMoveMode 
        { 
            get => OperMode == OperationMode.ZMove; 
            set => OperMode = OperationMode.ZMove; 
        }

        /// <summary>
        /// The value is read from app settings on every get, and a missing entry means visible. The
        /// same pattern holds for the other visibility properties below.
        /// </summary>
        public bool RotatePartVisible
        {
            get
            {
                var value = Sylenix.AppBase.Application.Instance?.AppSettings
                    ?.GetValue("rotatePartVisible");
                if (value == null)
                    return true;
                return (bool) value;
            }
        }

        public bool MinimizePartHeightVisible
        {
            get
            {
                var value = Sylenix.AppBase.Application.Instance?.AppSettings
                    ?.GetValue("minimizePartHeightVisible");
                if (value == null)
                    return true;
                return (bool)value;
            }
        }

        public bool MinimizeToBlankHeightVisible
        {
            get
            {
                var value = Sylenix.AppBase.Application.Instance?.AppSettings
                    ?.GetValue("minimizeToBlankHeightVisible");
                if (value == null)
                    return true;
                return (bool)value;
            }
        }

        public bool MinimizeInclinationVisible
        {
            get
            {
                var value = Sylenix.AppBase.Application.Instance?.AppSettings
                    ?.GetValue("minimizeInclinationVisible");
                if (value == null)
                    return true;
                return (bool)value;
            }
        }

        public bool TiltingMachineAxisVisible
        {
            get
            {
                var value = Sylenix.AppBase.Application.Instance?.AppSettings
                    ?.GetValue("tiltingMachineAxisVisible");
                if (value == null)
                    return true;
                return (bool)value;
            }
        }

        public bool TiltingMaxAngleVisible
        {
            get
            {
                var value = Sylenix.AppBase.Application.Instance?.AppSettings
                    ?.GetValue("tiltingMaxAngleVisible");
                if (value == null)
                    return true;
                return (bool)value;
            }
        }

        public bool TiltingRotationLockVisible
        {
            get
            {
                var value = Sylenix.AppBase.Application.Instance?.AppSettings
                    ?.GetValue("tiltRotationLockVisible");
                if (value == null)
                    return true;
                return (bool)value;
            }
        }

        /// <summary>
        /// Read on every get. It falls back to 20 when the setting is missing, and it caps the
        /// remembered angle in InitUserActionRecordings.
        /// </summary>
        public double TiltingMaxAngleUpperBound
        {
            get
            {
                var value = Sylenix.AppBase.Application.Instance?.AppSettings
                    ?.GetValue("tiltingMaxAngleUpperBound");
                if (value == null)
                    return 20;
                return (double) value;
            }
        }

        /// <summary>
        /// A change re-evaluates TiltPartEnabled, and only a true value there can switch tilting
        /// on.
        /// </summary>
        public bool TiltPartLicensed
        {
            get => mTiltPartLicensed;
            set
            {
                if (mTiltPartLicensed != value)
                {
                    mTiltPartLicensed = value;
                    NotifyPropertyChanged(nameof(TiltPartLicensed));
                    CheckTiltPartEnabled();
                }
            }
        }

        public bool TiltPartEnabled
        {
            get => mTiltPartEnabled;
            set
            {
                if (mTiltPartEnabled != value)
                {
                    mTiltPartEnabled = value;
                    NotifyPropertyChanged(nameof(TiltPartEnabled));
                }
            }
        }

        /// <summary>
        /// Tilting is blocked only when the axis is locked and at least one selected part is
        /// already tilted. For example, with LockTiltAxis true and one tilted part it becomes
        /// false. If neither holds and the panel is licensed, it becomes true. Otherwise the
        /// current value is kept.
        /// </summary>
        private void CheckTiltPartEnabled()
        {
            if (this.LockTiltAxis && AtLeastOnePartTilted)
            {
                TiltPartEnabled = false;
                return;
            }
            if (TiltPartLicensed)
                TiltPartEnabled = true;
        }

        public bool MinimizeHeightEnabled
        {
            get => mMinimizeHeightEnabled;
            set
            {
                if (mMinimizeHeightEnabled != value)
                {
                    mMinimizeHeightEnabled = value;
                    NotifyPropertyChanged(nameof(MinimizeHeightEnabled));
                }
            }
        }

        public bool TiltRotationAxisEnabled
        {
            get => mTiltRotationAxisEnabled;
            set
            {
                if (mTiltRotationAxisEnabled != value)
                {
                    mTiltRotationAxisEnabled = value;
                    NotifyPropertyChanged(nameof(TiltRotationAxisEnabled));
                }
            }
        }

        public bool TiltAxisLockEnabled
        {
            get => mTiltAxisLockEnabled;
            set
            {
                if (mTiltAxisLockEnabled != value)
                {
                    mTiltAxisLockEnabled = value;
                    NotifyPropertyChanged(nameof(TiltAxisLockEnabled));
                }
            }
        }

        /// <summary>
        /// A null value means the selected parts disagree; assigning null changes nothing on the
        /// parts.
        /// </summary>
        public bool? LockPlacementRotation
        {
            get => mLockPlacementRotation;
            set 
            {
                if (mLockPlacementRotation != value)
                {
                    mLockPlacementRotation = value;
                    NotifyPropertyChanged(nameof(LockPlacementRotation));
                    OnLockPlacementRotationChanged(LockPlacementRotation);
                }
            }
        }

        /// <summary>
        /// Copies a definite value to every selected part. It skips this while SelectedPartsChanged
        /// is set, because the value then comes from the parts themselves.
        /// </summary>
        private void OnLockPlacementRotationChanged(bool? lockPlacementRotation)
        {
            if (lockPlacementRotation == null)
                return;
            if (SelectedPartsChanged)
                return;
            if (SelectedParts != null)
            {
                foreach (var part in SelectedParts)
                {
                    if (part != null)
                        part.RotationUserLock = (bool) lockPlacementRotation;
                }
            }
        }

        public bool? LockPlacementXYPosition 
        {
            get => mLockPlacementXYPosition;
            set
            {
                if (mLockPlacementXYPosition != value)
                {
                    mLockPlacementXYPosition = value;
                    NotifyPropertyChanged(nameof(LockPlacementXYPosition));
                    OnLockPlacementXYPositionChanged(LockPlacementXYPosition);
                }
            }
        }

        /// <summary>
        /// Same rules as the rotation lock: null or an active selection update leaves the parts
        /// untouched.
        /// </summary>
        private void OnLockPlacementXYPositionChanged(bool? lockPlacementXYPosition)
        {
            if (lockPlacementXYPosition == null)
                return;
            if (SelectedPartsChanged)
                return;
            if (SelectedParts != null)
            {
                foreach (var part in SelectedParts)
                {
                    if (part != null)
                        part.XYPositionUserLock = (bool)lockPlacementXYPosition;
                }
            }
        }

        public bool? LockPlacementZPosition
        {
            get => mLockPlacementZPosition;
            set
            {
                if (mLockPlacementZPosition != value)
                {
                    mLockPlacementZPosition = value;
                    NotifyPropertyChanged(nameof(LockPlacementZPosition));
                    OnLockPlacementZPositionChanged(LockPlacementZPosition);
                }
            }
        }

        /// <summary>
        /// Same rules as the rotation lock, applied to ZPositionUserLock.
        /// </summary>
        private void OnLockPlacementZPositionChanged(bool? lockPlacementZPosition)
        {
            if (lockPlacementZPosition == null)
                return;
            if (SelectedPartsChanged)
                return;
            if (SelectedParts != null)
            {
                foreach (var part in SelectedParts)
                {
                    if (part != null)
                        part.ZPositionUserLock = (bool)lockPlacementZPosition;
                }
            }
        }

        /// <summary>
        /// Changing the lock re-evaluates TiltPartEnabled, since locking combined with an already
        /// tilted part disables tilting.
        /// </summary>
        public bool LockTiltAxis
        {
            get => mLockTiltAxis;
            set
            {
                if (mLockTiltAxis != value)
                {
                    mLockTiltAxis = value;
                    NotifyPropertyChanged(nameof(LockTiltAxis));
                    CheckTiltPartEnabled();
                }
            }
        }

        /// <summary>
        /// The old value is passed on so the handler sees both sides of the change.
        /// </summary>
        public ERotAxis AxisLock
        {
            get => mAxisLock;
            set
            {
                if (mAxisLock != value)
                {
                    ERotAxis oldAxisLock = mAxisLock;
                    mAxisLock = value;
                    NotifyPropertyChanged(nameof(AxisLock));
                    OnAxisLockChanged(oldAxisLock, mAxisLock);
                }
            }
        }

        /// <summary>
        /// A concrete axis enables both axis controls. NONE disables them and also clears
        /// LockTiltAxis and forces ArbitraryAxis, so no axis restriction survives without an axis.
        /// </summary>
        private void OnAxisLockChanged(ERotAxis oldAxisLock, ERotAxis newAxisLock)
        {
            if (newAxisLock != ERotAxis.NONE)
            {
                this.TiltRotationAxisEnabled = true;
                this.TiltAxisLockEnabled = true;
            }
            else
            {
                this.TiltRotationAxisEnabled = false;
                this.TiltAxisLockEnabled = false;
                this.LockTiltAxis = false;
                this.TiltAxis = TiltAxisRestriction.ArbitraryAxis;
            }
        }

        /// <summary>
        /// Unknown keys, empty keys and null keys leave AxisLock unchanged.
        /// </summary>
        public void SetAxisLockFromKey(string axisKey)
        {
            if (string.IsNullOrEmpty(axisKey))
                return;
            if (axisKey == "NoAxisAlignment")
                this.AxisLock = ERotAxis.NONE;
            else if (axisKey == "AxisX")
                this.AxisLock = ERotAxis.X;
            else if (axisKey == "AxisY")
                this.AxisLock = ERotAxis.Y;
        }

        public TiltMinimizing Minimizing
        {
            get => mMinimizing;
            set
            {
                if (mMinimizing != value)
                {
                    mMinimizing = value;
                    NotifyPropertyChanged(nameof(Minimizing));
                    OnMinimizingChanged(mMinimizing);
                }
            }
        }

        private void OnMinimizingChanged(TiltMinimizing minimizing)
        {
        }

        /// <summary>
        /// Only "Height" and "Inclination" are recognised; any other key is ignored.
        /// </summary>
        public void SetMinimizingFromKey(string minimizing)
        {
            if (string.IsNullOrEmpty(minimizing))
                return;
            if (minimizing == "Height")
                this.Minimizing = TiltMinimizing.Height;
            else if (minimizing == "Inclination")
                this.Minimizing = TiltMinimizing.Inclination;
        }

        public TiltAxisRestriction TiltAxis
        {
            get => mTiltAxis;
            set
            {
                if (mTiltAxis != value)
                {
                    mTiltAxis = value;
                    NotifyPropertyChanged(nameof(TiltAxis));
                    OnTiltAxisChanged(mTiltAxis);
                }
            }
        }

        private void OnTiltAxisChanged(TiltAxisRestriction tiltAxis)
        {
        }

        /// <summary>
        /// True only while SetTiltAxisFromKey assigns TiltAxis. PropertyChanged handlers can read
        /// it to tell a key-driven change from a direct one.
        /// </summary>
        public bool TiltAxisSetFromExternal { get; private set; }
        public void SetTiltAxisFromKey(string tiltAxis)
        {
            if (string.IsNullOrEmpty(tiltAxis))
                return;

            // The finally block resets the flag even if a handler throws, and also when the key
            // matched nothing.
            try
            {
                TiltAxisSetFromExternal = true;
                if (tiltAxis == "ArbitraryAxis")
                    this.TiltAxis = TiltAxisRestriction.ArbitraryAxis;
                else if (tiltAxis == "RotationAxis")
                    this.TiltAxis = TiltAxisRestriction.RotationAxis;
            }
            finally
            {
                TiltAxisSetFromExternal = false;
            }
        }

        /// <summary>
        /// Caches the handler's current command once it is a TiltPartInBlankMode. While it is not,
        /// the lookup is repeated on each access and the result stays null.
        /// </summary>
        public TiltPartInBlankMode Command
        {
            get
            {
                if (mCommand == null)
                    mCommand = fmInterfaceBase.Commands.CommandHandler.GetInstance()?.CurrentCommand as TiltPartInBlankMode;
                return mCommand;
            }
        }

        /// <summary>
        /// Every command that starts gets its end hooked, so the panel state is recomputed when
        /// that command finishes.
        /// </summary>
        private void OnCommandRunning(fmInterfaceBase.Commands.Command command)
        {
            if (command == null)
                return;
            command.CommandEnded += OnCommandEnded;
            CheckOperationPanelEnabled();
        }

        private void OnCommandEnded(fmInterfaceBase.Commands.Command command)
        {
            if (command == null)
                return;
            // Unhooking here keeps each command from calling back more than once or after it has
            // ended.
            command.CommandEnded -= OnCommandEnded;
            CheckOperationPanelEnabled();
        }

        /// <summary>
        /// The panel is disabled while any running command is neither derived from InstantCommand
        /// nor from TiltPartInBlankMode. For example, with only this panel's command and an instant
        /// command running, it stays enabled. If the handler is missing, the current state is kept.
        /// </summary>
        private void CheckOperationPanelEnabled()
        {
            var ch = fmInterfaceBase.Commands.CommandHandler.GetInstance();
            if (ch != null)
            {
                var currCommands = ch.CurrentCommands;
                bool otherRelevantCommandRunning = false;
                if (currCommands != null)
                {
                    foreach (var cmd in currCommands)
                    {
                        if (cmd != null)
                        {
                            // Instant commands can run in normal conditions - no need to disable the selection
                            // in this case
                            if (!CommonUtil.IsFromBaseType(typeof(InstantCommand), cmd))
                            {
                                if (!CommonUtil.IsFromBaseType(typeof(TiltPartInBlankMode), cmd))
                                {
                                    otherRelevantCommandRunning = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                this.OperationPanelEnabled = !otherRelevantCommandRunning;
            }
        }

        public bool OperationPanelEnabled
        {
            get => mOperationPanelEnabled;
            set
            {
                if (mOperationPanelEnabled != value)
                {
                    mOperationPanelEnabled = value;
                    NotifyPropertyChanged(nameof(OperationPanelEnabled));
                }
            }
        }

        /// <summary>
        /// A change notifies IsZMoveOffsetEnabled and signals a modification. Only MovePartInZ
        /// actually moves the part.
        /// </summary>
        public MovePartZMode MovePartZ
        {
            get => mMovePartZ;
            set
            {
                if (mMovePartZ != value)
                {
                    mMovePartZ = value;
                    NotifyPropertyChanged(nameof(IsZMoveOffsetEnabled));
                    this.Command?.TriggerModificationApplied();
                }
            }
        }

        /// <summary>
        /// Any key other than "topEdge" or "bottomEdge", null included, selects Center. MovePartInZ
        /// then runs in every case, even if the mode did not change.
        /// </summary>
        public void SetMoveZBarFromKey(string modeKey)
        {
            if (modeKey == "topEdge")
                MovePartZ = MovePartZMode.TopEdge;
            else if (modeKey == "bottomEdge")
                MovePartZ = MovePartZMode.BottomEdge;
            else
                MovePartZ = MovePartZMode.Center;
            MovePartInZ();
        }

        /// <summary>
        /// Center performs no move, but the modification signal is still sent.
        /// </summary>
        public void MovePartInZ()
        {
            switch(MovePartZ)
            {
                case MovePartZMode.TopEdge:
                    MovePartToBlankTop();
                    break;
                case MovePartZMode.BottomEdge:
                    MovePartToBlankBottom();
                    break;
                case MovePartZMode.Center:
                    break;
            }
            this.Command?.TriggerModificationApplied();
        }

        /// <summary>
        /// Takes the command context from Globals rather than mCc and runs the command directly
        /// instead of through CommandHandler.
        /// </summary>
        public void MovePartToBlankTop()
        {
            var cc = Globals.GetInstance()?.GetCommandContext();
            if (cc == null)
                return;
            // The current ZMoveOffset is passed at the moment of the call, so later offset changes
            // need another MovePartInZ.
            var cmd = new MovePartToBlankTop(this.ZMoveOffset);
            cmd.Execute(cc);
        }

        public void MovePartToBlankBottom()
        {
            var cc = Globals.GetInstance()?.GetCommandContext();
            if (cc == null)
                return;
            var cmd = new MovePartToBlankBottom(this.ZMoveOffset);
            cmd.Execute(cc);
        }

        /// <summary>
        /// Runs through CommandHandler, unlike the top and bottom moves, and is not reached from
        /// MovePartInZ.
        /// </summary>
        public void MovePartToBlankCenter()
        {
            var cmdHandler = fmInterfaceBase.Commands.CommandHandler.GetInstance();
            if (cmdHandler == null)
                return;
            cmdHandler.CommandExe(new CenterPart());
            this.Command?.TriggerModificationApplied();
        }

        public void Rotate3p1opt()
        {
            var cmdHandler = fmInterfaceBase.Commands.CommandHandler.GetInstance();
            if (cmdHandler == null)
                return;
            // Only X is passed as X; NONE and Y both result in Y.
            cmdHandler.CommandExe(new AxisRotationOptimization(
                this.MaxTiltAngle, (this.AxisLock == ERotAxis.X ? ERotAxis.X : ERotAxis.Y)));
            // Afterwards the restriction is switched to RotationAxis, which raises TiltAxis
            // notifications.
            this.TiltAxis = TiltAxisRestriction.RotationAxis;
            this.Command?.TriggerModificationApplied();
        }

        public void Rotate180()
        {
            var cmdHandler = fmInterfaceBase.Commands.CommandHandler.GetInstance();
            if (cmdHandler == null)
                return;
            cmdHandler.CommandExe(new Rotate180());
            this.Command?.TriggerModificationApplied();
        }

        public void TiltMinimize()
        {
            var cmdHandler = fmInterfaceBase.Commands.CommandHandler.GetInstance();
            if (cmdHandler == null)
                return;
            // The wait cursor stays up only while the command call returns and goes away when the
            // using block ends.
            using (var wait = WaitCursor.Show())
            {
                // TiltMinimize and TiltToBlankHeight pass identical arguments except the third
                // one, 0.0f here and -1.0f there.
                cmdHandler.CommandExe(new MinimizeHeight(
                    this.MaxTiltAngle,
                    2.0,
                    0.0f,
                    this.AxisLock,
                    this.TiltAxis == TiltAxisRestriction.RotationAxis,
                    this.LockTiltAxis));
            }
            this.Command?.TriggerModificationApplied();
        }

        public void TiltToBlankHeight()
        {
            var cmdHandler = fmInterfaceBase.Commands.CommandHandler.GetInstance();
            if (cmdHandler == null)
                return;
            using (var wait = WaitCursor.Show())
            {
                cmdHandler.CommandExe(new MinimizeHeight(
                    this.MaxTiltAngle,
                    2.0,
                    -1.0f,
                    this.AxisLock,
                    this.TiltAxis == TiltAxisRestriction.RotationAxis,
                    this.LockTiltAxis));
            }
            this.Command?.TriggerModificationApplied();
        }

        public void TiltInclination()
        {
            var cmdHandler = fmInterfaceBase.Commands.CommandHandler.GetInstance();
            if (cmdHandler == null)
                return;
            using (var wait = WaitCursor.Show())
            {
                // Uses the same angle, axis and lock inputs as the height variants, with 1.0 as
                // the second argument.
                cmdHandler.CommandExe(new MinimizeInclination(
                    this.MaxTiltAngle,
                    1.0,
                    this.AxisLock,
                    this.TiltAxis == TiltAxisRestriction.RotationAxis,
                    this.LockTiltAxis));
            }
            this.Command?.TriggerModificationApplied();
        }

        public void TiltReset()
        {
            var cmdHandler = fmInterfaceBase.Commands.CommandHandler.GetInstance();
            if (cmdHandler == null)
                return;
            cmdHandler.CommandExe(new ResetTilting());
            this.Command?.TriggerModificationApplied();
        }

        /// <summary>
        /// Unless suppressed, every change moves the part at once through MovePartInZ, and also
        /// updates the formatted text.
        /// </summary>
        public double ZMoveOffset
        {
            get => mZMoveOffset;
            set
            {
                if (mZMoveOffset != value)
                {
                    mZMoveOffset = value;
                    NotifyPropertyChanged(nameof(ZMoveOffset));
                    NotifyPropertyChanged(nameof(ZMoveOffsetText));
                    if (!mSuppressZMoveOffsetChanges)
                        MovePartInZ();
                }
            }
        }

        /// <summary>
        /// Uses the digit count from Globals, or 3 when Globals is missing, then MathUtil.Floor,
        /// and adds the translated millimetre unit after a space.
        /// </summary>
        public string ZMoveOffsetText 
        {
            get 
            {
                var globals = Globals.GetInstance();
                var nrDigits = (globals != null ? globals.NrDecimalDigits : 3);
                StringBuilder str = new StringBuilder();
                str.Append(MathUtil.Floor(ZMoveOffset, nrDigits).ToString());
                str.Append(" ");
                str.Append(MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm"));
                return str.ToString(); 
            } 
        }

        /// <summary>
        /// A caller can set this true, change ZMoveOffset several times without moving anything,
        /// and then set it false to get a single MovePartInZ with the final offset.
        /// </summary>
        public bool SuppressZMoveOffsetChanges
        {
            get => mSuppressZMoveOffsetChanges;
            set
            {
                if (mSuppressZMoveOffsetChanges != value)
                {
                    mSuppressZMoveOffsetChanges = value;
                    NotifyPropertyChanged(nameof(SuppressZMoveOffsetChanges));
                    if (!mSuppressZMoveOffsetChanges)
                        MovePartInZ();
                }
            }
        }

        /// <summary>
        /// Feeds the rotation, height and inclination commands; no range check is done here.
        /// </summary>
        public double MaxTiltAngle
        {
            get => mMaxTiltAngle;
            set
            {
                if (mMaxTiltAngle != value)
                {
                    mMaxTiltAngle = value;
                    NotifyPropertyChanged(nameof(MaxTiltAngle));
                }
            }
        }

        /// <summary>
        /// The offset applies only when the part is placed against an edge.
        /// </summary>
        public bool IsZMoveOffsetEnabled { get => MovePartZ != MovePartZMode.Center; }

        #endregion

        #region INotifyPropertyChanged functions

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Members

        /// <summary>
        /// Set by SetCommandContext and used by the selection code; the action commands fetch their
        /// context elsewhere.
        /// </summary>
        private CommandContext mCc;
        private List<NestedPart> mSelectedParts;
        private OperationMode mOperMode;
        private bool mTiltPartLicensed;
        /// <summary>
        /// Starts true, so tilting is enabled until InitUserActionRecordings or
        /// CheckTiltPartEnabled says otherwise.
        /// </summary>
        private bool mTiltPartEnabled = true;
        private bool mMinimizeHeightEnabled = true;
        private bool mTiltRotationAxisEnabled = true;
        private bool mTiltAxisLockEnabled = true;
        /// <summary>
        /// These three start at false, which is also what OnSelectedPartsChanged produces for an
        /// empty selection.
        /// </summary>
        private bool? mLockPlacementRotation = false;
        private bool? mLockPlacementXYPosition = false;
        private bool? mLockPlacementZPosition = false;
        private bool mLockTiltAxis;
        private ERotAxis mAxisLock;
        private TiltMinimizing mMinimizing;
        private TiltAxisRestriction mTiltAxis;
        private TiltPartInBlankMode mCommand;
        /// <summary>
        /// Starts enabled until the first command event triggers CheckOperationPanelEnabled.
        /// </summary>
        private bool mOperationPanelEnabled = true;
        private MovePartZMode mMovePartZ;
        private double mZMoveOffset;
        private bool mSuppressZMoveOffsetChanges;
        private double mMaxTiltAngle;

        #endregion
    }
}
