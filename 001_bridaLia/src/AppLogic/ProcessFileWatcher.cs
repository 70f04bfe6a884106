/*
 * Sends numbered NC job files to a milling machine one after another. The constructor registers
 * the initial file as job 1, scans its folder for sibling files whose names share the same stem
 * and end in a numeric token, and then watches the folder for writes. Each matching file goes into
 * a map from job index to path. A one-second timer polls the machine's progress and raises
 * ProcessTickEvent. When the remaining time reaches zero, the timer sends job CurrentJob+1 through
 * ContinueMilling and raises MillingContinuedEvent. Watcher events are posted back to the creating
 * thread's synchronization context when one exists, and files still being written are retried by
 * per-file timers until ready.
 */
using Sylenix.Dental;
using Sylenix.Utils;
using fmUtilities;
using InfoBox;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace bridaLia.AppLogic
{
    /// <summary>
    /// Watch for files to be created or changed
    /// </summary>
    public class ProcessFileWatcher: IDisposable
    {
        /// <summary>
        /// delegate function to tick event
        /// </summary>
        /// <param name="passTime"></param>
        /// <param name="remainTime"></param>
        public delegate void ProcessTickHandler(TimeSpan passTime, TimeSpan remainTime);
        /// <summary>
        /// delegate function: milling continued event
        /// </summary>
        /// <param name="jobIdx"></param>
        /// <param name="filepath"></param>
        public delegate void MillingContinuedHandler(int jobIdx, string filepath);

        /// <summary>
        /// Raised on each process-timer tick with the elapsed and remaining time. Both spans are
        /// zero when the progress query fails.
        /// </summary>
        public event ProcessTickHandler ProcessTickEvent = null;
        /// <summary>
        /// Raised after a new job file has been accepted by the machine, with the new job index and
        /// its path.
        /// </summary>
        public event MillingContinuedHandler MillingContinuedEvent = null;

        private MillMachineAPI mMachineConnect = null;
        public MillMachineAPI MachineConnect
        {
            get { return mMachineConnect; }
        }

        private string mMachineName = string.Empty;
        public string MachineName
        {
            get { return mMachineName; }
        }

        private FileSystemWatcher mFileWatcher = null;

        // Context and thread of the creator; watcher events are handed back to it.
        private System.Threading.SynchronizationContext mSyncContext = System.Threading.SynchronizationContext.Current;
        private int mSyncThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

        /// <summary>
        /// One WinForms timer per file that was not ready when its change was seen; each timer
        /// removes itself from this list once its file is ready.
        /// </summary>
        private List<Timer> mFileReadyTimers = new List<Timer>();
        private Timer mProcessTimer = null;

        /// <summary>
        /// Index of the job last sent to the machine. It is set to 1 when watching starts and goes
        /// up by one for each continued job.
        /// </summary>
        private int mCurrentJob = 0;
        public int CurrentJob
        {
            get { return mCurrentJob; }
        }

        /// <summary>
        /// True while a job is taken to be milling. It is set on each successful output and cleared
        /// when the machine reports zero remaining time; while it is set, no further job is sent.
        /// </summary>
        private bool mIsProcessing = false;
        /// <summary>
        /// Held for the duration of a tick, so a tick that arrives while the previous one is still
        /// running returns at once.
        /// </summary>
        private bool mProcessTimerLock = false;

        private string mInitFilePath = string.Empty;
        /// <summary>
        /// Each job index is added at most once, and each path is added at most once.
        /// </summary>
        private Dictionary<int, string> mFilePathMap = new Dictionary<int, string>();   // job index - filepath

        public ProcessFileWatcher(MillMachineAPI machineConnect, string machineName, string initFilePath)
        {
            this.mMachineConnect = machineConnect;
            this.mMachineName = machineName;
            this.mInitFilePath = initFilePath;

            // Watching starts at once. If the path is empty or its folder does not exist, no timer
            // or watcher is created and the object stays idle with CurrentJob 0.
            this.StartFileWatch();
        }

        #region file watch
        /// <summary>
        /// start watch file
        /// </summary>
        private void StartFileWatch()
        {
            // check init file path
            if (string.IsNullOrEmpty(this.mInitFilePath))
            {
                return;
            }

            // check directory
            string directoryPath = Path.GetDirectoryName(this.mInitFilePath);
            if (!Directory.Exists(directoryPath))
            {
                return;
            }

            // add init file path into mFilePathMap
            this.mFilePathMap.Add(1, this.mInitFilePath);
            // The initial file is job 1 and counts as already being milled, so the first job sent
            // later is job 2.
            this.mCurrentJob = 1;
            this.mIsProcessing = true;

            // get all exist files
            string[] files = Directory.GetFiles(directoryPath);
            if (files != null && files.Length > 0)
            {
                foreach (string file in files)
                {
                    if (!string.IsNullOrEmpty(file) && File.Exists(file))
                    {
                        // Files already in the folder are registered before any timer or watcher
                        // exists, so jobs written before construction are not missed.
                        this.CheckFilepath(file);
                    }
                }
            }

            // start timer for reading files
            if (mProcessTimer != null)
            {
                mProcessTimer.Dispose();
            }
            mProcessTimer = new Timer();
            // Machine progress is polled once per second.
            mProcessTimer.Interval = 1000;
            mProcessTimer.Tick += OnProcessTimerTick;
            mProcessTimer.Enabled = true;
            mProcessTimer.Start();

            if (mFileWatcher != null)
            {
                mFileWatcher.Dispose();
            }
            mFileWatcher = new FileSystemWatcher();

            mFileWatcher.Path = directoryPath;
            mFileWatcher.Filter = "*.*";    // monitor all types of files
            // Only Changed events for last-write changes are handled, and every file type in the
            // folder is considered.
            mFileWatcher.NotifyFilter = NotifyFilters.LastWrite;
            mFileWatcher.Changed += new FileSystemEventHandler(OnFileChanged);
            mFileWatcher.EnableRaisingEvents = true;
        }

        private void EndFileWatcher()
        {
        }

        /// <summary>
        /// Event procedure when file is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            // run on the creator thread so timers and the map are used from one thread only
            if (this.mSyncContext != null && System.Threading.Thread.CurrentThread.ManagedThreadId != this.mSyncThreadId)
            {
                // FileSystemWatcher raises its events on a pool thread. The call is re-posted to
                // the creator's context and dropped if the object was disposed in the meantime.
                this.mSyncContext.Post(state => { if (!this.disposed) this.OnFileChanged(sender, e); }, null);
                return;
            }

            // check exist
            if (!File.Exists(e.FullPath))
            {
                return;
            }

            // A file still locked by its writer gets its own timer that retries every second; a
            // ready file is checked at once.
            if (!FileSystemUtil.IsFileReady(e.FullPath))
            {
                // file is not ready, start timer
                Timer timer = new Timer();
                this.mFileReadyTimers.Add(timer);

                timer.Tag = e.FullPath;
                timer.Interval = 1000;
                timer.Tick += new EventHandler(OnFileReadyTimerTick);
                timer.Enabled = true;
                timer.Start();
            }
            else
            {
                this.CheckFilepath(e.FullPath);
            }
        }

        /// <summary>
        /// Event procedure when file is not ready
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFileReadyTimerTick(object sender, EventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            Timer timer = sender as Timer;
            if (timer == null || timer.Tag == null)
            {
                return;
            }
            string fullPath = timer.Tag as string;

            // check file ready
            if (FileSystemUtil.IsFileReady(fullPath))
            {
                // file is ready, stop timer
                timer.Stop();
                timer.Enabled = false;
                this.mFileReadyTimers.Remove(timer);
                timer.Dispose();

                this.CheckFilepath(fullPath);
            }
        }

        /// <summary>
        /// check file path
        /// </summary>
        /// <param name="fullPath"></param>
        private void CheckFilepath(string fullPath)
        {
            try
            {
                // check exist
                if (!File.Exists(fullPath))
                {
                    return;
                }

                // check exist in file path map
                if (this.mFilePathMap.ContainsValue(fullPath))
                {
                    return;
                }

                // check directory consistency
                string directoryPath = Path.GetDirectoryName(fullPath);
                string initDirectoryPath = Path.GetDirectoryName(this.mInitFilePath);
                // Only files in the same folder as the initial file can become jobs.
                if (directoryPath != initDirectoryPath)
                {
                    return;
                }

                // remove string after the last 3chars
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fullPath);
                string initFileNameWithoutExtension = Path.GetFileNameWithoutExtension(this.mInitFilePath);
                // Stems are compared without their last three characters. Example: 'part_01' and
                // 'part_02' both reduce to 'part_' and match. A stem of three characters or fewer
                // reduces to empty.
                string partFilename = (fileNameWithoutExtension.Length > 3) ? fileNameWithoutExtension.Substring(0, fileNameWithoutExtension.Length - 3) : string.Empty;
                string initPartFilename = (initFileNameWithoutExtension.Length > 3) ? initFileNameWithoutExtension.Substring(0, initFileNameWithoutExtension.Length - 3) : string.Empty;
                if (partFilename != initPartFilename)
                {
                    return;
                }

                // fine the last char in file name
                string[] tokenStrings = fileNameWithoutExtension.SeperateString('_');
                if (tokenStrings == null || tokenStrings.Length == 0)
                {
                    return;
                }
                string tokenString = tokenStrings[tokenStrings.Length - 1];    // index of the last token string is milling job
                if (string.IsNullOrEmpty(tokenString))
                {
                    return;
                }
                int jobIdx = 0;
                if (!int.TryParse(tokenString, out jobIdx))
                {
                    return;
                }

                // check exist in file path map
                if (this.mFilePathMap.ContainsKey(jobIdx))
                {
                    return;
                }

                // add file path
                this.mFilePathMap.Add(jobIdx, fullPath);
            }
            catch (Exception ex)
            {
                // Any exception during the check is shown in a message box instead of leaving the
                // event handler.
                CustomMessageBox.ShowMessageBox(ex.Message, new object[] { ((fmWPFBase.Globals)Globals.GetInstance()).TranslatedAppName, InformationBoxButtons.OKCancel, InformationBoxIcon.Asterisk });
            }
        }
        #endregion

        #region process timer
        private void OnProcessTimerTick(object sender, EventArgs e)
        {
            // check machine connect api
            if (this.MachineConnect == null)
            {
                return;
            }

            // check timer lock
            if (this.mProcessTimerLock)
            {
                return;
            }

            TimeSpan processTimespan;
            TimeSpan remainTimeSpan;

            try 
            {
                // lock timer
                this.mProcessTimerLock = true;

                // get milling progress information
                string jobItem;
                // If the query fails, both spans become zero and the tick is still reported.
                if (this.MachineConnect.GetMillProgress(this.MachineName, out jobItem, out processTimespan, out remainTimeSpan))
                {
                    // if remaing time span is 0, means processed already
                    if (remainTimeSpan.TotalMilliseconds == 0)
                    {
                        // change process status flag
                        if (this.mIsProcessing)
                        {
                            this.mIsProcessing = false;
                        }

                        // check next nc file
                        if (this.CheckNextNCFile())
                        {
                            // When a new job was started on this tick, ProcessTickEvent is
                            // skipped; the finally block still releases the lock.
                            return;
                        }
                    }
                }
                else
                {
                    processTimespan = new TimeSpan();
                    remainTimeSpan = new TimeSpan();
                }

                // notify process timer tick event
                if (this.ProcessTickEvent != null)
                {
                    this.ProcessTickEvent(processTimespan, remainTimeSpan);
                }
            }
            finally
            {
                // escape timer lock
                this.mProcessTimerLock = false;
            }
        }

        /// <summary>
        /// check next nc file
        /// </summary>
        private bool CheckNextNCFile()
        {
            // check map
            if (this.mFilePathMap == null || this.mFilePathMap.Count == 0)
            {
                return false;
            }

            // check status flag
            if (this.mIsProcessing)
            {
                return false;
            }

            // check next job is exist
            if (!this.mFilePathMap.ContainsKey(this.mCurrentJob + 1))
            {
                return false;
            }
            string filepath;
            if (!this.mFilePathMap.TryGetValue(this.mCurrentJob + 1, out filepath))
            {
                return false;
            }

            // check exist file
            if (!File.Exists(filepath))
            {
                return false;
            }

            // continue milling
            if (this.ContinueMilling(filepath))
            {
                // CurrentJob advances only when the machine accepted the file, so a failed output
                // is retried with the same index on the next tick.
                this.mCurrentJob++;

                // notify event
                if (this.MillingContinuedEvent != null)
                {
                    this.MillingContinuedEvent(this.mCurrentJob, filepath);
                }

                return true;
            }

            return false;
        }
        #endregion

        #region machine control
        /// <summary>
        /// output nc file
        /// </summary>
        /// <param name="outPath"></param>
        /// <returns></returns>
        public bool ContinueMilling(string outPath)
        {
            // Public, so callers can also send a file directly. On success the flag blocks further
            // automatic jobs until the machine reports zero remaining time.
            if (this.MachineConnect != null)
            {
                if (this.MachineConnect.OutputFile(this.MachineName, outPath))
                {
                    this.mIsProcessing = true;
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region dispose

        public void Destroy()
        {
            this.Dispose();
        }

        ~ProcessFileWatcher()
        {
            Dispose(false);
        }

        /// <summary>
        /// public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool disposed = false;
        /// <summary>
        /// Protected implementation of Dispose pattern.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose(true) unsubscribes and disposes the process timer, every pending file-ready
            // timer and the watcher. The finalizer path only sets the flag.
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.mProcessTimer != null)
                    {
                        this.mProcessTimer.Tick -= OnProcessTimerTick;
                        this.mProcessTimer.Dispose();
                    }

                    if (this.mFileReadyTimers != null)
                    {
                        foreach (Timer timer in this.mFileReadyTimers)
                        {
                            if (timer != null)
                            {
                                timer.Tick -= OnFileReadyTimerTick;
                                timer.Dispose();
                            }
                        }
                    }

                    if (this.mFileWatcher != null)
                    {
                        this.mFileWatcher.Changed -= OnFileChanged;
                        this.mFileWatcher.Dispose();
                    }
                }

                disposed = true;
            }
        }
        #endregion
    }
}
