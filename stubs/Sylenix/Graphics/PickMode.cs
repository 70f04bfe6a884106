// Stand-in for the CAM kernel's pick flags (Sylenix.Graphics): values passed to Scene.PickSelect.
namespace Sylenix.Graphics {
    [System.Flags]
    public enum PickMode : uint { PM_OBJECT = 0, PM_SURFACE = 1, PM_SUBOBJECT = 2, PM_PICKPRECISE = 0x100 }

    /// <summary>Pick mode constants.</summary>
    public static class PickModes {
        public const uint pickAll = 0;
    }

    /// <summary>Axis a rotation is locked to.</summary>
    public enum ERotAxis { NONE, X, Y, Z }
}
