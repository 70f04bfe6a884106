using System;

namespace fmCalculationInfo {
    /// <summary>A calculation time stamp that sorts and compares by time.</summary>
    public class DateTimeCompare : IComparable {
        public DateTimeCompare(DateTime value) {
            Value = value;
        }

        public DateTime Value { get; }

        public int CompareTo(object obj) {
            return obj is DateTimeCompare other ? Value.CompareTo(other.Value) : 1;
        }

        public override string ToString() {
            return Value.ToString("g");
        }
    }
}
