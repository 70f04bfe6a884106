using System;
using System.IO;
using bridaLia.Machine;
using Xunit;

namespace Tests {
    public class MachineTests {
        static VirtualAPI Snapshot(TimeSpan remain) {
            var api = new VirtualAPI { APIVersion = "1.0" };
            var machine = new bridaLia.Machine.Machine { Name = "M5", TimeRemain = remain };
            machine.ToolCollection.Add(new Tool("T1", 0, 100, 10));
            api.MachineCollection.Add(machine);
            return api;
        }

        static int Logs(string dir) => Directory.Exists(dir) ? Directory.GetFiles(dir, "machInfo_*.xml").Length : 0;

        [Fact]
        public void MachineStateIsLoggedOnlyWhenChanged() {
            string dir = Path.Combine(Path.GetTempPath(), "tests_machine_log");
            try {
                VirtualAPI.Instance.Reset();
                VirtualAPI.Instance.CheckLogging(dir, Snapshot(TimeSpan.FromMinutes(5)));
                Assert.Equal(1, Logs(dir));
                Assert.Empty(VirtualAPI.Instance.MachineCollection);

                System.Threading.Thread.Sleep(5);
                VirtualAPI.Instance.CheckLogging(dir, Snapshot(TimeSpan.FromMinutes(5)));
                Assert.Equal(2, Logs(dir));
                Assert.Single(VirtualAPI.Instance.MachineCollection);

                VirtualAPI.Instance.CheckLogging(dir, Snapshot(TimeSpan.FromMinutes(5)));
                Assert.Equal(2, Logs(dir));
                System.Threading.Thread.Sleep(5);
                VirtualAPI.Instance.CheckLogging(dir, Snapshot(TimeSpan.FromMinutes(4)));
                Assert.Equal(3, Logs(dir));
            } finally {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
