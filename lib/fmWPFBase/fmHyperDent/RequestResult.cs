namespace fmHyperDent {
    /// <summary>Reply to a pipe request; the waiting caller is woken with Monitor.PulseAll on this object.</summary>
    public class RequestResult {
        /// <summary>The reply text.</summary>
        public string String { get; set; } = string.Empty;
    }
}
