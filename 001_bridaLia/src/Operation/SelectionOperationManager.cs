/*
 * Chooses which WPF control to show for the current selection. A derived class registers a factory
 * through the static CreateSelectionOperationManager event, and Instance builds the single shared
 * manager from it on first access. GetSelectionOperationControl and GetSelectionPrepareControl
 * look at the exact runtime type of the first selected object and call the matching virtual
 * getter. Every getter returns null in this class, so a derived class supplies the actual controls
 * by overriding them. The operation dispatcher falls back to the environment control when nothing
 * is found, and the prepare dispatcher has no such fallback.
 */
using System;
using System.Collections.Generic;
using Sylenix.Dental;
using InfoBox;
using System.Windows;

namespace bridaLia.Operation
{
    /// <summary>
    /// The protected constructor leaves creation to derived classes.
    /// </summary>
    public abstract class SelectionOperationManager
    {
        private static SelectionOperationManager mInstance;
        public static SelectionOperationManager Instance
        {
            // While no handler is attached to the factory event, this returns null and tries again
            // on the next access; once created, the instance is kept and the event is not raised
            // again. With several handlers attached, the delegate call returns the last handler's
            // result.
            get
            {
                if (mInstance == null)
                {
                    if (CreateSelectionOperationManager != null)
                        mInstance = CreateSelectionOperationManager();
                }
                return mInstance;
            }
        }
        /// <summary>
        /// Factory signature for the event below; a handler returns the manager that Instance will
        /// hold.
        /// </summary>
        public delegate SelectionOperationManager CreateSelectionOperationManagerHandler();
        public static event CreateSelectionOperationManagerHandler CreateSelectionOperationManager;

        /// <summary>
        /// Created empty in the constructor and open to derived classes; it maps string keys to
        /// controls.
        /// </summary>
        protected Dictionary<string, FrameworkElement> mControlMap;
        /// <summary>
        /// Identifier strings for derived classes; the Prepare_ group repeats the part, prep line,
        /// feature curve, implant interface, hole and pontic ids with a prepare_ prefix.
        /// </summary>
        protected const string EnvironmentID = "environment";
        protected const string NestedPartID = "nestedpart";
        protected const string PartInfoID = "partinfo";
        protected const string ConnectorID = "connector";
        protected const string SinterPinID = "sinterpin";
        protected const string SinterFrameID = "sinterframe";
        protected const string PartTagID = "parttag";
        protected const string PreparationLineID = "prepline";
        protected const string FeatureCurveID = "featurecurve";
        protected const string ImplantInterfaceID = "implantinterface";
        protected const string AnyHoleID = "anyhole";
        protected const string PonticID = "pontic";
        protected const string Prepare_PartID = "prepare_part";
        protected const string Prepare_PreparationLineID = "prepare_prepline";
        protected const string Prepare_FeatureCurveID = "prepare_featurecurve";
        protected const string Prepare_ImplantInterfaceID = "prepare_implantinterface";
        protected const string Prepare_AnyHoleID = "prepare_anyhole";
        protected const string Prepare_PonticID = "prepare_pontic";

        protected SelectionOperationManager()
        {
            mControlMap = new Dictionary<string, FrameworkElement>();
        }

        /// <summary>
        /// Only the first selected object decides the control; the full list is passed on to the
        /// getter. Types are compared with ==, so a subclass of a listed type matches no branch and
        /// gets the environment control. For example, a selection whose first item is a
        /// ScrewChannel goes to GetImplantInterfaceControl.
        /// </summary>
        public FrameworkElement GetSelectionOperationControl(DomainModel model, List<object> selectedObjects)
        {
            FrameworkElement control = null;
            try
            {
                // A null list, an empty list and a null first item all lead to the environment
                // control.
                object obj = (selectedObjects != null && selectedObjects.Count > 0) ? selectedObjects[0] : null;
                Type type = (obj != null) ? obj.GetType() : null;
                if (selectedObjects == null || selectedObjects.Count == 0 ||
                    type == null)
                {
                    control = GetEnvironmentControl(model);
                }
                else if (type == typeof(Blank))
                {
                    // A selected Blank is handled like an empty selection.
                    control = GetEnvironmentControl(model);
                }
                else if (type == typeof(NestedPart))
                {
                    // UseInfoPageForPart picks between the part info page and the nested part
                    // control for the same NestedPart selection.
                    control = UseInfoPageForPart ? GetPartInfoControl(model, selectedObjects) :
                        GetNestedPartControl(model, selectedObjects);
                }
                else if (type == typeof(PartInfoEntity))
                {
                    control = GetPartInfoControl(model, selectedObjects);
                }
                else if (type == typeof(Connector))
                {
                    control = GetConnectorControl(model, selectedObjects);
                }
                else if (type == typeof(SinterPin))
                {
                    control = GetSinterPinControl(model, selectedObjects);
                }
                else if (type == typeof(SinterFrame))
                {
                    control = GetSinterFrameControl(model, selectedObjects);
                }
                else if (type == typeof(PartTag))
                {
                    control = GetPartTagControl(model, selectedObjects);
                }
                else if (type == typeof(PrepLine))
                {
                    control = GetPreparationLineControl(model, selectedObjects);
                }
                else if (type == typeof(FeatureCurve))
                {
                    control = GetFeatureCurveControl(model, selectedObjects);
                }
                else if (type == typeof(ScrewChannel))
                {
                    control = GetImplantInterfaceControl(model, selectedObjects);
                }
                else if (type == typeof(PonticPos))
                {
                    control = GetPonticControl(model, selectedObjects);
                }
                // Covers both an unmatched type and an override that returned null, so the
                // environment control is used whenever the derived class provides one.
                if(control == null)
                {
                    control = GetEnvironmentControl(model);
                }
            }
            catch (Exception ex)
            {
                // The error is shown in a message box with a translated title; the method still
                // returns, giving whatever control was assigned before the failure, which may be
                // null.
                CustomMessageBox.ShowMessageBox(ex.Message,
                    fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"),
                    InformationBoxButtons.OK,
                    InformationBoxIcon.Error);
            }
            return control;
        }

        /// <summary>
        /// Prepare-step counterpart that takes a BlankModel. It handles fewer types and returns
        /// null at once for an empty selection. It has no environment fallback, so an unlisted type
        /// also yields null.
        /// </summary>
        public FrameworkElement GetSelectionPrepareControl(BlankModel model, List<object> selectedObjects)
        {
            FrameworkElement control = null;
            try
            {
                object obj = (selectedObjects != null && selectedObjects.Count > 0) ? selectedObjects[0] : null;
                Type type = (obj != null) ? obj.GetType() : null;
                if (selectedObjects == null || selectedObjects.Count == 0 ||
                    type == null)
                {
                    return null;
                }
                else if (type == typeof(NestedPart))
                {
                    control = GetPrepare_PartControl(model, selectedObjects);
                }
                else if (type == typeof(PrepLine))
                {
                    control = GetPrepare_PreparationLineControl(model, selectedObjects);
                }
                else if (type == typeof(FeatureCurve))
                {
                    control = GetPrepare_FeatureCurveControl(model, selectedObjects);
                }
                else if (type == typeof(ScrewChannel))
                {
                    control = GetPrepare_ImplantInterfaceControl(model, selectedObjects);
                }
                else if (type == typeof(PonticPos))
                {
                    control = GetPrepare_PonticControl(model, selectedObjects);
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowMessageBox(ex.Message,
                    fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"),
                    InformationBoxButtons.OK,
                    InformationBoxIcon.Error);
            }
            return control;
        }

        /// <summary>
        /// Empty hook that a derived class can override to set up controls for a model; nothing in
        /// this class calls it.
        /// </summary>
        public virtual void InitializeControls(DomainModel model)
        {
        }

        /// <summary>
        /// Read by GetSelectionOperationControl only for NestedPart selections; the default false
        /// selects the nested part control.
        /// </summary>
        public bool UseInfoPageForPart { get; set; }

        #region Overridable controls

        /// <summary>
        /// Each getter below returns null here; a derived class overrides the ones it supports. A
        /// null result makes GetSelectionOperationControl use the environment control, and makes
        /// GetSelectionPrepareControl return null.
        /// </summary>
        protected virtual FrameworkElement GetEnvironmentControl(DomainModel model)
        {
            return null;
        }

        protected virtual FrameworkElement GetNestedPartControl(DomainModel model, List<object> selectedObjects)
        {
            return null;
        }

        protected virtual FrameworkElement GetPartInfoControl(DomainModel model, List<object> selectedObjects)
        {
            return null;
        }

        protected virtual FrameworkElement GetConnectorControl(DomainModel model, List<object> selectedObjects)
        {
            return null;
        }

        protected virtual FrameworkElement GetSinterPinControl(DomainModel model, List<object> selectedObjects)
        {
            return null;
        }

        protected virtual FrameworkElement GetSinterFrameControl(DomainModel model, List<object> selectedObjects)
        {
            return null;
        }

        protected virtual FrameworkElement GetPartTagControl(DomainModel model, List<object> selectedObjects)
        {
            return null;
        }

        protected virtual FrameworkElement GetPreparationLineControl(DomainModel model, List<object> selectedObjects)
        {
            return null;
        }

        protected virtual FrameworkElement GetFeatureCurveControl(DomainModel model, List<object> selectedObjects)
        {
            return null;
        }

        protected virtual FrameworkElement GetImplantInterfaceControl(DomainModel model, List<object> selectedObjects)
        {
            return null;
        }

        protected virtual FrameworkElement GetPonticControl(DomainModel model, List<object> selectedObjects)
        {
            return null;
        }

        protected virtual FrameworkElement GetLocatorControl(DomainModel model, List<object> selectedObjects)
        {
            return null;
        }

        protected virtual FrameworkElement GetLabeledTagControl(DomainModel model, List<object> selectedObjects)
        {
            return null;
        }

        protected virtual FrameworkElement GetSupportStructureControl(DomainModel model, List<object> selectedObjects)
        {
            return null;
        }

        protected virtual FrameworkElement GetBarControl(DomainModel model, List<object> selectedObjects)
        {
            return null;
        }

        /// <summary>
        /// Prepare getters receive a BlankModel rather than a DomainModel;
        /// GetSelectionPrepareControl calls them.
        /// </summary>
        protected virtual FrameworkElement GetPrepare_PartControl(BlankModel model, List<object> selectedObjects)
        {
            return null;
        }

        protected virtual FrameworkElement GetPrepare_PreparationLineControl(BlankModel model, List<object> selectedObjects)
        {
            return null;
        }

        protected virtual FrameworkElement GetPrepare_FeatureCurveControl(BlankModel model, List<object> selectedObjects)
        {
            return null;
        }

        protected virtual FrameworkElement GetPrepare_ImplantInterfaceControl(BlankModel model, List<object> selectedObjects)
        {
            return null;
        }

        protected virtual FrameworkElement GetPrepare_PonticControl(BlankModel BlankModel, List<object> selectedObjects)
        {
            return null;
        }

        protected virtual FrameworkElement GetPrepare_LocatorControl(BlankModel model, List<object> selectedObjects)
        {
            return null;
        }

        #endregion
    }
}
