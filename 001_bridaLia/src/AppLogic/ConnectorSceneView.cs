/*
 * Drives the connector scene using the selection, domain model and model view handed in through
 * the nesting base constructor. It adds only its own label and a panel that is built on demand
 * from the operation control under the scene ID. The panel is passed back to the control on Unload
 * and destroyed on Reset or PreRelease. Dispose closes the given model view once, sets it to null
 * and then chains to the base dispose.
 */
namespace bridaLia.AppLogic
{
    public class ConnectorSceneView : NestingSceneView
    {
        public const string SceneID = "connector";

        private Sylenix.Utils.LocString mLabel;

        private System.Windows.FrameworkElement mOperationView;

        private bool disposed;

        public override string ID => SceneID;

        public override Sylenix.Utils.LocString Label
        {
            get
            {
                if ((object)mLabel == null)
                {
                    // Built once on first read and cached.
                    mLabel = new Sylenix.Utils.LocString("Milling_Connectors", "Connectors");
                }
                return mLabel;
            }
        }

        public ConnectorSceneView(Sylenix.Dental.ObjectSelection selection, Sylenix.Dental.DomainModel model, fmInterfaceBase.Interaction.Graphics.IModelView modelView)
            : base(selection, model, modelView)
        {
        }

        public override System.Windows.UIElement OperationView
        {
            get
            {
                if ((object)mOperationView == null)
                {
                    // A null result, or one that is not a FrameworkElement, leaves the field null,
                    // so the control is asked again on the next read.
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
            if ((object)mOperationView != null)
            {
                fmWPFBase.Interfaces.Destroyable.DestroyElement(mOperationView);
            }
            // Nulling after destruction lets the next OperationView read create a new panel.
            mOperationView = null;
        }

        public override void Unload()
        {

            base.Unload();
            // The control receives the current panel, which may be null, only after base.Unload
            // has run.
            CallToOperationControl(ID, UnloadID, mOperationView);
        }

        public override void PreRelease()
        {

            if ((object)mModelView != null)
            {
                // Removing a handler that was never added does nothing in C#, so this is harmless
                // here even though this constructor path does not subscribe.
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

        ~ConnectorSceneView()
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
                // Only the explicit Dispose path closes and releases the view. The finalizer just
                // sets the flag, and base.Dispose is still called on every call.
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
