// Stand-in for the CAM kernel's plain scene graphics object (Sylenix.Graphics): something drawn in a scene that is no domain object.
namespace Sylenix.Graphics {
    /// <summary>A graphics object shown in a scene (helper lines, markers).</summary>
    public class Drawable {
    }
}
