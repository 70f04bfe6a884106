// Stand-in for the CAM kernel's pick groups (Sylenix.Utils): values passed to Scene.PickSelect.
namespace Sylenix.Utils {
    public enum PickGroup : uint { AllObjects = 0, FreeObjects = 4 }
}
