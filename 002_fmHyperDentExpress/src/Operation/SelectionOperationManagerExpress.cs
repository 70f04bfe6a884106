/*
 * Supplies the Express program's panels for selected objects to the base selection manager. Each
 * override passes a key, a constructor and an update call to one generic helper, which caches the
 * panel in the inherited control map. The first request for a key builds the panel from the model
 * and selection. Every later request updates the stored panel and returns that same instance.
 * Instances come only from CreateManager, because the constructor is private.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Sylenix.Dental;
using bridaLia.Controls;
using bridaLia.Operation;

namespace fmHyperDentExpress.Operation
{
    /// <summary>
    /// Panels shown in the Express program for the selected objects; each panel is made once and then updated.
    /// </summary>
    public sealed class SelectionOperationManagerExpress : SelectionOperationManager
    {
        private SelectionOperationManagerExpress()
        {
        }

        public static SelectionOperationManagerExpress CreateManager()
        {
            return new SelectionOperationManagerExpress();
        }

        /// <summary>
        /// Looks the key up in mControlMap and returns a cached panel of type T after updating it
        /// with the current model and selection. Otherwise create builds a new panel, which gets
        /// that state through its constructor, so update is not called on it.
        /// </summary>
        private FrameworkElement Get<T>(string key, Func<T> create, Action<T> update) where T : FrameworkElement
        {
            if (mControlMap.TryGetValue(key, out FrameworkElement control) && control is T known)
            {
                update(known);
                return known;
            }
            T created = create();
            // Stores the new panel under the key and replaces any entry whose control is not a T,
            // so the next call for that key takes the update path.
            mControlMap[key] = created;
            return created;
        }

        protected override FrameworkElement GetEnvironmentControl(DomainModel model)
        {
            // The environment panel depends on the model only, so the selected objects are not
            // passed to it.
            return Get(EnvironmentID, () => new EnvironmentSelectionControl(model), c => c.UpdateFromModel(model));
        }

        protected override FrameworkElement GetNestedPartControl(DomainModel model, List<object> selectedObjects)
        {
            return Get(NestedPartID, () => new PartSelectionControl(model, selectedObjects), c => c.UpdateFromModel(model, selectedObjects));
        }

        protected override FrameworkElement GetPartInfoControl(DomainModel model, List<object> selectedObjects)
        {
            return Get(PartInfoID, () => new PartInfoControl(model, selectedObjects), c => c.UpdateFromModel(model, selectedObjects));
        }

        protected override FrameworkElement GetConnectorControl(DomainModel model, List<object> selectedObjects)
        {
            return Get(ConnectorID, () => new ConnectorSelectionControl(model, selectedObjects), c => c.UpdateFromModel(model, selectedObjects));
        }

        protected override FrameworkElement GetSinterPinControl(DomainModel model, List<object> selectedObjects)
        {
            return Get(SinterPinID, () => new SinterpinSelectionControl(model, selectedObjects), c => c.UpdateFromModel(model, selectedObjects));
        }

        protected override FrameworkElement GetSinterFrameControl(DomainModel model, List<object> selectedObjects)
        {
            return Get(SinterFrameID, () => new SinterframeSelectionControl(model, selectedObjects), c => c.UpdateFromModel(model, selectedObjects));
        }

        protected override FrameworkElement GetPartTagControl(DomainModel model, List<object> selectedObjects)
        {
            return Get(PartTagID, () => new PartTagSelectionControl(model, selectedObjects), c => c.UpdateFromModel(model, selectedObjects));
        }

        protected override FrameworkElement GetPrepare_PreparationLineControl(BlankModel model, List<object> selectedObjects)
        {
            return Get(Prepare_PreparationLineID, () => new PreparationLineSelectionPrepareControl(model, selectedObjects), c => c.UpdateFromModel(model, selectedObjects));
        }

        protected override FrameworkElement GetPrepare_FeatureCurveControl(BlankModel model, List<object> selectedObjects)
        {
            return Get(Prepare_FeatureCurveID, () => new FeatureCurveSelectionPrepareControl(model, selectedObjects), c => c.UpdateFromModel(model, selectedObjects));
        }

        /// <summary>An implant interface has its panel, any other hole or screw channel the hole panel (as in the compact program).</summary>
        protected override FrameworkElement GetPrepare_ImplantInterfaceControl(BlankModel model, List<object> selectedObjects)
        {
            // Only the first selected object decides the panel. A null or empty selection, or a
            // first object that is not a ScrewChannel, yields no panel.
            if (!((selectedObjects?.Count > 0 ? selectedObjects[0] : null) is ScrewChannel channel))
                return null;
            // Implant holes and other channel types use separate keys, so each keeps its own
            // cached panel. For example, selecting an implant hole after another screw channel
            // builds or updates the implant panel, while the hole panel stays stored under its own
            // key.
            if (channel.Type == ScrewChannelType.ImplantHole)
                return Get(Prepare_ImplantInterfaceID, () => new ImplantInterfaceSelectionPrepareControl(model, selectedObjects), c => c.UpdateFromModel(model, selectedObjects));
            return Get(Prepare_AnyHoleID, () => new HoleSelectionPrepareControl(model, selectedObjects), c => c.UpdateFromModel(model, selectedObjects));
        }

        protected override FrameworkElement GetPrepare_PonticControl(BlankModel model, List<object> selectedObjects)
        {
            return Get(Prepare_PonticID, () => new PonticSelectionPrepareControl(model, selectedObjects), c => c.UpdateFromModel(model, selectedObjects));
        }
    }
}
