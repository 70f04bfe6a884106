using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using bridaLia.Commands;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using Sylenix.Dental;
using Xunit;

namespace Tests {
    public class PrepareTests {
        [Fact]
        public void PrepareModeNeedsOneFreePart() {
            var model = new BlankModel();
            NestedPart a = model.AddPart(new Part("a.stl"));
            NestedPart b = model.AddPart(new Part("b.stl"));
            Assert.True(dorviTor.Commands.SetPrepareMode.CanBeExecuted(View.Context(model, a)));
            Assert.False(dorviTor.Commands.SetPrepareMode.CanBeExecuted(View.Context(model, a, b)));
            a.SetSystemLocked(true);
            Assert.False(dorviTor.Commands.SetPrepareMode.CanBeExecuted(View.Context(model, a)));
        }

        /// <summary>A prep line is set by clicking around the part and closing on the first point, edited by dragging
        /// its point, and picked in the view by the selection tool, so the modifying tools can run on it.</summary>
        [Fact]
        public void PrepLineSetEditedAndPicked() {
            string stl = Path.Combine(Path.GetTempPath(), "prep.stl");
            File.WriteAllText(stl, "solid p\nvertex 0 -10 0\nvertex 10 -10 0\nvertex 0 0 8\nendsolid p\n");
            var model = new BlankModel();
            NestedPart np = model.AddPart(new Part(stl));
            CommandContext cc = View.SceneContext(model, np);
            var view = (SceneController)cc.Controller;
            CommandHandler handler = CommandHandler.GetInstance();
            handler.EndAllCommands();

            Assert.True(handler.CommandExe(new FindPrepLine_Manual()));
            foreach (int[] p in new[] { new[] { 20, 20 }, new[] { 80, 20 }, new[] { 50, 80 }, new[] { 20, 20 } })
                view.Click(p[0], p[1]);
            PrepLine line = Assert.Single(np.Part.GetPrepLines());
            Assert.Equal(4, line.Curve.Points.Count);
            view.Drag(80, 20, 90, 30);
            Assert.Equal(new[] { 9.0, -3.0, 8.0 }, new[] { line.Curve.Points[1].X, line.Curve.Points[1].Y, line.Curve.Points[1].Z });

            Assert.True(handler.CommandExe(new FindPrepLine_Selection()));
            view.Click(50, 80);
            Assert.Equal(new object[] { line }, cc.Selection.GetObjects());
            Assert.True(PreplineModifyToInner.CanBeExecuted(cc));
            handler.EndAllCommands();
        }

        /// <summary>A prep line tool interrupted by a zoom goes on where it was when the zoom ends (its PreExecute is
        /// not run again in draw mode), so once it ends no handler of it is left in the view.</summary>
        [Fact]
        public void ResumedPrepLineToolLeavesNoHandlers() {
            var model = new BlankModel();
            NestedPart np = model.AddPart(new Part("a.stl"));
            CommandContext cc = View.SceneContext(model, np);
            CommandHandler handler = CommandHandler.GetInstance();
            handler.EndAllCommands();

            Assert.True(handler.CommandExe(new FindPrepLine_Manual()));
            Assert.True(handler.CommandExe(new ZoomWindow()));
            cc.NavigationStack.KeyDown(null, new KeyEventArgs(Keys.Escape, ModifierKeys.None));
            Assert.IsType<FindPrepLine_Manual>(handler.CurrentCommand);
            handler.EndAllCommands();
            Assert.False(cc.NavigationStack.KeyDown(null, new KeyEventArgs(Keys.Escape, ModifierKeys.None)));
        }

        /// <summary>Both programs offer the prepare tools (the undercut checks too); each is a command its toolbar can
        /// create, and the licensed ones (holes, screw channels, implant interfaces) are refused at their check.</summary>
        [Fact]
        public void PrepareToolsAreOfferedAndLicensedOnesRefused() {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "config", "UIComponents")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            Type[] tools = { typeof(FindPrepLine_Automatic), typeof(FindPrepLine_Manual), typeof(FindPrepLine_Surface), typeof(FindPrepLine_Selection),
                typeof(FindPrepLine_InsertDir), typeof(FindPrepLine_InsertDirFree), typeof(PreplineModifyToInner), typeof(EditWorkingSurface),
                typeof(FindHole_CreateScrewChannel), typeof(FindInterfaceGeo_CreatePlane), typeof(FindInterfaceGeo_CreateCorner),
                typeof(CalcUndercutsInsertDirOneSide), typeof(CalcUndercutsInsertDirTwoSide), typeof(CalcUndercutsMillDir) };
            Type[] licensed = { typeof(FindHole), typeof(FindHole_CreateScrewChannel), typeof(FindInterfaceGeo_CreatePlane), typeof(FindInterfaceGeo_CreateCorner) };
            foreach (string product in new[] { "Compact", "Express" }) {
                var ids = XDocument.Load(Path.Combine(dir, "config", "UIComponents", product, "fmUserInterface.xml"))
                    .Descendants("Command").Select(c => (string)c.Attribute("id")).ToList();
                foreach (Type tool in tools)
                    Assert.Contains(tool.Name, ids);
            }
            var model = new BlankModel();
            View.Context(model, model.AddPart(new Part("a.stl")));
            CommandHandler.GetInstance().EndAllCommands();
            foreach (Type tool in licensed)
                Assert.False(CommandHandler.GetInstance().CommandExe((Command)Activator.CreateInstance(tool)), tool.Name);
        }

        /// <summary>A part already in a blank is prepared as the compact program offers it: the part selection toolbar
        /// offers the prepare modes, which can start for the one part selected in the blank; the nested prepare view works
        /// on a copy holding the same part (PrepareNestedSceneView.HandlePartsToPrepareModel), so the prep line set there
        /// is the part's in the blank.</summary>
        [Fact]
        public void PartInABlankIsPrepared() {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "config", "UIComponents")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            XElement partSelection = XDocument.Load(Path.Combine(dir, "config", "UIComponents", "Compact", "fmUserInterface.xml"))
                .Descendants("Toolbar").Single(t => (string)t.Attribute("id") == "PartSelection");
            Assert.Contains(partSelection.Descendants("Command"), c => (string)c.Attribute("id") == nameof(dorviTor.Commands.SetPrepareMode_Prepline));
            string stl = Path.Combine(Path.GetTempPath(), "nested.stl");
            File.WriteAllText(stl, "solid p\nvertex 0 -10 0\nvertex 10 -10 0\nvertex 0 0 8\nendsolid p\n");
            NestedPart inBlank = new BlankModel().AddPart(new Part(stl));
            Assert.True(dorviTor.Commands.SetPrepareMode.CanBeExecuted(View.Context(inBlank.Model, inBlank)));

            var prepareView = new BlankModel(bSceneLight: true);
            CommandContext cc = View.SceneContext(prepareView, prepareView.AddPart(inBlank.Part));
            CommandHandler handler = CommandHandler.GetInstance();
            handler.EndAllCommands();
            Assert.True(handler.CommandExe(new FindPrepLine_Manual()));
            foreach (int[] p in new[] { new[] { 20, 20 }, new[] { 80, 20 }, new[] { 50, 80 }, new[] { 20, 20 } })
                ((SceneController)cc.Controller).Click(p[0], p[1]);
            handler.EndAllCommands();
            Assert.Single(inBlank.Part.GetPrepLines());
        }

        [Fact]
        public void ScrewChannelCategoryChangeRefreshesItsItem() {
            var channel = new ScrewChannel(ScrewChannelType.ScrewChannel, null, null, 1.0);
            var item = new bridaLia.DataBinding.ScrewChannelItem(channel, null, 0);
            string changed = null;
            item.PropertyChanged += (s, e) => changed = e.PropertyName;
            channel.Category = 2;
            Assert.Equal("Category", changed);
        }
    }
}
