// Stand-in for the CAM kernel's status enums (Sylenix.Dental).
namespace Sylenix.Dental {
    public enum CalculationStatus {
        Choice = 0, Pending = 1, Starting = 2, Running = 3, DENTAL_CALCSTATUS_CALCULATING = 3,
        Suspended = 4, DENTAL_CALCSTATUS_CALCULATING_SUSPENDED = 4, Finished = 5, Ended = 5, Error = 6
    }

    public enum CalculationSuccess {
        NotCalculated = 0, CalculationOK = 1, Success = 1, WithoutError = 1, CalculationOKWithWarnings = 2, SuccessMixed = 3, Error = 4
    }

    /// <summary>How a surface (working surface, user-defined area) is begun; the undercut panel's names for its modes are the same
    /// values: PickUndercut and ByUnderCutInsert (its "select from undercut area") are SelectFromUndercutArea, AutomaticByUnderCuts is AutoFromUndercuts.</summary>
    public enum SurfaceInitMode {
        SpanRoughCurve = 0, AutoGenerateFromPrepLine = 1, UseExistingPrepLine = 2, SelectFromUndercutArea = 3,
        PickUndercut = 3, ByUnderCutInsert = 3, AutoFromUndercuts = 5, AutomaticByUnderCuts = 5
    }

    public enum PartFileStatus { HASNEVERBEENNESTED, NestedInAnyPlate, NestedElsewhere }

    /// <summary>Where parts are nested: in the free space of the blank, at its back or front, or where they are.</summary>
    public enum NestingLocation { PartsInBlank, Front, Back, Enum_RecoverKeepView }

    public enum AxisId { None, X, Y, Z }
}
