using bridaLia.Commands;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using Xunit;

namespace Tests {
    public class AppTests {
        [Fact]
        public void CommandLineOverlayIsLowerCased() {
            var options = new dorviTor.CommandLineOptions();
            Assert.True(options.Parse(new[] { "-overlay", "DarkBlue" }));
            Assert.Equal("darkblue", options.Overlay);
            Assert.False(new dorviTor.CommandLineOptions().Parse(new[] { "-nosuch", "x" }));
        }

        [Fact]
        public void CloseAppRaisesEvent() {
            View.Context(new BlankModel());
            int closed = 0;
            CloseApp.CloseAppHandler h = () => closed++;
            CloseApp.CloseAppEvent += h;
            try {
                Assert.True(CommandHandler.GetInstance().CommandExe(new CloseApp()));
            } finally {
                CloseApp.CloseAppEvent -= h;
            }
            Assert.Equal(1, closed);
        }
    }
}
