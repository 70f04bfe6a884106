using System.Collections.Generic;
using System.IO;
using System.Linq;
using bridaLia.Controls;
using fmHyperDent.Commands;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using fmInterfaceBase.Interaction.Graphics;
using fmInterfaceBase.Interaction.Navigation;
using Sylenix.Dental;
using Sylenix.Geo;
using Xunit;

namespace Tests {
    public class SupportTests {
        /// <summary>A tag set with the tag panel's SetTag on a part (10 x 10 x 5, seen from the top) is picked before the part
        /// under it, shown by the tag selection panel and dragged by its MoveTag.</summary>
        [Fact]
        public void TagIsSetPickedShownAndMoved() {
            CommandContext cc = PartInView(out NestedPart np, out Point3d middle);
            BlankModel model = (BlankModel)cc.Model;
            CommandHandler handler = CommandHandler.GetInstance();

            Assert.True(handler.CommandExe(new SetTag()));
            Drag(cc, middle, 0);
            handler.EndAllCommands();
            PartTag tag = Assert.Single(np.GetPartTags());
            object picked = cc.Scene.PickSelect(middle.X, middle.Y, 0);
            Assert.Same(tag, picked);
            Assert.Equal("tagpart", new PartTagSelectionViewModel(model, new List<object> { picked }).TextContent);

            cc.Selection.Clear();
            cc.Selection.Add(tag);
            Assert.True(handler.CommandExe(new MoveTag()));
            Drag(cc, middle, 40);
            handler.EndAllCommands();
            Assert.True(tag.Position.X > 6 && System.Math.Abs(tag.Position.Y - 5) < 1e-6);
        }

        /// <summary>The connector panel's automatic mode: SuggestConnectors runs, takes the values the panel gives it meanwhile,
        /// and a click on a part then replaces the part's connectors with GroupSize ones of those values.</summary>
        [Fact]
        public void SuggestedConnectorsTakeTheValuesGivenWhileRunning() {
            CommandContext cc = PartInView(out NestedPart np, out Point3d middle);
            np.AddConnector(new Connector(np, new Point3d(0, 0, 2.5), new Vector3d(-1, 0, 0)) { Diameter = 1 });
            CommandHandler handler = CommandHandler.GetInstance();

            var suggest = new SuggestConnectors(false, new SuggestConnectorsParams(), null) { ForceResetPartSelection = false };
            Assert.True(handler.CommandExe(suggest));
            Assert.Same(suggest, handler.CurrentCommand);
            suggest.Diameter = 1.5;
            suggest.GroupSize = 3;
            Assert.Equal(1, Assert.Single(np.GetConnectors()).Diameter);
            Drag(cc, middle, 0);
            handler.EndAllCommands();
            Assert.Equal(new[] { 1.5, 1.5, 1.5 }, np.GetConnectors().Select(c => c.Diameter));
        }

        /// <summary>A 10 x 10 x 5 part in a blank, in a view from the top (middle: its centre in the view), no command running.</summary>
        private static CommandContext PartInView(out NestedPart np, out Point3d middle) {
            string file = Path.Combine(Path.GetTempPath(), "tagpart.stl");
            File.WriteAllText(file, "solid t\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 10 0 5\nvertex 0 10 5\nendloop\nendfacet\nendsolid t\n");
            var model = new BlankModel();
            model.SetBlank(new Blank(new BlankType { Name = "Zr" }));
            np = model.AddPart(new Part(file));
            var view = new View(model);
            view.Controller = new SceneController(model, view.Selection);
            var cc = new CommandContext(view);
            fmInterfaceBase.Globals.CommandContextProvider = () => cc;
            CommandHandler.GetInstance().EndAllCommands();
            middle = cc.Scene.WorldToWinCoord(new Point3d(5, 5, 2.5));
            return cc;
        }

        /// <summary>Presses the left button at p, moves it dx pixels to the right and releases it.</summary>
        private static void Drag(CommandContext cc, Point3d p, double dx) {
            var to = new Point(p.X + dx, p.Y);
            cc.NavigationStack.MouseDown(null, new MouseButtonEventArgs(new Point(p.X, p.Y), MouseButtonStates.Pressed, MouseButtonStates.Released, MouseButtonStates.Released, MouseButtons.Left, 1));
            cc.NavigationStack.MouseMove(null, new MouseEventArgs(to, MouseButtonStates.Pressed, MouseButtonStates.Released, MouseButtonStates.Released));
            cc.NavigationStack.MouseUp(null, new MouseButtonEventArgs(to, MouseButtonStates.Released, MouseButtonStates.Released, MouseButtonStates.Released, MouseButtons.Left, 1));
        }

        /// <summary>A controller without a window: the model's scene in a 400 x 400 view zoomed to it, and the input handler stack.</summary>
        private class SceneController : IController {
            public SceneController(DomainModel model, ObjectSelection selection) {
                Scene = new ModelScene3d(model, selection);
                Scene.Resize(400, 400);
                Scene.ZoomAll();
            }

            public ModelScene3d Scene { get; }
            public NavigationStack NavigationStack { get; } = new NavigationStack();
            public INavigationBinding NavigationBinding => null;
            public ITooltipHandler TooltipHandler => null;
            public double ControlWidth => 400;
            public double ControlHeight => 400;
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
        }
    }
}
