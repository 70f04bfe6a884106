/*
 * Drives the "blank" scene, which holds two scenes at once. The selection, domain model and model
 * view passed last go to the nesting base class. A second set for the tray (selection, blank model
 * and model view) is kept in its own fields and exposed read-only. The operation panel is built on
 * first read by asking the operation control for the element under this scene's ID, and is
 * destroyed on Reset or PreRelease. Disposal closes only the main model view, guarded by this
 * class's flag, and then runs the base dispose.
 */
namespace bridaLia.AppLogic
{
    public class BlankSceneView : NestingSceneView
    {
        public const string SceneID = "blank";

        /// <summary>
        /// Created on the first Label read and reused after that.
        /// </summary>
        private Sylenix.Utils.LocString mLabel;

        protected fmInterfaceBase.Interaction.Graphics.IModelView mModelViewTray;

        protected Sylenix.Dental.ObjectSelection mObjectSelectionTray;

        protected Sylenix.Dental.BlankModel mModelTray;

        protected fmInterfaceBase.Commands.CommandContext mCommandContextTray;

        private System.Windows.FrameworkElement mOperationView;

        private bool disposed;

        public override string ID => SceneID;

        public override Sylenix.Utils.LocString Label
        {
            get
            {
                // The cast to object forces a plain reference check and bypasses any equality
                // operator LocString may define.
                if ((object)mLabel == null)
                {
                    mLabel = new Sylenix.Utils.LocString("Form_Dialog_LoadBlank", "Load blank");
                }
                return mLabel;
            }
        }

        public fmInterfaceBase.Interaction.Graphics.IModelView ModelViewTray => mModelViewTray;

        public Sylenix.Dental.ObjectSelection ObjectSelectionTray => mObjectSelectionTray;

        public Sylenix.Dental.BlankModel ModelTray => mModelTray;

        /// <summary>
        /// Virtual so a derived scene can return false; this class always asks for the split
        /// layout.
        /// </summary>
        public virtual bool UseSplitScreen => true;

        public fmInterfaceBase.Commands.CommandContext CommandContextTray
        {
            get
            {
                // The context is built once, around whatever ModelViewTray holds at the first
                // read. Assigning a new tray view later does not rebuild it.
                if ((object)mCommandContextTray == null)
                {
                    mCommandContextTray = new fmInterfaceBase.Commands.CommandContext(ModelViewTray);
                }
                return mCommandContextTray;
            }
        }

        public BlankSceneView(Sylenix.Dental.ObjectSelection selectionTray, Sylenix.Dental.BlankModel modelTray, fmInterfaceBase.Interaction.Graphics.IModelView modelViewTray, Sylenix.Dental.ObjectSelection selection, Sylenix.Dental.DomainModel model, fmInterfaceBase.Interaction.Graphics.IModelView modelView)
            : base(selection, model, modelView)
        {
            // The tray objects stay separate from the main trio given to the base constructor.
            // That constructor only stores the trio and does not subscribe to SceneReady.
            mObjectSelectionTray = selectionTray;
            mModelTray = modelTray;
            mModelViewTray = modelViewTray;
        }

        public void DisableTrayBackgroundImage()
        {
            if ((object)ModelViewTray != null)
            {
                byte[] array = null;
                // Calls the tray view with doSet false, zero numeric arguments and a null buffer
                // passed by reference. Nothing happens when there is no tray view.
                ModelViewTray.SetBackgroundImageData(doSet: false, 0.0, 0, 0, ref array, 0, 0);
            }
        }

        public override System.Windows.UIElement OperationView
        {
            get
            {
                if ((object)mOperationView == null)
                {
                    // If the control returns null or anything that is not a FrameworkElement, the
                    // field stays null and the next read asks again.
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
            // Clearing the field after destroying the element makes the next OperationView read
            // build a fresh panel.
            mOperationView = null;
        }

        public override void Unload()
        {

            base.Unload();
            // After the base unload, the current panel, possibly null, is handed to the operation
            // control. Unlike Reset, this leaves the panel in place.
            CallToOperationControl(ID, UnloadID, mOperationView);
        }

        public override void PreRelease()
        {

            if ((object)mModelView != null)
            {
                // Removing a handler that was never added does nothing in C#, so this is harmless
                // on the constructor path that never subscribes.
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

        ~BlankSceneView()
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
            // The flag keeps the model view from being closed twice, but base.Dispose below still
            // runs on every call. From the finalizer only the flag is set and the managed view is
            // left alone. After this step mModelView is null, so the base class's own close step
            // finds nothing to close.
            if (!disposed)
            {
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
