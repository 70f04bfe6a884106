using bridaLia.Commands;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using Xunit;

namespace Tests {
    public class PartTests {
        [Fact]
        public void ChangePartLockTogglesSelectedParts() {
            var model = new BlankModel();
            NestedPart a = model.AddPart(new Part("a.stl"));
            NestedPart b = model.AddPart(new Part("b.stl"));
            CommandContext cc = View.Context(model, a, b);
            Assert.True(CommandHandler.GetInstance().CommandExe(new ChangePartLock()));
            Assert.True(a.GetUserLocked() && b.GetUserLocked());
            Assert.Equal("SetPartUnlock_32", ChangePartLock.GetIconName(cc));
            CommandHandler.GetInstance().CommandExe(new ChangePartLock());
            Assert.False(a.GetUserLocked() || b.GetUserLocked());
            Assert.Equal("SetPartLock_32", ChangePartLock.GetIconName(cc));
        }

        [Fact]
        public void LockLabelFollowsPartState() {
            var model = new BlankModel();
            NestedPart np = model.AddPart(new Part("a.stl"));
            CommandContext cc = View.Context(model);
            Assert.Equal("SetPartLock", LockObject.GetIconName(cc, np));
            np.SetUserLocked(true);
            Assert.Equal("SetPartUnlock", LockObject.GetIconName(cc, np));
            Assert.Equal("Remove part lock", LockObject.GetLabel(cc, np).GetString());
        }

        [Fact]
        public void LockRefusedForSystemLockedDeletedOrOtherObject() {
            var model = new BlankModel();
            NestedPart np = model.AddPart(new Part("a.stl"));
            CommandContext cc = View.Context(model);
            Assert.False(LockObject.CanBeExecuted(null, np));
            Assert.False(LockObject.CanBeExecuted(cc, "a part"));
            np.SetSystemLocked(true);
            Assert.False(LockObject.CanBeExecuted(cc, np));
            NestedPart deleted = model.AddPart(new Part("b.stl"));
            model.DeleteNestedPart(deleted);
            Assert.False(LockObject.CanBeExecuted(cc, deleted));
        }

        [Fact]
        public void PartNameNeedsExactlyOneFreePart() {
            var model = new BlankModel();
            NestedPart a = model.AddPart(new Part("a.stl"));
            NestedPart b = model.AddPart(new Part("b.stl"));
            Assert.True(SetPartName.CanBeExecuted(View.Context(model, a)));
            Assert.False(SetPartName.CanBeExecuted(View.Context(model, a, b)));
            a.SetUserLocked(true);
            Assert.False(SetPartName.CanBeExecuted(View.Context(model, a)));
        }

        [Fact]
        public void DeleteNeedsEditableObject() {
            var model = new BlankModel();
            NestedPart a = model.AddPart(new Part("a.stl"));
            CommandContext cc = View.Context(model, a);
            Assert.True(DeleteObject.CanBeExecuted(cc, a));
            Assert.False(DeleteObject.CanBeExecuted(cc, "a"));
            Assert.False(DeleteObject.CanBeExecuted(cc));
            a.SetUserLocked(true);
            Assert.False(DeleteObject.CanBeExecuted(cc, a));
        }
    }
}
