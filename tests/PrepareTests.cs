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
