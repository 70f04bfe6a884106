/*
 * Drives the "prepareInqueue" scene, which owns its selection, a blank model with scene light and
 * an OpenGL model view switched into prepare mode, and listens for SceneReady. The operation panel
 * is created on demand from the operation control under the scene ID. Unload notifies that control
 * with the current panel and then calls Reset. Reset restores the background image and destroys
 * the panel, so the next visit builds a new one. Dispose closes the model view once and chains to
 * the base.
 */
namespace bridaLia.AppLogic
{
    public class PrepareInqueueSceneView : SceneView
    {
        public const string SceneID = "prepareInqueue";

        private Sylenix.Utils.LocString mLabel;

        protected Sylenix.Dental.BlankModel mModel;

        private System.Windows.FrameworkElement mOperationView;

        private bool disposed;

        public override string ID => SceneID;

        public override Sylenix.Utils.LocString Label
        {
            get
            {
                if ((object)mLabel == null)
                {
                    // Built once on first read. Other prepare scenes share the same label key.
                    mLabel = new Sylenix.Utils.LocString("Practicelab_Prepare_Label", "Prepare");
                }
                return mLabel;
            }
        }

        public Sylenix.Dental.BlankModel Model => mModel;

        public PrepareInqueueSceneView()
        {
            mObjectSelection = new Sylenix.Dental.ObjectSelection();
            mModel = new Sylenix.Dental.BlankModel(bSceneLight: true);
            // The view is built from the model and selection created just above, so their order
            // matters.
            mModelView = new fmWPFApp.Interaction.WPF.WPFOpenGLModelView(Model, ObjectSelection);
            // Prepare mode is set only when the view already has a controller, which is cast to
            // the OpenGL controller type.
            if ((object)mModelView.Controller != null)
            {
                (mModelView.Controller as fmWPFApp.Interaction.WPF.WPFOpenGLController).IsPrepareMode = true;
            }
            (mModelView as System.Windows.FrameworkElement).HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            (mModelView as System.Windows.FrameworkElement).VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            mModelView.SceneReady += OnSceneReady;
        }

        /// <summary>
        /// Adds nothing to the base handler.
        /// </summary>
        protected override void OnSceneReady()
        {
            base.OnSceneReady();
        }

        public override System.Windows.UIElement OperationView
        {
            get
            {
                if ((object)mOperationView == null)
                {
                    // A result that is null or not a FrameworkElement leaves the field null, and
                    // the control is asked again on the next read.
                    object obj = CallToOperationControl(ID, CreateID);
                    if (obj != null)
                    {
                        mOperationView = obj as System.Windows.FrameworkElement;
                    }
                    if ((object)mOperationView != null)
                    {
                        mOperationView.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        mOperationView.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                    }
                }
                return mOperationView;
            }
        }

        public override void Reset()
        {
            // The background image is restored before the panel is torn down.
            SetBackgroundImage();
            if ((object)mOperationView != null)
            {
                fmWPFBase.Interfaces.Destroyable.DestroyElement(mOperationView);
            }
            mOperationView = null;
        }

        public override void Unload()
        {

            base.Unload();
            CallToOperationControl(ID, UnloadID, mOperationView);
            // Reset runs after the unload call, so the control gets the live panel before it is
            // destroyed and the field is cleared.
            Reset();
        }

        public override void PreRelease()
        {

            if ((object)mModelView != null)
            {
                // Removes the subscription made in the constructor so the view no longer calls
                // back into this scene.
                mModelView.SceneReady -= OnSceneReady;
            }
            if ((object)mOperationView != null)
            {
                fmWPFBase.Interfaces.Destroyable.DestroyElement(mOperationView);
            }
        }

        public override void Destroy()
        {
            Dispose();
        }

        ~PrepareInqueueSceneView()
        {
            Dispose(disposing: false);
        }

        public override void Dispose()
        {
            Dispose(disposing: true);
            System.GC.SuppressFinalize(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Only explicit disposal closes and releases the view. The flag skips it on later
                // calls, but base.Dispose is called every time.
                if (disposing && (object)mModelView != null)
                {
                    mModelView.OnClosing();
                    mModelView.Dispose();
                    mModelView = null;
                }
                disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
