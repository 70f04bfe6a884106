using System.Collections.Generic;
using Sylenix.Dental;
using fmInterfaceBase.Interaction.Graphics;
using fmInterfaceBase.Interaction.Navigation;

namespace fmInterfaceBase.Commands {
    /// <summary>
    /// What a command works on: the model of a model view, its selection, scene, controller and input
    /// handler stack, plus the objects focused by the application. Queries answer from the selection.
    /// </summary>
    public class CommandContext {
        private readonly IModelView mModelView;
        private readonly List<object> mFocusedObjects = new List<object>();
        private static readonly CommandInfoText sCommandInfoText = new CommandInfoText();

        public CommandContext(IModelView modelView) {
            mModelView = modelView;
        }

        /// <summary>The information text shown to the user; commands put their messages here.</summary>
        public static CommandInfoText CommandInfoText => sCommandInfoText;

        public IModelView ModelView => mModelView;
        public DomainModel Model => mModelView?.Model;
        /// <summary>The model when it is a blank model, else the blank model the selection points at.</summary>
        public BlankModel BlankModel => Model as BlankModel ?? GetBlankModelFromContext();
        public ObjectSelection Selection => mModelView?.Selection;
        public IController Controller => mModelView?.Controller;
        public ModelScene3d Scene => Controller?.Scene;
        public NavigationStack NavigationStack => Controller?.NavigationStack;
        public INavigationBinding NavigationBinding => Controller?.NavigationBinding;

        #region Focused objects
        public void AddFocusedObject(object obj) {
            if (obj != null && !mFocusedObjects.Contains(obj))
                mFocusedObjects.Add(obj);
        }

        public void ClearFocusedObjects() { mFocusedObjects.Clear(); }

        public bool IsExactlyOneFreeObjectFocused<T>() where T : class {
            return Filter<T>(mFocusedObjects, true).Count == 1;
        }
        #endregion

        #region Selection queries
        /// <summary>The selected objects of type T that are not locked.</summary>
        public List<T> AtLeastOneFreeObjectSelected<T>() where T : class { return Filter<T>(SelectedObjects(), true); }
        /// <summary>The selected objects of type T.</summary>
        public List<T> AtLeastOneObjectSelected<T>() where T : class { return Filter<T>(SelectedObjects(), false); }
        public bool IsAtLeastOneFreeObjectSelected<T>() where T : class { return AtLeastOneFreeObjectSelected<T>().Count > 0; }
        public bool IsAtLeastOneObjectSelected<T>() where T : class { return AtLeastOneObjectSelected<T>().Count > 0; }
        public bool IsExactlyOneFreeObjectSelected<T>() where T : class { return ExactlyOneFreeObjectSelected<T>() != null; }

        /// <summary>The only selected object when it is of type T and free, else null.</summary>
        public T ExactlyOneFreeObjectSelected<T>() where T : class {
            List<object> selected = SelectedObjects();
            if (selected.Count != 1)
                return null;
            List<T> free = Filter<T>(selected, true);
            return free.Count == 1 ? free[0] : null;
        }

        /// <summary>The only selected object when it is of type T (locked or not), else null.</summary>
        public T ExactlyOneObjectSelected<T>() where T : class {
            List<object> selected = SelectedObjects();
            return selected.Count == 1 ? selected[0] as T : null;
        }

        private List<object> SelectedObjects() {
            var list = new List<object>();
            var objects = Selection?.GetObjects();
            if (objects != null) {
                foreach (object o in objects)
                    if (o != null)
                        list.Add(o);
            }
            return list;
        }

        private List<T> Filter<T>(IEnumerable<object> objects, bool freeOnly) where T : class {
            var list = new List<T>();
            foreach (object o in objects) {
                T t = o as T;
                if (t != null && (!freeOnly || IsFree(o)))
                    list.Add(t);
            }
            return list;
        }

        /// <summary>An object is free when neither it nor the part it belongs to is locked.</summary>
        private bool IsFree(object obj) {
            NestedPart part = obj as NestedPart;
            if (part == null && obj is DomainObject dom && Model != null)
                part = Model.FindPartOf(dom);
            return part == null || (!part.GetSystemLocked() && !part.GetUserLocked());
        }
        #endregion

        #region Blanks
        /// <summary>The blank models of the model (a blank model is its own only one).</summary>
        public List<BlankModel> GetUsedBlankModels() {
            var list = new List<BlankModel>();
            DomainModel model = Model;
            if (model is BlankModel bm) {
                list.Add(bm);
            } else if (model != null) {
                for (int i = 0; i < model.CountBlankmodels(); i++) {
                    BlankModel b = model.GetBlankmodelAt(i);
                    if (b != null)
                        list.Add(b);
                }
            }
            return list;
        }

        /// <summary>The blanks of all blank models.</summary>
        public List<Blank> GetAllBlanks() {
            var list = new List<Blank>();
            foreach (BlankModel bm in GetUsedBlankModels()) {
                Blank b = bm.GetBlank();
                if (b != null)
                    list.Add(b);
            }
            return list;
        }

        /// <summary>
        /// The blank model the context works on: a selected blank model, else (when asked) the one holding the
        /// selected part, else the only blank model there is.
        /// </summary>
        public BlankModel GetBlankModelFromContext(bool checkSelectedPart = false) {
            List<BlankModel> used = GetUsedBlankModels();
            List<BlankModel> selected = AtLeastOneObjectSelected<BlankModel>();
            if (selected.Count > 0)
                return selected[0];
            if (checkSelectedPart) {
                List<BlankModel> ofParts = GetBlankModelsFromParts(AtLeastOneObjectSelected<NestedPart>());
                if (ofParts.Count > 0)
                    return ofParts[0];
            }
            return used.Count > 0 ? used[0] : null;
        }

        /// <summary>The selected blank model, else the one holding the first selected part; null when neither is selected.</summary>
        public BlankModel GetBlankModelFromSelection() {
            List<BlankModel> selected = AtLeastOneObjectSelected<BlankModel>();
            if (selected.Count > 0)
                return selected[0];
            List<BlankModel> ofParts = GetBlankModelsFromParts(AtLeastOneObjectSelected<NestedPart>());
            return ofParts.Count > 0 ? ofParts[0] : null;
        }

        /// <summary>The fixture slot the blank model sits in, -1 for none.</summary>
        public int GetSlotPositionFromBlankModel(BlankModel blankModel) {
            return blankModel == null ? -1 : blankModel.FixtureSlotIdx;
        }

        public Blank GetBlankFromContext() { return GetBlankModelFromContext(true)?.GetBlank(); }

        /// <summary>The blank models holding the given parts, each once.</summary>
        public List<BlankModel> GetBlankModelsFromParts(List<NestedPart> parts) {
            var list = new List<BlankModel>();
            if (parts == null)
                return list;
            foreach (BlankModel bm in GetUsedBlankModels()) {
                NestedPart[] inBlank = bm.GetParts();
                if (inBlank == null)
                    continue;
                foreach (NestedPart p in parts) {
                    if (System.Array.IndexOf(inBlank, p) >= 0) {
                        list.Add(bm);
                        break;
                    }
                }
            }
            return list;
        }

        public bool Blank_IsSelected() { return GetBlankFromContext() != null; }
        public bool Blank_IsAtLeastOneBlankSelected() { return GetAllBlanks().Count > 0; }
        #endregion

        #region Environment
        public Fixture Fixture_Selected() { return Model?.GetFixture(); }
        public bool Fixture_IsSelected() { return Fixture_Selected() != null; }
        public bool Fixture_IsMultiSlot() { Fixture f = Fixture_Selected(); return f != null && f.NrOfSlots > 1; }
        public Machinetool Machine_Selected() { return Model?.GetMachinetool(); }
        public bool Machine_IsSelected() { return Machine_Selected() != null; }
        public bool LSMachine_IsSelected() { return Model?.GetLSMachine() != null; }
        public Material Material_Selected() { return GetBlankFromContext()?.GetMaterial(); }
        #endregion

        #region System lock
        /// <summary>True when a part of the model is locked by the system (e.g. while it is calculated).</summary>
        public bool IsSystemLockPresent() {
            foreach (BlankModel bm in GetUsedBlankModels())
                if (IsSystemLockPresent(bm))
                    return true;
            return false;
        }

        /// <summary>True when a part of the blank model is locked by the system.</summary>
        public bool IsSystemLockPresent(BlankModel blankModel) {
            NestedPart[] parts = blankModel?.GetParts();
            if (parts != null) {
                foreach (NestedPart p in parts)
                    if (p != null && p.GetSystemLocked())
                        return true;
            }
            return false;
        }

        /// <summary>Locks or unlocks all parts of the model for the system; false when there is no part.</summary>
        public bool SetSystemLock(bool locked) {
            bool any = false;
            foreach (BlankModel bm in GetUsedBlankModels()) {
                NestedPart[] parts = bm.GetParts();
                if (parts == null)
                    continue;
                foreach (NestedPart p in parts) {
                    if (p != null) {
                        p.SetSystemLocked(locked);
                        any = true;
                    }
                }
            }
            return any;
        }
        #endregion
    }
}
