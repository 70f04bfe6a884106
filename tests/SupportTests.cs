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
            ((SceneController)cc.Controller).Click(middle.X, middle.Y);
            handler.EndAllCommands();
            PartTag tag = Assert.Single(np.GetPartTags());
            object picked = cc.Scene.PickSelect(middle.X, middle.Y, 0);
            Assert.Same(tag, picked);
            Assert.Equal("tagpart", new PartTagSelectionViewModel(model, new List<object> { picked }).TextContent);

            cc.Selection.Clear();
            cc.Selection.Add(tag);
            Assert.True(handler.CommandExe(new MoveTag()));
            ((SceneController)cc.Controller).Drag(middle.X, middle.Y, middle.X + 40, middle.Y);
            handler.EndAllCommands();
            Assert.True(tag.Position.X > 6 && System.Math.Abs(tag.Position.Y - 5) < 1e-6);
        }

        /// <summary>Text typed in the tag panel goes to the selected tags whose part may be changed, not to a locked part's tag.</summary>
        [Fact]
        public void TagTextGoesOnlyToTagsThatMayChange() {
            View.UseCatalog();
            var model = new BlankModel();
            NestedPart free = model.AddPart(new Part("a.stl"));
            NestedPart locked = model.AddPart(new Part("b.stl"));
            PartTag freeTag = free.AddPartTag(new PartTag(free, new Point3d(0, 0, 0), new Vector3d(0, 0, 1)) { Text = "a" });
            PartTag lockedTag = locked.AddPartTag(new PartTag(locked, new Point3d(0, 0, 0), new Vector3d(0, 0, 1)) { Text = "b" });
            locked.SetUserLocked(true);
            new PartTagSelectionViewModel(model, new List<object> { freeTag, lockedTag }).TextContent = "X";
            Assert.Equal(new[] { "X", "b" }, new[] { freeTag.Text, lockedTag.Text });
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
            ((SceneController)cc.Controller).Click(middle.X, middle.Y);
            handler.EndAllCommands();
            Assert.Equal(new[] { 1.5, 1.5, 1.5 }, np.GetConnectors().Select(c => c.Diameter));
        }

        /// <summary>The connector panel's traverse mode (ConnectorSetViewModel itself can't load here: its PreviewImage is a WPF
        /// ImageSource): SetTraverse started as the panel starts it, and a click on a part sets a connector of the panel's values
        /// from it towards its neighbour in the blank (20 mm along x).</summary>
        [Fact]
        public void TraverseIsSetTowardsTheNeighbour() {
            CommandContext cc = PartInView(out NestedPart np, out Point3d middle);
            NestedPart neighbour = ((BlankModel)cc.Model).AddPart(new Part(np.Part.ModelPath));
            neighbour.NestedPartToWorldTransformation = Matrix3d.Translation(new Vector3d(20, 0, 0));
            CommandHandler handler = CommandHandler.GetInstance();

            Assert.True(handler.CommandExe(new SetTraverse(false, 0, 0, 1.5, 0, 0, 0, 0) { ForceResetPartSelection = false }));
            ((SceneController)cc.Controller).Click(middle.X, middle.Y);
            handler.EndAllCommands();
            Connector traverse = Assert.Single(np.GetConnectors());
            Assert.Equal(1.5, traverse.Diameter);
            Assert.True(traverse.Direction.X > 0.99);
            Assert.Empty(neighbour.GetConnectors());
        }

        /// <summary>A 10 x 10 x 5 part in a blank, in a view from the top (middle: its centre in the view), no command running.</summary>
        private static CommandContext PartInView(out NestedPart np, out Point3d middle) {
            string file = Path.Combine(Path.GetTempPath(), "tagpart.stl");
            File.WriteAllText(file, "solid t\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 10 0 5\nvertex 0 10 5\nendloop\nendfacet\nendsolid t\n");
            var model = new BlankModel();
            model.SetBlank(new Blank(new BlankType { Name = "Zr" }));
            np = model.AddPart(new Part(file));
            CommandContext cc = View.SceneContext(model);
            ((SceneController)cc.Controller).Scene.Resize(400, 400);
            ((SceneController)cc.Controller).Scene.ZoomAll();
            CommandHandler.GetInstance().EndAllCommands();
            middle = cc.Scene.WorldToWinCoord(new Point3d(5, 5, 2.5));
            return cc;
        }
    }
}
