// Stand-in for the milling machine API (Sylenix.Dental): hands out machines by name and forwards queries and jobs to them.
using System;
using System.Collections.Generic;

namespace Sylenix.Dental {
    /// <summary>The API of one machine tool type; machines are reached by their names.</summary>
    public class MillMachineAPI {
        private readonly Dictionary<string, MillMachineProcess> mMachines = new Dictionary<string, MillMachineProcess>(StringComparer.OrdinalIgnoreCase);

        public MillMachineAPI(string machineToolName) {
            MachineToolName = machineToolName;
        }

        public string MachineToolName { get; }
        public string APIVersion => typeof(MillMachineAPI).Assembly.GetName().Version.ToString();

        /// <summary>The machine of this name, created (and so connected) on first use.</summary>
        public MillMachineProcess GetProcess(string machineName) {
            machineName = machineName ?? string.Empty;
            if (!mMachines.TryGetValue(machineName, out MillMachineProcess process))
                mMachines[machineName] = process = new MillMachineProcess(machineName);
            return process;
        }

        public string GetFirmwareVer(string machineName) => GetProcess(machineName).GetFirmwareVer();
        public string GetSerialNumber(string machineName) => GetProcess(machineName).GetSerialNumber();
        public string GetToolName(string machineName, int stockIdx) => GetProcess(machineName).GetToolName(stockIdx);
        public ulong GetToolWorkTime(string machineName, string toolName) => GetProcess(machineName).GetToolWorkTime(toolName);
        public ulong GetToolReplaceTime(string machineName, string toolName) => GetProcess(machineName).GetToolReplaceTime(toolName);
        public bool OutputFile(string machineName, string path) => GetProcess(machineName).OutputFile(path);

        public bool GetMillProgress(string machineName, out string jobItem, out TimeSpan passTime, out TimeSpan remainTime) {
            jobItem = string.Empty;
            passTime = remainTime = TimeSpan.Zero;
            return GetProcess(machineName).GetMillProgress(ref jobItem, ref passTime, ref remainTime);
        }
    }

    /// <summary>Keeps one API per machine tool.</summary>
    public static class MachineConnectManager {
        private static readonly Dictionary<string, MillMachineAPI> sAPIs = new Dictionary<string, MillMachineAPI>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The API for the machine tool; null without a machine tool name.</summary>
        public static MillMachineAPI GetAPIFromMachineName(string machineToolName) {
            if (string.IsNullOrEmpty(machineToolName))
                return null;
            lock (sAPIs) {
                if (!sAPIs.TryGetValue(machineToolName, out MillMachineAPI api))
                    sAPIs[machineToolName] = api = new MillMachineAPI(machineToolName);
                return api;
            }
        }
    }
}
