/*
 * Drives a connector placement panel: it holds the connector parameters (shape, angle, diameter,
 * width, distances, milling cut, group size), keeps them in line with a connector profile chosen
 * from the profile store, and pushes them into whichever connector command is running or onto the
 * connectors currently selected in the scene. Changing SetMode cancels the running connector
 * command and starts the one for the new mode, while selecting existing connectors switches to a
 * Selection mode that backs up the panel values and restores them once the selection no longer
 * holds connectors. The host calls OnLoadedFirst once after showing the view, OnClosing when it
 * closes and OnRelease to drop the selection subscription. A flag, mUpdateParametersEnabled, stops
 * the property setters from forwarding values while a whole set is loaded at once. Profiles can be
 * written back to the store through a modal save dialog built in SaveAsProfile.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

using fmWPFBase.Commands;
using Sylenix.AppBase;
using Sylenix.Geo;
using Sylenix.Utils;
using Sylenix.Dental;
using bridaLia.DataBinding;
using fmWPFBase.Image;
using bridaLia.AppLogic;
using fmInterfaceBase.Commands;
using fmHyperDent.Commands;
using fmWPFBase.Utilities;
using fmHyperDent.Settings.Dialogs;
using bridaLia.Commands;
using fmUtilities;
using fmInterfaceBase.Windows.Dialogs;
using System.Windows.Forms;
using fmInterfaceBase;

namespace bridaLia.Controls
{
    /// <summary>
    /// Bindable state for the connector panel; every value change is reported through
    /// PropertyChanged, so bound controls and the relay commands' enabled states follow the values
    /// held here.
    /// </summary>
    public class ConnectorSetViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Only wires the relay commands; no setting is read and no command is started until
        /// OnLoadedFirst runs. ResetToProfile and SaveAsProfile get can-execute checks, so code
        /// that changes what those checks read must call RaiseCanExecuteChanged afterwards.
        /// </summary>
        public ConnectorSetViewModel()
        {
            AutoForAllPartsCommand = new RelayCommand(Execute_AutoForAllParts);
            ConnectorSettingsCommand = new RelayCommand(Execute_ConnectorSettings);
            ResetToProfileCommand = new RelayCommand(Execute_ResetToProfile, CanExecute_ResetToProfile);
            SaveAsProfileCommand = new RelayCommand(Execute_SaveAsProfile, CanExecute_SaveAsProfile);
            OkCommand = new RelayCommand(Execute_OkCommand);        
        }

        /// <summary>
        /// Must run once after the view is shown. Order matters: settings are read first so
        /// PreferProfileSelection is known, then SetMode starts the matching connector command,
        /// then GetProfiles selects a profile whose values reach that running command through
        /// UpdateParameters. mIsLoaded is set only at the end, so preview images are produced from
        /// then on.
        /// </summary>
        public void OnLoadedFirst()
        {
            InitUserActionRecordings();

            // set mode
            if (UseScrewchannelConnector)
            {
                SetMode = ConnectorSetMode.Screwchannel;
            }
            else if (UseAutomatic)
            {
                if (DefaultMode == ConnectorSetMode.Manual)
                    SetMode = ConnectorSetMode.Manual;
                else
                    SetMode = ConnectorSetMode.Automatic;
            }
            else
                SetMode = ConnectorSetMode.Manual;

            // Runs after SetMode so the list is filtered for the mode just chosen; in screw
            // channel mode only profiles flagged for screw channels are listed.
            GetProfiles();

            // While a preset profile is in use, profile-driven parameters are switched off so the
            // values become editable and can be saved as a real profile.
            if (this.UseProfileInfo)
                this.PreferProfileSelection = false;

            NotifyPropertyChanged("IsEditParameters");
            SaveAsProfileCommand?.RaiseCanExecuteChanged();

            // Subscribing to selection changes lets the panel enter or leave Selection mode when
            // the user picks connectors in the scene; OnRelease removes the handler again.
            var selection = Globals.GetInstance()?.GetCommandContext()?.Selection;

            if (selection != null)
            {
                selection.Changed += OnObjectSelectionChanged;
            }
           
            mIsLoaded = true;
            UpdatePreviewImage();
        }

        public void OnClosing()
        {
            // Only when a preset profile is in use does closing offer to store the values as a
            // profile; SaveAsProfile(false) skips reloading the profile list because the panel is
            // going away.
            if (UseProfileInfo)
            {
                if ((InfoBox.CustomMessageBox.ShowMessageBox(MultiLanguageUtil.TranslateStringID("Form_Dialog_SaveProfile_Question", "Do you want to save the parameters as profile?"),
                                                       MultiLanguageUtil.TranslateStringID("Msg_QuestionMark", "?"),
                                                       InfoBox.InformationBoxButtons.YesNo, InfoBox.InformationBoxIcon.Question)) == InfoBox.InformationBoxResult.Yes)
                    SaveAsProfile(false);
            }
            // Runs after the optional save so the stored preference reflects the state the panel
            // ends with.
            ReleaseUserActionRecordings();
        }

        /// <summary>
        /// Counterpart of the subscription in OnLoadedFirst; as long as the handler stays attached,
        /// the selection holds a reference to this view model and keeps calling
        /// OnObjectSelectionChanged.
        /// </summary>
        public void OnRelease()
        {
            var selection = Globals.GetInstance()?.GetCommandContext()?.Selection;
            if (selection != null)
            {
                selection.Changed -= OnObjectSelectionChanged;
            }
        }

        /// <summary>
        /// Reacts to scene selection changes. A selection holding at least one Connector switches
        /// to Selection mode and loads the first connector's values; a selection without connectors
        /// while connectors are being edited ends the edit and brings back the values saved before
        /// it.
        /// </summary>
        private void OnObjectSelectionChanged(object sender)
        {
            bool anyConnector = false;
            var objects = (sender as ObjectSelection)?.GetObjects();
            if (objects != null)
                anyConnector = objects.Any(o => o is Connector);

            if (anyConnector) // selection contains connectors
            {
                // The backup is taken only on entering Selection mode, so picking further
                // connectors keeps the values from before the first pick; it runs before SetMode
                // changes so mCachedSetMode holds the previous mode.
                if (SetMode != ConnectorSetMode.Selection) // not the current mode?
                {
                    BackupParameters();
                    SetMode = ConnectorSetMode.Selection;
                }
                // Clearing the profile makes UpdateFromCurrentProfile run without a profile; since
                // edit mode is already on, it does not push values onto the connectors, and
                // UpdateFromCurrentConnectors then fills the fields from the selection.
                SelectedConnectorProfile = null;
                UpdateFromCurrentConnectors();
            }
            else if (IsEditConnectorsMode) // cecking future selection after selecting connector
            {
                CommandHandler ch = CommandHandler.GetInstance();
                if (ch != null)
                {
                    // A running MoveConnector command changes the selection while the user drags a
                    // connector, so edit mode and the current values are kept in that case.
                    if (ch.CurrentCommand != null)
                        if (ch.CurrentCommand?.GetType().Equals(typeof(fmHyperDent.Commands.MoveConnector)) == true)
                            return;

                    // selection is changed -> stop "select connectors" command
                    EndSetConnectorCommand(ch);
                }

                // Brings back the mode and values from before the selection, which also restarts
                // that mode's connector command.
                this.RestoreParameters();
            }
        }

        //
        // parameter
        //
        private void BackupParameters()
        {
            // Snapshot of mode, profile and all ten parameter values, taken when Selection mode
            // starts; RestoreParameters writes the same fields back.
            this.mCachedSetMode = this.SetMode;
            this.mCachedSelectedConnectorProfile = this.SelectedConnectorProfile;

            this.mCachedShapeType = this.ShapeType;
            this.mCachedAngle = this.Angle;
            this.mCachedDiameter = this.Diameter;
            this.mCachedWidth = this.Width;
            this.mCachedDistanceToPrep = this.DistanceToPrep;
            this.mCachedIgnoreEquator = this.IgnoreEquator;
            this.mCachedGroupSize = this.GroupSize;
            this.mCachedHonourPontics = this.HonourPontics;
            this.mCachedMillingCutPercentage = this.MillingCutPercentage;
            this.mCachedMillingCutDistance = this.MillingCutDistance;
        }

        private void RestoreParameters()
        {
            // Setters must not forward each restored value on its own; the flag holds forwarding
            // back until the single UpdateParameters call at the end.
            this.mUpdateParametersEnabled = false;

            // The mode goes back first because setting it starts that mode's connector command;
            // the final UpdateParameters then hands all restored values to that freshly started
            // command.
            this.SetMode = this.mCachedSetMode;
            this.SelectedConnectorProfile = this.mCachedSelectedConnectorProfile;

            this.ShapeType = this.mCachedShapeType;
            this.Angle = this.mCachedAngle;
            this.Diameter = this.mCachedDiameter;
            this.Width = this.mCachedWidth;
            this.DistanceToPrep = this.mCachedDistanceToPrep;
            this.IgnoreEquator = this.mCachedIgnoreEquator;
            this.GroupSize = this.mCachedGroupSize;
            this.HonourPontics = this.mCachedHonourPontics;
            this.MillingCutPercentage = this.mCachedMillingCutPercentage;
            this.MillingCutDistance = this.mCachedMillingCutDistance;

            this.mUpdateParametersEnabled = true;

            // Pushes the complete restored set into the running command, or onto selected
            // connectors if edit mode is still on, in one pass.
            this.UpdateParameters();
        }

        //
        // select connectors
        //
        private void Execute_SelectedConnectors()
        {
            // Starts the command that keeps the selected connectors editable. If a
            // SelectedConnectors command already runs, nothing happens, so repeated selection
            // changes do not restart it.
            CommandHandler commandHandler = CommandHandler.GetInstance();
            if (commandHandler == null)
                return;

            if (commandHandler.CurrentCommand?.GetType().Equals(typeof(SelectedConnectors)) == true)
                return;

            // Other connector commands are cancelled first so only one connector command runs at a
            // time.
            this.EndSetConnectorCommand(commandHandler);

            SelectedConnectors command = new SelectedConnectors();
            commandHandler.CommandExe(command);
            // OnCommandEnded uses this event to leave Selection mode once the user finishes with
            // the selected connectors.
            command.CommandEnded += OnCommandEnded;

            this.OnConnectorCommandStarted();
        }

        /// <summary>
        /// Detaches itself from the ended command, then, if the panel is still in Selection mode,
        /// clears the scene selection and returns to the mode stored by BackupParameters.
        /// ClearObjectSelection suppresses selection events, so OnObjectSelectionChanged does not
        /// run for this clear.
        /// </summary>
        private void OnCommandEnded(Command which)
        {
            if (which == null)
                return;

            which.CommandEnded -= OnCommandEnded;

            // user action completed -> revert set mode
            if (this.SetMode == ConnectorSetMode.Selection)
            {
                ClearObjectSelection();
                this.SetMode = this.mCachedSetMode;
            }
        }

        //
        // connector setting
        //
        private void Execute_SetAutomaticConnectors()
        {
            // Starts automatic connector suggestion with the current panel values; a
            // SuggestConnectors command that already runs is left untouched.
            CommandHandler commandHandler = CommandHandler.GetInstance();
            if (commandHandler == null)
                return;

            if (commandHandler.CurrentCommand?.GetType().Equals(typeof(SuggestConnectors)) == true)
                return;

            this.EndSetConnectorCommand(commandHandler);

            // Values are converted to the command's types: ShapeType becomes its int value,
            // GroupSize becomes uint and MillingCutPercentage is truncated to int, so 40.9 would
            // be sent as 40.
            SuggestConnectorsParams suggestParams = new SuggestConnectorsParams()
            {
                ShapeType = (int)this.ShapeType,
                Angle = this.Angle,
                Diameter = this.Diameter,
                Width = this.Width,
                DistToPrep = this.DistanceToPrep,
                IgnoreEquator = this.IgnoreEquator,
                GroupSize = (uint)this.GroupSize,
                HonourPontics = this.HonourPontics,
                CutDepthPercentage = (int)this.MillingCutPercentage,
                CutSafetyDistToPart = this.MillingCutDistance
            };

            // Generation profiles come from the selected profile only while profile-driven
            // parameters are preferred; otherwise, and when no profile with data is selected, an
            // empty list is passed so the command always receives a list rather than null.
            ConnectorGenerationProfile[] profiles = null;
            if (this.PreferProfileSelection)
            {
                if (this.SelectedConnectorProfile?.ConnectorProfile != null)
                {
                    profiles = this.SelectedConnectorProfile.ConnectorProfile.GetAllConnectorGenerationProfiles();
                }
            }
            var lProfiles = profiles?.ToList();
            if (lProfiles == null)
                lProfiles = new List<ConnectorGenerationProfile>();

            commandHandler.CommandExe(new SuggestConnectors(false, suggestParams, lProfiles) { ForceResetPartSelection = false });

            this.OnConnectorCommandStarted();
        }

        /// <summary>
        /// Manual placement variant read from the setting conset_manualmode; the numeric values
        /// correspond to that setting's values.
        /// </summary>
        enum SetManualMode
        {
            FreeSlope = 0,
            FixedEquator = 1,
        }

        /// <summary>
        /// Read once and cached in mManualMode, so a later change to the setting only applies to a
        /// new view model. A missing setting gives 0, which is FreeSlope.
        /// </summary>
        private SetManualMode ManualMode
        {
            get
            {
                if (mManualMode == null)
                {
                    var ret = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("conset_manualmode");
                    mManualMode = (SetManualMode)((ret != null) ? (int)ret : 0);
                }
                return (SetManualMode)mManualMode;
            }
        }

        /// <summary>
        /// Starts manual placement. Either manual command type counts as already running, so an
        /// active manual command is never restarted here, whichever variant it is.
        /// </summary>
        private void Execute_SetManualConnector()
        {
            CommandHandler commandHandler = CommandHandler.GetInstance();
            if (commandHandler == null)
                return;

            if (commandHandler.CurrentCommand != null)
            {
                if (commandHandler.CurrentCommand?.GetType().Equals(typeof(SetConnectorManual)) == true ||
                    commandHandler.CurrentCommand?.GetType().Equals(typeof(SetConnector)) == true)
                    return;
            }

            this.EndSetConnectorCommand(commandHandler);

            // FixedEquator uses SetConnectorManual, which also receives IgnoreEquator; every other
            // value, FreeSlope included, uses SetConnector.
            switch (this.ManualMode)
            {
                case SetManualMode.FixedEquator:
                    commandHandler.CommandExe(new SetConnectorManual(false, (int)this.ShapeType, this.Width, this.Diameter, this.Angle, this.DistanceToPrep, this.MillingCutPercentage, this.MillingCutDistance, this.IgnoreEquator) { ForceResetPartSelection = false });
                    break;
                default:
                    commandHandler.CommandExe(new SetConnector(false, (int)this.ShapeType, this.Width, this.Diameter, this.Angle, this.DistanceToPrep, this.MillingCutPercentage, this.MillingCutDistance) { ForceResetPartSelection = false });
                    break;
            }

            this.OnConnectorCommandStarted();
        }

        /// <summary>
        /// Starts traverse placement with the current parameters, unless a SetTraverse command
        /// already runs.
        /// </summary>
        private void Execute_SetTraverse()
        {
            CommandHandler commandHandler = CommandHandler.GetInstance();
            if (commandHandler == null)
                return;

            if (commandHandler.CurrentCommand?.GetType().Equals(typeof(SetTraverse)) == true)
                return;

            this.EndSetConnectorCommand(commandHandler);

            commandHandler.CommandExe(new SetTraverse(false, (int)this.ShapeType, this.Width, this.Diameter, this.Angle, this.DistanceToPrep, this.MillingCutPercentage, this.MillingCutDistance) { ForceResetPartSelection = false });

            this.OnConnectorCommandStarted();
        }

        /// <summary>
        /// Starts screw channel connector placement. Only Diameter, Angle and the two milling
        /// values are passed; in this mode Diameter is the value the panel labels as wall
        /// thickness.
        /// </summary>
        private void Execute_SetScrewchannelConnector()
        {
            CommandHandler commandHandler = CommandHandler.GetInstance();
            if (commandHandler == null)
                return;

            if (commandHandler.CurrentCommand?.GetType().Equals(typeof(SetScrewchannelConnector)) == true)
                return;

            this.EndSetConnectorCommand(commandHandler);

            commandHandler.CommandExe(new SetScrewchannelConnector(false, this.Diameter, this.Angle, (int)this.MillingCutPercentage, this.MillingCutDistance) { ForceResetPartSelection = false });

            this.OnConnectorCommandStarted();
        }

        /// <summary>
        /// True while screw channel connectors are placed, or while a selection contains blank
        /// dependent connectors; UpdatePreviewImage uses it to pick the screw channel image.
        /// </summary>
        public bool IsScrewChannelMode
        {
            get { return mIsScrewChannelMode; }
            set
            {
                if (mIsScrewChannelMode != value)
                {
                    mIsScrewChannelMode = value;
                    NotifyPropertyChanged("IsScrewChannelMode");
                }
            }
        }

        /// <summary>
        /// Cancels each running command whose type is exactly one of the six listed connector
        /// commands; subclasses do not match because GetType().Equals is used. A null handler or
        /// command list makes it return without action.
        /// </summary>
        private void EndSetConnectorCommand(CommandHandler commandHandler)
        {
            List<Command> commands = commandHandler?.CurrentCommands;
            if (commands == null)
                return;

            // The filter runs over a copy of CurrentCommands, so cancelling commands inside the
            // loop does not alter the sequence being enumerated.
            Command[] buffer = new List<Command>(commands).Where(c => c != null &&
                                                                    (c.GetType().Equals(typeof(SelectedConnectors)) ||
                                                                        c.GetType().Equals(typeof(SuggestConnectors)) ||
                                                                        c.GetType().Equals(typeof(SetConnector)) ||
                                                                        c.GetType().Equals(typeof(SetConnectorManual)) ||
                                     c.GetType().Equals(typeof(SetTraverse)) ||
                                                                        c.GetType().Equals(typeof(SetScrewchannelConnector)))).ToArray();

            foreach (var command in buffer)
            {
                // For the selection command the scene selection is emptied first, with selection
                // events off, so the clear does not feed back into OnObjectSelectionChanged.
                if (command.GetType().Equals(typeof(fmHyperDent.Commands.SelectedConnectors)))
                    this.ClearObjectSelection();
                command.CancelCommand();
            }
        }

        /// <summary>
        /// Builds a command for all parts of the blank from the panel values, with an empty
        /// generation profile list.
        /// </summary>
        private void SetAllConnectors()
        {
            SetAllConnectorsForBlank command = new SetAllConnectorsForBlank(new SuggestConnectorsParams()
            {
                ShapeType = (int)this.ShapeType,
                Angle = this.Angle,
                Diameter = this.Diameter,
                Width = this.Width,
                DistToPrep = this.DistanceToPrep,
                IgnoreEquator = this.IgnoreEquator,
                GroupSize = (uint)this.GroupSize,
                HonourPontics = this.HonourPontics,
                CutDepthPercentage = (int)this.MillingCutPercentage,
                CutSafetyDistToPart = this.MillingCutDistance
            },
                                                                            new List<ConnectorGenerationProfile>());
            CommandHandler.GetInstance().CommandExe(command);
        }

        /// <summary>
        /// The labels, minimum and visibility flags named here depend on the type of the current
        /// command, so bindings are told to re-read them after each command start.
        /// </summary>
        private void OnConnectorCommandStarted()
        {
            NotifyPropertyChanged("DiameterLabelText");
            NotifyPropertyChanged("DiameterMinimum");
            NotifyPropertyChanged("UseDistanceToPrep");
            NotifyPropertyChanged("UseGroupSize");
            NotifyPropertyChanged("UsePontics");
        }

        /// <summary>
        /// Central write path. In edit mode the values go onto the selected connectors; otherwise
        /// they go onto the current command, matched with as-casts so derived command types match
        /// too. Returns at once while mUpdateParametersEnabled is false, which is how batch loads
        /// avoid one push per field.
        /// </summary>
        private void UpdateParameters()
        {
            if (!this.mUpdateParametersEnabled)
                return;

            if (IsEditConnectorsMode)
            {
                SetCurrentParametersToSelectedConnectors();
                return;
            }

            // Only CurrentCommand is inspected; when no command or a type not handled below is
            // current, nothing is changed.
            Command command = CommandHandler.GetInstance()?.CurrentCommand;

            // Manual, manual-with-equator and traverse commands take the same seven values;
            // IgnoreEquator, GroupSize and HonourPontics are not sent to them.
            SetConnector setConnector = command as SetConnector;
            if (setConnector != null)
            {
                setConnector.ShapeType = (int)this.ShapeType;
                setConnector.Width = this.Width;
                setConnector.Angle = this.Angle;
                setConnector.Diameter = this.Diameter;
                setConnector.MillingCutPercentage = this.MillingCutPercentage;
                setConnector.MillingCutObjectDist = this.MillingCutDistance;
                setConnector.DistToPrep = this.DistanceToPrep;
                return;
            }

            SetConnectorManual setConnectorManual = command as SetConnectorManual;
            if (setConnectorManual != null)
            {
                setConnectorManual.ShapeType = (int)this.ShapeType;
                setConnectorManual.Width = this.Width;
                setConnectorManual.Angle = this.Angle;
                setConnectorManual.Diameter = this.Diameter;
                setConnectorManual.MillingCutPercentage = this.MillingCutPercentage;
                setConnectorManual.MillingCutObjectDist = this.MillingCutDistance;
                setConnectorManual.DistToPrep = this.DistanceToPrep;
                return;
            }


            // SuggestConnectors is the only target that also receives IgnoreEquator, GroupSize,
            // HonourPontics and the generation profiles.
            SuggestConnectors suggestConnectors = command as SuggestConnectors;
            if (suggestConnectors != null)
            {
                suggestConnectors.ShapeType = (int)this.ShapeType;
                suggestConnectors.Angle = this.Angle;
                suggestConnectors.Diameter = this.Diameter;
                suggestConnectors.Width = this.Width;
                suggestConnectors.DistToPrep = this.DistanceToPrep;
                suggestConnectors.IgnoreEquator = this.IgnoreEquator;
                suggestConnectors.GroupSize = (uint)this.GroupSize;
                suggestConnectors.HonourPontics = this.HonourPontics;
                suggestConnectors.CutDepthPercentage = (int)this.MillingCutPercentage;
                suggestConnectors.CutSafetyDistToPart = this.MillingCutDistance;

                // Same rule as in Execute_SetAutomaticConnectors: the selected profile's
                // generation profiles only while profile-driven parameters are preferred, and an
                // empty list in place of null in every other case.
                ConnectorGenerationProfile[] profiles = null;
                if (this.PreferProfileSelection)
                {
                    if (this.SelectedConnectorProfile != null)
                        if (this.SelectedConnectorProfile.ConnectorProfile != null)
                        {
                            profiles = this.SelectedConnectorProfile.ConnectorProfile.GetAllConnectorGenerationProfiles();
                        }
                }
                suggestConnectors.ConnectorGenerationProfiles = profiles?.ToList();
                if (suggestConnectors.ConnectorGenerationProfiles == null)
                    suggestConnectors.ConnectorGenerationProfiles = new List<ConnectorGenerationProfile>();

                return;
            }

            SetTraverse setTraverse = command as SetTraverse;
            if (setTraverse != null)
            {
                setTraverse.ShapeType = (int)this.ShapeType;
                setTraverse.Width = this.Width;
                setTraverse.Angle = this.Angle;
                setTraverse.Diameter = this.Diameter;
                setTraverse.DistToPrep = this.DistanceToPrep;
                setTraverse.MillingCutPercentage = this.MillingCutPercentage;
                setTraverse.MillingCutObjectDist = this.MillingCutDistance;
                return;
            }

            // The screw channel command stores Diameter as its wall thickness, matching
            // DiameterLabelText.
            SetScrewchannelConnector setScrewchannelConnector = command as SetScrewchannelConnector;
            if (setScrewchannelConnector != null)
            {
                setScrewchannelConnector.WallThickness = this.Diameter;
                setScrewchannelConnector.Angle = this.Angle;
                setScrewchannelConnector.CutDepthPercentage = (int)this.MillingCutPercentage;
                setScrewchannelConnector.CutSafetyDistToPart = this.MillingCutDistance;
                return;
            }

            return;
        }

        /// <summary>
        /// Places connectors on all parts of the blank with one command. With profile-driven
        /// parameters and a selected profile, the parameters come from that profile and the
        /// ConnectorGenerationProfiles collection; otherwise from the panel fields with no
        /// generation profiles.
        /// </summary>
        private void AutoForAllParts()
        {
            SetAllConnectorsForBlank command;

            ConnectorProfile sp = this.SelectedConnectorProfile?.ConnectorProfile;
            // Null when ConnectorGenerationProfiles is null; in that case null is what the profile
            // branch passes on.
            var profiles = ConnectorGenerationProfiles?.ToList();

            if (this.PreferProfileSelection &&
                (sp != null))
            {
                command = new SetAllConnectorsForBlank(new SuggestConnectorsParams(sp),
                                                            profiles);
            }
            else
            {
                command = new SetAllConnectorsForBlank(new SuggestConnectorsParams()
                {
                    ShapeType = (int)this.ShapeType,
                    Angle = this.Angle,
                    Diameter = this.Diameter,
                    Width = this.Width,
                    DistToPrep = this.DistanceToPrep,
                    IgnoreEquator = this.IgnoreEquator,
                    GroupSize = (uint)this.GroupSize,
                    HonourPontics = this.HonourPontics,
                    CutDepthPercentage = (int)this.MillingCutPercentage,
                    CutSafetyDistToPart = this.MillingCutDistance
                },
                                                       new List<ConnectorGenerationProfile>());
            }
            CommandHandler.GetInstance().CommandExe(command);
        }

        //
        // commands
        //
        public RelayCommand AutoForAllPartsCommand
        { get; set; }

        private void Execute_AutoForAllParts()
        {
            AutoForAllParts();
        }

        public RelayCommand ConnectorSettingsCommand
        { get; set; }

        /// <summary>
        /// Opens the building element settings dialog on the connector page, or on the screw
        /// channel page in screw channel mode, then reloads profiles and restarts the current
        /// mode's command so edited settings take effect.
        /// </summary>
        private void Execute_ConnectorSettings()
        {
            CommandHandler commandHandler = CommandHandler.GetInstance();
            if (commandHandler == null)
                return;

            // Captured before the dialog: true when no preset profile was in use at that point.
            bool useAsProfile = !this.UseProfileInfo;

            fmHyperDent.Settings.Dialogs.BuildingElementSettingsDialog.Page page = fmHyperDent.Settings.Dialogs.BuildingElementSettingsDialog.Page.Connector;
            if (this.SetMode == ConnectorSetMode.Screwchannel)
                page = fmHyperDent.Settings.Dialogs.BuildingElementSettingsDialog.Page.ScrewchannelConnector;

            commandHandler.CommandExe(new bridaLia.Commands.BuildingElementSettingsDialog(page));

            // Running connector commands are cancelled after the dialog so the OnSetModeChanged
            // call below can start a fresh one; assigning the same value to SetMode would not
            // restart anything, because its setter ignores equal values.
            this.EndSetConnectorCommand(commandHandler);

            GetProfiles();
            OnSetModeChanged(this.SetMode, this.SetMode);

            // When a preset profile was in use before the dialog, the stored preference for
            // profile-driven parameters is read again; InitUserActionRecordings_ProfilesChanged
            // does this only if the profile selected now is no longer a preset.
            if (!useAsProfile)
            {
                this.InitUserActionRecordings_ProfilesChanged();
            }
        }

        public RelayCommand OkCommand
        { get; set; }

        //
        // dialog functionality
        //

        public delegate void OKCloseHandler(object sender);
        /// <summary>
        /// Raised by OkCommand with this view model as sender; the handler decides how the panel
        /// closes.
        /// </summary>
        public event OKCloseHandler OKClose;

        private void Execute_OkCommand()
        {
            this.OKClose?.Invoke(this);
        }

        public RelayCommand ResetToProfileCommand
        { get; set; }

        /// <summary>
        /// Reloads all values from the selected profile, then re-evaluates the command, whose check
        /// now finds no difference and disables it.
        /// </summary>
        private void Execute_ResetToProfile()
        {
            this.UpdateFromCurrentProfile();
            ResetToProfileCommand?.RaiseCanExecuteChanged();
        }


        /// <summary>
        /// Enabled only when a profile is selected and at least one of the ten values differs from
        /// it. Comparisons are exact, so a Diameter of 2.5 against a profile Size of 2.5 counts as
        /// equal, while 2.5000001 counts as changed. The same result decides which preview
        /// UpdatePreviewImage draws.
        /// </summary>
        private bool CanExecute_ResetToProfile()
        {
            ConnectorProfile profile = this.mSelectedConnectorProfile?.ConnectorProfile;
            if (profile == null)
                return false;

            var ret = (((int)ShapeType != profile.ShapeType) ||
                        (Angle != profile.Angle) ||
                       (Diameter != profile.Size) ||
                       (Width != profile.Width) ||
                       (DistanceToPrep != profile.DistToPrep) ||
                       (IgnoreEquator != profile.IgnoreEquator) ||
                       (GroupSize != profile.GroupSize) ||
                       (HonourPontics != profile.HonourPontics) ||
                       (MillingCutPercentage != profile.CutDepthPercentage) ||
                       (MillingCutDistance != profile.CutSafetyDistToPart));

            return ret;
        }

        public RelayCommand SaveAsProfileCommand
        { get; set; }

        /// <summary>
        /// Saves through the dialog and reloads the list; after a successful save made while a
        /// preset profile was in use, the stored preference for profile-driven parameters is read
        /// again.
        /// </summary>
        private void Execute_SaveAsProfile()
        {
            bool useAsProfile = !UseProfileInfo;

            if (this.SaveAsProfile(true) && !useAsProfile)
            {
                this.InitUserActionRecordings_ProfilesChanged();
            }
        }


        /// <summary>
        /// Saving is allowed exactly when the parameters are editable.
        /// </summary>
        private bool CanExecute_SaveAsProfile()
        {
            return IsEditParameters;
        }

        /// <summary>
        /// Empties the scene selection with change events off, so OnObjectSelectionChanged is not
        /// triggered; a missing or already empty selection is left alone.
        /// </summary>
        private void ClearObjectSelection()
        {
            ObjectSelection selection = Globals.GetInstance()?.GetCommandContext()?.Selection;
            if (selection == null)
                return;

            if (selection.Size == 0)
                return;

            selection.EnableSelectionChangedEvent = false;
            selection.Clear();
            selection.EnableSelectionChangedEvent = true;
        }

        /// <summary>
        /// Parameters are editable while selected connectors are edited, or whenever the values are
        /// not driven by a profile.
        /// </summary>
        public bool IsEditParameters
        {
            get
            {
                return IsEditConnectorsMode ||
                       PreferProfileSelection == false;
            }
        }

        /// <summary>
        /// The read-only parameter view shows only outside edit mode and while the profile
        /// parameter section is expanded.
        /// </summary>
        public bool ParametersReadonlyShown
        {
            get
            {
                return !IsEditConnectorsMode && ProfileParameterExpanded;
            }
        }

        #region fields

        /// <summary>
        /// Gates preview creation; set once at the end of OnLoadedFirst.
        /// </summary>
        private bool mIsLoaded = false;
        /// <summary>
        /// Null until ManualMode first reads the setting.
        /// </summary>
        private SetManualMode? mManualMode;

        //
        // cached parameters
        //
        private ConnectorSetMode mCachedSetMode;
        /// <summary>
        /// These cached values are written by BackupParameters on entering Selection mode and read
        /// back by RestoreParameters.
        /// </summary>
        private ConnectorProfileItem mCachedSelectedConnectorProfile;

        private Sylenix.Geo.ProfileShapeType mCachedShapeType = Sylenix.Geo.ProfileShapeType.Circle;
        private double mCachedAngle = 0;
        private double mCachedDiameter = 0;
        private double mCachedWidth = 0;
        private double mCachedDistanceToPrep = 0;
        private bool mCachedIgnoreEquator = false;
        private decimal mCachedGroupSize = 0;
        private bool mCachedHonourPontics = false;
        private double mCachedMillingCutPercentage = 0;
        private double mCachedMillingCutDistance = 0;

        //
        // properties
        //
        private bool mIsScrewChannelMode = false;
        private bool mUseProfiles = true;
        /// <summary>
        /// False blocks UpdateParameters and the preview refresh in value setters; it starts false
        /// and becomes true in the finally blocks of UpdateFromCurrentProfile and
        /// UpdateFromCurrentConnectors and at the end of RestoreParameters.
        /// </summary>
        private bool mUpdateParametersEnabled = false;
        private bool mPreferProfileSelection = false;
        private bool mProfileParameterExpanded = false;

        /// <summary>
        /// Settings-derived values read lazily; null means not read yet, and each is read only once
        /// per view model.
        /// </summary>
        private ConnectorSetMode? mDefaultMode = null;
        private bool? mUseAutomatic = null;
        private bool? mUseTraverses = null;
        private bool? mUseScrewchannelConnector = null;
        private ConnectorProfileItem mSelectedConnectorProfile;
        private System.Collections.ObjectModel.ObservableCollection<ConnectorProfileItem> mConnectorProfiles;
        private System.Collections.ObjectModel.ObservableCollection<ConnectorGenerationProfile> mConnectorGenerationProfiles;
        private Material mSelectedMaterial;
        /// <summary>
        /// Default profile for the selected material found by GetProfiles; GetProfilePreSelection
        /// falls back to it when the previous selection is no longer listed.
        /// </summary>
        private ConnectorProfileItem mDefaultProfile = null;
        private ConnectorSetMode mSetMode;
        private Sylenix.Geo.ProfileShapeType mShapeType = Sylenix.Geo.ProfileShapeType.Circle;
        /// <summary>
        /// Re-entrancy guard for the ShapeType setter.
        /// </summary>
        private bool mIsShapeTypeChanged = false;
        private double mAngle = 0;
        private double mDiameter = 0;
        private double mWidth = 0;
        private double mDistanceToPrep = 0;
        private bool mIgnoreEquator = false;
        private decimal mGroupSize = 0;
        private bool mHonourPontics = false;
        private double mMillingCutPercentage = 0;
        private double mMillingCutDistance = 0;
        private bool mIsEditConnectorsMode = false;
        private bool mIsSetModeEnabled = true;

        /// <summary>
        /// Digits passed to MathUtil.Floor by the text properties; replaced from Globals in
        /// InitUserActionRecordings.
        /// </summary>
        public int NrDecimalDigits = 3;

        #region [Save As Profile Dialog]

        /// <summary>
        /// Used only while SaveAsProfile runs: the user-defined profile names shown in the dialog,
        /// indexed by OnComboBoxProfileNameSelected.
        /// </summary>
        private List<string> mAllProfileNames = null;

        /// <summary>
        /// Dialog controls kept for the event handlers while SaveAsProfile runs; disposed and
        /// cleared in its finally block.
        /// </summary>
        private System.Windows.Forms.ComboBox mComboboxMaterials = null;
        private System.Windows.Forms.TextBox mTextBoxSelectedMaterial = null;
        private System.Windows.Forms.CheckBox mCheckBoxDefault = null;

        #endregion

        #endregion


        #region Parameters

        /// <summary>
        /// Whether profile selection is offered at all; set from a setting in
        /// InitUserActionRecordings.
        /// </summary>
        public bool UseProfiles
        {
            get { return mUseProfiles; }
            set
            {
                if (mUseProfiles != value)
                {
                    mUseProfiles = value;
                    NotifyPropertyChanged("UseProfiles");
                }
            }
        }

        /// <summary>
        /// True means the values come from the selected profile. Switching it on reloads the values
        /// from that profile; switching it off pushes the current values to the running command as
        /// they stand.
        /// </summary>
        public bool PreferProfileSelection
        {
            get { return mPreferProfileSelection; }
            set
            {
                if (mPreferProfileSelection != value)
                {
                    mPreferProfileSelection = value;
                    NotifyPropertyChanged("PreferProfileSelection");
                    NotifyPropertyChanged("IsEditParameters");

                    SaveAsProfileCommand?.RaiseCanExecuteChanged();

                    if (value) // pre-selection for profile start
                    {
                        UpdateFromCurrentProfile();
                    }
                    else
                    {
                        UpdateParameters();
                    }

                }
            }
        }

        public bool ProfileParameterExpanded
        {
            get { return mProfileParameterExpanded; }
            set
            {
                if (mProfileParameterExpanded != value)
                {
                    mProfileParameterExpanded = value;
                    NotifyPropertyChanged("ProfileParameterExpanded");
                    NotifyPropertyChanged("ParametersReadonlyShown");
                }
            }
        }

        /// <summary>
        /// Read from concreate_defaultmode: 1 gives Manual, while 0, a missing setting or any other
        /// number gives Automatic.
        /// </summary>
        public ConnectorSetMode DefaultMode
        {
            get
            {
                if (mDefaultMode == null)
                {
                    Sylenix.Utils.Variant value = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("concreate_defaultmode");
                    switch ((value != null) ? (int)value : 0)
                    {
                        default:
                            mDefaultMode = ConnectorSetMode.Automatic;
                            break;
                        case 1:
                            mDefaultMode = ConnectorSetMode.Manual;
                            break;
                    }
                }

                return (ConnectorSetMode)mDefaultMode;
            }
        }

        /// <summary>
        /// Only an explicit false in autoconnectoroperationsvisible hides automatic placement; a
        /// missing setting leaves it on.
        /// </summary>
        public bool UseAutomatic
        {
            get
            {
                if (mUseAutomatic == null)
                {
                    Sylenix.Utils.Variant value = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("autoconnectoroperationsvisible");
                    if ((value != null) && ((bool)value == false))
                    {
                        mUseAutomatic = false;
                    }
                    else
                    {
                        mUseAutomatic = true;
                    }
                }

                return (bool)mUseAutomatic;
            }
        }

        /// <summary>
        /// An explicit false hides traverses; otherwise the value is the result of the application
        /// instance's cl call with the argument traverses, and false when there is no such
        /// instance.
        /// </summary>
        public bool UseTraverses
        {
            get
            {
                if (mUseTraverses == null)
                {
                    Sylenix.Utils.Variant value = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("traverseconnectoroperationsvisible");
                    if ((value != null) && ((bool)value == false))
                    {
                        mUseTraverses = false;
                    }
                    else
                    {
                        mUseTraverses = (Sylenix.Dental.hyperDENTApp.Instance != null) ? Sylenix.Dental.hyperDENTApp.Instance.cl("traverses") : false;
                    }
                }

                return (bool)mUseTraverses;
            }
        }

        /// <summary>
        /// An explicit false hides screw channel placement; otherwise
        /// SetScrewchannelConnector.CanBeExecuted decides once, for the command context present at
        /// first read.
        /// </summary>
        public bool UseScrewchannelConnector
        {
            get
            {
                if (mUseScrewchannelConnector == null)
                {
                    Sylenix.Utils.Variant value = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("screwchannelconnectoroperationsvisible");
                    if ((value != null) && ((bool)value == false))
                    {
                        mUseScrewchannelConnector = false;
                    }
                    else
                    {
                        var commandContext = Globals.GetInstance()?.GetCommandContext();
                        mUseScrewchannelConnector = SetScrewchannelConnector.CanBeExecuted(commandContext);
                    }
                }

                return (bool)mUseScrewchannelConnector;
            }
        }

        /// <summary>
        /// These three flags all equal being in Automatic mode; the SetMode setter notifies each of
        /// them.
        /// </summary>
        public bool UseAutoForAllParts
        {
            get
            {
                return SetMode == ConnectorSetMode.Automatic;
            }
        }

        public bool UseSingleObjectParams
        {
            get
            {
                return SetMode == ConnectorSetMode.Automatic;
            }
        }

        public bool UseBridgeParams
        {
            get
            {
                return SetMode == ConnectorSetMode.Automatic;
            }
        }

        /// <summary>
        /// A new profile loads its values into the panel through UpdateFromCurrentProfile and
        /// notifies the dependent info and shape properties before ResetToProfile is re-evaluated.
        /// </summary>
        public ConnectorProfileItem SelectedConnectorProfile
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
                    NotifyPropertyChanged("SelectedConnectorProfile");
                    NotifyPropertyChanged("UseProfileInfo");
                    NotifyPropertyChanged("ProfileInfoText");
                    this.NotifyPropertyChanged("IsHeightWidthActive");

                    this.UpdateFromCurrentProfile();
                    ResetToProfileCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ConnectorProfileItem> ConnectorProfiles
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

        public System.Collections.ObjectModel.ObservableCollection<ConnectorGenerationProfile> ConnectorGenerationProfiles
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
        /// True only for a selected preset profile; no selection gives false.
        /// </summary>
        public bool UseProfileInfo
        {
            get
            {
                if (SelectedConnectorProfile == null)
                    return false;

                return SelectedConnectorProfile.IsPresetProfile;
            }
        }

        /// <summary>
        /// Hint for a preset profile, with the selected material's name inserted, or an empty name
        /// when no material is selected.
        /// </summary>
        public string ProfileInfoText
        {
            get
            {
                if ((SelectedConnectorProfile != null) && SelectedConnectorProfile.IsPresetProfile)
                {
                    LocString ls = new LocString("Form_Operation_SetConnectors_PresetProfileUsed", "Preset profile is used. Create a connector profile for material '[p1]'.");
                    ls.InsertParameter("p1", (mSelectedMaterial != null) ? mSelectedMaterial.Name : string.Empty);
                    return ls.GetString();
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Reloads profiles for the selected material, or all profiles when none is selected, sorts
        /// them and keeps only those whose screw channel flag matches the current mode. It also
        /// works out mDefaultProfile and, outside edit mode, selects a profile again.
        /// </summary>
        private void GetProfiles()
        {
            var commandContext = Globals.GetInstance()?.GetCommandContext();
            this.mSelectedMaterial = commandContext?.Material_Selected();
            this.mDefaultProfile = null;

            bool useForScrewchannel = (this.SetMode == ConnectorSetMode.Screwchannel);

            ConnectorProfile[] profiles = null;


            ConnectorProfileSet set = new ConnectorProfileSet();
            if (this.mSelectedMaterial != null)
            {
                profiles = set.GetAll(this.mSelectedMaterial);
            }
            else
            {
                profiles = set.GetAll();
            }

            List<ConnectorProfileItem> lConProfilesItems = new List<ConnectorProfileItem>();
            if ((profiles != null) && (profiles.Length > 0))
            {
                Array.Sort(profiles);

                // Only non-null profiles whose UseForScrewchannel equals the current mode take
                // part; this is why OnSetModeChanged calls GetProfiles on entering or leaving
                // screw channel mode.
                foreach (ConnectorProfile cp in profiles.Where(p => (p != null) && (p.UseForScrewchannel.Equals(useForScrewchannel))))
                {
                    ConnectorProfileItem item = new ConnectorProfileItem(cp);
                    lConProfilesItems.Add(item);

                    if (this.mSelectedMaterial != null)
                    {
                        // Among defaults, one tied to a single material beats one tied to a
                        // material group. Example: a default with a group material is found first
                        // and kept; a later default with a non-group material replaces it; a third
                        // default no longer replaces it, because the held material is not a group.
                        // When nothing is held yet or a material is null, the newer default is
                        // taken.
                        if (set.IsADefault(cp))
                        {
                            if ((this.mDefaultProfile != null) &&
                                (this.mDefaultProfile.ConnectorProfile != null) &&
                                (this.mDefaultProfile.ConnectorProfile.Mat != null) &&
                                (cp.Mat != null))
                            {
                                if ((this.mDefaultProfile.ConnectorProfile.Mat.IsAGroup == true) &&
                                    (cp.Mat.IsAGroup == false))
                                {
                                    this.mDefaultProfile = item;
                                }
                            }
                            else
                            {
                                this.mDefaultProfile = item;
                            }
                        }
                    }
                }
            }

            // The previous selection is remembered and cleared before the collection is replaced;
            // clearing it runs UpdateFromCurrentProfile without a profile, which empties
            // ConnectorGenerationProfiles until a profile is selected again.
            ConnectorProfileItem olSelectedConnectorProfile = this.SelectedConnectorProfile;

            this.SelectedConnectorProfile = null;
            ConnectorProfiles = new System.Collections.ObjectModel.ObservableCollection<ConnectorProfileItem>(lConProfilesItems);

            // In edit mode the selection stays empty so the selected connectors' values are not
            // overwritten by a profile.
            if (!IsEditConnectorsMode)
            {
                GetProfilePreSelection(set, olSelectedConnectorProfile);
            }
        }

        /// <summary>
        /// Choice order: the previously selected profile if an item with the same ConnectorProfile
        /// reference is still listed, else the material default, else the first entry. With an
        /// empty list, the store's default connector profile becomes the only item and is selected,
        /// and its generation profiles are loaded.
        /// </summary>
        private void GetProfilePreSelection(ConnectorProfileSet conProfileSet, ConnectorProfileItem currentSelectedConnectorProfile)
        {
            if (this.ConnectorProfiles.Count > 0)
            {
                bool profileWasSet = false;
                if (currentSelectedConnectorProfile != null)
                {
                    foreach (ConnectorProfileItem profileItem in this.ConnectorProfiles)
                    {
                        if (profileItem != null)
                        {
                            if (profileItem.ConnectorProfile == currentSelectedConnectorProfile.ConnectorProfile)
                            {
                                this.SelectedConnectorProfile = profileItem;
                                profileWasSet = true;
                                break;
                            }
                        }
                    }
                }

                if (profileWasSet == false)
                {
                    if (this.mDefaultProfile != null)
                    {
                        this.SelectedConnectorProfile = mDefaultProfile;
                    }
                    else
                    {
                        this.SelectedConnectorProfile = this.ConnectorProfiles[0];
                    }
                }
            }

            if ((this.SelectedConnectorProfile == null) && (conProfileSet != null))
            {
                ConnectorProfile defaultProfile = conProfileSet.GetDefaultConnectorProfile();
                if (defaultProfile != null)
                {
                    ConnectorProfileItem item = new ConnectorProfileItem(defaultProfile);
                    this.ConnectorProfiles = new System.Collections.ObjectModel.ObservableCollection<ConnectorProfileItem>(new List<ConnectorProfileItem>() { item });
                    this.SelectedConnectorProfile = item;
                    var f = defaultProfile.GetAllConnectorGenerationProfiles();
                    if (f != null)
                    {
                        this.ConnectorGenerationProfiles = new System.Collections.ObjectModel.ObservableCollection<ConnectorGenerationProfile>(f);
                    }
                    else
                    {
                        this.ConnectorGenerationProfiles = new System.Collections.ObjectModel.ObservableCollection<ConnectorGenerationProfile>();
                    }
                }
            }
        }

        /// <summary>
        /// Copies the selected profile's ten values into the panel with forwarding off, then sets
        /// ConnectorGenerationProfiles to the profile's list, or to an empty one when there is no
        /// profile or no list.
        /// </summary>
        private void UpdateFromCurrentProfile()
        {
            try
            {
                this.mUpdateParametersEnabled = false;

                ConnectorProfile profile = mSelectedConnectorProfile?.ConnectorProfile;
                if (profile != null)
                {
                    this.ShapeType = (Sylenix.Geo.ProfileShapeType)profile.ShapeType;
                    this.Angle = profile.Angle;
                    this.Diameter = profile.Size;
                    this.Width = profile.Width;
                    this.DistanceToPrep = profile.DistToPrep;
                    this.IgnoreEquator = profile.IgnoreEquator;
                    this.GroupSize = (decimal)profile.GroupSize;
                    this.HonourPontics = profile.HonourPontics;
                    this.MillingCutPercentage = profile.CutDepthPercentage;
                    this.MillingCutDistance = profile.CutSafetyDistToPart;
                }

                var cgps = profile?.GetAllConnectorGenerationProfiles();
                if (cgps != null)
                    this.ConnectorGenerationProfiles = new System.Collections.ObjectModel.ObservableCollection<ConnectorGenerationProfile>(cgps);
                else
                    this.ConnectorGenerationProfiles = new System.Collections.ObjectModel.ObservableCollection<ConnectorGenerationProfile>();
            }
            finally
            {
                this.mUpdateParametersEnabled = true;

                // Forwarding is back on and everything is pushed once, except in edit mode without
                // a profile; that case is the profile being cleared on entering Selection mode,
                // and the selected connectors must keep their values.
                if (!IsEditConnectorsMode || (this.SelectedConnectorProfile != null))
                    this.UpdateParameters();

                this.UpdatePreviewImage();
            }
        }

        /// <summary>
        /// Loads the panel from the first Connector in the scene selection; further connectors are
        /// not read. Only shape, angle, diameter, width and the two milling values are taken, so
        /// the other fields keep their values, and forwarding is off so nothing is written back to
        /// the connectors.
        /// </summary>
        private void UpdateFromCurrentConnectors()
        {
            try
            {
                mUpdateParametersEnabled = false;

                ObjectSelection selection = Globals.GetInstance()?.GetCommandContext()?.Selection;
                if (selection != null)
                {
                    object[] selected = selection.GetObjects();
                    List<Connector> lConnectors = new List<Connector>();

                    if (selected != null)
                    {
                        foreach (object o in selected.Where(c => c != null))
                        {
                            Connector connector = o as Connector;
                            if (connector != null)
                            {
                                lConnectors.Add(connector);
                            }
                        }

                        Connector c = (lConnectors.Count > 0) ? lConnectors[0] : null;
                        if (c != null)
                        {
                            this.ShapeType = (Sylenix.Geo.ProfileShapeType)c.ShapeType;
                            this.Angle = c.Angle;
                            this.Diameter = c.Diameter;
                            this.Width = c.Width;
                            this.MillingCutPercentage = c.MillingCutPercentage;
                            this.MillingCutDistance = c.MillingCutObjectDist;
                        }
                    }
                }
            }
            finally
            {
                mUpdateParametersEnabled = true;

                this.UpdatePreviewImage();
            }
        }

        /// <summary>
        /// True when at least one mode besides Manual is available.
        /// </summary>
        public bool HasMultiSetModes
        {
            get
            {
                return (UseAutomatic ||
                        UseTraverses ||
                       UseScrewchannelConnector);
            }
        }

        /// <summary>
        /// A new mode notifies all mode-dependent properties and then runs OnSetModeChanged, which
        /// cancels the running connector command and starts the new one. Assigning the current mode
        /// does nothing, so a restart needs a direct OnSetModeChanged call as in
        /// Execute_ConnectorSettings.
        /// </summary>
        public ConnectorSetMode SetMode
        {
            get
            {
                return mSetMode;
            }
            set
            {
                if (mSetMode != value)
                {
                    var oldSetMode = mSetMode;
                    mSetMode = value;
                    NotifyPropertyChanged("SetMode");
                    NotifyPropertyChanged("SetModeAsString");
                    NotifyPropertyChanged("UseAutoForAllParts");
                    NotifyPropertyChanged("UseSingleObjectParams");
                    NotifyPropertyChanged("UseBridgeParams");
                    NotifyPropertyChanged("IsEditParameters");

                    SaveAsProfileCommand?.RaiseCanExecuteChanged();

                    OnSetModeChanged(oldSetMode, mSetMode);

                    // Mode choice is disabled while connectors are edited in Selection mode.
                    IsSetModeEnabled = (mSetMode != ConnectorSetMode.Selection);
                }
            }
        }

        public bool IsSetModeEnabled
        {
            get
            {
                return mIsSetModeEnabled;
            }
            set
            {
                if (mIsSetModeEnabled != value)
                {
                    mIsSetModeEnabled = value;
                    NotifyPropertyChanged("IsSetModeEnabled");
                }
            }
        }

        /// <summary>
        /// Entering or leaving screw channel mode reloads the profiles first, because the listed
        /// profiles depend on it. Then the new mode's command is started and IsEditConnectorsMode
        /// and IsScrewChannelMode are set to match it.
        /// </summary>
        private void OnSetModeChanged(ConnectorSetMode oldSetMode, ConnectorSetMode newSetMode)
        {
            if ((oldSetMode == ConnectorSetMode.Screwchannel) ||
                 (newSetMode == ConnectorSetMode.Screwchannel))
            {
                GetProfiles();
            }

            switch (newSetMode)
            {
                default:
                    break;

                case ConnectorSetMode.Selection:
                    Execute_SelectedConnectors();
                    IsEditConnectorsMode = true;

                    // In Selection mode the screw channel flag follows the selection: a single
                    // blank dependent connector is enough to set it.
                    bool anyBlankDependent = false;
                    {
                        object[] data = Globals.GetInstance()?.GetCommandContext()?.Selection?.GetObjects();
                        if (data != null)
                        {
                            foreach (Connector conn in data.Where(c => c != null).Select(c => c as Connector))
                            {
                                if ((conn != null) && conn.BlankDependent)
                                {
                                    anyBlankDependent = true;
                                    break;
                                }
                            }
                        }
                    }

                    this.IsScrewChannelMode = anyBlankDependent;
                    break;

                case ConnectorSetMode.Automatic:
                    Execute_SetAutomaticConnectors();
                    IsEditConnectorsMode = false;
                    this.IsScrewChannelMode = false;
                    break;

                case ConnectorSetMode.Manual:
                    Execute_SetManualConnector();
                    IsEditConnectorsMode = false;
                    this.IsScrewChannelMode = false;
                    break;

                case ConnectorSetMode.Traverse:
                    Execute_SetTraverse();
                    IsEditConnectorsMode = false;
                    this.IsScrewChannelMode = false;
                    break;

                case ConnectorSetMode.Screwchannel:
                    Execute_SetScrewchannelConnector();
                    IsEditConnectorsMode = false;
                    this.IsScrewChannelMode = true;
                    break;
            }
        }

        public string SetModeAsString
        {
            get
            {
                switch (SetMode)
                {
                    case ConnectorSetMode.Automatic: return MultiLanguageUtil.TranslateStringID("General_Automatic", "Automatic");
                    case ConnectorSetMode.Manual: return MultiLanguageUtil.TranslateStringID("General_Manual", "Manual");
                    case ConnectorSetMode.Traverse: return MultiLanguageUtil.TranslateStringID("Milling_Traverse", "Traverse");
                    case ConnectorSetMode.Screwchannel: return MultiLanguageUtil.TranslateStringID("Milling_ScrewchannelConnector", "Screw channel connector");
                    default: return MultiLanguageUtil.TranslateStringID("General_None", "None");
                }
            }
        }

        /// <summary>
        /// Screw channel commands use Diameter as wall thickness, so the label follows the current
        /// command type.
        /// </summary>
        public string DiameterLabelText
        {
            get
            {
                Command c = CommandHandler.GetInstance()?.CurrentCommand;
                if ((c != null) && CommonUtil.IsFromBaseType(typeof(SetScrewchannelConnector), c))
                    return MultiLanguageUtil.TranslateStringID("Form_Operation_SetScrewChannelConnectors_WallThickness", "Wall thickness");
                return MultiLanguageUtil.TranslateStringID("Math_Diameter", "Diameter");
            }
        }

        /// <summary>
        /// Diameter alone for circles; for every other shape, diameter and width joined by a slash.
        /// </summary>
        public string CrossSectionText
        {
            get
            {
                if (this.IsHeightWidthActive)
                {
                    System.Text.StringBuilder b = new System.Text.StringBuilder();
                    b.Append(DiameterText);
                    b.Append(" / ");
                    b.Append(WidthText);
                    return b.ToString();
                }
                else
                {
                    return DiameterText;
                }
            }
        }

        public string HeightWidthLabelText
        {
            get
            {
                System.Text.StringBuilder b = new System.Text.StringBuilder();
                b.Append(MultiLanguageUtil.TranslateStringID("Math_Height", "Height"));
                b.Append(" / ");
                b.Append(MultiLanguageUtil.TranslateStringID("Math_Width", "Width"));
                return b.ToString();
            }
        }

        /// <summary>
        /// Lower limit for the diameter input: 0.01 while the current command is exactly
        /// SetScrewchannelConnector, 0.1 otherwise.
        /// </summary>
        public decimal DiameterMinimum
        {
            get
            {
                CommandHandler cmdHandler = CommandHandler.GetInstance();
                Type cmdType = cmdHandler?.CurrentCommand?.GetType();

                if ((cmdType != null) && cmdType.Equals(typeof(SetScrewchannelConnector)))
                    return (decimal)0.01;
                return (decimal)0.1;
            }
        }

        /// <summary>
        /// Distance to preparation is hidden only for the screw channel command, which does not
        /// take that value.
        /// </summary>
        public bool UseDistanceToPrep
        {
            get
            {
                CommandHandler cmdHandler = CommandHandler.GetInstance();
                Type cmdType = cmdHandler?.CurrentCommand?.GetType();

                if ((cmdType != null) && cmdType.Equals(typeof(SetScrewchannelConnector)))
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Group size and pontics are sent only to automatic suggestion, so these two flags are
        /// true only while SuggestConnectors is current.
        /// </summary>
        public bool UseGroupSize
        {
            get
            {
                CommandHandler cmdHandler = CommandHandler.GetInstance();
                Type cmdType = cmdHandler?.CurrentCommand?.GetType();

                if ((cmdType != null) && cmdType.Equals(typeof(SuggestConnectors)))
                    return true;
                return false;
            }
        }

        public bool UsePontics
        {
            get
            {
                CommandHandler cmdHandler = CommandHandler.GetInstance();
                Type cmdType = cmdHandler?.CurrentCommand?.GetType();

                if ((cmdType != null) && cmdType.Equals(typeof(SuggestConnectors)))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Set only by UpdatePreviewImage, which raises the change notification itself.
        /// </summary>
        public System.Windows.Media.ImageSource PreviewImage
        {
            get;
            private set;
        }

        /// <summary>
        /// Leaves the image unchanged in edit mode and clears it before OnLoadedFirst has finished.
        /// Otherwise the image is drawn from the panel values when no profile is selected or the
        /// values differ from the selected profile, and from the profile itself when they match;
        /// IsScrewChannelMode picks the screw channel variant.
        /// </summary>
        private void UpdatePreviewImage()
        {
            if (IsEditConnectorsMode)
                return;

            if (mIsLoaded)
            {
                if ((SelectedConnectorProfile == null) || this.CanExecute_ResetToProfile())
                {
                    // Only these seven values go into the preview, which is why the IgnoreEquator,
                    // GroupSize and HonourPontics setters do not redraw it.
                    ConnectorProfileParams prof = new ConnectorProfileParams()
                    {
                        ShapeType = (int)this.ShapeType,
                        Diameter = this.Diameter,
                        Width = this.Width,
                        Angle = this.Angle,
                        CutDepthPercentage = (int)this.MillingCutPercentage,
                        CutSafetyDistToPart = this.MillingCutDistance,
                        DistToPrep = this.DistanceToPrep
                    };

                    if (IsScrewChannelMode)
                        PreviewImage = ObjectImages.GetScrewChannelConnectorImage(prof, mSelectedMaterial);
                    else
                        PreviewImage = ObjectImages.GetConnectorImage(prof, mSelectedMaterial);
                }
                else
                {
                    if (IsScrewChannelMode)
                        PreviewImage = ObjectImages.GetScrewChannelConnectorImage(SelectedConnectorProfile?.ConnectorProfile);
                    else
                        PreviewImage = ObjectImages.GetConnectorImage(SelectedConnectorProfile?.ConnectorProfile);
                }
            }
            else
            {
                PreviewImage = null;
            }

            NotifyPropertyChanged("PreviewImage");
        }

        /// <summary>
        /// The value setters share one pattern: on a real change they notify the value and its
        /// text, redraw the preview when forwarding is on, call UpdateParameters, which returns at
        /// once while forwarding is off, and re-evaluate ResetToProfile.
        /// </summary>
        public Sylenix.Geo.ProfileShapeType ShapeType
        {
            get
            {
                return mShapeType;
            }
            set
            {
                // Assignments arriving while this setter's own notifications and updates are
                // running are ignored, so a bound control writing back in that window cannot start
                // a second pass.
                if (mIsShapeTypeChanged)
                    return;

                if (mShapeType != value)
                {
                    try
                    {
                        this.mIsShapeTypeChanged = true;
                        mShapeType = value;
                        NotifyPropertyChanged("ShapeType");
                        NotifyPropertyChanged("ShapeTypeText");
                        this.NotifyPropertyChanged("IsHeightWidthActive");

                        if (mUpdateParametersEnabled)
                            UpdatePreviewImage();
                        UpdateParameters();

                        ResetToProfileCommand?.RaiseCanExecuteChanged();
                    }
                    finally
                    {
                        this.mIsShapeTypeChanged = false;
                    }
                }
            }
        }

        /// <summary>
        /// Shape types other than the four listed give an empty text.
        /// </summary>
        public string ShapeTypeText
        {
            get
            {
                switch (ShapeType)
                {
                    default:
                        return string.Empty;

                    case Sylenix.Geo.ProfileShapeType.Circle: return MultiLanguageUtil.TranslateStringID("Form_Settings_Connector_ShapeType_Circle", "Circle");
                    case Sylenix.Geo.ProfileShapeType.Ellipse: return MultiLanguageUtil.TranslateStringID("Form_Settings_Connector_ShapeType_Ellipse", "Ellipse");
                    case Sylenix.Geo.ProfileShapeType.Oval: return MultiLanguageUtil.TranslateStringID("Form_Settings_Connector_ShapeType_Oval", "Oval");
                    case Sylenix.Geo.ProfileShapeType.Rectangle: return MultiLanguageUtil.TranslateStringID("Form_Settings_Connector_ShapeType_Rectangle", "Rectangle");
                }
            }
        }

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
                    NotifyPropertyChanged("AngleText");

                    if (mUpdateParametersEnabled)
                        UpdatePreviewImage();
                    UpdateParameters();

                    ResetToProfileCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The angle passed through MathUtil.Floor with NrDecimalDigits, followed by the translated
        /// degree abbreviation.
        /// </summary>
        public string AngleText
        {
            get
            {
                System.Text.StringBuilder b = new System.Text.StringBuilder();
                b.Append(MathUtil.Floor(Angle, NrDecimalDigits).ToString());
                b.Append(" ");
                b.Append(MultiLanguageUtil.TranslateStringID("Math_Degrees_Short", "deg"));
                return b.ToString();
            }
        }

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
                    NotifyPropertyChanged("DiameterText");
                    NotifyPropertyChanged("CrossSectionText");
                    if (mUpdateParametersEnabled)
                        UpdatePreviewImage();
                    UpdateParameters();

                    ResetToProfileCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Same form as AngleText, with the translated millimetre abbreviation.
        /// </summary>
        public string DiameterText
        {
            get
            {
                System.Text.StringBuilder b = new System.Text.StringBuilder();
                b.Append(MathUtil.Floor(Diameter, NrDecimalDigits).ToString());
                b.Append(" ");
                b.Append(MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm"));
                return b.ToString();
            }
        }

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
                    NotifyPropertyChanged("WidthText");
                    NotifyPropertyChanged("CrossSectionText");
                    if (mUpdateParametersEnabled)
                        UpdatePreviewImage();
                    UpdateParameters();

                    ResetToProfileCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        public string WidthText
        {
            get
            {
                System.Text.StringBuilder b = new System.Text.StringBuilder();
                b.Append(MathUtil.Floor(Width, NrDecimalDigits).ToString());
                b.Append(" ");
                b.Append(MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm"));
                return b.ToString();
            }
        }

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
                    NotifyPropertyChanged("DistanceToPrepText");
                    if (mUpdateParametersEnabled)
                        UpdatePreviewImage();
                    UpdateParameters();

                    ResetToProfileCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        public string DistanceToPrepText
        {
            get
            {
                System.Text.StringBuilder b = new System.Text.StringBuilder();
                b.Append(MathUtil.Floor(DistanceToPrep, NrDecimalDigits).ToString());
                b.Append(" ");
                b.Append(MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm"));
                return b.ToString();
            }
        }

        /// <summary>
        /// No preview redraw here, since the preview does not use this value.
        /// </summary>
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
                    NotifyPropertyChanged("IgnoreEquatorText");
                    UpdateParameters();

                    ResetToProfileCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        public string IgnoreEquatorText
        {
            get
            {
                if (IgnoreEquator == false)
                    return MultiLanguageUtil.TranslateStringID("General_No", "No");
                return MultiLanguageUtil.TranslateStringID("General_Yes", "Yes");
            }
        }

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
                    // Stored as a whole number through the uint conversion, so 3.7 becomes 3;
                    // converting a negative decimal to uint throws OverflowException.
                    mGroupSize = (uint)value;
                    NotifyPropertyChanged("GroupSize");
                    NotifyPropertyChanged("GroupSizeText");
                    UpdateParameters();

                    ResetToProfileCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        public string GroupSizeText
        {
            get
            {
                System.Text.StringBuilder b = new System.Text.StringBuilder();
                // Shown as a whole number followed by the translated word for pieces.
                b.Append(((uint)GroupSize).ToString());
                b.Append(" ");
                b.Append(MultiLanguageUtil.TranslateStringID("General_pieces", "pieces"));
                return b.ToString();
            }
        }

        /// <summary>
        /// Like IgnoreEquator, this value is not part of the preview, so only the running command
        /// is updated.
        /// </summary>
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
                    NotifyPropertyChanged("HonourPonticsText");
                    UpdateParameters();

                    ResetToProfileCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        public string HonourPonticsText
        {
            get
            {
                if (HonourPontics == false)
                    return MultiLanguageUtil.TranslateStringID("General_No", "No");
                return MultiLanguageUtil.TranslateStringID("General_Yes", "Yes");
            }
        }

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
                    // Stored truncated to a whole number, so 40.9 becomes 40.
                    mMillingCutPercentage = (int)value;
                    NotifyPropertyChanged("MillingCutPercentage");
                    NotifyPropertyChanged("MillingCutPercentageText");
                    if (mUpdateParametersEnabled)
                        UpdatePreviewImage();
                    UpdateParameters();

                    ResetToProfileCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        public string MillingCutPercentageText
        {
            get
            {
                System.Text.StringBuilder b = new System.Text.StringBuilder();
                // Shown as a whole number followed by the translated percent sign.
                b.Append(((uint)MillingCutPercentage).ToString());
                b.Append(" ");
                b.Append(MultiLanguageUtil.TranslateStringID("Math_Percentage_Sign", "%"));
                return b.ToString();
            }
        }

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
                    NotifyPropertyChanged("MillingCutDistanceText");
                    if (mUpdateParametersEnabled)
                        UpdatePreviewImage();
                    UpdateParameters();

                    ResetToProfileCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        public string MillingCutDistanceText
        {
            get
            {
                System.Text.StringBuilder b = new System.Text.StringBuilder();
                // Same form as DiameterText, with MillingCutDistance as the value.
                b.Append(MathUtil.Floor(MillingCutDistance, NrDecimalDigits).ToString());
                b.Append(" ");
                b.Append(MultiLanguageUtil.TranslateStringID("Math_Millimeter_Short", "mm"));
                return b.ToString();
            }
        }

        /// <summary>
        /// Width applies to every shape except the circle, which uses diameter alone.
        /// </summary>
        public bool IsHeightWidthActive
        {
            get
            {
                return (this.ShapeType != Sylenix.Geo.ProfileShapeType.Circle);
            }
        }


        #endregion

        #region user action recordings

        /// <summary>
        /// Profile selection is shown unless the setting says otherwise, and only then is the
        /// preference for profile-driven parameters read, defaulting to true; hidden profile
        /// selection forces it off. Setting PreferProfileSelection here can already run
        /// UpdateFromCurrentProfile through its setter.
        /// </summary>
        private void InitUserActionRecordings()
        {
            Variant value = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("connectorOperationProfileSelectionVisible");
            this.UseProfiles = (value != null) ? (bool)value : true;
            if (this.UseProfiles == true)
            {
                value = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("useTypeSpecificConnectorProfiles");
                this.PreferProfileSelection = (value != null) ? (bool)value : true;
            }
            else
            {
                this.PreferProfileSelection = false;
            }

            // Falls back to 3 digits when Globals is unavailable.
            this.NrDecimalDigits = Globals.GetInstance()?.NrDecimalDigits ?? 3;
        }

        /// <summary>
        /// Reads the stored preference again, but only when no preset profile is selected and
        /// profile selection is shown.
        /// </summary>
        private void InitUserActionRecordings_ProfilesChanged()
        {
            if (this.UseProfileInfo == false)
            {
                var appSettings = Sylenix.AppBase.Application.Instance?.AppSettings;
                if (this.UseProfiles == true)
                {
                    Variant value = appSettings?.GetValue("useTypeSpecificConnectorProfiles");
                    this.PreferProfileSelection = (value != null) ? (bool)value : true;
                }
            }
        }

        /// <summary>
        /// Stores the preference unless a preset profile is in use, so the value forced to false
        /// for a preset profile in OnLoadedFirst does not overwrite the stored choice.
        /// </summary>
        private void ReleaseUserActionRecordings()
        {
            var appSettings = Sylenix.AppBase.Application.Instance?.AppSettings;
            if (appSettings == null)
                return;

            if (this.UseProfiles == true)
            {
                if (this.UseProfileInfo == false)
                    appSettings.SetValue("useTypeSpecificConnectorProfiles", this.PreferProfileSelection);
            }
        }

        #endregion

        /// <summary>
        /// Switched by OnSetModeChanged, on for Selection and off for every other mode; while on,
        /// UpdateParameters writes to the selected connectors instead of a command.
        /// </summary>
        public bool IsEditConnectorsMode
        {
            get { return mIsEditConnectorsMode; }
            set
            {
                if (mIsEditConnectorsMode != value)
                {
                    mIsEditConnectorsMode = value;
                    NotifyPropertyChanged("IsEditConnectorsMode");
                    NotifyPropertyChanged("IsEditParameters");
                    NotifyPropertyChanged("ParametersReadonlyShown");
                }
            }
        }

        /// <summary>
        /// Writes the panel values onto every selected connector whose CanEdit returns true. Blank
        /// dependent connectors keep their shape, diameter and width and receive only angle and the
        /// two milling values; other connectors receive all six. Distance to preparation is not
        /// written onto connectors.
        /// </summary>
        private void SetCurrentParametersToSelectedConnectors()
        {
            List<Connector> todo = new List<Connector>();
            {
                object[] data = Globals.GetInstance()?.GetCommandContext()?.Selection?.GetObjects();
                if (data != null)
                {
                    foreach (Connector conn in data.Where(c => c != null).Select(c => c as Connector))
                    {
                        if ((conn != null) && conn.CanEdit())
                        {
                            todo.Add(conn);
                        }
                    }
                }
            }

            if (todo?.Count > 0)
            {
                foreach (Connector connector in todo)
                {
                    if (connector != null)
                    {
                        var npart = connector.NestedPart?.Part; // set also for nondefault-parameter connectors, so they can end the screw channel mode when nondefault connectors are set

                        if (!connector.BlankDependent)
                        {
                            connector.ShapeType = (int)ShapeType;
                            connector.Diameter = Diameter;
                            connector.Width = Width;
                        }

                        connector.Angle = Angle;
                        connector.MillingCutPercentage = (int)MillingCutPercentage;
                        connector.MillingCutObjectDist = MillingCutDistance;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the save dialog and writes a profile to the store. Outside edit mode a selected
        /// non-preset profile is the target; otherwise a temporary profile with the default name
        /// and the first material is created, and removed again if the dialog is cancelled. Returns
        /// true only when SaveAll succeeded; with updateCollection the list is reloaded and the
        /// saved name selected.
        /// </summary>
        private bool SaveAsProfile(bool updateCollection)
        {
            ConnectorProfile newConnectorProfile = null;
            ConnectorProfileSet connectorProfileSet = new ConnectorProfileSet();

            bool addedToProfileList = false;
            bool createdConnectorProfile = false;
            bool isScrewchannelMode = (this.SetMode == ConnectorSetMode.Screwchannel);

            try
            {
                Material[] materials = null;
                // The selected material alone is offered when one is selected, otherwise all
                // materials; with none defined, an error is shown and false returned.
                if (mSelectedMaterial != null)
                {
                    materials = new Material[] { mSelectedMaterial };
                }
                else
                {
                    using (MaterialSet materialSet = new MaterialSet())
                    {
                        materials = materialSet.GetAll();
                    }
                }

                if (materials.Length == 0)
                {
                    InfoBox.CustomMessageBox.ShowMessageBox(MultiLanguageUtil.TranslateStringID("Form_Dialog_SaveProfile_NoMaterial", "Cannot create profile: No materials have been defined."),
                                                        MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"),
                                                        InfoBox.InformationBoxButtons.Ok, InfoBox.InformationBoxIcon.Error);

                    return false;
                }

                Array.Sort(materials);

                if (this.IsEditConnectorsMode)
                {
                    if ((this.ConnectorProfiles != null) &&
                        (this.ConnectorProfiles.Count > 0))
                    {
                        if ((this.ConnectorProfiles[0] != null) &&
                            (this.ConnectorProfiles[0].IsPresetProfile == false))
                        {
                            newConnectorProfile = this.ConnectorProfiles[0].ConnectorProfile;
                        }
                    }
                }

                // Editing an existing profile needs a selected non-preset profile outside edit
                // mode; every other case builds a temporary profile from the panel values and
                // marks it through addedToProfileList.
                if (!this.IsEditConnectorsMode &&
                    (this.ConnectorProfiles != null) &&
                    (this.ConnectorProfiles.Count > 0) &&
                    (this.SelectedConnectorProfile != null) &&
                    (this.SelectedConnectorProfile.IsPresetProfile == false))
                {
                    newConnectorProfile = this.SelectedConnectorProfile.ConnectorProfile;
                }
                else
                {
                    ConnectorProfileParams p = new ConnectorProfileParams()
                    {
                        CutSafetyDistToPart = this.MillingCutDistance,
                        CutDepthPercentage = (int)this.MillingCutPercentage,
                        IgnoreEquator = this.IgnoreEquator,
                        HonourPontics = this.HonourPontics,
                        GroupSize = (int)this.GroupSize,
                        DistToPrep = this.DistanceToPrep,
                        Width = this.Width,
                        Diameter = this.Diameter,
                        Angle = this.Angle,
                        ShapeType = (int)this.ShapeType
                    };

                    newConnectorProfile = connectorProfileSet.CreateNewConnectorProfile(MultiLanguageUtil.TranslateStringID("Form_Dialog_SaveProfile_DefName", "NewProfile"), materials[0], p, isScrewchannelMode);
                    addedToProfileList = true;
                }


                // Names of user-defined profiles, without the temporary one, fill the dialog's
                // name list; OnComboBoxProfileNameSelected indexes the same list.
                mAllProfileNames = GetUserDefinedConnectorProfiles(addedToProfileList ? newConnectorProfile : null);

                using (ParameterProfileDialog formProfile = new ParameterProfileDialog(newConnectorProfile.Name,
                                                                             this.mAllProfileNames?.ToArray(),
                                                                             (int)Math.Round(fmInterfaceBase.Globals.StandardDataPanelWidth),
                                                                             (int)Math.Round(fmInterfaceBase.Globals.StandardDataPanelLabelColumnWidth),
                                                                             0))
                using (fmInterfaceBase.Globals.SetFormIcon(formProfile, "save"))
                {
                    formProfile.ComboBoxProfileNameSelectedEvent += OnComboBoxProfileNameSelected;

                    mCheckBoxDefault = formProfile.CheckBoxDefault;

                    string[] materialNames = new string[materials.Length];
                    for (int i = 0; i < materials.Length; i++)
                    {
                        materialNames[i] = materials[i].Name;
                    }

                    mComboboxMaterials = (ComboBox)formProfile.DataPanel.CreateDataRow(fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Material", "Material"), "",
                                                                                               typeof(System.Windows.Forms.ComboBox), materialNames,
                                                                                                fmInterfaceBase.Globals.StandardCustomTableLayoutPanelRowHeight, true);

                    mComboboxMaterials.SelectedItem = newConnectorProfile.Mat.Name;

                    // With a single material the choice is fixed; otherwise the read-only text box
                    // follows the combo box through OnMaterials_SelectedIndexChanged.
                    if (materials.Length == 1)
                    {
                        mComboboxMaterials.Enabled = false;
                    }
                    else
                    {
                        mComboboxMaterials.SelectedIndexChanged += OnMaterials_SelectedIndexChanged;
                    }

                    mTextBoxSelectedMaterial = (TextBox)formProfile.FilteringPanel.CreateDataRow("", "",
                                                                                               typeof(System.Windows.Forms.TextBox), newConnectorProfile.Mat.Name,
                                                                                               fmInterfaceBase.Globals.StandardCustomTableLayoutPanelRowHeight, true);
                    mTextBoxSelectedMaterial.ReadOnly = true;

                    if (DialogUtil.ShowModalDialog(formProfile) == DialogResult.OK)
                    {
                        //new material
                        Material newProfileMaterial = materials[mComboboxMaterials.SelectedIndex];

                        // A new name given for an existing profile creates a further profile
                        // instead of renaming it; if SaveAll fails, that profile is removed again
                        // and false is returned.
                        if ((!addedToProfileList) && formProfile.NewName)  //if profile was not created but saved a new profile should be created and saved
                        {
                            ConnectorProfileParams p = new ConnectorProfileParams()
                            {
                                CutSafetyDistToPart = this.MillingCutDistance,
                                CutDepthPercentage = (int)this.MillingCutPercentage,
                                IgnoreEquator = this.IgnoreEquator,
                                HonourPontics = this.HonourPontics,
                                GroupSize = (int)this.GroupSize,
                                DistToPrep = this.DistanceToPrep,
                                Width = this.Width,
                                Diameter = this.Diameter,
                                Angle = this.Angle,
                                ShapeType = (int)this.ShapeType
                            };

                            ConnectorProfile dummyDeletedProfile = connectorProfileSet.CreateNewConnectorProfile(formProfile.ProfileName, newProfileMaterial, p, isScrewchannelMode);

                            try
                            {
                                connectorProfileSet.SaveAll();
                            }
                            catch (Exception e)
                            {
                                InfoBox.CustomMessageBox.ShowMessageBox(e.Message,
                                                                    MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"),
                                                                    InfoBox.InformationBoxButtons.Ok, InfoBox.InformationBoxIcon.Error);
                                connectorProfileSet.RemoveConnectorProfile(dummyDeletedProfile);
                                return createdConnectorProfile;
                            }

                            createdConnectorProfile = true;

                            if (formProfile.SetProfileAsDefault)
                            {
                                connectorProfileSet.SetAsDefault(dummyDeletedProfile);
                            }
                        }
                        else
                        {
                            // Overwriting an existing profile asks for confirmation first; the
                            // temporary profile is written without asking.
                            bool overwrite = true;

                            if (!addedToProfileList)
                            {
                                LocString ls = new LocString("Form_Operation_SetConnectors_SaveProf", "Overwrite connector profile '[p1]' with the selected parameters?");
                                ls.InsertParameter("p1", formProfile.ProfileName);
                                if (InfoBox.CustomMessageBox.ShowMessageBox(ls.GetString(),
                                MultiLanguageUtil.TranslateStringID("Msg_Title_Warning", "Warning"),
                                InfoBox.InformationBoxButtons.YesNo, InfoBox.InformationBoxIcon.Warning) != InfoBox.InformationBoxResult.Yes)
                                {
                                    overwrite = false;
                                }
                            }

                            if (overwrite)
                            {
                                // When the user chose another existing name from the list, the
                                // profile with that name in ConnectorProfiles becomes the target.
                                if (formProfile.ProfileName != newConnectorProfile.Name)
                                {
                                    foreach (ConnectorProfileItem profileItem in ConnectorProfiles)
                                    {
                                        if (profileItem.Name == formProfile.ProfileName)
                                        {
                                            newConnectorProfile = profileItem.ConnectorProfile;
                                            break;
                                        }
                                    }
                                }

                                //update profile
                                bool wasDefaultProfile = false;
                                // Default state is removed when the material changes or the
                                // default box is unchecked, and set again further down after a
                                // successful save if the box is checked.
                                if ((newConnectorProfile.Mat != newProfileMaterial) ||
                                    !formProfile.SetProfileAsDefault)
                                {
                                    connectorProfileSet.RemoveAsDefault(newConnectorProfile);
                                    wasDefaultProfile = true;
                                }

                                // All previous values are kept so the profile object can be put
                                // back as it was if SaveAll fails.
                                string oldName = newConnectorProfile.Name;
                                double oldCutSafetyDistToPart = newConnectorProfile.CutSafetyDistToPart;
                                int oldCutDepthPercentage = newConnectorProfile.CutDepthPercentage;
                                bool oldIgnoreEquator = newConnectorProfile.IgnoreEquator;
                                bool oldHonourPontics = newConnectorProfile.HonourPontics;
                                uint oldGroupSize = newConnectorProfile.GroupSize;
                                double oldDistToPrep = newConnectorProfile.DistToPrep;
                                double oldWidth = newConnectorProfile.Width;
                                double oldSize = newConnectorProfile.Size;
                                double oldAngle = newConnectorProfile.Angle;
                                int oldShapeType = newConnectorProfile.ShapeType;
                                Material oldMat = newConnectorProfile.Mat;

                                newConnectorProfile.Name = formProfile.ProfileName;
                                newConnectorProfile.CutSafetyDistToPart = this.MillingCutDistance;
                                newConnectorProfile.CutDepthPercentage = (int)this.MillingCutPercentage;
                                newConnectorProfile.IgnoreEquator = this.IgnoreEquator;
                                newConnectorProfile.HonourPontics = this.HonourPontics;
                                newConnectorProfile.GroupSize = (uint)this.GroupSize;
                                newConnectorProfile.DistToPrep = this.DistanceToPrep;
                                newConnectorProfile.Width = this.Width;
                                newConnectorProfile.Size = this.Diameter;
                                newConnectorProfile.Angle = this.Angle;
                                newConnectorProfile.ShapeType = (int)this.ShapeType;
                                newConnectorProfile.Mat = newProfileMaterial;

                                try
                                {
                                    connectorProfileSet.SaveAll();
                                }
                                catch (Exception e)
                                {
                                    InfoBox.CustomMessageBox.ShowMessageBox(e.Message,
                                                                        MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"),
                                                                        InfoBox.InformationBoxButtons.Ok, InfoBox.InformationBoxIcon.Error);

                                    newConnectorProfile.Name = oldName;
                                    newConnectorProfile.CutSafetyDistToPart = oldCutSafetyDistToPart;
                                    newConnectorProfile.CutDepthPercentage = oldCutDepthPercentage;
                                    newConnectorProfile.IgnoreEquator = oldIgnoreEquator;
                                    newConnectorProfile.HonourPontics = oldHonourPontics;
                                    newConnectorProfile.GroupSize = oldGroupSize;
                                    newConnectorProfile.DistToPrep = oldDistToPrep;
                                    newConnectorProfile.Width = oldWidth;
                                    newConnectorProfile.Size = oldSize;
                                    newConnectorProfile.Angle = oldAngle;
                                    newConnectorProfile.ShapeType = oldShapeType;
                                    newConnectorProfile.Mat = oldMat;

                                    // Default state removed above is given back together with the
                                    // old values.
                                    if (wasDefaultProfile)
                                        connectorProfileSet.SetAsDefault(newConnectorProfile);

                                    return createdConnectorProfile;
                                }

                                createdConnectorProfile = true;
                                if (formProfile.SetProfileAsDefault)
                                {
                                    connectorProfileSet.SetAsDefault(newConnectorProfile);
                                }
                            }
                        }

                        // The list is reloaded after every save so it shows the new name; the
                        // saved profile is selected again by name only outside edit mode.
                        if (updateCollection)
                        {
                            GetProfiles();
                            if (!this.IsEditConnectorsMode)
                            {
                                if (this.ConnectorProfiles != null)
                                {
                                    foreach (ConnectorProfileItem profileItem in this.ConnectorProfiles)
                                    {
                                        if (profileItem != null)
                                        {
                                            if (profileItem.Name == formProfile.ProfileName)
                                            {
                                                this.SelectedConnectorProfile = profileItem;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Cancelling removes the temporary profile so it does not stay in the
                        // store.
                        if (addedToProfileList)
                        {
                            connectorProfileSet.RemoveConnectorProfile(newConnectorProfile);
                        }
                    }

                    formProfile.ComboBoxProfileNameSelectedEvent -= OnComboBoxProfileNameSelected;
                }
            }
            finally
            {
                // The store and dialog controls are released on every path, including the early
                // returns after a failed save.
                if (connectorProfileSet != null)
                {
                    connectorProfileSet.Dispose();
                    connectorProfileSet = null;
                }

                if (mComboboxMaterials != null)
                {
                    mComboboxMaterials.SelectedIndexChanged -= OnMaterials_SelectedIndexChanged;
                    mComboboxMaterials.Dispose();
                    mComboboxMaterials = null;
                }

                if (mTextBoxSelectedMaterial != null)
                {
                    mTextBoxSelectedMaterial.Dispose();
                    mTextBoxSelectedMaterial = null;
                }
            }

            return createdConnectorProfile;
        }

        /// <summary>
        /// Collects names of user-defined profiles for the selected material, or for all materials,
        /// skipping null entries and the given profile, which is matched by reference.
        /// </summary>
        private List<string> GetUserDefinedConnectorProfiles(ConnectorProfile dummyProfile)
        {
            List<string> allProfileNames = new List<string>();
            ConnectorProfileSet profileSet = new ConnectorProfileSet();

            ConnectorProfile[] allProfiles;
            if (this.mSelectedMaterial != null)
            {
                allProfiles = profileSet.GetAll(this.mSelectedMaterial);
            }
            else
            {
                allProfiles = profileSet.GetAll();
            }

            if (allProfiles != null)
            {
                for (int i = 0; i < allProfiles.Length; i++)
                {
                    if (allProfiles[i] != null)
                    {
                        if (allProfiles[i] != dummyProfile)
                        {
                            if (allProfiles[i].IsUserdefined)
                            {
                                allProfileNames.Add(allProfiles[i].Name);
                            }
                        }
                    }
                }
            }

            return allProfileNames;
        }

        /// <summary>
        /// Mirrors the chosen material name into the read-only text box.
        /// </summary>
        private void OnMaterials_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mTextBoxSelectedMaterial != null)
            {
                if (mComboboxMaterials.SelectedItem != null)
                {
                    mTextBoxSelectedMaterial.Text = mComboboxMaterials.SelectedItem.ToString();
                }
            }
        }

        /// <summary>
        /// Sets the default check box to whether the profile with the picked name is a default.
        /// Profiles are searched across all materials and the first name match decides; an unknown
        /// name leaves the box unchecked.
        /// </summary>
        private void OnComboBoxProfileNameSelected(int selectedIndex)
        {
            string profileName = (mAllProfileNames != null) ? mAllProfileNames[selectedIndex] : null;

            if (string.IsNullOrEmpty(profileName))
                return;

            if (mCheckBoxDefault != null)
            {
                mCheckBoxDefault.Checked = false;

                ConnectorProfileSet profileSet = new ConnectorProfileSet();
                ConnectorProfile[] allProfiles = profileSet.GetAll();

                if (allProfiles != null)
                {
                    foreach (ConnectorProfile cp in allProfiles)
                    {
                        if (cp != null)
                        {
                            if (cp.Name == profileName)
                            {
                                if (!profileSet.IsADefault(cp))
                                    break;

                                mCheckBoxDefault.Checked = true;
                                return;
                            }
                        }
                    }
                }
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling member's name when none is passed; a null or empty
        /// name raises nothing.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName))
                return;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        #endregion
    }
}
