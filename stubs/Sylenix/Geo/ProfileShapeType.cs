// Stand-in for the CAM kernel's geometry enums (Sylenix.Geo).
namespace Sylenix.Geo {
    /// <summary>Cross-section shape of a profile (connectors).</summary>
    public enum ProfileShapeType { Circle, Ellipse, Oval, Rectangle }
}
