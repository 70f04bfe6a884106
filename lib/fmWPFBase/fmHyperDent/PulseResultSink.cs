using System.Threading;

namespace fmHyperDent {
    /// <summary>Hands a command's result to a waiting pipe request and wakes it.</summary>
    public class PulseResultSink {
        private readonly RequestResult mSync;

        public PulseResultSink(RequestResult sync) {
            mSync = sync;
        }

        /// <summary>Stores the result and wakes the thread waiting on the request.</summary>
        public void SetResult(string result) {
            if (mSync == null) return;
            lock (mSync) {
                mSync.String = result ?? string.Empty;
                Monitor.PulseAll(mSync);
            }
        }
    }
}
