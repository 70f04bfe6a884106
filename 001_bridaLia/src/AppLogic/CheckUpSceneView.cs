/*
 * Scene view for the "Set and check" step. It builds its operation panel lazily, reports how many
 * parts are ready for calculation, and releases its model view on disposal. OperationView asks the
 * base class for a control by this scene's ID and caches it for later reads. ValidateInfoMessage
 * reuses the calculation readiness strings and counts from RunCalculateToolpaths. Dispose(true)
 * closes and disposes the model view once, and base.Dispose is always called afterwards.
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
    /// screen is always off here.
    /// </summary>
    public class CheckUpSceneView : BlankSceneView
    {
        /// <summary>
        /// Returned by ID and passed to CallToOperationControl so the matching panel is created.
        /// </summary>
        public const string SceneID = "checkup";

        public override string ID
        {
            get { return CheckUpSceneView.SceneID; }
        }

        private LocString mLabel = null;
        public override LocString Label
        {
            get
            {
                // Created on the first read and reused afterwards.
                if (mLabel == null)
                {
                    mLabel = new LocString("Practicelab_CheckUp_Label", "Set and check");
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
        public CheckUpSceneView(ObjectSelection selectionTray, BlankModel modelTray, IModelView modelViewTray,
                            ObjectSelection selection, DomainModel model, IModelView modelView)
            : base(selectionTray, modelTray, modelViewTray, selection, model, modelView)
        {
        }


        /// <summary>
        /// Cached panel, null until OperationView is first read.
        /// </summary>
        private FrameworkElement mOperationView = null;
        public override UIElement OperationView
        {
            get
            {
                if (mOperationView == null)
                {
                    // If the base class returns null or a non-FrameworkElement, nothing is cached
                    // and the next read tries again.
                    object operationControl = CallToOperationControl(this.ID, CreateID);
                    if (operationControl != null)
                    {
                        mOperationView = operationControl as FrameworkElement;
                    }

                    if (mOperationView != null)
                    {
                        // Stretching both ways makes the panel fill its host area.
                        mOperationView.HorizontalAlignment = HorizontalAlignment.Stretch;
                        mOperationView.VerticalAlignment = VerticalAlignment.Stretch;
                    }
                }

                return mOperationView;
            }
        }

        #region InfoText
        public override void ValidateInfoMessage()
        {
            List<NestedPart> validParts, invalidParts, allParts;
            // Only the valid and invalid counts from these lists are used; allParts is filled but
            // not read.
            RunCalculateToolpaths.GetCalcDependentParts(Globals.GetInstance().GetCommandContext(), out allParts, out validParts, out invalidParts);

            string infoText = string.Empty;

            int validCount = validParts.Count;
            int invalidCount = invalidParts.Count;
            // Exactly one of the four branches matches any pair of counts. Example: 0 valid and 3
            // invalid give "[count] parts can not be calculated" with count=3.
            if (validCount == 0 && invalidCount == 0)
            {
                infoText = MultiLanguageUtil.TranslateStringID("ModelView_Calculation_LoadAPart", "Load a part to be calculated.");
            }
            else if (validCount > 0 && invalidCount == 0)
            {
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
                // The mixed case reports valid parts against the total. Example: 1 valid and 4
                // invalid give ready=1, all=5.
                LocString locString = new LocString("ModelView_Calculation_PartsMixedReady", "[ready] of [all] parts are ready to be calculated");
                locString.InsertParameter("ready", validCount);
                locString.InsertParameter("all", validCount + invalidCount);
                infoText = locString.GetString();
            }
            CommandContext.CommandInfoText.InsertInformation_NoStack(infoText);
        }
        #endregion

        #region dispose
        public override void PreRelease()
        {
            if (mModelView != null)
            {
                // A new delegate for the same method matches the registered one, so this removes
                // the OnSceneReady subscription.
                mModelView.SceneReady -= new SceneReadyHandler(this.OnSceneReady);
            }

            if (mOperationView != null)
            {
                // The panel is handed to Destroyable while the field still holds it.
                Destroyable.DestroyElement(mOperationView);
            }
        }

        public override void Destroy()
        {
            this.Dispose();
        }

        ~CheckUpSceneView()
        {
            // The finalizer passes false so the model view, a managed object, is left untouched.
            this.Dispose(false);
        }

        /// <summary>
        /// Public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public override void Dispose()
        {
            this.Dispose(true);
            // Cleanup is already done, so the finalizer is not needed.
            System.GC.SuppressFinalize(this);
        }

        private bool disposed = false;
        /// <summary>
        /// Protected implementation of Dispose pattern.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // A second Dispose skips the model view, but base.Dispose still runs each time.
            if (!disposed)
            {
                if (disposing)
                {
                    if (mModelView != null)
                    {
                        // OnClosing comes before Dispose. Clearing the field makes PreRelease and
                        // later calls skip the model view.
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
