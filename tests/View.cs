using System.IO;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Graphics;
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
                "<fixturetype id='any' name='Any'/></catalog>");
            AppGlobals.Instance().SetValue("catalogpath", dir);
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
