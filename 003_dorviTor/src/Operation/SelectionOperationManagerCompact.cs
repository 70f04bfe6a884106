/*
 * Builds and caches the selection panels, one WPF control per kind of selected item, in the
 * inherited mControlMap under fixed lower-case string keys. Each Get method follows the same
 * pattern. It looks up its key, refreshes the cached control from the model and selection on a
 * hit, and otherwise constructs, stores and returns a new control. InitializeControls builds a
 * subset up front, and the rest are made on first request. The Prepare_ variants take a BlankModel
 * and use their own prepare_ keys, so they never share entries with the DomainModel controls.
 */
using System.Collections.Generic;
using System.Windows;
using Sylenix.Dental;
using bridaLia.Controls;
using bridaLia.Operation;
using System.Windows.Controls;

namespace dorviTor.Operation
{
    /// <summary>
    /// Sealed with a private constructor, so CreateManager is the only way to get an instance.
    /// </summary>
    public sealed class SelectionOperationManagerCompact : SelectionOperationManager
    {
        private SelectionOperationManagerCompact()
        {
        }

        public static SelectionOperationManager CreateManager()
        {
            // The return type is the base SelectionOperationManager, so callers see only the base
            // class API.
            return new SelectionOperationManagerCompact();
        }

        //--------------------------------------------------------------------------------------------------------------
        // InitializeControls
        //--------------------------------------------------------------------------------------------------------------
        public override void InitializeControls(DomainModel model)
        {
            // The up-front controls are all built with this empty selection and receive the real
            // one later through UpdateFromModel on a cache hit. Controls not requested here, such
            // as sinter pin, sinter frame, tags, pontic, locator, support structure and bar, are
            // created on their first Get call.
            List<object> selectedObjects = new List<object>(0);
            // The return values are discarded because these calls are made only to fill
            // mControlMap, so later Get calls find a cached control.
            GetEnvironmentControl(model);
            GetNestedPartControl(model, selectedObjects);
            GetPartInfoControl(model, selectedObjects);
            GetConnectorControl(model, selectedObjects);
            GetPreparationLineControl(model, selectedObjects);
            // The hole controls are built directly and not through GetImplantInterfaceControl.
            // With this empty list that method would find no ScrewChannel, return null and create
            // nothing.
            InitImplantInterfaceControls(model, selectedObjects);

        }

        //--------------------------------------------------------------------------------------------------------------
        // GetEnvironmentControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetEnvironmentControl(DomainModel model)
        {
            // On a cache hit the existing control is refreshed and returned, so repeated calls
            // reuse one instance per key. The environment control depends only on the model, so it
            // takes no selection list.
            FrameworkElement control;

            // first check if we already have one.
            if (mControlMap.TryGetValue("environment", out control))
            {
                (control as EnvironmentSelectionControl).UpdateFromModel(model);
                return control;
            }

            // A TryGetValue miss means the key is new, so Add registers the first instance for it.
            control = new EnvironmentSelectionControl(model);
            mControlMap.Add("environment", control);
            return control;

        }

        //--------------------------------------------------------------------------------------------------------------
        // GetNestedPartControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetNestedPartControl(DomainModel model, List<object> selectedObjects)
        {
            // Cached under "nestedpart". The as-cast requires the entry under this key to be a
            // PartSelectionControl, because any other type would give null and the UpdateFromModel
            // call would throw.
            FrameworkElement control;

            // first check if we already have one.
            if (mControlMap.TryGetValue("nestedpart", out control))
            {
                (control as PartSelectionControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            // The constructor receives the current selection, so a freshly built panel shows it
            // without a separate update.
            control = new PartSelectionControl(model, selectedObjects);
            mControlMap.Add("nestedpart", control);
            return control;

        }

        //--------------------------------------------------------------------------------------------------------------
        // GetPartInfoControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetPartInfoControl(DomainModel model, List<object> selectedObjects)
        {
            // Same cache-or-create pattern under "partinfo". The control is refreshed with both
            // the model and the current selection list.
            FrameworkElement control;

            // first check if we already have one.
            if (mControlMap.TryGetValue("partinfo", out control))
            {
                (control as PartInfoControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            // Built once here and stored, then updated on every later request instead of being
            // rebuilt.
            control = new PartInfoControl(model, selectedObjects);
            mControlMap.Add("partinfo", control);
            return control;



        }

        //--------------------------------------------------------------------------------------------------------------
        // GetConnectorControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetConnectorControl(DomainModel model, List<object> selectedObjects)
        {
            // Connector panel cached under "connector". It is pre-built by InitializeControls, so
            // in normal use this method mostly takes the refresh path.
            FrameworkElement control;

            // first check if we already have one.
            if (mControlMap.TryGetValue("connector", out control))
            {
                (control as ConnectorSelectionControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            // A new connector control is created only when the key is absent, for example if
            // InitializeControls has not run.
            control = new ConnectorSelectionControl(model, selectedObjects);
            mControlMap.Add("connector", control);
            return control;



        }

        //--------------------------------------------------------------------------------------------------------------
        // GetSinterpinControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetSinterPinControl(DomainModel model, List<object> selectedObjects)
        {
            // Cached under "sinterpin". InitializeControls does not pre-build it, so the first
            // request constructs it with whatever selection is current then.
            FrameworkElement control;

            // first check if we already have one.
            if (mControlMap.TryGetValue("sinterpin", out control))
            {
                (control as SinterpinSelectionControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new SinterpinSelectionControl(model, selectedObjects);
            mControlMap.Add("sinterpin", control);
            return control;

        }

        //--------------------------------------------------------------------------------------------------------------
        // GetSinterFrameControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetSinterFrameControl(DomainModel model, List<object> selectedObjects)
        {
            // Unlike the other panels, the cached sinter frame control is refreshed through its
            // ViewModel. If that ViewModel is null, the refresh is skipped and the control is
            // returned unchanged.
            FrameworkElement control;

            // first check if we already have one.
            if (mControlMap.TryGetValue("sinterframe", out control))
            {
                (control as SinterframeSelectionControl).ViewModel?.UpdateFromModel(model, selectedObjects);
                return control;
            }

            // The first request builds the sinter frame control with the model and the selection
            // passed in.
            control = new SinterframeSelectionControl(model, selectedObjects);
            mControlMap.Add("sinterframe", control);
            return control;
        }

        //--------------------------------------------------------------------------------------------------------------
        // GetPartTagControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetPartTagControl(DomainModel model, List<object> selectedObjects)
        {
            // Part tag panel cached under "parttag" and created lazily on first request.
            FrameworkElement control;

            // first check if we already have one.
            if (mControlMap.TryGetValue("parttag", out control))
            {
                (control as PartTagSelectionControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new PartTagSelectionControl(model, selectedObjects);
            mControlMap.Add("parttag", control);
            return control;



        }

        //--------------------------------------------------------------------------------------------------------------
        // GetPreparationLineControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetPreparationLineControl(DomainModel model, List<object> selectedObjects)
        {
            // Preparation line panel cached under "prepline". It is pre-built by
            // InitializeControls with an empty selection and filled on later calls.
            FrameworkElement control;

            // first check if we already have one.
            if (mControlMap.TryGetValue("prepline", out control))
            {
                (control as PreparationLineSelectionControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new PreparationLineSelectionControl(model, selectedObjects);
            mControlMap.Add("prepline", control);
            return control;



        }

        //--------------------------------------------------------------------------------------------------------------
        // GetFeatureCurveControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetFeatureCurveControl(DomainModel model, List<object> selectedObjects)
        {
            // Feature curve panel cached under "featurecurve" and not pre-built, so the first call
            // creates it.
            FrameworkElement control;

            // first check if we already have one.
            if (mControlMap.TryGetValue("featurecurve", out control))
            {
                (control as FeatureCurveSelectionControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new FeatureCurveSelectionControl(model, selectedObjects);
            mControlMap.Add("featurecurve", control);
            return control;
        }

        //--------------------------------------------------------------------------------------------------------------
        // GetImplantInterfaceControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetImplantInterfaceControl(DomainModel model, List<object> selectedObjects)
        {
            // Only the first selected item decides which panel is used. For a null list,
            // selectedObjects?.Count is null and null > 0 is false, so selectedObject becomes
            // null, just as it does for an empty list.
            object selectedObject = (selectedObjects?.Count > 0) ? selectedObjects[0] : null;
            // Any selection that is not a ScrewChannel, including no selection, skips to return
            // null, so callers must accept a null control.
            if (selectedObject is ScrewChannel channel)
            {
                FrameworkElement control = null;
                // ImplantHole channels get the implant interface panel under "implantinterface",
                // and every other channel type shares the generic hole panel under "anyhole".
                if (channel.Type == ScrewChannelType.ImplantHole)
                {
                    // first check if we already have one
                    if (mControlMap.TryGetValue("implantinterface", out control))
                    {
                        (control as ImplantInterfaceSelectionControl).UpdateFromModel(model, selectedObjects);
                        return control;
                    }

                    // This path is reached only when the key is absent. After
                    // InitImplantInterfaceControls has run, both keys already exist and the
                    // refresh branches return earlier.
                    control = new ImplantInterfaceSelectionControl(model, selectedObjects);
                    mControlMap.Add("implantinterface", control);
                }
                else
                {
                    // first check if we already have one
                    if (mControlMap.TryGetValue("anyhole", out control))
                    {
                        (control as HoleSelectionControl).UpdateFromModel(model, selectedObjects);
                        return control;
                    }

                    // Non-implant channels all reuse this single HoleSelectionControl instance
                    // once it exists.
                    control = new HoleSelectionControl(model, selectedObjects);
                    mControlMap.Add("anyhole", control);
                }
                // Both creation branches end here with the new control, and cache hits have
                // already returned inside their branch.
                return control;
            }

            // A non-channel or empty selection gets no hole panel at all.
            return null;
        }

        /// <summary>
        /// Creates both screw-channel panels with the given selection and registers them under
        /// "implantinterface" and "anyhole". After that, the first GetImplantInterfaceControl call
        /// finds its control cached whichever channel type is selected. Unlike the Get methods, it
        /// does not look in the map first.
        /// </summary>
        private void InitImplantInterfaceControls(DomainModel model, List<object> selectedObjects)
        {
            FrameworkElement control = new ImplantInterfaceSelectionControl(model, selectedObjects);
            mControlMap.Add("implantinterface", control);
            // The local variable is reused for the second control, and the first one is already
            // stored under its key.
            control = new HoleSelectionControl(model, selectedObjects);
            mControlMap.Add("anyhole", control);
        }

        //--------------------------------------------------------------------------------------------------------------
        // GetPonticControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetPonticControl(DomainModel model, List<object> selectedObjects)
        {
            // Pontic panel cached under "pontic" and created on first request.
            FrameworkElement control;

            // first check if we already have one.
            if (mControlMap.TryGetValue("pontic", out control))
            {
                (control as PonticSelectionControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            // Built with the current selection, then reused and refreshed on every later call.
            control = new PonticSelectionControl(model, selectedObjects);
            mControlMap.Add("pontic", control);
            return control;



        }

        //--------------------------------------------------------------------------------------------------------------
        // GetLocatorControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetLocatorControl(DomainModel model, List<object> selectedObjects)
        {
            // Locator panel cached under "locator", following the same cache-or-create pattern.
            FrameworkElement control;

            // first check if we already have one.
            if (mControlMap.TryGetValue("locator", out control))
            {
                (control as LocatorSelectionControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new LocatorSelectionControl(model, selectedObjects);
            mControlMap.Add("locator", control);
            return control;



        }

        //--------------------------------------------------------------------------------------------------------------
        // GetLabeledTagControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetLabeledTagControl(DomainModel model, List<object> selectedObjects)
        {
            // Labeled tag panel cached under "labeledtag". It is kept separate from the "parttag"
            // panel, so each keeps its own instance.
            FrameworkElement control;

            // first check if we already have one.
            if (mControlMap.TryGetValue("labeledtag", out control))
            {
                (control as LabeledTagSelectionControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new LabeledTagSelectionControl(model, selectedObjects);
            mControlMap.Add("labeledtag", control);
            return control;



        }

        //--------------------------------------------------------------------------------------------------------------
        // GetSupportStructureControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetSupportStructureControl(DomainModel model, List<object> selectedObjects)
        {
            // Support structure panel cached under "supportstructure" and created lazily on first
            // request.
            FrameworkElement control;

            // first check if we already have one.
            if (mControlMap.TryGetValue("supportstructure", out control))
            {
                (control as SupportStructureSelectionControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new SupportStructureSelectionControl(model, selectedObjects);
            mControlMap.Add("supportstructure", control);
            return control;
        }

        //--------------------------------------------------------------------------------------------------------------
        // GetBarControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetBarControl(DomainModel model, List<object> selectedObjects)
        {
            // Bar panel cached under "bar". A later call refreshes it with the new model and
            // selection and does not rebuild it.
            FrameworkElement control;

            // first check if we already have one
            if (mControlMap.TryGetValue("bar", out control))
            {
                (control as BarSelectionControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new BarSelectionControl(model, selectedObjects);
            mControlMap.Add("bar", control);
            return control;
        }

        //--------------------------------------------------------------------------------------------------------------
        // GetPrepare_PreparationLineControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetPrepare_PreparationLineControl(BlankModel model, List<object> selectedObjects)
        {
            // BlankModel counterpart of GetPreparationLineControl. It uses a different control
            // type under "prepare_prepline", so the DomainModel and BlankModel panels for
            // preparation lines each keep their own instance.
            FrameworkElement control;

            // first check if we already have one.
            if (mControlMap.TryGetValue("prepare_prepline", out control))
            {
                (control as PreparationLineSelectionPrepareControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            // None of the prepare_ panels are built by InitializeControls, so the first request
            // always takes this creation path.
            control = new PreparationLineSelectionPrepareControl(model, selectedObjects);
            mControlMap.Add("prepare_prepline", control);
            return control;
        }

        //--------------------------------------------------------------------------------------------------------------
        // GetPrepare_FeatureCurveControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetPrepare_FeatureCurveControl(BlankModel model, List<object> selectedObjects)
        {
            // BlankModel feature curve panel, cached under "prepare_featurecurve" and kept apart
            // from the DomainModel "featurecurve" entry.
            FrameworkElement control;

            // first check if we already have one
            if (mControlMap.TryGetValue("prepare_featurecurve", out control))
            {
                (control as FeatureCurveSelectionPrepareControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new FeatureCurveSelectionPrepareControl(model, selectedObjects);
            mControlMap.Add("prepare_featurecurve", control);
            return control;
        }

        //--------------------------------------------------------------------------------------------------------------
        // GetPrepare_ImplantInterfaceControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetPrepare_ImplantInterfaceControl(BlankModel model, List<object> selectedObjects)
        {
            // Same routing as GetImplantInterfaceControl, using the first selected item, but with
            // a BlankModel, the Prepare control types and prepare_ keys. A null or empty list
            // gives a null selectedObject.
            object selectedObject = (selectedObjects?.Count > 0) ? selectedObjects[0] : null;
            if (selectedObject is ScrewChannel channel)
            {
                FrameworkElement control = null;
                // ImplantHole channels use "prepare_implantinterface", and every other channel
                // type shares "prepare_anyhole".
                if (channel.Type == ScrewChannelType.ImplantHole)
                {
                    // first check if we already have one
                    if (mControlMap.TryGetValue("prepare_implantinterface", out control))
                    {
                        (control as ImplantInterfaceSelectionPrepareControl).UpdateFromModel(model, selectedObjects);
                        return control;
                    }

                    // Nothing pre-builds the prepare_ hole panels, so the first ImplantHole
                    // selection creates this one.
                    control = new ImplantInterfaceSelectionPrepareControl(model, selectedObjects);
                    mControlMap.Add("prepare_implantinterface", control);
                }
                else
                {
                    // first check if we already have one
                    if (mControlMap.TryGetValue("prepare_anyhole", out control))
                    {
                        (control as HoleSelectionPrepareControl).UpdateFromModel(model, selectedObjects);
                        return control;
                    }

                    // Shared by all non-implant channel types once it has been created.
                    control = new HoleSelectionPrepareControl(model, selectedObjects);
                    mControlMap.Add("prepare_anyhole", control);
                }
                return control;
            }

            // Selections that are not a ScrewChannel get no prepare hole panel, and the method
            // returns null.
            return null;


        }

        //--------------------------------------------------------------------------------------------------------------
        // GetPrepare_PonticControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetPrepare_PonticControl(BlankModel model, List<object> selectedObjects)
        {
            // BlankModel pontic panel, cached under "prepare_pontic" and created on first request.
            FrameworkElement control;

            // first check if we already have one.
            if (mControlMap.TryGetValue("prepare_pontic", out control))
            {
                (control as PonticSelectionPrepareControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new PonticSelectionPrepareControl(model, selectedObjects);
            mControlMap.Add("prepare_pontic", control);
            return control;
        }

        //--------------------------------------------------------------------------------------------------------------
        // GetPrepare_LocatorControl
        //--------------------------------------------------------------------------------------------------------------
        protected override FrameworkElement GetPrepare_LocatorControl(BlankModel model, List<object> selectedObjects)
        {
            // BlankModel locator panel, cached under "prepare_locator", following the same
            // cache-or-create pattern as the rest.
            FrameworkElement control;

            // first check if we already have one.
            if (mControlMap.TryGetValue("prepare_locator", out control))
            {
                (control as LocatorSelectionPrepareControl).UpdateFromModel(model, selectedObjects);
                return control;
            }

            control = new LocatorSelectionPrepareControl(model, selectedObjects);
            mControlMap.Add("prepare_locator", control);
            return control;
        }
    }
}
