using bridaLia.Controls;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using Xunit;

namespace Tests {
    public class SupportTests {
        [Fact]
        public void SinterFrameFollowsPanelValues() {
            var model = new BlankModel();
            model.SetBlank(new Blank(new BlankType { Name = "Zr" }));
            model.AddPart(new Part("a.stl"));
            View.Context(model);
            AppGlobals settings = AppGlobals.Instance();
            settings.SetValue("sinterFrameWallThickness", 0.8);
            settings.SetValue("sinterFrameBaseHeight", 1.5);
            settings.SetValue("sinterFrameExtendedWidth", 2.0);
            CommandHandler.GetInstance().EndAllCommands();

            var vm = new SinterframeViewModel();
            vm.OnLoaded();
            Assert.Equal(0.8, model.SinterFrame.WallThickness);
            Assert.Equal(1.5, model.SinterFrame.BaseHeight);
            vm.WallThickness = 1.2;
            Assert.Equal(1.2, model.SinterFrame.WallThickness);
            vm.OnClosing();
            Assert.Null(CommandHandler.GetInstance().CurrentCommand);
            Assert.Equal(1.2, (double)settings.GetValue("sinterFrameWallThickness"));
        }
    }
}
