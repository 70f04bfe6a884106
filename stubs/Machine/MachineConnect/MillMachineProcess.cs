// Stand-in for a milling machine reached through the machine API (Sylenix.Dental): drives no device, keeps state, jobs and magazine plainly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sylenix.Dental {
    /// <summary>Operating state of a milling machine.</summary>
    public enum MachineState {
        Offline,
        Initializing,
        Ready,
        Milling,
        Error
    }

    /// <summary>One machine: its state, the jobs handed to it, its errors and its tool magazine.</summary>
    public class MillMachineProcess {
        // Status word bits as the machine reports them.
        private const int StatusSystemError = 0x40, StatusDataBufferEmpty = 0x80, StatusCommandExecuted = 0x100, StatusJobCanceled = 0x200;
        private bool mJobCanceled;

        public MillMachineProcess(string name) {
            Name = name ?? string.Empty;
        }

        public string Name { get; }
        public string SerialNumber { get; set; } = string.Empty;
        public string FirmwareVersion { get; set; } = string.Empty;
        /// <summary>The machine counts as connected (Ready) once the API hands it out.</summary>
        public MachineState State { get; private set; } = MachineState.Ready;
        /// <summary>The last job file handed over, null when none.</summary>
        public string CurrentJob { get; private set; }
        public List<string> SentJobs { get; } = new List<string>();
        public List<string> Errors { get; } = new List<string>();
        public List<MagazineEntry> Magazine { get; } = new List<MagazineEntry>();
        /// <summary>Minutes each tool has worked and may work before it is replaced, by tool name.</summary>
        public Dictionary<string, uint> ToolWorkTimes { get; } = new Dictionary<string, uint>();
        public Dictionary<string, uint> ToolReplaceTimes { get; } = new Dictionary<string, uint>();

        public string GetSerialNumber() => SerialNumber;
        public string GetFirmwareVer() => FirmwareVersion;
        public MachineState GetMachineState() => State;

        /// <summary>Status bits of the current state.</summary>
        public int GetMachineStatus() => (State == MachineState.Error ? StatusSystemError : 0) | (mJobCanceled ? StatusJobCanceled : 0)
            | (CurrentJob == null ? StatusDataBufferEmpty : StatusCommandExecuted);

        /// <summary>Hands a job file to the machine. With no device behind it, a job is done once handed over.</summary>
        public bool OutputFile(string path) {
            if (State == MachineState.Error || State == MachineState.Offline)
                return false;
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) {
                Errors.Add("Job file not found: " + path);
                State = MachineState.Error;
                return false;
            }
            mJobCanceled = false;
            CurrentJob = path;
            SentJobs.Add(path);
            State = MachineState.Ready;
            return true;
        }

        /// <summary>Drops the current job and clears errors.</summary>
        public void CancelJob() {
            mJobCanceled = CurrentJob != null;
            CurrentJob = null;
            Errors.Clear();
            State = MachineState.Ready;
        }

        /// <summary>Progress of the current job: its name; nothing remains since the stand-in finishes a job when it gets it.</summary>
        public bool GetMillProgress(ref string progress, ref TimeSpan passTime, ref TimeSpan remainTime) {
            if (CurrentJob == null)
                return false;
            progress = Path.GetFileName(CurrentJob);
            passTime = TimeSpan.Zero;
            remainTime = TimeSpan.Zero;
            return true;
        }

        public string GetToolName(int stockIdx) => Magazine.FirstOrDefault(m => m.Position == stockIdx)?.Name ?? string.Empty;
        public uint GetToolWorkTime(string toolName) => toolName != null && ToolWorkTimes.TryGetValue(toolName, out uint t) ? t : 0;
        public uint GetToolReplaceTime(string toolName) => toolName != null && ToolReplaceTimes.TryGetValue(toolName, out uint t) ? t : 0;
        public List<MagazineEntry> GetToolStock() => Magazine.Select(m => new MagazineEntry(m)).ToList();

        /// <summary>Tools that worked longer than their replace time.</summary>
        public List<string> GetToolOverLifeTimes() => Magazine.Select(m => m.Name)
            .Where(n => GetToolReplaceTime(n) > 0 && GetToolWorkTime(n) > GetToolReplaceTime(n)).ToList();

        /// <summary>Tools that used at least 90 % of their replace time but not more.</summary>
        public List<string> GetToolNearLifeTimes() => Magazine.Select(m => m.Name)
            .Where(n => GetToolReplaceTime(n) > 0 && GetToolWorkTime(n) * 10 >= GetToolReplaceTime(n) * 9 && GetToolWorkTime(n) <= GetToolReplaceTime(n)).ToList();

        /// <summary>Opens the machine's named window; the stand-in has only its VPanel.</summary>
        public bool OpenWindow(string windowName) => string.Equals(windowName, "VPanel", StringComparison.OrdinalIgnoreCase) && OpenVPanel();

        /// <summary>Shows the machine's virtual control panel.</summary>
        public bool OpenVPanel() => VPanel.Open(this);
    }
}
