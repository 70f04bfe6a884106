using bridaLia.Controls;
using Sylenix.Dental;
using Xunit;

namespace Tests {
    public class EnvironmentTests {
        [Fact]
        public void MachiningInfoModeChoosesSelect() {
            AppGlobals settings = AppGlobals.Instance();
            try {
                Assert.True(new EnvironmentSelectionViewModel(new DomainModel()).UseSelectMachining);
                settings.SetValue("environmentMachiningInfoMode", 1);
                Assert.False(new EnvironmentSelectionViewModel(new DomainModel()).UseSelectMachining);
            } finally {
                settings.SetValue("environmentMachiningInfoMode", null);
            }
        }
    }
}
