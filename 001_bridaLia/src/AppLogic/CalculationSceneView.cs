/*
 * Scene view for the calculation step. It builds its operation panel lazily, shows a status line
 * saying how many parts can be calculated, and releases its model view on disposal. OperationView
 * asks the base class for a control by scene ID and caches it until Reset or PreRelease destroys
 * it. ValidateInfoMessage gets the parts the toolpath calculation depends on and posts one
 * localized message to the command info text. Dispose(true) closes and disposes the model view
 * once, guarded by the disposed flag, and then passes the call on to the base class.
 */
using Sylenix.Dental;
using Sylenix.Utils;
using bridaLia.Commands;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Graphics;
using fmWPFApp.Commands;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;
using InfoBox;
using System;
using System.Collections.Generic;
using System.Windows;

namespace bridaLia.AppLogic
{
    /// <summary>
    /// Overrides identity, label, panel, status text and lifecycle members of BlankSceneView; split
    /// screen is always off for this scene.
    /// </summary>
    public class CalculationSceneView : BlankSceneView
    {
        /// <summary>
        /// Returned by ID, and also passed to CallToOperationControl to select the panel built for
        /// this scene.
        /// </summary>
        public const string SceneID = "calculation";

        public override string ID
        {
            get { return CalculationSceneView.SceneID; }
        }

        private LocString mLabel = null;
        public override LocString Label
        {
            get
            {
                // Built on the first read and reused, so every caller gets the same LocString
                // instance.
                if (mLabel == null)
                {
                    mLabel = new LocString("TP_calculate", "Calculate");
                }

                return mLabel;
            }
        }

        public override bool UseSplitScreen
        {
            get { return false; }
        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="selectionTray"></param>
        /// <param name="modelTray"></param>
        /// <param name="modelViewTray"></param>
        /// <param name="selection"></param>
        /// <param name="model"></param>
        /// <param name="modelView"></param>
        public CalculationSceneView(ObjectSelection selectionTray, BlankModel modelTray, IModelView modelViewTray,
                            ObjectSelection selection, DomainModel model, IModelView modelView)
            : base(selectionTray, modelTray, modelViewTray, selection, model, modelView)
        {
        }

        /// <summary>
        /// Cached panel. It is null until OperationView is first read, and Reset sets it back to
        /// null.
        /// </summary>
        private FrameworkElement mOperationView = null;
        public override UIElement OperationView
        {
            get
            {
                if (mOperationView == null)
                {
                    // The base class resolves the control for this scene ID. If the result is null
                    // or not a FrameworkElement, nothing is cached and the next read tries again.
                    object operationControl = CallToOperationControl(this.ID, CreateID);
                    if (operationControl != null)
                    {
                        mOperationView = operationControl as FrameworkElement;
                    }

                    if (mOperationView != null)
                    {
                        // Stretching in both directions lets the panel fill the host area it is
                        // placed in.
                        mOperationView.HorizontalAlignment = HorizontalAlignment.Stretch;
                        mOperationView.VerticalAlignment = VerticalAlignment.Stretch;
                    }
                }

                return mOperationView;
            }
        }

        /// <summary>
        /// Drops the panel when the view is used again, so the next step gets a new panel of its
        /// own kind (calculation or consistency check).
        /// </summary>
        public override void Reset()
        {
            if (mOperationView != null)
            {
                // The element is handed to Destroyable before the reference is cleared, so the
                // next OperationView read builds a fresh panel.
                Destroyable.DestroyElement(mOperationView);
            }
            mOperationView = null;
        }

        #region InfoText
        public override void ValidateInfoMessage()
        {
            List<NestedPart> validParts, invalidParts, allParts;
            // Fills the three lists from the current command context; only the valid and invalid
            // counts are used below.
            RunCalculateToolpaths.GetCalcDependentParts(Globals.GetInstance().GetCommandContext(), out allParts, out validParts, out invalidParts);

            string infoText = string.Empty;

            int validCount = validParts.Count;
            int invalidCount = invalidParts.Count;
            // The four branches cover every combination of two non-negative counts, so exactly one
            // applies. Example: 2 valid and 1 invalid give the mixed text with ready=2 and all=3.
            if (validCount == 0 && invalidCount == 0)
            {
                infoText = MultiLanguageUtil.TranslateStringID("ModelView_Calculation_LoadAPart", "Load a part to be calculated.");
            }
            else if (validCount > 0 && invalidCount == 0)
            {
                // One part uses a fixed sentence; more than one inserts the number into the
                // [count] placeholder.
                if (validCount == 1)
                {
                    infoText = MultiLanguageUtil.TranslateStringID("ModelView_Calculation_PartIsReady", "Part is ready to be calculated.");
                }
                else
                {
                    LocString locString = new LocString("ModelView_Calculation_PartsAreReady", "[count] parts are ready to be calculated");
                    locString.InsertParameter("count", validCount);
                    infoText = locString.GetString();
                }
            }
            else if (validCount == 0 && invalidCount > 0)
            {
                if (invalidCount == 1)
                {
                    infoText = MultiLanguageUtil.TranslateStringID("ModelView_Calculation_PartNotReady", "Part can not be calculated.");
                }
                else
                {
                    LocString locString = new LocString("ModelView_Calculation_PartsNotReady", "[count] parts can not be calculated");
                    locString.InsertParameter("count", invalidCount);
                    infoText = locString.GetString();
                }
            }
            else if (validCount > 0 && invalidCount > 0)
            {
                LocString locString = new LocString("ModelView_Calculation_PartsMixedReady", "[ready] of [all] parts are ready to be calculated");
                locString.InsertParameter("ready", validCount);
                locString.InsertParameter("all", validCount + invalidCount);
                infoText = locString.GetString();
            }
            CommandContext.CommandInfoText.InsertInformation_NoStack(infoText);
        }
        #endregion

        #region dispose
        /// <summary>
        /// Unsubscribing with a new delegate for the same method still removes the earlier handler,
        /// because .NET matches delegates by target and method.
        /// </summary>
        public override void PreRelease()
        {
            if (mModelView != null)
            {
                mModelView.SceneReady -= new SceneReadyHandler(this.OnSceneReady);
            }

            if (mOperationView != null)
            {
                Destroyable.DestroyElement(mOperationView);
            }
        }

        /// <summary>
        /// Release through Destroy runs the full managed Dispose path.
        /// </summary>
        public override void Destroy()
        {
            this.Dispose();
        }

        /// <summary>
        /// Finalizer path: Dispose(false) leaves the model view alone, because other managed
        /// objects must not be used from the finalizer.
        /// </summary>
        ~CalculationSceneView()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public override void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private bool disposed = false;
        /// <summary>
        /// Protected implementation of Dispose pattern.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The flag keeps a second call from touching the model view again, but base.Dispose
            // runs on every call.
            if (!disposed)
            {
                if (disposing)
                {
                    if (mModelView != null)
                    {
                        // OnClosing is called before Dispose. The field is then cleared so that
                        // PreRelease and later calls see null.
                        mModelView.OnClosing();
                        mModelView.Dispose();
                        mModelView = null;
                    }
                }

                disposed = true;
            }

            base.Dispose(disposing);
        }
        #endregion

    }
}
