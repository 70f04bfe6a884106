// Stand-in for the CAM kernel's domain object base (Sylenix.Dental): ids, parent link, change events, deletion.
using System;
using System.Collections.Generic;

namespace Sylenix.Dental {
    public delegate void FieldChangedHandler(object sender, string name);
    public delegate void ObjectAddedHandler(object sender, object obj);
    public delegate void ObjectRemovedHandler(object sender, object obj);
    public delegate void ChangedHandler(object sender);

    /// <summary>An object the user can delete.</summary>
    public interface IDeleteable {
        void SetDeleted();
    }

    /// <summary>An object owned by another domain object.</summary>
    public interface IDomainChild {
        DomainObject DomainParent { get; }
    }

    /// <summary>Base of all domain objects: id, owner, change events and the deleted flag.</summary>
    public class DomainObject : IDomainChild, IDeleteable, IDisposable {
        private static uint sNextId;

        public uint ID { get; } = ++sNextId;
        public DomainObject DomainParent { get; internal set; }
        public bool IsObjDeleted { get; private set; }

        public event FieldChangedHandler FieldChanged;
        public event ObjectAddedHandler ObjectAdded;
        public event ObjectRemovedHandler ObjectRemoved;

        public bool IsDeleted() => IsObjDeleted;

        /// <summary>Marks the object deleted (owners skip deleted children); undone by the undo manager.</summary>
        public virtual void SetDeleted() {
            if (IsObjDeleted) return;
            IsObjDeleted = true;
            RecordUndo(() => { IsObjDeleted = false; DomainParent?.RaiseObjectAdded(this); });
            DomainParent?.RaiseObjectRemoved(this);
        }

        /// <summary>The object whose model records the undo steps of this one (its owner).</summary>
        protected virtual DomainObject UndoParent => DomainParent;

        /// <summary>Records how to undo a change in the undo manager of the outermost model above this object.</summary>
        protected void RecordUndo(Action undo) {
            DomainModel model = null;
            for (DomainObject o = this; o != null; o = o.UndoParent) if (o is DomainModel m) model = m;
            model?.GetUndoManager().Record(undo);
        }

        public void RaiseFieldChanged(string name) {
            FieldChanged?.Invoke(this, name);
            DomainParent?.RaiseFieldChanged(name);
        }
        /// <summary>Raises ObjectAdded here and on the owners.</summary>
        protected void RaiseObjectAdded(object obj) { ObjectAdded?.Invoke(this, obj); DomainParent?.RaiseObjectAdded(obj); }
        /// <summary>Raises ObjectRemoved here and on the owners.</summary>
        protected void RaiseObjectRemoved(object obj) { ObjectRemoved?.Invoke(this, obj); DomainParent?.RaiseObjectRemoved(obj); }

        /// <summary>Adds child to list, owned by this, and raises ObjectAdded.</summary>
        protected T AddChild<T>(List<T> list, T child) where T : DomainObject {
            child.DomainParent = this;
            list.Add(child);
            RecordUndo(() => { list.Remove(child); RaiseObjectRemoved(child); });
            RaiseObjectAdded(child);
            return child;
        }

        /// <summary>Assigns value when it differs from current, records the undo and raises FieldChanged with name.</summary>
        protected void Set<T>(T current, T value, Action<T> assign, string name) {
            if (EqualityComparer<T>.Default.Equals(current, value)) return;
            assign(value);
            RecordUndo(() => { assign(current); RaiseFieldChanged(name); });
            RaiseFieldChanged(name);
        }

        public virtual void Dispose() { }
    }
}
