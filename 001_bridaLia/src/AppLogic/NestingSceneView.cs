/*
 * Base scene for the nesting step, from which the blank, connector and load-part scenes derive. It
 * either builds its own selection, domain model and OpenGL model view, or stores three objects
 * given by the caller without further setup. When it builds them, it subscribes to SceneReady and
 * sets the undo depth from the application properties. The operation panel is fetched lazily from
 * the operation control under the scene ID, handed back on Unload and destroyed on Reset or
 * PreRelease. Disposal runs the base dispose first and then closes the model view once.
 */
using System;
using Sylenix.Dental;
using Sylenix.Utils;
using fmWPFApp.Interaction.WPF;
using System.Windows;

namespace bridaLia.AppLogic
{
    public class NestingSceneView : SceneView
    {
        public const string SceneID = "nesting";

        private LocString mLabel;

        /// <summary>
        /// Protected so derived scenes can reach it. Others read it through Model.
        /// </summary>
        protected DomainModel mModel;

        private System.Windows.FrameworkElement mOperationView;

        private bool mIsDisposed = false;

        public override string ID => SceneID;

        public override LocString Label
        {
            get
            {
                if (mLabel is null)
                {
                    mLabel = new LocString("Practicelab_Nesting_Label", "Nesting");
                }
                return mLabel;
            }
        }

        public DomainModel Model => mModel;

        public NestingSceneView()
        {
            // The selection and the model must exist before the view, which is built from both.
            // The view is then stretched to fill its host.
            mObjectSelection = new ObjectSelection();
            mModel = new DomainModel(false);
            mModelView = new WPFOpenGLModelView(Model, ObjectSelection);
            (mModelView as FrameworkElement).HorizontalAlignment = HorizontalAlignment.Stretch;
            (mModelView as FrameworkElement).VerticalAlignment = VerticalAlignment.Stretch;
            mModelView.SceneReady += OnSceneReady;
            // The stored setting is unboxed as int, which throws if it is not a boxed int. It is
            // then cast to uint for the undo manager.
            int nrUndoSteps = (int)((Sylenix.Dental.Properties)Sylenix.Dental.AppGlobals.Instance()).GetValue("nrundosteps");
            if (Model != null)
            {
                UndoManager UM = Model.GetUndoManager();
                if (UM != null)
                {
                    UM.MaxNumberOfUndoSteps = (uint)nrUndoSteps;
                }
            }
        }

        public NestingSceneView(ObjectSelection selection, DomainModel model, fmInterfaceBase.Interaction.Graphics.IModelView modelView)
        {
            // This path only stores the objects. It neither subscribes to SceneReady nor sets the
            // undo depth, so that setup is left to the caller.
            mObjectSelection = selection;
            mModel = model;
            mModelView = modelView;
        }

        public override System.Windows.UIElement OperationView
        {
            get
            {
                if (mOperationView is null)
                {
                    // Only a FrameworkElement result is kept. Otherwise the field stays null and
                    // the next read asks the control again.
                    object result = CallToOperationControl(ID, CreateID);
                    if (result != null)
                    {
                        mOperationView = result as System.Windows.FrameworkElement;
                    }
                    if (mOperationView != null)
                    {
                        mOperationView.HorizontalAlignment = HorizontalAlignment.Stretch;
                        mOperationView.VerticalAlignment = VerticalAlignment.Stretch;
                    }
                }
                return mOperationView;
            }
        }

        public override void Reset()
        {
            if (!(mOperationView is null))
            {
                fmWPFBase.Interfaces.Destroyable.DestroyElement(mOperationView);
            }
            // Clearing the field makes the next OperationView read create a new panel.
            mOperationView = null;
        }

        public override void Unload()
        {
            base.Unload();
            // The panel is reported to the control only after the base unload has run. It may be
            // null if it was never built.
            CallToOperationControl(ID, UnloadID, mOperationView);
        }

        public override void PreRelease()
        {
           
            if (mModelView != null)
            {
                // Removing a handler that was never added does nothing, so this is harmless for
                // views made by the three-argument constructor.
                mModelView.SceneReady -= OnSceneReady;
            }
            if (mOperationView != null)
            {
                fmWPFBase.Interfaces.Destroyable.DestroyElement(mOperationView);
            }
        }

        public override void Destroy()
        {
            Dispose();
        }

        ~NestingSceneView()
        {
            Dispose(false);
        }

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected override void Dispose(bool disposing)
        {
            // Here the base dispose runs before this class's own step, the reverse of the derived
            // scenes. When a derived scene has already closed and nulled mModelView, the check
            // below finds nothing left to close.
            base.Dispose(disposing);

            if (!mIsDisposed)
            {
                if (disposing && mModelView != null)
                {
                    mModelView.OnClosing();
                    mModelView.Dispose();
                    mModelView = null;
                }
                mIsDisposed = true;
            }
        }
    }
}
