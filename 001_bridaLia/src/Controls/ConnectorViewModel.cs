/*
 * Holds the state behind the connector panel: the list of connector profiles, the selected
 * profile, which mode buttons are visible and the active mode. Setting ActiveModeKey ends the
 * running commands and starts the connector command for that mode, with parameters read from the
 * selected profile. Changing the selection later copies the new profile's values into whichever
 * connector command is running. Profiles come from a profile set filtered by the current blank's
 * material, with a "New..." string appended as the last entry. Each change is raised through
 * PropertyChanged for the owning control.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Sylenix.Dental;
using fmHyperDent.Commands;
using fmInterfaceBase.Commands;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;

namespace bridaLia.Controls
{
    public class ConnectorViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<object> mCollection;
        private object mSelectedItem;

        private string mActiveModeKey;
        /// <summary>
        /// Starts empty, which means no mode is activated when the mode bar is set up.
        /// </summary>
        private string mFirstActiveMode = string.Empty;

        private bool mAutomaticVisible;
        private bool mManualVisible;
        private bool mTraverseVisible;

        public ConnectorViewModel() 
        {
        }

        /// <summary>
        /// Loads the non-screw-channel profiles and selects a default.
        /// </summary>
        public void OnLoaded()
        {
            GetProfiles(false);
        }

        public void Destroy() { }

        public string Header
        {
            get 
            {
                //Connectors
                return MultiLanguageUtil.TranslateStringID("Form_Operation_SetConnectors", "Set connectors");
            }
        }

        /// <summary>
        /// Read live from the global selection on every access. It returns the first selected
        /// object only if it is a NestedPart, otherwise null.
        /// </summary>
        public NestedPart NestedPart
        {
            get 
            {
                ObjectSelection theSelection = Globals.GetInstance().ObjectSelection;
                if (theSelection != null && theSelection.Size > 0)
                {
                    object[] theObjects = theSelection.GetObjects();

                    if(theObjects != null && theObjects.Length > 0)
                    {
                        if (theObjects[0] is NestedPart)
                            return (theObjects[0] as NestedPart);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Raises the notification only when a different list instance is assigned. Replacing items
        /// inside the same list raises nothing here.
        /// </summary>
        public ObservableCollection<object> Collection
        {
            get { return mCollection; }
            set
            {
                if (mCollection != value)
                {
                    mCollection = value;
                    NotifyPropertyChanged("Collection");
                }
            }
        }

        /// <summary>
        /// Compares by reference. Running command parameters are updated before listeners are
        /// notified.
        /// </summary>
        public object SelectedItem //can be a ConnectorProfile or a string
        {
            get { return mSelectedItem; }
            set
            {
                if(mSelectedItem != value)
                {
                    mSelectedItem = value;
                    UpdateConnectorCommandParameters();
                    NotifyPropertyChanged("SelectedItem");
                }
            }
        }

        /// <summary>
        /// Reacts on every set, even when the key is unchanged. The command starters below return
        /// early if a command of the same type is already running.
        /// </summary>
        public string ActiveModeKey
        {
            get { return mActiveModeKey; }
            set
            {
                mActiveModeKey = value;
                ActiveModeKeyChanged(value);
                NotifyPropertyChanged("ActiveModeKey");
            }
        }
        /// <summary>
        /// Any key other than the three mode keys, including null or empty, ends all running
        /// commands.
        /// </summary>
        private void ActiveModeKeyChanged(string key)
        {
            switch(key)
            {
                case "auto":
                    SuggestConnectorsCommandExe();
                    break;
                case "manu":
                    SetConnectorCommandExe();
                    break;
                case "trav":
                    CreateTraverseCommandExe();
                    break;
                default:
                    EndAllCommands();
                    break;
            }
        }

        /// <summary>
        /// Reloads the list and keeps the previous selection if it is still contained. Clearing
        /// mSelectedItem first forces the setter to treat the same object as a change, so the
        /// command update and the notification run again.
        /// </summary>
        public void RefreshProfiles()
        {
            object aSelectedItem = this.SelectedItem;
            GetProfiles(false);
            if(aSelectedItem != null && this.Collection.Contains(aSelectedItem))
            {
                mSelectedItem = null;
                this.SelectedItem = aSelectedItem;
            }
            else
            {
                // Otherwise the first entry is selected only if it is a real profile. A list
                // holding only the "New..." string leaves nothing selected.
                if(this.Collection.Count > 0)
                {
                    object anObject = this.Collection[0];
                    if (anObject != null && anObject is ConnectorProfile)
                        this.SelectedItem = anObject;
                    else this.SelectedItem = null;
                }
                else this.SelectedItem = null;
            }
        }

        /// <summary>
        /// Only profiles whose UseForScrewchannel equals the argument are kept, in the order given
        /// by Array.Sort. Any exception is swallowed, which leaves Collection and SelectedItem as
        /// they were before the failure.
        /// </summary>
        private void GetProfiles(bool useForScrewchannel)
        {
            try
            {
                ConnectorProfile aDefaultProfile = null;
                ConnectorProfileSet aConnectorProfileSet = new ConnectorProfileSet();
                Blank aBlank = Globals.GetInstance().GetCommandContext().GetBlankFromContext();
                Material aMaterial = aBlank != null ? aBlank.Mat : null;
                // Without a blank or material, all profiles are listed and no default is chosen
                // from them.
                ConnectorProfile[] aConnectorProfileArray = aMaterial != null ? aConnectorProfileSet.GetAll(aMaterial) : aConnectorProfileSet.GetAll();
                List<ConnectorProfile> aConnectorProfileList = new List<ConnectorProfile>();
                if (aConnectorProfileArray != null && aConnectorProfileArray.Length > 0)
                {
                    Array.Sort(aConnectorProfileArray);
                    foreach (ConnectorProfile aConnectorProfile in aConnectorProfileArray)
                    {
                        if (aConnectorProfile != null && aConnectorProfile.UseForScrewchannel == useForScrewchannel)
                        {
                            aConnectorProfileList.Add(aConnectorProfile);
                            if (aMaterial != null)
                                if (aConnectorProfileSet.IsADefault(aConnectorProfile))
                                {
                                    // The first default is taken. A later default replaces it when
                                    // either material is missing, or when the held one's material
                                    // is a group and the new one's is not. Example: defaults A
                                    // (group material) then B (single material) gives B.
                                    if (aDefaultProfile != null && aDefaultProfile.Mat != null && aConnectorProfile.Mat != null)
                                    {
                                        if (aDefaultProfile.Mat.IsAGroup == true && aConnectorProfile.Mat.IsAGroup == false)
                                            aDefaultProfile = aConnectorProfile;
                                    }
                                    else aDefaultProfile = aConnectorProfile;
                                }
                        }
                    }
                }

                List<object> aConnectorProfileObjectList = new List<object>(aConnectorProfileList);
                // The translated "New..." string is always the last entry. The control treats
                // selecting it as a request to open the settings dialog.
                aConnectorProfileObjectList.Add(NewProfileItem);
                this.Collection = new ObservableCollection<object>(aConnectorProfileObjectList);

                if (aDefaultProfile != null)
                {
                    this.SelectedItem = aDefaultProfile;
                }
                else 
                {
                    // With no default, the first entry is chosen if it is a profile. If the only
                    // entry is "New...", the profile set's own default becomes the sole profile.
                    if (this.Collection != null && this.Collection.Count > 0 && this.Collection[0] is ConnectorProfile)
                        this.SelectedItem = this.Collection[0];
                    else
                    {
                        ConnectorProfile aSelectedConnectorProfile = aConnectorProfileSet.GetDefaultConnectorProfile();
                        if (aSelectedConnectorProfile != null)
                        {
                            aConnectorProfileObjectList = new List<object>();
                            aConnectorProfileObjectList.Add(aSelectedConnectorProfile);
                            aConnectorProfileObjectList.Add(NewProfileItem);
                            this.Collection = new ObservableCollection<object>(aConnectorProfileObjectList);
                            this.SelectedItem = this.Collection[0];
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Translated on each read. RefreshProfiles finds this entry again through string equality
        /// in Contains.
        /// </summary>
        protected string NewProfileItem
        {
            get { return MultiLanguageUtil.TranslateStringID("General_NewDots", "New..."); }
        }

        private void SuggestConnectorsCommandExe()
        {
            if (CommandHandler.GetInstance() != null)
            {
                // Compares the exact type, so a running SuggestConnectors is left alone and not
                // restarted. A subclass of it would not match.
                if (CommandHandler.GetInstance().CurrentCommand != null && CommandHandler.GetInstance().CurrentCommand.GetType().Equals(typeof(SuggestConnectors)))
                    return;

                if (CommandHandler.GetInstance() != null)
                    CommandHandler.GetInstance().EndAllCommands();

                // The parameters come from the selected profile. With no profile selected, the
                // numbers are 0 and HonourPontics and IgnoreEquator are true.
                SuggestConnectorsParams aParams = new SuggestConnectorsParams();
                aParams.ShapeType = ShapeType;
                aParams.Angle = Angle;
                aParams.Diameter = Diameter;
                aParams.Width = Width;
                aParams.DistToPrep = DistToPrep;
                aParams.IgnoreEquator = IgnoreEquator;
                aParams.GroupSize = GroupSize;
                aParams.HonourPontics = HonourPontics;
                aParams.CutDepthPercentage = CutDepthPercentage;
                aParams.CutSafetyDistToPart = CutSafetyDistToPart;

                CommandHandler.GetInstance().CommandExe(new SuggestConnectors(false, aParams, new List<ConnectorGenerationProfile>()));
                SetCommandLayout(typeof(SuggestConnectors));
            }
        }

        /// <summary>
        /// Same pattern as SuggestConnectorsCommandExe: keep a running SetConnector, otherwise end
        /// all commands and start one with the profile values.
        /// </summary>
        private void SetConnectorCommandExe()
        {
            if (CommandHandler.GetInstance() != null)
            {
                if (CommandHandler.GetInstance().CurrentCommand != null && CommandHandler.GetInstance().CurrentCommand.GetType().Equals(typeof(SetConnector)))
                    return;

                if (CommandHandler.GetInstance() != null)
                    CommandHandler.GetInstance().EndAllCommands();

                CommandHandler.GetInstance().CommandExe(new SetConnector(false, 
                    ShapeType, Width, Diameter, Angle, DistToPrep, CutDepthPercentage, CutSafetyDistToPart));
                SetCommandLayout(typeof(SetConnector));
            }
        }

        /// <summary>
        /// Same pattern for SetTraverse.
        /// </summary>
        private void CreateTraverseCommandExe()
        {
            if (CommandHandler.GetInstance() != null)
            {
                if (CommandHandler.GetInstance().CurrentCommand != null && CommandHandler.GetInstance().CurrentCommand.GetType().Equals(typeof(SetTraverse)))
                    return;

                if (CommandHandler.GetInstance() != null)
                    CommandHandler.GetInstance().EndAllCommands();

                CommandHandler.GetInstance().CommandExe(new SetTraverse(false, 
                    ShapeType, Width, Diameter, Angle, DistToPrep, CutDepthPercentage, CutSafetyDistToPart));
                SetCommandLayout(typeof(SetTraverse));
            }
        }

        private void EndAllCommands()
        {
            if (CommandHandler.GetInstance() != null)
                CommandHandler.GetInstance().EndAllCommands();
        }

        /// <summary>
        /// Copies the selected profile's values into the running command, if it is one of the four
        /// connector command types. Each type gets only the properties set in its branch. For the
        /// screw-channel command, the profile size is used as the wall thickness.
        /// </summary>
        private void UpdateConnectorCommandParameters()
        {
            if (CommandHandler.GetInstance() == null || CommandHandler.GetInstance().CurrentCommand == null)
                return;
            Command aCurrentCommand = CommandHandler.GetInstance().CurrentCommand;
            if (aCurrentCommand is SetConnector)
            {
                (aCurrentCommand as SetConnector).Angle = this.Angle;
                (aCurrentCommand as SetConnector).Diameter = this.Diameter;
                (aCurrentCommand as SetConnector).MillingCutPercentage = CutDepthPercentage;
                (aCurrentCommand as SetConnector).MillingCutObjectDist = CutSafetyDistToPart;
            }
            else if (aCurrentCommand is SuggestConnectors)
            {
                (aCurrentCommand as SuggestConnectors).Angle = this.Angle;
                (aCurrentCommand as SuggestConnectors).Diameter = this.Diameter;
                (aCurrentCommand as SuggestConnectors).DistToPrep = this.DistToPrep;
                (aCurrentCommand as SuggestConnectors).GroupSize = this.GroupSize;
                (aCurrentCommand as SuggestConnectors).HonourPontics = this.HonourPontics;
                (aCurrentCommand as SuggestConnectors).CutDepthPercentage = CutDepthPercentage;
                (aCurrentCommand as SuggestConnectors).CutSafetyDistToPart = CutSafetyDistToPart;
            }
            else if (aCurrentCommand is SetTraverse)
            {
                (aCurrentCommand as SetTraverse).Angle = this.Angle;
                (aCurrentCommand as SetTraverse).Diameter = this.Diameter;
                (aCurrentCommand as SetTraverse).DistToPrep = this.DistToPrep;
                (aCurrentCommand as SetTraverse).MillingCutPercentage = CutDepthPercentage;
                (aCurrentCommand as SetTraverse).MillingCutObjectDist = CutSafetyDistToPart;
            }
            else if (aCurrentCommand is SetScrewchannelConnector)
            {
                (aCurrentCommand as SetScrewchannelConnector).WallThickness = this.Diameter;
                (aCurrentCommand as SetScrewchannelConnector).Angle = this.Angle;
                (aCurrentCommand as SetScrewchannelConnector).CutDepthPercentage = CutDepthPercentage;
                (aCurrentCommand as SetScrewchannelConnector).CutSafetyDistToPart = CutSafetyDistToPart;
            }
        }

        private void SetCommandLayout(Type cmdType)
        {
        }

        /// <summary>
        /// Profile size, or 0 when the selection is empty or the "New..." string. The getters below
        /// follow the same fallback pattern.
        /// </summary>
        private double Diameter 
        {
            get
            {
                if (SelectedItem == null || !(SelectedItem is ConnectorProfile))
                    return 0.0;
                return (SelectedItem as ConnectorProfile).Size; 
            }
        }
        private int ShapeType
        {
            get
            {
                if (SelectedItem == null || !(SelectedItem is ConnectorProfile))
                    return 0;
                return (SelectedItem as ConnectorProfile).ShapeType;
            }
        }
        private double Width
        {
            get
            {
                if (SelectedItem == null || !(SelectedItem is ConnectorProfile))
                    return 0.0;
                return (SelectedItem as ConnectorProfile).Width;
            }
        }
        private double Angle
        {
            get
            {
                if (SelectedItem == null || !(SelectedItem is ConnectorProfile))
                    return 0.0;
                return (SelectedItem as ConnectorProfile).Angle;
            }
        }
        private double DistToPrep
        {
            get
            {
                if (SelectedItem == null || !(SelectedItem is ConnectorProfile))
                    return 0.0;
                return (SelectedItem as ConnectorProfile).DistToPrep;
            }
        }
        private int CutDepthPercentage
        {
            get
            {
                if (SelectedItem == null || !(SelectedItem is ConnectorProfile))
                    return 0;
                return (SelectedItem as ConnectorProfile).CutDepthPercentage;
            }
        }
        private double CutSafetyDistToPart
        {
            get
            {
                if (SelectedItem == null || !(SelectedItem is ConnectorProfile))
                    return 0.0;
                return (SelectedItem as ConnectorProfile).CutSafetyDistToPart;
            }
        }
        /// <summary>
        /// Falls back to true rather than false when no profile is selected.
        /// </summary>
        private bool HonourPontics
        {
            get
            {
                if (SelectedItem == null || !(SelectedItem is ConnectorProfile))
                    return true;
                return (SelectedItem as ConnectorProfile).HonourPontics;
            }
        }
        private uint GroupSize
        {
            get 
            {
                if (SelectedItem == null || !(SelectedItem is ConnectorProfile))
                    return 0;
                return (SelectedItem as ConnectorProfile).GroupSize;
            }
        }
        /// <summary>
        /// Also falls back to true when no profile is selected.
        /// </summary>
        private bool IgnoreEquator
        {
            get 
            {
                if (SelectedItem == null || !(SelectedItem is ConnectorProfile))
                    return true;
                return (SelectedItem as ConnectorProfile).IgnoreEquator;
            }
        }

        /// <summary>
        /// Read by the control when the mode bar is set up, to decide whether "auto" is shown.
        /// Every set raises a notification, even when the value is unchanged.
        /// </summary>
        public bool AutomaticVisible
        {
            get { return mAutomaticVisible; }
            set
            {
                mAutomaticVisible = value;
                NotifyPropertyChanged("AutomaticVisible");
            }
        }
        public bool ManualVisible
        {
            get { return mManualVisible; }
            set
            {
                mManualVisible = value;
                NotifyPropertyChanged("ManualVisible");
            }
        }
        public bool TraverseVisible
        {
            get { return mTraverseVisible; }
            set
            {
                mTraverseVisible = value;
                NotifyPropertyChanged("TraverseVisible");
            }
        }

        /// <summary>
        /// Expected values are "Automatic", "Manual" and "Traverse". Any other value activates no
        /// mode.
        /// </summary>
        public string FirstActiveMode
        {
            get { return mFirstActiveMode; }
            set
            {
                mFirstActiveMode = value;
                NotifyPropertyChanged("FirstActiveMode");
            }
        }

        #region IPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
