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

        /// <summary>Marks the object deleted and removes it from its owner.</summary>
        public virtual void SetDeleted() {
            if (IsObjDeleted) return;
            IsObjDeleted = true;
            DomainParent?.RemoveChild(this);
        }

        /// <summary>Removes a child from the owner's lists; owners override it.</summary>
        protected internal virtual void RemoveChild(DomainObject child) { RaiseObjectRemoved(child); }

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
            RaiseObjectAdded(child);
            return child;
        }

        /// <summary>Sets field to value and raises FieldChanged with name when it changes.</summary>
        protected void Set<T>(ref T field, T value, string name) {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            RaiseFieldChanged(name);
        }

        public virtual void Dispose() { }
    }
}
