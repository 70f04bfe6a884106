// Stand-in for the machine connection process (Sylenix.Dental): sends a calculation's job to a machine and reports status and progress.
using System;
using System.Collections.Generic;
using System.IO;

namespace Sylenix.Dental {
    /// <summary>Connects one machine with the calculation: StartProcess sends the job; status and progress come as events.</summary>
    public class MillMachineConnect : IDisposable {
        public delegate void MachineDataChangedHandler(object sender);
        public delegate void MachineStatusChangedHandler(object sender, MachineConnect status);
        public delegate void MachineProgressChangedHandler(object sender, string message, string jobName, int partIdx, TimeSpan timePassed, TimeSpan timeRemain, uint percentCompleted);
        public event MachineDataChangedHandler MachineDataChanged;
        public event MachineStatusChangedHandler MachineStatusChanged;
        public event MachineProgressChangedHandler MachineProgressChanged;

        private readonly MillMachineAPI mAPI;
        private bool mCalcRunning;
        private DateTime mStart;
        private DateTime? mEnd;

        public MillMachineConnect(MillMachineAPI api, string machineName) {
            mAPI = api;
            MachineName = machineName ?? string.Empty;
            MachineProcess = api?.GetProcess(MachineName);
        }

        public string MachineName { get; }
        public string APIVersion => mAPI?.APIVersion ?? string.Empty;
        public MillMachineProcess MachineProcess { get; private set; }
        public bool ProcessStarted { get; private set; }
        public bool IsRunning { get; private set; }
        public bool IsFinished { get; private set; }
        public bool IsOnMachine { get; set; }
        /// <summary>True while the process runs and the machine is in error.</summary>
        public bool WaitForErrorSolved => IsRunning && MachineProcess?.State == MachineState.Error;
        public TimeSpan TimePassed => ProcessStarted || mEnd.HasValue ? (mEnd ?? DateTime.Now) - mStart : TimeSpan.Zero;
        public TimeSpan TimeRemain => TimeSpan.Zero;

        public List<string> MachineErrorToString() => MachineProcess == null ? new List<string>() : new List<string>(MachineProcess.Errors);

        /// <summary>Starts the process: sends the calculation's info file as job; it ends once the calculation has ended too.</summary>
        public void StartProcess(string infoFilePath) {
            ResetProcess();
            ProcessStarted = IsRunning = true;
            mStart = DateTime.Now;
            Raise(MachineConnect.Started);
            if (Send(infoFilePath) && !mCalcRunning)
                End(MachineConnect.Finished);
        }

        /// <summary>The calculation started (calcEnd false) or ended; a failed calculation cancels a started process.</summary>
        public void CalculationStatusChanged(bool calcEnd, bool success) {
            mCalcRunning = !calcEnd;
            if (!calcEnd || !IsRunning)
                return;
            if (success)
                End(MachineConnect.Finished);
            else
                CancelProcess();
        }

        /// <summary>A new NC status file from the calculation is sent while the process runs.</summary>
        public void NCCalculationStatusChanged(bool finalEvent, string statusFile) {
            if (IsRunning)
                Send(statusFile);
            if (finalEvent)
                mCalcRunning = false;
        }

        public void CancelProcess() {
            if (!ProcessStarted && !IsRunning)
                return;
            MachineProcess?.CancelJob();
            ProcessStarted = false;
            End(MachineConnect.Cancelled);
            MachineDataChanged?.Invoke(this);
        }

        /// <summary>Back to the initial state, ready for the next StartProcess.</summary>
        public void ResetProcess() {
            ProcessStarted = IsRunning = IsFinished = false;
            mEnd = null;
            if (MachineProcess?.State == MachineState.Error)
                MachineProcess.CancelJob();
            Raise(MachineConnect.Init);
        }

        public void Destroy() {
            CancelProcess();
            MachineDataChanged = null;
            MachineStatusChanged = null;
            MachineProgressChanged = null;
            MachineProcess = null;
        }

        public void Dispose() {
            Destroy();
        }

        private bool Send(string file) {
            string job = Path.GetFileName(file ?? string.Empty);
            bool sent = MachineProcess != null && MachineProcess.OutputFile(file);
            if (sent)
                MachineProgressChanged?.Invoke(this, job, job, 0, TimePassed, TimeRemain, mCalcRunning ? 0u : 100u);
            else {
                Raise(MachineConnect.Error);
                Raise(MachineConnect.MachineError);
            }
            MachineDataChanged?.Invoke(this);
            return sent;
        }

        /// <summary>Ends the run; a finished job also ends the machine's command.</summary>
        private void End(MachineConnect status) {
            IsRunning = false;
            IsFinished = status == MachineConnect.Finished;
            mEnd = DateTime.Now;
            Raise(status);
            if (IsFinished)
                Raise(MachineConnect.MachineCommandEnd);
        }

        private void Raise(MachineConnect status) => MachineStatusChanged?.Invoke(this, status);
    }
}
