using System.Collections.Generic;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using fmInterfaceBase.Interaction.Navigation;

namespace fmInterfaceBase.Interaction.Graphics {
    public delegate void SceneReadyHandler();
    public delegate void SceneDrawHandler(IController sender, bool smoothViewActive);
    public delegate void ObjectSelectedHandler(object sender, List<object> selectedObjects);
    public delegate bool DropFileObjectHandler(object sender, List<string> files);
    public delegate bool DropFileProjectHandler(object sender, List<string> files, out bool isProjectExtension);

    /// <summary>An offscreen frame buffer of a controller.</summary>
    public interface IFrameBuffer : System.IDisposable {
        bool IsValid();
        int Width();
        int Height();
    }

    /// <summary>Shows tooltips about the objects under the mouse.</summary>
    public interface ITooltipHandler {
        void ReleaseShowInformation();
    }

    /// <summary>
    /// The controller of a model view: owns the scene and the input handler stack, and does the default
    /// handling (pick, select, navigate) of the events that no command takes.
    /// </summary>
    public interface IController {
        Sylenix.Dental.ModelScene3d Scene { get; }
        NavigationStack NavigationStack { get; }
        INavigationBinding NavigationBinding { get; }
        ITooltipHandler TooltipHandler { get; }
        double ControlWidth { get; }
        double ControlHeight { get; }
        IFrameBuffer FrameBuffer { get; }

        event SceneReadyHandler SceneReady;
        event SceneDrawHandler SceneDraw;
        event ObjectSelectedHandler ObjectSelected;
        event DropFileObjectHandler DropFileObject;
        event DropFileProjectHandler DropFileProject;

        IFrameBuffer CreateFrameBuffer(Size size);
        void ResizeOffscreen(Size size);
        void Resized(Size size);
        void SceneInvalid();
        void SelectObject(object obj);
        void SelectObjects(System.Collections.IEnumerable objects);
        void SetCursor(Cursors cursor);

        void MouseMoveInfo(object sender, MouseEventArgs e);
        void MouseDown(object sender, MouseButtonEventArgs e);
        void MouseUp(object sender, MouseButtonEventArgs e);
        void MouseDblClick(object sender, MouseButtonEventArgs e);
        void KeyDown(object sender, KeyEventArgs e);
        void KeyUp(object sender, KeyEventArgs e);
    }
}
