using System;

using fmWPFApp;
using System.Windows;
using fmHyperDentExpress.Companion;

namespace dorviTor.Companion
{
    /// <summary>
    /// Utility functions for wizard steps
    /// </summary>
    public abstract class WizardStepUtils
    {
        /// <summary>
        /// Releases calculation operations managed by wizard steps
        /// </summary>
        public static void ReleaseCalculationOperations()
        {
            // Each step instance is optional; steps never created are skipped through the
            // null-conditional call.
            WizardStep_Calculate.Instance?.CloseCalculationOperation();
            WizardStep_ConsistencyCheck.Instance?.CloseCalculationOperation();
            WizardStep_Slicing.Instance?.CloseCalculationOperation();

        }
    }

    /// <summary>
    /// Base class of wizard step classes of the companion workflow
    /// </summary>
    public abstract class WizardStep
    {
        /// <summary>
        /// Id of step
        /// </summary>
        public virtual string StepID
        {
            get
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Indicates whether step can be started
        /// </summary>
        public virtual bool CanBeExecuted
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Indicates whether step is automated step
        /// </summary>
        public virtual bool IsAutomated
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Indicates whether step is ended when the next step is started
        /// </summary>
        public virtual bool StepEndOnPrevious
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Indicates whether operation of step are shown on the control panel
        /// </summary>
        public virtual bool ShowOperations
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Set from outside through WasExecutedBefore; the base class never changes it itself.
        /// </summary>
        private bool mWasExecutedBefore = false;

        /// <summary>
        /// Indicates whether step was executed before
        /// </summary>
        public bool WasExecutedBefore
        {
            get
            {
                return mWasExecutedBefore;
            }
            set
            {
                mWasExecutedBefore = value;
            }
        }

        private bool mHasEnded = false;

        /// <summary>
        /// Indicates whether step has ended
        /// </summary>
        public bool HasEnded
        {
            get
            {
                return mHasEnded;
            }
            set
            {
                mHasEnded = value;
            }
        }

        /// <summary>
        /// Called when step begins
        /// </summary>
        public virtual void StepBegin()
        {
        }

        /// <summary>
        /// Called when step ends
        /// </summary>
        public virtual void StepEnd()
        {
        }

        /// <summary>
        /// Called when Companion Widget is updated with OnUpdate()
        /// </summary>
        public virtual void UpdateNeeded()
        {
        }

        /// <summary>
        /// Indicates additional content was loaded in the model
        /// </summary>
        public bool ContentWasLoaded { get; private set; } = false;

        /// <summary>
        /// Checks whether the model contains additional content and set 
        /// the ContentWasLoaded indicator accordingly
        /// </summary>
        protected void HandleContentWasLoaded()
        {
            var containingAdditionalContent = false;
            // Globals.GetInstance() is cast to Globals so GetCommandContext can be reached; any
            // null along the chain leaves ContentWasLoaded false.
            var model = ((Globals)Globals.GetInstance())?.GetCommandContext()?.Model;
            if (model != null)
            {
                // CountBlankmodels() is re-read on every pass, so blank models added or removed
                // during the scan change the bound.
                for (var i = 0u; i < model.CountBlankmodels(); i++)
                {
                    var bm = model.GetBlankmodelAt(i);
                    if (bm != null)
                    {
                        // A blank model with an assigned blank counts as content even when it has
                        // no parts, so its parts are only inspected when no blank is set.
                        if (bm.GetBlank() != null)
                        {
                            containingAdditionalContent = true;
                            break;
                        }
                        else
                        {
                            var parts = bm.GetParts();
                            if (parts != null)
                            {
                                // One non-null entry is enough; an array holding only null entries
                                // does not count as loaded content.
                                foreach (var part in parts)
                                {
                                    if (part != null)
                                    {
                                        containingAdditionalContent = true;
                                        break;
                                    }
                                }
                                // The inner break only leaves the parts loop, so this check is
                                // needed to stop scanning the remaining blank models as well.
                                if (containingAdditionalContent)
                                    break;
                            }
                        }
                    }
                }
            }

            // Always overwritten, so a model that has since been emptied resets the flag to false.
            ContentWasLoaded = containingAdditionalContent;
        }

        /// <summary>
        /// Returns the number of free blank slots that are available for adding to the model
        /// </summary>
        protected uint FreeBlankSlots
        {
            get
            {
                uint result = 0;

                // Reads the model of the current scene view rather than the command context used
                // by HandleContentWasLoaded, so the two may look at different models.
                var sceneView = bridaLia.AppLogic.ModelViewHandler.Instance?.CurrentSceneView;
                var model = sceneView?.ModelView?.Model;
                if (model != null)
                {
                    for (var i = 0u; i < model.CountBlankmodels(); i++)
                    {
                        var bm = model.GetBlankmodelAt(i);
                        // A slot is free only when it has no blank and no parts; null blank models
                        // are skipped and do not count.
                        if (bm != null
                         && bm.GetBlank() == null)
                        {
                            var parts = bm.GetParts();
                            // Here a parts array holding only null entries is still an occupied
                            // slot, unlike in HandleContentWasLoaded, because only an empty or
                            // null array counts as free.
                            if (parts == null || parts.Length == 0)
                            {
                                // Example: three blank models, one with a blank, one with a part,
                                // one empty, gives 1.
                                result++;
                            }
                        }
                    }
                }

                return result;
            }
        }
    }
}
