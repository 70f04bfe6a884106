using System.IO;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using fmInterfaceBase.Interaction.Graphics;
using fmInterfaceBase.Interaction.Navigation;
using Sylenix.Dental;
using Sylenix.Geo;
using Sylenix.Utils;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
    /// <summary>A model view without graphics, so commands get a CommandContext on a model.</summary>
    public class View : IModelView {
        /// <summary>The catalog (machines, fixtures) the kernel reads once, on first use; tests that read it
        /// without a context call UseCatalog first.</summary>
        static View() {
            string dir = Path.Combine(Path.GetTempPath(), "tests_catalog");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "catalog.xml"), "<catalog>" +
                "<machinetool name='M5'/><machinetool name='K5'/>" +
                "<fixturetype id='disc' name='Disc' machinetools='M5;K5'/>" +
                "<fixturetype id='block' name='Block' machinetools='K5'/>" +
                "<fixturetype id='any' name='Any'/><millstrategy name='Standard'><job name='Roughing'/></millstrategy></catalog>");
            AppGlobals.Instance().SetValue("configdbpath", dir);
            FixtureTypeSet.GetAll();   // the kernel reads and keeps the catalog now
            Directory.Delete(dir, true);
        }

        public static void UseCatalog() { }

        public View(DomainModel model) { Model = model; }
        public DomainModel Model { get; }
        public BlankModel BlankModel => Model as BlankModel;
        public ObjectSelection Selection { get; } = new ObjectSelection();
        /// <summary>None, unless a test gives one (commands that pick and drag need a scene).</summary>
        public IController Controller { get; set; }
        public bool MouseWheelForwardZoomOut { get; set; }
        public object PanMouseKeyBinding { get; set; }
        public object RotateMouseKeyBinding { get; set; }
        public event SceneReadyHandler SceneReady { add { } remove { } }
        public event OpenContextMenuHandler OpenContextMenu { add { } remove { } }
        public event IsContextMenuOpenedHandler IsContextMenuOpened { add { } remove { } }
        public NestedPart LoadObject(string fileName, string name) => null;
        public void OnClosing() { }
        public Point3d WorldToWinCoordInView(Point3d world) => world;
        public void SetBackgroundColors(RgbColor a, RgbColor b, RgbColor c, RgbColor d) { }
        public void SetBackgroundImageData(bool doSet, double t, int p, int a, ref byte[] data, int w, int h) { }
        public void SetHighlightColors(RgbColor s, RgbColor e) { }
        public void Dispose() { }

        /// <summary>A context on the model with a scene (see SceneController), the objects selected, made the active one.</summary>
        public static CommandContext SceneContext(DomainModel model, params object[] selected) {
            CommandContext cc = Context(model, selected);
            ((View)cc.ModelView).Controller = new SceneController(model, cc.Selection);
            return cc;
        }

        /// <summary>A context on the model with the objects selected, made the active one.</summary>
        public static CommandContext Context(DomainModel model, params object[] selected) {
            var view = new View(model);
            foreach (object o in selected) view.Selection.Add(o);
            var cc = new CommandContext(view);
            fmInterfaceBase.Globals.CommandContextProvider = () => cc;
            return cc;
        }
    }
}

namespace Tests {
    /// <summary>A controller without a window: the scene (looking down, 0.1 mm per pixel from the origin, y down)
    /// and the input stack, so a test clicks and drags in a view as the user does.</summary>
    public class SceneController : IController {
        public SceneController(DomainModel model, ObjectSelection selection) { Scene = new ModelScene3d(model, selection); }
        public ModelScene3d Scene { get; }
        public NavigationStack NavigationStack { get; } = new NavigationStack();
        public INavigationBinding NavigationBinding => null;
        public ITooltipHandler TooltipHandler => null;
        public double ControlWidth => 0;
        public double ControlHeight => 0;
        public IFrameBuffer FrameBuffer => null;
        public event SceneReadyHandler SceneReady { add { } remove { } }
        public event SceneDrawHandler SceneDraw { add { } remove { } }
        public event ObjectSelectedHandler ObjectSelected { add { } remove { } }
        public event DropFileObjectHandler DropFileObject { add { } remove { } }
        public event DropFileProjectHandler DropFileProject { add { } remove { } }
        public IFrameBuffer CreateFrameBuffer(Size size) => null;
        public void ResizeOffscreen(Size size) { }
        public void Resized(Size size) { }
        public void SceneInvalid() { }
        public void SelectObject(object obj) { }
        public void SelectObjects(System.Collections.IEnumerable objects) { }
        public void SetCursor(Cursors cursor) { }
        public void MouseMoveInfo(object sender, MouseEventArgs e) { }
        public void MouseDown(object sender, MouseButtonEventArgs e) { }
        public void MouseUp(object sender, MouseButtonEventArgs e) { }
        public void MouseDblClick(object sender, MouseButtonEventArgs e) { }
        public void KeyDown(object sender, KeyEventArgs e) { }
        public void KeyUp(object sender, KeyEventArgs e) { }

        /// <summary>Presses the left button at one pixel, moves (held) to another and releases it there.</summary>
        public void Drag(double x0, double y0, double x1, double y1) {
            var down = MouseButtonStates.Pressed;
            NavigationStack.MouseDown(this, new MouseButtonEventArgs(new Point(x0, y0), down, 0, 0, MouseButtons.Left, 1));
            NavigationStack.MouseMove(this, new MouseEventArgs(new Point(x1, y1), down, 0, 0));
            NavigationStack.MouseUp(this, new MouseButtonEventArgs(new Point(x1, y1), 0, 0, 0, MouseButtons.Left, 1));
        }

        public void Click(double x, double y) { Drag(x, y, x, y); }
    }
}
