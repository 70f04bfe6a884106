/*
 * Keeps the tray view's model in step with the nesting view's model. When a nested part is added
 * to the nesting model, any tray-model entry that wraps the same underlying part is deselected and
 * unlinked from the tray model. A single lazily created instance subscribes to the add and remove
 * events of both models in its constructor, and Dispose removes those handlers again. The
 * subscriptions cover only the models whose views ModelViewHandler already holds when Instance is
 * first read.
 */
using System;
using Sylenix.Dental;

namespace bridaLia.AppLogic
{
    public class ModelSynchronizationListener : IDisposable
    {
        #region members
        /// <summary>
        /// Shared instance, created on the first read of Instance and kept afterwards.
        /// </summary>
        private static ModelSynchronizationListener mInstance = null;
        private bool disposed = false;
        #endregion members

        #region properties
        /// <summary>
        /// Reads through ModelViewHandler on every access, so it always refers to the tray view the
        /// handler holds now, and it is null while no tray view exists.
        /// </summary>
        private BlankModel PrepareModel
        {
            get
            {   //  prepare model
                if (ModelViewHandler.Instance.TraySceneView == null)
                    return null;
                return ModelViewHandler.Instance.TraySceneView.Model;
            }
        }
        /// <summary>
        /// Same pattern as PrepareModel, but for the nesting view's model; null while no nesting
        /// view exists.
        /// </summary>
        private DomainModel DomainModel
        {
            get
            {   //  domain model
                if (ModelViewHandler.Instance.NestingSceneView == null)
                    return null;
                return ModelViewHandler.Instance.NestingSceneView.Model;
            }
        }
        /// <summary>
        /// The tray view's selection, resolved on each access like PrepareModel.
        /// </summary>
        private ObjectSelection PrepareSelection
        {
            get
            {   //  prepare model object selection
                if (ModelViewHandler.Instance.TraySceneView == null)
                    return null;
                return ModelViewHandler.Instance.TraySceneView.ObjectSelection;
            }
        }
        #endregion properties

        #region methods
        /// <summary>
        /// Hooks only the models that exist at this moment. The constructor runs once for the
        /// shared instance, so a view created later is not subscribed here.
        /// </summary>
        private ModelSynchronizationListener()
        {
            if (PrepareModel != null)
            {
                PrepareModel.ObjectAdded += PrepareModel_OnObjectAdded;
                PrepareModel.ObjectRemoved += PrepareModel_OnObjectRemoved;
            }
            if (DomainModel != null)
            {
                DomainModel.ObjectAdded += DomainModel_OnObjectAdded;
                DomainModel.ObjectRemoved += DomainModel_OnObjectRemoved;
            }
        }

        private void PrepareModel_OnObjectAdded(object sender, object obj)
        {
        }

        private void PrepareModel_OnObjectRemoved(object sender, object obj)
        {
        }

        private void DomainModel_OnObjectAdded(object sender, object obj)
        {   //  a nestedpart added via a nesting history - make sure it is not already in the prepare model via an older part revision
            // Objects other than NestedPart are ignored, and so is a part with no underlying Part.
            var nestedPart = obj as Sylenix.Dental.NestedPart;
            if (nestedPart != null)
            {
                if (PrepareModel != null && nestedPart.Part != null)
                {
                    Sylenix.Dental.NestedPart nestedPartInPrepareModel = null;
                    // This is a linear search by reference equality of the underlying Part, and
                    // the first match wins. For example, if two tray entries wrap the same Part,
                    // only the first is deselected and unlinked.
                    Sylenix.Dental.NestedPart[] nestedPartsPrepareModel = PrepareModel.GetParts();
                    if (nestedPartsPrepareModel != null && nestedPartsPrepareModel.Length > 0)
                    {
                        foreach (var nestedPartPM in nestedPartsPrepareModel)
                        {
                            if (nestedPartPM != null && nestedPartPM.Part == nestedPart.Part)
                            {
                                nestedPartInPrepareModel = nestedPartPM;
                                break;
                            }
                        }
                    }
                    // The entry is deselected before it is unlinked, so the tray selection does
                    // not keep hold of an entry that is leaving the tray model.
                    var prepareSelection = PrepareSelection;
                    if (prepareSelection != null)
                        prepareSelection.Remove(nestedPartInPrepareModel);
                    if (nestedPartInPrepareModel != null)
                        PrepareModel.UnlinkNestedPart(nestedPartInPrepareModel);
                }
            }
        }

        private void DomainModel_OnObjectRemoved(object sender, object obj)
        {
        }
        #endregion methods

        #region public methods
        /// <summary>
        /// First access creates the listener, and its subscriptions depend on which views
        /// ModelViewHandler holds at that time.
        /// </summary>
        public static ModelSynchronizationListener Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new ModelSynchronizationListener();
                return mInstance;
            }
        }

        public void Destroy()
        {
            Dispose();
        }

        #region dispose
        ~ModelSynchronizationListener()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only explicit disposal removes the handlers, and it removes them from whichever models
        /// the properties return now. After the first call the disposed flag turns every later call
        /// into a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (PrepareModel != null)
                    {
                        PrepareModel.ObjectAdded -= PrepareModel_OnObjectAdded;
                        PrepareModel.ObjectRemoved -= PrepareModel_OnObjectRemoved;
                    }
                    if (DomainModel != null)
                    {
                        DomainModel.ObjectAdded -= DomainModel_OnObjectAdded;
                        DomainModel.ObjectRemoved -= DomainModel_OnObjectRemoved;
                    }
                }
                disposed = true;
            }
        }
        #endregion dispose
        #endregion public methods
    }
}
