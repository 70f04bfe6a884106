// Stand-in for the CAM kernel's undo manager (Sylenix.Utils): groups recorded undo actions into transactions.
using System;
using System.Collections.Generic;

namespace Sylenix.Utils {
    /// <summary>Undo steps made of the undo actions recorded between StartTransaction and CommitTransaction.</summary>
    public class UndoManager {
        private readonly LinkedList<List<Action>> mSteps = new LinkedList<List<Action>>();
        private List<Action> mOpen;
        private uint mMaxSteps = 20;

        public uint MaxNumberOfUndoSteps {
            get => mMaxSteps;
            set { mMaxSteps = value; Trim(); }
        }

        public void StartTransaction() { if (mOpen == null) mOpen = new List<Action>(); }

        /// <summary>Records how to undo a change made inside the open transaction (ignored outside one).</summary>
        public void Record(Action undo) { mOpen?.Add(undo); }

        public void CommitTransaction() {
            if (mOpen == null) return;
            if (mOpen.Count > 0) { mSteps.AddLast(mOpen); Trim(); }
            mOpen = null;
        }

        /// <summary>Undoes the changes of the open transaction and closes it.</summary>
        public void RollbackTransaction() {
            if (mOpen == null) return;
            List<Action> open = mOpen;
            mOpen = null;
            for (int i = open.Count - 1; i >= 0; i--) open[i]();
        }

        public void ClearTransactions() { mSteps.Clear(); mOpen = null; }

        private void Trim() { while (mSteps.Count > mMaxSteps) mSteps.RemoveFirst(); }
    }
}
