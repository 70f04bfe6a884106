/*
 * Tests what the part commands allow and do: locking with its icons and labels, naming, deleting,
 * and loading parts into blanks. Most build a BlankModel with parts and a CommandContext from
 * View.Context holding the given selection. They then ask a command's static checks or run it
 * through the shared CommandHandler. Loading tests use CompactLoadObjectHandler.
 */
using System.IO;
using System.Runtime.CompilerServices;
using bridaLia.AppLogic;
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
            // Both parts are selected; the command is then run without a context argument and is
            // expected to act on this selection.
            CommandContext cc = View.Context(model, a, b);
            Assert.True(CommandHandler.GetInstance().CommandExe(new ChangePartLock()));
            Assert.True(a.GetUserLocked() && b.GetUserLocked());
            // The icon offers the opposite action: once the parts are locked it shows unlock, and
            // running the command again unlocks both and turns it back.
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
            // Unlike ChangePartLock's icons these names carry no _32 suffix; the label is likewise
            // asked for the current state, here locked.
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
            // Refused without a context, for an object that isn't a part, for a system-locked part
            // and for a part already deleted from its model.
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

        /// <summary>
        /// CallerFilePath is filled in at compile time with this source file's path, so the sample
        /// parts are found in the Parts folder beside it.
        /// </summary>
        private static string PartFile(string ext, [CallerFilePath] string source = "") =>
            Path.Combine(Path.GetDirectoryName(source), "Parts", "tetra." + ext);

        [Fact]
        public void PartsOfEachFormatLandInTheBlankOfTheirSlot() {
            var model = new DomainModel();
            model.SetFixture(new Fixture(new FixtureType { ID = "two", NrOfSlots = 2 }));
            var handler = new CompactLoadObjectHandler();
            // Slot 1 of the two-slot fixture exists but has no blank, so nothing can be loaded
            // into it until CreateBlankAt gives it one.
            BlankModel slot = model.GetBlankmodelAt(1);
            Assert.Equal(1, slot.FixtureSlotIdx);
            Assert.False(handler.CanLoadIntoExistingBlank(slot));
            slot = model.CreateBlankAt(1, new BlankType { Name = "Zr", Geom = new BlankGeometry() });
            Assert.True(handler.CanLoadIntoExistingBlank(slot));
            foreach (string ext in new[] { "stl", "ply", "obj", "off" })
                Assert.Equal(2, slot.AddPart(new Part(PartFile(ext))).RequiredHeight, 6);
            // The model CreateBlankAt returned stays the one in slot 1, the domain model counts
            // all four parts, and slot 0 still has no blank.
            Assert.Same(slot, model.GetBlankmodelAt(1));
            Assert.Equal(4, model.GetParts().Length);
            Assert.Null(model.GetBlankmodelAt(0).GetBlank());
        }

        [Fact]
        public void SingleElementBlankTakesOnePart() {
            var handler = new CompactLoadObjectHandler();
            var model = new BlankModel();
            model.SetBlank(new Blank(new BlankType { Name = "Single", Geom = new BlankGeometry { IsSingleElementBlank = true } }));
            Assert.True(handler.CanLoadIntoExistingBlank(model));
            model.AddPart(new Part("a.stl"));
            Assert.False(handler.CanLoadIntoExistingBlank(model));
        }

        [Fact]
        public void PartLimitCountsTheBlanksUncalculatedParts() {
            AppGlobals settings = AppGlobals.Instance();
            settings.SetValue("limitUncalculatedParts", true);
            settings.SetValue("limitUncalculatedPartsCount", 3);
            try {
                var handler = new CompactLoadObjectHandler();
                var model = new BlankModel();
                model.AddPart(new Part("a.stl"));
                // Only parts without tool paths count: with the limit at 3, a is counted and b
                // isn't, so 1 part is uncalculated.
                model.AddPart(new Part("b.stl")).SetToolPathsExist(true);
                // Asking for 4 exceeds the limit by itself; asking for 3 would make 1 + 3 = 4,
                // leaving room for only 2; asking for 2 reaches exactly 3 and is allowed.
                Assert.False(handler.CanLoad_CheckForPartCountLimit(model, 4, out string message));
                Assert.Equal("Only 3 part(s) can be loaded at the same time due to limitation.", message);
                Assert.False(handler.CanLoad_CheckForPartCountLimit(model, 3, out message));
                Assert.Equal("Only 2 additional part(s) can be loaded due to limitation.", message);
                Assert.True(handler.CanLoad_CheckForPartCountLimit(model, 2, out message));
                model.AddPart(new Part("c.stl"));
                model.AddPart(new Part("d.stl"));
                // c and d raise the uncalculated count to 3, so even one more part is refused.
                Assert.False(handler.CanLoad_CheckForPartCountLimit(model, 1, out message));
                Assert.StartsWith("Part limit of 3", message);
            } finally {
                settings.SetValue("limitUncalculatedParts", false);
            }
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
