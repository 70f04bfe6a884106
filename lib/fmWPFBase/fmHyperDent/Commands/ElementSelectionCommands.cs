using System.Collections.Generic;
using System.Linq;
using Sylenix.Dental;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Base of the "edit selected elements" modes: clicking an element of the type toggles its selection; Escape/Return end the mode.</summary>
    public abstract class SelectedElementsCommand<T> : ModifyCommand where T : class {
        protected SelectedElementsCommand() {
            mCanSelectionBeChanged = true;
        }

        protected override bool Init(CommandContext cc) {
            return cc.Selection != null;
        }

        protected override bool StartAt(uint x, uint y) {
            if (!(PickAt(x, y) is T element)) return false;
            var selection = mCc.Selection;
            if (selection.GetObjects()?.Cast<object>().Contains(element) == true) selection.Remove(element);
            else selection.Add(element);
            mCc.Controller?.SceneInvalid();
            return false;
        }

        protected override void Apply(uint lastX, uint lastY, uint x, uint y) {
        }
    }

    /// <summary>Edit mode for the selected connectors.</summary>
    public class SelectedConnectors : SelectedElementsCommand<Connector> { }

    /// <summary>Edit mode for the selected sinter pins.</summary>
    public class SelectedSinterPins : SelectedElementsCommand<SinterPin> { }

    /// <summary>Edit mode for the selected sinter frames.</summary>
    public class SelectedSinterFrames : SelectedElementsCommand<SinterFrame> { }

    /// <summary>Edit mode for the selected part tags.</summary>
    public class SelectedTags : SelectedElementsCommand<PartTag> { }

    /// <summary>Base of the commands that delete the selected elements of a type.</summary>
    public abstract class DeleteElementsCommand<T> : Command where T : class {
        protected DeleteElementsCommand() {
            mDirectExec = true;
        }

        public override bool Execute(CommandContext cc) {
            List<T> elements = cc?.AtLeastOneFreeObjectSelected<T>() ?? new List<T>();
            foreach (T e in elements) {
                cc.Selection?.Remove(e);
                Delete(cc, e);
            }
            cc?.Controller?.SceneInvalid();
            FireCommandEnded();
            return elements.Count > 0;
        }

        protected abstract void Delete(CommandContext cc, T element);
    }

    /// <summary>Deletes the selected connectors.</summary>
    public class DeleteConnector : DeleteElementsCommand<Connector> {
        protected override void Delete(CommandContext cc, Connector c) { c.NestedPart?.RemoveConnector(c); }
    }

    /// <summary>Deletes the selected sinter pins.</summary>
    public class DeleteSinterPin : DeleteElementsCommand<SinterPin> {
        protected override void Delete(CommandContext cc, SinterPin p) { p.NestedPart?.RemoveSinterPin(p); }
    }

    /// <summary>Deletes the selected sinter frames.</summary>
    public class DeleteSinterFrame : DeleteElementsCommand<SinterFrame> {
        protected override void Delete(CommandContext cc, SinterFrame f) {
            if (f.BlankModel != null) f.BlankModel.SinterFrame = null;
        }
    }

    /// <summary>Deletes the selected feature curves.</summary>
    public class DeleteFeatureCurve : DeleteElementsCommand<FeatureCurve> {
        protected override void Delete(CommandContext cc, FeatureCurve f) { cc.Model?.FindPartOf(f)?.Part?.RemoveFeatureCurve(f); }
    }
}
