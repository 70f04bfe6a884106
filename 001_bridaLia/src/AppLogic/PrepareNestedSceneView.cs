/*
 * Drives the "prepareNested" scene, which takes parts chosen in the nesting scene and adds them to
 * its own blank model, shown in an OpenGL view in prepare mode. HandlePartsToPrepareModel collects
 * nesting parts from FeatureDataObjects, or from the nesting selection when that yields none. For
 * each part it adds the part's Part here, selects the new entry, turns off dependent updates on
 * the nesting part and reselects it in nesting. Unload reverses this: it clears this selection,
 * unlinks every part from the blank model and turns dependent updates back on. IsSceneReady, set
 * by SceneReady, decides whether adding parts also reframes the camera.
 */
namespace bridaLia.AppLogic
{
    public class PrepareNestedSceneView : SceneView
    {
        public const string SceneID = "prepareNested";

        private Sylenix.Utils.LocString mLabel;

        protected Sylenix.Dental.BlankModel mModel;

        private System.Windows.FrameworkElement mOperationView;

        private bool disposed;

        /// <summary>
        /// Holds the nesting parts whose UpdateDependents was turned off, in order of addition.
        /// Parts are added once per hit, so one part can appear more than once.
        /// </summary>
        private readonly System.Collections.Generic.List<Sylenix.Dental.NestedPart> mDisabledParts = new System.Collections.Generic.List<Sylenix.Dental.NestedPart>();

        public override string ID => SceneID;

        public override Sylenix.Utils.LocString Label
        {
            get
            {
                if ((object)mLabel == null)
                {
                    mLabel = new Sylenix.Utils.LocString("Practicelab_Prepare_Label", "Prepare");
                }
                return mLabel;
            }
        }

        public Sylenix.Dental.BlankModel Model => mModel;

        public PrepareNestedSceneView()
        {
            mObjectSelection = new Sylenix.Dental.ObjectSelection();
            mModel = new Sylenix.Dental.BlankModel(bSceneLight: true);
            mModelView = new fmWPFApp.Interaction.WPF.WPFOpenGLModelView(Model, ObjectSelection);
            if ((object)mModelView.Controller != null)
            {
                (mModelView.Controller as fmWPFApp.Interaction.WPF.WPFOpenGLController).IsPrepareMode = true;
            }

            (mModelView as System.Windows.FrameworkElement).HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            (mModelView as System.Windows.FrameworkElement).VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            mModelView.SceneReady += OnSceneReady;
        }

        /// <summary>
        /// Becomes true on the first SceneReady and is never set back, so it stays true across
        /// later Unload calls.
        /// </summary>
        public bool IsSceneReady { get; private set; }

        protected override void OnSceneReady()
        {
            base.OnSceneReady();
            // The flag is set after the base handler has run.
            IsSceneReady = true;
        }

        public override System.Windows.UIElement OperationView
        {
            get
            {
                if ((object)mOperationView == null)
                {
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

        /// <summary>
        /// Input for HandlePartsToPrepareModel. When it is null, or none of its entries leads to a
        /// part, the nesting selection is used instead.
        /// </summary>
        public System.Collections.Generic.List<object> FeatureDataObjects { get; set; }
        public void HandlePartsToPrepareModel()
        {              
            var list = new System.Collections.Generic.List<Sylenix.Dental.NestedPart>();
            // The nesting scene comes from the handler singleton. Without it, DomainObject entries
            // find no part and there is no nesting selection to read, clear or refill.
            NestingSceneView nestingSceneView = ModelViewHandler.Instance?.NestingSceneView;
            if (FeatureDataObjects != null)
            {
                Sylenix.Dental.DomainModel domainModel = nestingSceneView?.Model;
                foreach (var data in FeatureDataObjects)
                {
                    if (data != null)
                    {
                        // A DomainObject is mapped to its owning part through the nesting domain
                        // model. An IDomainChild is mapped through its parent. Both checks run, so
                        // an object matching both can add a part twice.
                        if (data is Sylenix.Dental.DomainObject domainObject)
                        {
                            Sylenix.Dental.NestedPart nestedPart = domainModel?.FindPartOf(domainObject);
                            if (nestedPart != null)
                            {
                                list.Add(nestedPart);
                            }
                        }

                        if (data is Sylenix.Dental.IDomainChild domainChild)
                        {
                            Sylenix.Dental.NestedPart nestedPart = domainChild.DomainParent as Sylenix.Dental.NestedPart;
                            if (nestedPart != null)
                            {
                                list.Add(nestedPart);
                            }
                        }
                    }
                }
            }
            // The fallback runs only when nothing at all was found above. Selected NestedParts
            // count directly, and selected children count through their parent part.
            if (list.Count == 0)
            {
                var  nestingSelectedobjects = nestingSceneView?.ObjectSelection;
                if (nestingSelectedobjects != null)
                {
                    object[] nestingSelectedobjectsarr = nestingSelectedobjects.GetObjects();
                    if (nestingSelectedobjectsarr != null)
                    {
                        foreach (object obj in nestingSelectedobjectsarr)
                        {
                            if (obj != null)
                            {
                                if (obj is Sylenix.Dental.NestedPart nestedPart)
                                {
                                    list.Add(nestedPart);
                                }

                                if (obj is Sylenix.Dental.IDomainChild domainChild)
                                {
                                    Sylenix.Dental.NestedPart parentPart = domainChild.DomainParent as Sylenix.Dental.NestedPart;
                                    if (parentPart != null)
                                    {
                                        list.Add(parentPart);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //Should clear selection of nesting scene
            Sylenix.Dental.ObjectSelection selection = nestingSceneView?.ObjectSelection;
            // Clearing before the loop leaves nesting selecting only the parts being prepared. If
            // the data maps to parts A and B, nesting ends with A and B selected and this view
            // holds two new selected parts.
            selection?.Clear();
            foreach (Sylenix.Dental.NestedPart part in list)
            {
                if (part != null)
                {
                    Sylenix.Dental.BlankModel blankModel = mModel;
                    // AddPart receives the nesting part's Part and returns the NestedPart that
                    // belongs to this blank model, and that one is selected here. There is no
                    // duplicate check, so a part listed twice is added twice.
                    Sylenix.Dental.NestedPart lastPart = blankModel.AddPart(part.Part);
                    mObjectSelection.Add(lastPart);
                    // Dependent updates stay off on the nesting part while it is being prepared;
                    // Unload turns them back on for every part sent to the tray.
                    part.UpdateDependents = false;
                    // Recording the part lets Unload turn its updates back on even if it is no
                    // longer selected in nesting.
                    mDisabledParts.Add(part);
                    selection?.Add(part);
                }
            }

            // Before the first SceneReady the camera is left as it is.
            if (IsSceneReady)
            {
                SetViewToObject(true);
            }
        }

        /// <summary>
        /// Does nothing unless the view, its controller and its scene all exist. The immediate
        /// branch sets a top view from a default matrix and point and zooms to fit. Otherwise the
        /// non-immediate calls run, with direction vector (1, 0, 0).
        /// </summary>
        private  void SetViewToObject(bool immediate)
        {
            if ((object)ModelView != null && (object)ModelView.Controller != null && (object)ModelView.Controller.Scene != null)
            {
                if (immediate)
                {
                    ModelView.Controller.Scene.SetTopViewImmediate(new Sylenix.Geo.Matrix3d(), new Sylenix.Geo.Point3d());
                    ModelView.Controller.Scene.ZoomAllImmediate();
                    return;
                }
                ModelView.Controller.Scene.SetTopView(new Sylenix.Geo.Matrix3d(), new Sylenix.Geo.Point3d(), new Sylenix.Geo.Vector3d(1.0, 0.0, 0.0));
                ModelView.Controller.Scene.ZoomAll();
            }
        }

        public override void Reset()
        {
            // The background image is restored before the panel is destroyed and the field cleared
            // for a fresh build.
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
            // The control gets the live panel first, and Reset then destroys it, before any part
            // is removed.
            Reset();          
            if (ObjectSelection != null)
            {
                // The selection here is cleared before unlinking, so no selected entry refers to a
                // part that has been taken out.
                ObjectSelection.Clear();
            }
            
            if (Model != null)
            {
                // Every part in the blank model is unlinked, not only those from the last
                // HandlePartsToPrepareModel call.
                Sylenix.Dental.NestedPart[] parts = Model.GetParts();
                if (parts != null)
                {
                    foreach (Sylenix.Dental.NestedPart part in parts)
                    {
                        if (part != null)
                        {
                            Model.UnlinkNestedPart(part);
                        }
                    }
                }
            }
            
            // Re-enables dependent updates that HandlePartsToPrepareModel turned off.
            foreach (Sylenix.Dental.NestedPart disabledPart in mDisabledParts)
            {
                disabledPart.UpdateDependents = true;
            }
            // Emptying the list keeps a later Unload from touching parts from an earlier round.
            mDisabledParts.Clear();

            // Also re-enables dependent updates on parts still selected in nesting.
            Sylenix.Dental.ObjectSelection objectSelection = ModelViewHandler.Instance?.NestingSceneView?.ObjectSelection;
            // Only objects selected directly as NestedPart are handled. Children selected in
            // nesting are not mapped to their parent here.
            if (objectSelection != null)
            {
                object[] selectedObjects = objectSelection.GetObjects();
                if (selectedObjects != null)
                {
                    foreach (object obj in selectedObjects)
                    {
                        if (obj != null)
                        {
                            if (obj is Sylenix.Dental.NestedPart nestedPart)
                            {
                                nestedPart.UpdateDependents = true;
                            }
                        }
                    }
                }
            }
        }

        public override void PreRelease()
        {
            if (mModelView != null)
            {
                // Removes the constructor's subscription before the panel is destroyed.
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

        ~PrepareNestedSceneView()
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
                // Explicit disposal closes and drops the view once. Repeat calls skip this step
                // but still call base.Dispose.
                if (disposing && mModelView != null)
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
