/*
 * Checks how the environment selection view model follows the shared AppGlobals settings: the
 * machining info mode, and connector highlighting both on a live change and after a rollback.
 * Because the settings are a process-wide singleton, each test writes null back to the keys it
 * set, or rolls its transaction back, so that later tests start from the shipped values.
 */
using bridaLia.Controls;
using Sylenix.Dental;
using Xunit;

namespace Tests {
    public class EnvironmentTests {
        [Fact]
        public void MachiningInfoModeChoosesSelect() {
            AppGlobals settings = AppGlobals.Instance();
            try {
                // Without the key, select machining is on; mode 1 turns it off for a newly created
                // view model.
                Assert.True(new EnvironmentSelectionViewModel(new DomainModel()).UseSelectMachining);
                settings.SetValue("environmentMachiningInfoMode", 1);
                Assert.False(new EnvironmentSelectionViewModel(new DomainModel()).UseSelectMachining);
            } finally {
                settings.SetValue("environmentMachiningInfoMode", null);
            }
        }
    
        [Fact]
        public void ConnectorHighlightingFollowsSettingChange() {
            AppGlobals settings = AppGlobals.Instance();
            var vm = new EnvironmentSelectionViewModel(new DomainModel());
            // Loading happens before the change so that the view model can follow it live;
            // OnUnloaded in finally pairs with it.
            vm.OnLoaded();
            try {
                Assert.True(vm.IsConnectorHighlightingShown);
                settings.SetValue("useSetConnectorHighlighting", false);
                Assert.False(vm.IsConnectorHighlightingShown);
            } finally {
                vm.OnUnloaded();
                settings.SetValue("useSetConnectorHighlighting", null);
            }
        }

        [Fact]
        public void CancelledSettingsRestoreConnectorHighlighting() {
            AppGlobals settings = AppGlobals.Instance();
            var vm = new EnvironmentSelectionViewModel(new DomainModel());
            vm.OnLoaded();
            try {
                // The change shows inside the transaction at once, and the rollback has to bring
                // the old value back into the view model as well.
                settings.StartTransaction();
                settings.SetValue("useSetConnectorHighlighting", false);
                Assert.False(vm.IsConnectorHighlightingShown);
                settings.RollbackTransaction();
                Assert.True(vm.IsConnectorHighlightingShown);
            } finally {
                vm.OnUnloaded();
            }
        }
    }
}
