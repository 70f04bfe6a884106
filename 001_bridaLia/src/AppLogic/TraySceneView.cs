/*
 * Drives the scene registered as "prepare". It owns a selection, a blank model with scene light
 * and an OpenGL model view in prepare mode, and subscribes to SceneReady. The operation panel is
 * created on first read from the operation control under the scene ID. On Unload the panel is
 * handed back to that control and then destroyed through Reset, which also restores the background
 * image. ResetModel empties the tray, and disposal closes the model view once before chaining to
 * the base.
 */
namespace bridaLia.AppLogic
{
    public class TraySceneView : SceneView
    {
        /// <summary>
        /// The scene ID differs from the other prepare scenes, even though the label key below is
        /// the same.
        /// </summary>
        public const string SceneID = "prepare";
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
                    // Built on first read and cached.
                    mLabel = new Sylenix.Utils.LocString("Practicelab_Prepare_Label", "Prepare");
                }
                return mLabel;
            }
        }

        public Sylenix.Dental.BlankModel Model => mModel;

        public TraySceneView()
        {
            mObjectSelection = new Sylenix.Dental.ObjectSelection();
            mModel = new Sylenix.Dental.BlankModel(bSceneLight: true);
            // The view needs the model and selection created just above, so they must come first.
            mModelView = new fmWPFApp.Interaction.WPF.WPFOpenGLModelView(Model, ObjectSelection);
            // Prepare mode is switched on only when a controller exists, through a cast to the
            // OpenGL controller type.
            if ((object)mModelView.Controller != null)
            {
                (mModelView.Controller as fmWPFApp.Interaction.WPF.WPFOpenGLController).IsPrepareMode = true;
            }

            (mModelView as System.Windows.FrameworkElement).HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            (mModelView as System.Windows.FrameworkElement).VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            mModelView.SceneReady += OnSceneReady;
        }

        public override System.Windows.UIElement OperationView
        {
            get
            {
                if ((object)mOperationView == null)
                {
                    // Only a FrameworkElement result is kept. Otherwise the field stays null and
                    // the next read asks again.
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
            // The background image is restored first, and then the panel is destroyed and the
            // field cleared so the next read rebuilds it.
            SetBackgroundImage();
            if ((object)mOperationView != null)
            {
                fmWPFBase.Interfaces.Destroyable.DestroyElement(mOperationView);
            }
            mOperationView = null;
        }

        /// <summary>Empties the tray.</summary>
        public void ResetModel()
        {
            ClearParts();
        }

        public override void Unload()
        {

            base.Unload();
            CallToOperationControl(ID, UnloadID, mOperationView);
            // Reset follows the unload call, so the control sees the panel before it is destroyed.
            Reset();
        }

        public override void PreRelease()
        {

            if ((object)mModelView != null)
            {
                // Removes the constructor's SceneReady subscription before the panel is torn down.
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

        ~TraySceneView()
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
                // Only the explicit Dispose path closes and releases the view. The finalizer only
                // sets the flag, and base.Dispose runs on every call.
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
