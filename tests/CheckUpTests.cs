/*
 * Checks check-up messages: how they are grouped (by part or by severity) and the command that
 * selects a message's part.
 */
using bridaLia.DataBinding;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using Xunit;

namespace Tests {
    public class CheckUpTests {
        [Fact]
        public void PartMessageSelectsItsPart() {
            var model = new BlankModel();
            NestedPart a = model.AddPart(new Part("a.stl"));
            NestedPart b = model.AddPart(new Part("b.stl"));
            // The selection starts on b, so ending on a shows that the command really changed it.
            CommandContext cc = View.Context(model, b);
            var msg = new MessageItemGroupedByParts(MessageSeverity.Warning, "Undercuts found", "a", System.Drawing.Color.Orange, null, cc, a);
            Assert.True(msg.ShowSelectPart);
            Assert.Equal("a", msg.MessageGroup);
            msg.SelectPartCommand.Execute(null);
            // The selection is replaced, holding a alone rather than a and b.
            Assert.Equal(new object[] { a }, cc.Selection.GetObjects());
        }

        [Fact]
        public void MessagesGroupBySeverity() {
            Assert.Equal("Error", new MessageItemGrouped(MessageSeverity.Error, "x", "a", System.Drawing.Color.Red, null).MessageGroup);
            // A severity outside the enum (99) gives an empty group name rather than an error.
            Assert.Equal(string.Empty, new MessageItemGrouped((MessageSeverity)99, "x", "a", System.Drawing.Color.Red, null).MessageGroup);
            // Without a part, the message offers neither the select button nor a command.
            var noPart = new MessageItemGroupedByParts(MessageSeverity.Error, "x", "a", System.Drawing.Color.Red, null);
            Assert.False(noPart.ShowSelectPart);
            Assert.Null(noPart.SelectPartCommand);
        }
    }
}
