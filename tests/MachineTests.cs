/*
 * Checks that machine snapshots are written as machInfo_*.xml files only when they differ from the
 * last one, and that a finished calculation's info file reaches the machine of its machine tool.
 * Snapshot builds the compared input and Logs counts the files. Both tests use the shared
 * VirtualAPI and AppGlobals singletons and undo their changes to temp folders, settings and the
 * synchronization context in finally blocks.
 */
using System;
using System.IO;
using System.Threading;
using bridaLia.DataBinding;
using bridaLia.Machine;
using fmCalculationInfo;
using Sylenix.Dental;
using Xunit;

namespace Tests {
    public class MachineTests {
        /// <summary>
        /// Builds a separate one-machine API (machine M5 with tool T1) whose only varying value is
        /// the remaining time, so two calls with the same TimeSpan give equal state.
        /// </summary>
        static VirtualAPI Snapshot(TimeSpan remain) {
            var api = new VirtualAPI { APIVersion = "1.0" };
            var machine = new bridaLia.Machine.Machine { Name = "M5", TimeRemain = remain };
            machine.ToolCollection.Add(new bridaLia.Machine.Tool("T1", 0, 100, 10));
            api.MachineCollection.Add(machine);
            return api;
        }

        /// <summary>
        /// Returns 0 while the folder doesn't exist, so the count can be asked before anything was
        /// logged.
        /// </summary>
        static int Logs(string dir) => Directory.Exists(dir) ? Directory.GetFiles(dir, "machInfo_*.xml").Length : 0;

        [Fact]
        public void MachineStateIsLoggedOnlyWhenChanged() {
            string dir = Path.Combine(Path.GetTempPath(), "tests_machine_log");
            try {
                // Clears the singleton's state so a snapshot left by another test can't make the
                // first one here count as unchanged.
                VirtualAPI.Instance.Reset();
                VirtualAPI.Instance.CheckLogging(dir, Snapshot(TimeSpan.FromMinutes(5)));
                Assert.Equal(1, Logs(dir));
                // The first snapshot is logged but not yet taken into the instance's collection;
                // the second, equal one is logged again and taken in.
                Assert.Empty(VirtualAPI.Instance.MachineCollection);

                System.Threading.Thread.Sleep(5);
                VirtualAPI.Instance.CheckLogging(dir, Snapshot(TimeSpan.FromMinutes(5)));
                Assert.Equal(2, Logs(dir));
                Assert.Single(VirtualAPI.Instance.MachineCollection);

                // This snapshot now equals the adopted state, so no file is added; the change from
                // 5 to 4 minutes then gives the third file.
                VirtualAPI.Instance.CheckLogging(dir, Snapshot(TimeSpan.FromMinutes(5)));
                Assert.Equal(2, Logs(dir));
                System.Threading.Thread.Sleep(5);
                VirtualAPI.Instance.CheckLogging(dir, Snapshot(TimeSpan.FromMinutes(4)));
                Assert.Equal(3, Logs(dir));
            } finally {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        /// <summary>A calculation's info file goes to the machine of its machine tool, as Machine Connect
        /// hands it over once the setup is confirmed (the WPF-free part of that hand-over).</summary>
        [Fact]
        public void CalculationIsSentToItsMachine() {
            string root = Path.Combine(Path.GetTempPath(), "tests_machine_calc");
            AppGlobals settings = AppGlobals.Instance();
            SynchronizationContext context = SynchronizationContext.Current;
            try {
                settings.SetValue("calculationpath", root);
                SynchronizationContext.SetSynchronizationContext(null);   // the calculation runs at once
                View.UseCatalog();
                Machinetool tool = MachinetoolSet.GetMachinetools()[0];
                var model = new BlankModel();
                model.SetMachinetool(tool);
                model.SetBlank(new Blank(new BlankType { Name = "Zr" }));
                NestedPart part = model.AddPart(new Part("a.stl"));
                var calculator = new ModelCalculator(model, null, null, null);
                calculator.StartCalculations(new[] { part });
                Assert.Equal(calculator.CalculationPath, Path.GetDirectoryName(part.ToolPathFolder));

                CalculationInstance calc = CalculationReader.ReadCalculationFromDateDirectory(calculator.CalculationPath, true);
                var machine = new MachineToolCalcInfo(calc.Machinetool, tool, MachineConnectManager.GetAPIFromMachineName(calc.Machinetool.Name));
                // StartProcess is expected to have finished on return, with the info file as
                // current job and the machine state Ready.
                machine.MachineConnect.StartProcess(calc.InfoFilePath);
                Assert.True(machine.MachineConnect.IsFinished);
                Assert.Equal(calc.InfoFilePath, machine.MachineConnect.MachineProcess.CurrentJob);
                Assert.Equal("Ready", machine.State);
            } finally {
                SynchronizationContext.SetSynchronizationContext(context);
                settings.SetValue("calculationpath", null);
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }
    }
}
