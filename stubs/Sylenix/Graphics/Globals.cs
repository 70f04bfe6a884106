// Stand-in for the CAM kernel's graphics switches (Sylenix.Graphics, Sylenix.Compute): hold what callers set.
namespace Sylenix.Graphics {
    public static class Globals {
        public static bool OGLShaderEnabled { get; private set; }
        public static void EnableOGLShader(bool enable) { OGLShaderEnabled = enable; }
    }

    /// <summary>Interactive move/rotate handles in the scene.</summary>
    public class MoveRotationControl {
        /// <summary>Which handle operation is under the mouse.</summary>
        public enum HotOperationType { None, Move, Rotate }
    }
}

namespace Sylenix.Compute {
    public static class Globals {
        /// <summary>Compute API chosen by the settings (e.g. 0 CPU, 1 GPU).</summary>
        public static int ApiSelection { get; private set; } = 1;
        public static void ComputeApiSelection(int api) { ApiSelection = api; }
    }
}
