// Stand-in for the CAM kernel's object messages (Sylenix.Dental): the warnings and errors a part carries.
using System.Collections;
using System.Collections.Generic;
using Sylenix.Utils;

namespace Sylenix.Dental {
    public enum MessageSeverity {
        None = 0, Message = 1, INFO = 1, Info = 1, MSeverityInfo = 1,
        Warning = 2, WARNING = 2, MSeverityWarning = 2,
        Error = 3, ERROR = 3, MSeverityError = 3
    }

    /// <summary>Kind of a message (links to commands that fix it are looked up by it).</summary>
    public enum MessageTypes {
        General, Calculation, Height,
        Environment_BlankNotSet, Environment_FixtureNotSet, Environment_MachineNotSet, Environment_CalculationAlreadyRunning,
        Environment_LS_BlankNotSet, Environment_LS_FixtureNotSet, Environment_LS_LSMachineNotSet, Environment_LS_MachineNotSet,
        Environment_NoPartSelected, Environment_NoUncalculatedPartSelected, Environment_PartLocked, Environment_SinglePartCalculationForced
    }

    /// <summary>One message on an object.</summary>
    public class ObjectMessageItem {
        public MessageTypes ID { get; }
        public MessageSeverity Severity { get; }
        public LocString Message { get; }
        public ObjectMessageItem(MessageTypes id, MessageSeverity severity, LocString message) { ID = id; Severity = severity; Message = message; }
    }

    /// <summary>The messages of an object; raises MessagesChanged when they change.</summary>
    public class ObjectMessages : IEnumerable<ObjectMessageItem> {
        private readonly List<ObjectMessageItem> mItems = new List<ObjectMessageItem>();
        public event ChangedHandler MessagesChanged;
        public int Count => mItems.Count;
        public void Add(ObjectMessageItem item) { mItems.Add(item); MessagesChanged?.Invoke(this); }
        public void Clear() { mItems.Clear(); MessagesChanged?.Invoke(this); }
        public bool HasError() => mItems.Exists(m => m.Severity == MessageSeverity.Error);
        public IEnumerator<ObjectMessageItem> GetEnumerator() => mItems.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => mItems.GetEnumerator();
    }
}
