using fmInterfaceBase.Interaction.Events;

namespace fmInterfaceBase.Interaction.Graphics {
    public delegate void OpenContextMenuHandler(MouseEventArgs e);
    public delegate bool IsContextMenuOpenedHandler();

    /// <summary>A 3D view of a domain model with its selection and controller.</summary>
    public interface IModelView : System.IDisposable {
        Sylenix.Dental.DomainModel Model { get; }
        /// <summary>The model when it is a blank model, else null.</summary>
        Sylenix.Dental.BlankModel BlankModel { get; }
        Sylenix.Dental.ObjectSelection Selection { get; }
        IController Controller { get; }
        bool MouseWheelForwardZoomOut { get; set; }
        /// <summary>The mouse/key binding for panning (a binding object of the UI layer).</summary>
        object PanMouseKeyBinding { get; set; }
        /// <summary>The mouse/key binding for rotating (a binding object of the UI layer).</summary>
        object RotateMouseKeyBinding { get; set; }

        event SceneReadyHandler SceneReady;
        event OpenContextMenuHandler OpenContextMenu;
        event IsContextMenuOpenedHandler IsContextMenuOpened;

        /// <summary>Loads a part file into the model; returns the new part or null.</summary>
        Sylenix.Dental.NestedPart LoadObject(string fileName, string name);
        void OnClosing();
        /// <summary>Window pixel position (x, y) and depth (z) of a world point.</summary>
        Sylenix.Geo.Point3d WorldToWinCoordInView(Sylenix.Geo.Point3d world);
        void SetBackgroundColors(Sylenix.Utils.RgbColor lowerLeft, Sylenix.Utils.RgbColor lowerRight, Sylenix.Utils.RgbColor upperLeft, Sylenix.Utils.RgbColor upperRight);
        void SetBackgroundImageData(bool doSet, double transparency, int placement, int alignment, ref byte[] data, int width, int height);
        void SetHighlightColors(Sylenix.Utils.RgbColor selected, Sylenix.Utils.RgbColor edited);
    }
}
