/*
 * Each class fixes a page ID for SimpleSelectionControl. The panel then gets the toolbars the UI
 * description configures for that page, plus a plain SelectionViewModel that holds the model and
 * the selected objects. No class here adds behaviour of its own.
 */
using System.Collections.Generic;
using Sylenix.Dental;

namespace bridaLia.Controls
{
    /// <summary>Panel for selected bars.</summary>
    public class BarSelectionControl : SimpleSelectionControl
    {
        /// <summary>
        /// The page ID string must match a page in the UI description; if the builder returns no
        /// toolbars, the panel is an empty StackPanel.
        /// </summary>
        public BarSelectionControl(DomainModel model, List<object> selectedObjects)
            : base("BarSelection", model, selectedObjects)
        {
        }
    }

    /// <summary>Panel for selected feature curves.</summary>
    public class FeatureCurveSelectionControl : SimpleSelectionControl
    {
        /// <summary>
        /// A null selectedObjects becomes an empty list in SelectionViewModel.UpdateFromModel, so
        /// bindings on the selection never see null; a null model is stored as it is.
        /// </summary>
        public FeatureCurveSelectionControl(DomainModel model, List<object> selectedObjects)
            : base("FeatureCurveSelection", model, selectedObjects)
        {
        }
    }

    /// <summary>Panel for selected labeled tags.</summary>
    public class LabeledTagSelectionControl : SimpleSelectionControl
    {
        public LabeledTagSelectionControl(DomainModel model, List<object> selectedObjects)
            : base("LabeledTagSelection", model, selectedObjects)
        {
        }
    }

    /// <summary>Panel for selected locators.</summary>
    public class LocatorSelectionControl : SimpleSelectionControl
    {
        public LocatorSelectionControl(DomainModel model, List<object> selectedObjects)
            : base("LocatorSelection", model, selectedObjects)
        {
        }
    }

    /// <summary>Panel for selected locators while preparing.</summary>
    public class LocatorSelectionPrepareControl : SimpleSelectionControl
    {
        /// <summary>
        /// This panel takes a BlankModel rather than a DomainModel; both fit because the base class
        /// stores the model as object.
        /// </summary>
        public LocatorSelectionPrepareControl(BlankModel model, List<object> selectedObjects)
            : base("LocatorSelectionPrepare", model, selectedObjects)
        {
        }
    }

    /// <summary>Panel for selected sinter frames.</summary>
    public class SinterframeSelectionControl : SimpleSelectionControl
    {
        /// <summary>
        /// The inherited UpdateFromModel accepts any object, so a later update is not limited to
        /// the type this constructor takes.
        /// </summary>
        public SinterframeSelectionControl(DomainModel model, List<object> selectedObjects)
            : base("SinterframeSelection", model, selectedObjects)
        {
        }
    }

    /// <summary>Panel for selected support structures.</summary>
    public class SupportStructureSelectionControl : SimpleSelectionControl
    {
        public SupportStructureSelectionControl(DomainModel model, List<object> selectedObjects)
            : base("SupportStructureSelection", model, selectedObjects)
        {
        }
    }

    /// <summary>Panel for selected preparation lines.</summary>
    public class PreparationLineSelectionControl : SimpleSelectionControl
    {
        /// <summary>
        /// A PreparationLineSelectionControl is identical in behaviour to the other panels; only
        /// its page ID differs.
        /// </summary>
        public PreparationLineSelectionControl(DomainModel model, List<object> selectedObjects)
            : base("PreparationLineSelection", model, selectedObjects)
        {
        }
    }

}
