/*
 * Holds the bindable state of the connector settings view. OnLoaded calls GetProfiles, which reads
 * the selected material from the global command context and loads the connector profiles for it,
 * or all of them when there is no material. It keeps the sorted profiles not meant for screw
 * channels and selects a default. The settings properties are plain fields that raise
 * PropertyChanged only when the value changes, and ShapeType also refreshes the derived
 * IsHeightWidthActive. OnOK raises OKClose so the host can react, and nothing here clamps or
 * validates the numeric settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using fmWPFApp;
using fmInterfaceBase;
using fmInterfaceBase.Commands;

using Sylenix.Geo;
using Sylenix.Dental;

namespace bridaLia.Controls
{
    public class ConnectorSettingsViewModel : INotifyPropertyChanged
    {
        #region Constructors

        public ConnectorSettingsViewModel()
            : base()
        {

        }

        public void OnLoaded()
        {
            // Called by the control's first Loaded event; calling it again rebuilds the profile
            // list from scratch.
            GetProfiles();
        }

        public void OnClosing()
        {

        }

        public void OnRelease()
        {

        }
        #endregion

        #region Profiles
        /// <summary>
        /// Null when there are no globals, no command context or no selected material; then all
        /// profiles are loaded and no default is chosen.
        /// </summary>
        Material mSelectedMaterial = null;
        /// <summary>
        /// Default chosen by GetProfiles; it is reset at the start of every call.
        /// </summary>
        ConnectorProfile mDefaultProfile = null;

        ConnectorProfile mSelectedConnectorProfile = null;
        public ConnectorProfile SelectedConnectorProfile
        {
            get
            {
                return mSelectedConnectorProfile;
            }
            set
            {
                if (mSelectedConnectorProfile != value)
                {
                    mSelectedConnectorProfile = value;
                    // Bindings only hear about a new selection when the value differs according to
                    // the != operator.
                    NotifyPropertyChanged("SelectedConnectorProfile");
                }
            }
        }

        /// <summary>
        /// GetProfiles replaces the whole collection instead of editing it, so this setter's
        /// notification is what refreshes the bound list.
        /// </summary>
        ObservableCollection<ConnectorProfile> mConnectorProfiles = null;
        public ObservableCollection<ConnectorProfile> ConnectorProfiles
        {
            get
            {
                return mConnectorProfiles;
            }
            set
            {
                if (mConnectorProfiles != value)
                {
                    mConnectorProfiles = value;
                    NotifyPropertyChanged("ConnectorProfiles");
                }
            }
        }

        /// <summary>
        /// Only filled by the fallback in GetProfiles, when no profile passes the filter; otherwise
        /// it keeps its previous value.
        /// </summary>
        ObservableCollection<ConnectorGenerationProfile> mConnectorGenerationProfiles = null;
        public ObservableCollection<ConnectorGenerationProfile> ConnectorGenerationProfiles
        {
            get
            {
                return mConnectorGenerationProfiles;
            }
            set
            {
                if (mConnectorGenerationProfiles != value)
                {
                    mConnectorGenerationProfiles = value;
                    NotifyPropertyChanged("ConnectorGenerationProfiles");
                }
            }
        }

        /// <summary>
        /// Rebuilds ConnectorProfiles and SelectedConnectorProfile from the profile set, using the
        /// selected material as a filter when one exists.
        /// </summary>
        void GetProfiles()
        {
            Globals oGlobals = Globals.GetInstance();

            CommandContext oCommandContext = null;
            if (oGlobals != null)
            {
                oCommandContext = oGlobals.GetCommandContext();
            }

            mSelectedMaterial = null;
            if (oCommandContext != null)
            {
                mSelectedMaterial = oCommandContext.Material_Selected();
            }

            mDefaultProfile = null;

            // Always false, so only profiles not meant for screw channels reach the list.
            bool UseForScrewchannel = false;

            ConnectorProfile[] records = null;
            ConnectorProfileSet profileSet = new ConnectorProfileSet();
            if (mSelectedMaterial != null)
            {
                records = profileSet.GetAll(mSelectedMaterial);
            }
            else
            {
                records = profileSet.GetAll();
            }

            List<ConnectorProfile> lProfiles = new List<ConnectorProfile>();

            if ((records != null) && (records.Length > 0))
            {
                // Sorting first fixes the order in which defaults are met below, which decides the
                // chosen default when several exist.
                Array.Sort(records);

                foreach (ConnectorProfile record in records)
                {
                    if (record != null)
                    {
                        if (record.UseForScrewchannel == UseForScrewchannel)
                        {
                            lProfiles.Add(record);

                            // Defaults are only considered when a material is selected.
                            if ((mSelectedMaterial != null) && (profileSet.IsADefault(record)))
                            {
                                // The first default found is kept unless a later one is
                                // material-specific while the kept one belongs to a group; for
                                // example, defaults met as A (group) then B (not a group) end with
                                // B, but B then A keeps B. If either profile has no material, the
                                // later default simply replaces the kept one.
                                if ((mDefaultProfile != null) && (mDefaultProfile.Mat != null) && (record.Mat != null))
                                {
                                    if ((mDefaultProfile.Mat.IsAGroup) && (!record.Mat.IsAGroup))
                                    {
                                        mDefaultProfile = record;
                                    }
                                }
                                else
                                {
                                    mDefaultProfile = record;
                                }
                            }
                        }
                    }
                }
            }

            ConnectorProfiles = new ObservableCollection<ConnectorProfile>(lProfiles);

            // When profiles exist the selection is the default or null; it never falls back to the
            // first list item.
            if (ConnectorProfiles.Count > 0)
            {
                if (mDefaultProfile != null)
                {
                    SelectedConnectorProfile = mDefaultProfile;
                }
                else
                {
                    SelectedConnectorProfile = null;
                }
            }
            else
            {
                if (profileSet != null)
                {
                    // With an empty list, the set's default profile is selected even though it is
                    // not in ConnectorProfiles, and its generation profiles are exposed, as an
                    // empty collection when it has none.
                    ConnectorProfile profile = profileSet.GetDefaultConnectorProfile();
                    if (profile != null)
                    {
                        SelectedConnectorProfile = profile;

                        ConnectorGenerationProfile[] genProfiles = profile.GetAllConnectorGenerationProfiles();
                        if (genProfiles != null)
                        {
                            ConnectorGenerationProfiles = new ObservableCollection<ConnectorGenerationProfile>(genProfiles);
                        }
                        else
                        {
                            ConnectorGenerationProfiles = new ObservableCollection<ConnectorGenerationProfile>();
                        }
                    }
                }
            }
        }

        #endregion

        #region Settings

        /// <summary>
        /// The enum's default value is the shape for which IsHeightWidthActive reports false.
        /// </summary>
        ProfileShapeType mShapeType = default(ProfileShapeType);
        public ProfileShapeType ShapeType
        {
            get
            {
                return mShapeType;
            }
            set
            {
                if (mShapeType != value)
                {
                    mShapeType = value;
                    NotifyPropertyChanged("ShapeType");
                    // IsHeightWidthActive is computed from ShapeType and has no setter, so its
                    // change must be announced here.
                    NotifyPropertyChanged("IsHeightWidthActive");
                }
            }
        }

        double mAngle = 0.0;
        public double Angle
        {
            get
            {
                return mAngle;
            }
            set
            {
                if (mAngle != value)
                {
                    mAngle = value;
                    NotifyPropertyChanged("Angle");
                }
            }
        }

        /// <summary>
        /// Diameter and Width both start at 2.0 and GroupSize at 3; none of the setters limit the
        /// range.
        /// </summary>
        double mDiameter = 2.0;
        public double Diameter
        {
            get
            {
                return mDiameter;
            }
            set
            {
                if (mDiameter != value)
                {
                    mDiameter = value;
                    NotifyPropertyChanged("Diameter");
                }
            }
        }

        double mWidth = 2.0;
        public double Width
        {
            get
            {
                return mWidth;
            }
            set
            {
                if (mWidth != value)
                {
                    mWidth = value;
                    NotifyPropertyChanged("Width");
                }
            }
        }

        double mDistanceToPrep = 0.0;
        public double DistanceToPrep
        {
            get
            {
                return mDistanceToPrep;
            }
            set
            {
                if (mDistanceToPrep != value)
                {
                    mDistanceToPrep = value;
                    NotifyPropertyChanged("DistanceToPrep");
                }
            }
        }

        bool mIgnoreEquator = false;
        public bool IgnoreEquator
        {
            get
            {
                return mIgnoreEquator;
            }
            set
            {
                if (mIgnoreEquator != value)
                {
                    mIgnoreEquator = value;
                    NotifyPropertyChanged("IgnoreEquator");
                }
            }
        }

        decimal mGroupSize = 3;
        public decimal GroupSize
        {
            get
            {
                return mGroupSize;
            }
            set
            {
                if (mGroupSize != value)
                {
                    mGroupSize = value;
                    NotifyPropertyChanged("GroupSize");
                }
            }
        }

        bool mHonourPontics = false;
        public bool HonourPontics
        {
            get
            {
                return mHonourPontics;
            }
            set
            {
                if (mHonourPontics != value)
                {
                    mHonourPontics = value;
                    NotifyPropertyChanged("HonourPontics");
                }
            }
        }

        double mMillingCutPercentage = 0.0;
        public double MillingCutPercentage
        {
            get
            {
                return mMillingCutPercentage;
            }
            set
            {
                if (mMillingCutPercentage != value)
                {
                    mMillingCutPercentage = value;
                    NotifyPropertyChanged("MillingCutPercentage");
                }
            }
        }

        double mMillingCutDistance = 0.0;
        public double MillingCutDistance
        {
            get
            {
                return mMillingCutDistance;
            }
            set
            {
                if (mMillingCutDistance != value)
                {
                    mMillingCutDistance = value;
                    NotifyPropertyChanged("MillingCutDistance");
                }
            }
        }

        /// <summary>
        /// True for every ShapeType other than the enum's default value, the one whose underlying
        /// number is zero.
        /// </summary>
        public bool IsHeightWidthActive
        {
            get
            {
                return (ShapeType != default(ProfileShapeType));
            }
        }

        public delegate void OKCloseHandler(object sender);
        public event OKCloseHandler OKClose;

        /// <summary>
        /// Raises OKClose with this view model as sender; with no subscribers the click does
        /// nothing.
        /// </summary>
        public void OnOK()
        {
            if (OKClose != null)
            {
                OKClose(this);
            }
        }
        #endregion

        #region INotifyPropertyChanged Interface

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used by every setter after storing the new value, so handlers reading the property see
        /// the updated state.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
