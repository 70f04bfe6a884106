using System.Collections.Generic;
using System.Linq;
using Sylenix.Dental;
using fmInterfaceBase.Commands;

namespace bridaLia.Controls
{
    /// <summary>
    /// View model of a prepare tool panel opened for feature data (parts or features) of the prepare view.
    /// </summary>
    public class PrepareToolViewModel : PanelViewModel
    {
        public delegate void IsApplyEnabledHandler(bool enabled);

        /// <summary>Tells the operation panel whether the tool's result can be applied.</summary>
        public event IsApplyEnabledHandler IsApplyEnabled;

        /// <summary>Feature data the tool was opened for.</summary>
        public List<object> FeatureDataObjects { get; set; }

        protected void RaiseIsApplyEnabled(bool enabled)
        {
            IsApplyEnabled?.Invoke(enabled);
        }

        /// <summary>Parts among the feature data, or else the selected parts.</summary>
        public List<NestedPart> Parts
        {
            get
            {
                List<NestedPart> parts = FeatureDataObjects?.OfType<NestedPart>().ToList();
                if (parts == null || parts.Count == 0)
                    parts = Globals.GetInstance()?.GetCommandContext()?.AtLeastOneFreeObjectSelected<NestedPart>() ?? new List<NestedPart>();
                return parts;
            }
        }
    }

    /// <summary>View model of the feature curve tool: the curve of the chosen type is drawn on the part and created on Apply.</summary>
    public class FeatureCurveViewModel : PrepareToolViewModel
    {
        private FeatureCurveType mSelectedFeatureCurveType = FeatureCurveType.Projected;
        private bridaLia.Commands.EditWorkingSurface mCommand;
        private bool mCanAccept;

        public FeatureCurveType SelectedFeatureCurveType
        {
            get => mSelectedFeatureCurveType;
            set
            {
                mSelectedFeatureCurveType = value;
                if (mCommand != null)
                    mCommand.FeatureCurveType = value;
                NotifyPropertyChanged("SelectedFeatureCurveType");
            }
        }

        /// <summary>Starts drawing the curve on the part.</summary>
        public override void OnLoaded()
        {
            mCommand = new bridaLia.Commands.EditWorkingSurface(bridaLia.Commands.EditWorkingSurfaceMode.FeatureCurve)
            {
                Part = AppLogic.PrepareObjectGlobals.Instance.PartToPrepareOrSelected ?? Parts.FirstOrDefault(),
                FeatureCurveType = SelectedFeatureCurveType
            };
            mCommand.CanAcceptContour += (sender, surface, canAccept) => RaiseIsApplyEnabled(mCanAccept = canAccept);
            CommandHandler.GetInstance()?.CommandExe(mCommand);
        }

        /// <summary>After layout the curve can be applied once a contour is drawn.</summary>
        public void OnLayouted()
        {
            RaiseIsApplyEnabled(mCanAccept);
        }

        /// <summary>Creates the drawn curve on the part.</summary>
        public void Apply()
        {
            mCommand?.DoCreate();
        }

        /// <summary>Ends the drawing together with the tool.</summary>
        public override void OnClosing()
        {
            if (mCommand != null && !mCommand.HasEnded)
                mCommand.CancelCommand();
        }
    }

    /// <summary>View model of the part type tool: the part type of the parts.</summary>
    public class PartTypeViewModel : PrepareToolViewModel
    {
        private bridaLia.DataBinding.PartTypeItem mSelectedItem;

        /// <summary>The selected part type item.</summary>
        public bridaLia.DataBinding.PartTypeItem SelectedItem
        {
            get => mSelectedItem;
            set
            {
                mSelectedItem = value;
                NotifyPropertyChanged("SelectedItem");
            }
        }

        /// <summary>The part types to choose from.</summary>
        public List<bridaLia.DataBinding.PartTypeItem> PartTypes { get; } = PartTypeSet.AllPartTypes().Select(t => new bridaLia.DataBinding.PartTypeItem(t)).ToList();

        /// <summary>True while the type chosen in the list is given to the parts (the list needn't follow then).</summary>
        public bool IsSynchronizeSelectedObject { get; private set; }

        /// <summary>The list shows the type of the parts.</summary>
        public override void OnLoadedFirst()
        {
            IPartType type = Parts.Select(p => p.Part?.Type).FirstOrDefault(t => t != null);
            SelectedItem = type == null ? null : PartTypes.FirstOrDefault(i => i.PartType.EqualsPartType(type));
        }

        /// <summary>Gives the chosen part type to the parts.</summary>
        public void SynchronizeSelectedObject(object selectedItem)
        {
            IsSynchronizeSelectedObject = true;
            SelectedItem = selectedItem as bridaLia.DataBinding.PartTypeItem;
            IsSynchronizeSelectedObject = false;
            IPartType type = SelectedItem?.PartType;
            if (type == null)
                return;
            foreach (NestedPart part in Parts)
            {
                if (part.Part != null && !type.EqualsPartType(part.Part.Type))
                    part.Part.Type = type;
            }
        }
    }

    /// <summary>View model of the user defined area drawing mode.</summary>
    public class DrawUserDefAreaSetViewModel : SetModeViewModel
    {
        private CornerType mDrawCornerType = CornerType.Curved;

        public CornerType DrawCornerType
        {
            get => mDrawCornerType;
            set
            {
                mDrawCornerType = value;
                NotifyPropertyChanged("DrawCornerType");
            }
        }

        private static bridaLia.Commands.EditUndercuts CurCmd => CommandHandler.GetInstance()?.CurrentCommand as bridaLia.Commands.EditUndercuts;

        private bridaLia.Commands.EditUndercuts mCommand;

        /// <summary>Starts drawing: a click into an undercut area of the selected part gives a contour to edit.</summary>
        public override void OnLoadedFirst()
        {
            mCommand = new bridaLia.Commands.EditUndercuts { Part = Globals.GetInstance()?.GetCommandContext()?.ExactlyOneFreeObjectSelected<NestedPart>() };
            // The mode needs the running command's scene, so it is set once the command runs.
            if (CommandHandler.GetInstance()?.CommandExe(mCommand) == true)
                mCommand.InitMode = SurfaceInitMode.SelectFromUndercutArea;
        }

        /// <summary>Ends the drawing together with the panel.</summary>
        public override void OnClosing()
        {
            if (mCommand != null && !mCommand.HasEnded)
                mCommand.CancelCommand();
        }

        /// <summary>Turns the drawn area into a preparation line.</summary>
        public void CreateAsPrepline()
        {
            CurCmd?.DoCreate();
        }

        public void CancelCreation()
        {
            CurCmd?.Reset();
        }

        public void CalculateUndercuts()
        {
            CommandHandler.GetInstance()?.CommandExe(new fmHyperDent.Commands.SetPartDrawModeUndercuts());
        }
    }

    /// <summary>View model of the lite template editor: the strategy profile of the parts and its jobs.</summary>
    public class TemplateEditorLiteViewModel : SetModeViewModel
    {
        private CommandContext mCc;
        private List<NestedPart> mParts = new List<NestedPart>();
        private MillStrategyProfile mSelectedProfile;

        public MillStrategyProfile[] Profiles { get; } = new MillStrategyProfileSet().GetAll();

        /// <summary>The profile of the parts; choosing one gives it to all of them.</summary>
        public MillStrategyProfile SelectedProfile
        {
            get => mSelectedProfile;
            set
            {
                mSelectedProfile = value;
                if (value != null)
                {
                    foreach (NestedPart part in mParts)
                    {
                        if (part.MillStrategy == null)
                            part.MillStrategy = new MillStrategy();
                        part.MillStrategy.Assign(value);
                    }
                }
                NotifyPropertyChanged("SelectedProfile");
                NotifyPropertyChanged("Jobs");
            }
        }

        public List<MillStrategyJob> Jobs => mParts.FirstOrDefault()?.MillStrategy?.Jobs ?? new List<MillStrategyJob>();

        public MillStrategyJob SelectedMillStrategyJob { get; set; }

        public void SetCommandContext(CommandContext cc)
        {
            mCc = cc;
        }

        public void SetParts(List<NestedPart> parts)
        {
            mParts = parts ?? new List<NestedPart>();
            mSelectedProfile = mParts.FirstOrDefault()?.MillStrategy?.BaseProfile;
            NotifyPropertyChanged("SelectedProfile");
            NotifyPropertyChanged("Jobs");
        }
    }
}
