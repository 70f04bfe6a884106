using System.Collections.Generic;
using Sylenix.Dental;

#region Properties/AssemblyInfo.cs
// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
[assembly: System.Reflection.AssemblyVersion("1.0.0.0")]
#endregion

namespace bridaLia.Commands
{
    /// <summary>
    /// This enum defines the different modes of the EditWorkingSurfaceCommand.
    /// </summary>
    public enum EditWorkingSurfaceMode
    {
        None = 0,
        PrepLine,
        FeatureCurve
    }
}

namespace bridaLia.Controls
{
    public enum BlankTypeDefault
    {
        None,
        Disc,
        Block,
        Prefab,
        SLMWorkspace,
        Default = None
    };

    public enum PartManagerViewModes
    {
        None,
        List,
        ImageList,
        Symbol,
        Tiles
    };

    public struct FilterPartParams
    {
        /// <summary>
        /// Every field of this struct starts at its default, so Readiness is None and Colors and
        /// CustomFields are null until set.
        /// </summary>
        public DataBinding.FeatureDataReadiness Readiness;
        public Material Material;
        public IPartType PartType;
        public bool IncUnassignedPartType;
        public bool IncUnassignedMaterial;
        public List<ColorDefinition> Colors;
        public bool IncUnassignedColor;
        public double Heightscalefactor;
        public string Name;
        /// <summary>
        /// MaxHeight is only meant to apply when this flag is true.
        /// </summary>
        public bool MaxHeightFilterValid;
        public bool MaxHeightUseEnvironment;
        public double MaxHeight;
        public Dictionary<string, string> CustomFields;
    }

    public enum BlankGroupingMode
    {
        /// <summary>
        /// Undefined is 0, so an unset field of this type reads as Undefined rather than None.
        /// </summary>
        Undefined,
        None,
        Material,
        MaterialAndColor,
        /// <summary>
        /// Default is an alias of MaterialAndColor, not a separate value, so a switch cannot list
        /// both.
        /// </summary>
        Default = MaterialAndColor
    }

    public enum BlankViewMode
    {
        None,
        List,
        ImageList,
        Symbol,
        Tiles
    };

    public enum MachineConnectViewModes
    {
        None,
        List,
        ImageList,
        Symbol,
        Tiles
    };

    public enum SlotMode
    {
        /// <summary>
        /// SlotBlank is 0, so a default SlotMode selects blanks.
        /// </summary>
        SlotBlank = 0,
        SlotPart,
        SlotSelection,
        SlotRelocate
    }
}

namespace bridaLia.Machine
{
    public enum MachineState
    {
        /// <summary>
        /// With no explicit values, unknown is 0 and is the default state.
        /// </summary>
        unknown,
        initializing,
        waitingForData,
        milling,
        error

    }

    /// <summary>
    /// Bit flags for machine status; values start at 0x10, so the lower four bits are never a flag
    /// and there is no zero member, and 0x4000 and 0x8000 are skipped.
    /// </summary>
    public enum MachineStatus
    {
        unknown = 0,
        stateLocked = 0x10,
        paused = 0x20,
        systemError = 0x40,
        dataBufferEmpty = 0x80,
        commandExecuted = 0x100,
        jobCanceled = 0x200,
        menuOperated = 0x400,
        motorOperating = 0x800,
        fatalError = 0x1000,
        sleeping = 0x2000,
        /// <summary>
        /// Spindle and cover sit above the 16-bit range, so a status word must hold at least 18
        /// bits to carry them.
        /// </summary>
        spindle = 0x10000,
        cover = 0x20000
    }
}

namespace bridaLia.Operation
{
    public interface IToolbarProvider
    {
        System.Windows.FrameworkElement Toolbar { get; }
    }
}

namespace bridaLia.DataBinding
{
    /// <summary>
    /// The zero member None means an unset readiness, kept apart from the explicit IsNotAvailable.
    /// </summary>
    public enum FeatureDataReadiness
    {
        None = 0,
        IsAvailable = 1,
        IsNotAvailable = 2,
        All = None
    }

    public enum PrepareModeCategory
    {
        None = 0,
        No,
        Base,
        Advanced,
        // The modes the wizard steps through are the basic ones.
        Workflow = Base
    }

    public enum SearchSourceType
    {
        /// <summary>
        /// The numbers are given explicitly, so reordering the members does not change stored
        /// values.
        /// </summary>
        FilePath = 0,
        CustomField = 1
    }
}

namespace bridaLia.AppLogic
{
    /// <summary>
    /// A delegate to be called up if a command has just been finished.
    /// </summary>
    /// <param name="cmd">The command just finished.</param>
    public delegate void CommandEndedHandler(fmInterfaceBase.Commands.Command cmd);

    public delegate void OpenModelHandler(string file);

    public delegate void OpenObjectHandler(string file, string name);

    public delegate void ShowWindowHandler(bool show);
}

#region ConnectorSetMode for ConnectorCommand

namespace bridaLia.Controls
{
    /// <summary>
    /// This enum defines the different modes of the ConnectorSetControl.
    /// </summary>
    public enum ConnectorSetMode
    {
        None = 0,
        Selection,
        Automatic,
        Manual,
        Traverse,
        Screwchannel
    }
}

#endregion Connector

#region Delegates

namespace bridaLia.Controls
{
    /// <summary>
    /// Delegate type for double clicking on a new project item.
    /// </summary>
    /// <param name="pItem">Project Item with info about the double-clicked item.</param>
    public delegate void NewProjectDoubleClick(object pItem);

    /// <summary>
    /// Delegate type for zoom functions of all project items.
    /// </summary>
    /// <param name="scale">Zoom factor.</param>
    public delegate void ZoomProjectItems(double scale);
}

#endregion Delegates
