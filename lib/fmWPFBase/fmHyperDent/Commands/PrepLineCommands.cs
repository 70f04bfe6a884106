using System.Collections.Generic;
using System.Linq;
using Sylenix.Dental;
using Sylenix.Geo;
using Sylenix.Graphics;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Edits the selected preparation line by dragging its points (middle button erases a point); Escape/Return end.</summary>
    public class MovePrepLine : ModifyCommand {
        private PreplineEditControl mEditControl;
        private NestedPart mPart;

        protected override bool Init(CommandContext cc) {
            PrepLine prepLine = cc.AtLeastOneObjectSelected<PrepLine>().FirstOrDefault();
            mPart = prepLine == null ? null : cc.Model?.FindPartOf(prepLine);
            if (mPart == null) return false;
            mEditControl = new PreplineEditControl(mPart, prepLine, (Scene)cc.Scene) { Size = EditPointSize };
            mEditControl.AttachToScene();
            return true;
        }

        /// <summary>Size (mm) of the drawn edit points.</summary>
        protected virtual double EditPointSize => 0.5;

        protected override bool StartAt(uint x, uint y) {
            mEditControl.StartModify(x, y, 4);
            return true;
        }

        protected override void Apply(uint lastX, uint lastY, uint x, uint y) {
            mEditControl.Modify(x, y);
        }

        public override void PostExecute(CommandContext cc) {
            base.PostExecute(cc);
            mEditControl?.DetachFromScene();
            mEditControl?.Dispose();
            mEditControl = null;
        }
    }

    /// <summary>Edits the selected preparation line as a polyline (fine points).</summary>
    public class MovePrepLine_PolyLine : MovePrepLine {
        protected override double EditPointSize => 0.3;
    }

    /// <summary>Edits the selected preparation line as a spline (coarse control points).</summary>
    public class MovePrepLine_Spline : MovePrepLine {
        protected override double EditPointSize => 0.8;
    }

    /// <summary>Sets the insertion direction of the selected margin lines to the current view direction, and saves the project.</summary>
    public class SetMarginLineInsertDirection : Command {
        public SetMarginLineInsertDirection() {
            mDirectExec = true;
        }

        public override bool Execute(CommandContext cc) {
            bool done = false;
            if (cc?.Scene != null) {
                ((Scene)cc.Scene).GetViewRayAt(0, 0, out Point3d near, out Vector3d view);
                foreach (PrepLine pl in cc.AtLeastOneFreeObjectSelected<PrepLine>()) {
                    NestedPart np = cc.Model?.FindPartOf(pl);
                    if (np?.PartToWorldTransformation == null || view == null) continue;
                    pl.InsertionDirection = (np.PartToWorldTransformation.Inverse() * -view).Normalize();
                    done = true;
                }
                if (done && AutoSave && !string.IsNullOrEmpty(cc.Model?.ProjectFile)) cc.Model.SaveProject(cc.Model.ProjectFile);
                cc.Controller?.SceneInvalid();
            }
            FireCommandEnded();
            return done;
        }

        /// <summary>Save the project (if it has a file) after the change.</summary>
        protected virtual bool AutoSave => true;
    }

    /// <summary>Sets the insertion direction like SetMarginLineInsertDirection, without saving the project.</summary>
    public class SetMarginLineInsertDirectionNoAutoSave : SetMarginLineInsertDirection {
        protected override bool AutoSave => false;
    }

    /// <summary>Gives the selected preparation line a type.</summary>
    public class SetPreplineType : Command {
        public SetPreplineType(PrepLineType type) {
            Type = type;
            mDirectExec = true;
        }

        public PrepLineType Type { get; }

        public override bool Execute(CommandContext cc) {
            List<PrepLine> lines = Lines(cc);
            foreach (PrepLine pl in lines) pl.Type = Type;
            cc?.Controller?.SceneInvalid();
            FireCommandEnded();
            return lines.Count > 0;
        }

        /// <summary>The lines changed: the single selected one.</summary>
        protected virtual List<PrepLine> Lines(CommandContext cc) {
            PrepLine pl = cc?.ExactlyOneFreeObjectSelected<PrepLine>();
            return pl == null ? new List<PrepLine>() : new List<PrepLine> { pl };
        }
    }

    /// <summary>Gives all selected preparation lines a type.</summary>
    public class SetPreplineTypeMulti : SetPreplineType {
        public SetPreplineTypeMulti(PrepLineType type) : base(type) {
        }

        protected override List<PrepLine> Lines(CommandContext cc) {
            return cc?.AtLeastOneFreeObjectSelected<PrepLine>() ?? new List<PrepLine>();
        }
    }

    /// <summary>Sets the buccal direction of the selected part to the current view direction (looking at the buccal side).</summary>
    public class SetBuccalDirection : Command {
        public SetBuccalDirection() {
            mDirectExec = true;
        }

        public override bool Execute(CommandContext cc) {
            NestedPart np = cc?.ExactlyOneFreeObjectSelected<NestedPart>();
            bool done = false;
            if (np?.Part != null && np.PartToWorldTransformation != null && cc.Scene != null) {
                ((Scene)cc.Scene).GetViewRayAt(0, 0, out Point3d near, out Vector3d view);
                if (view != null) {
                    np.Part.BuccalDirection = (np.PartToWorldTransformation.Inverse() * -view).Normalize();
                    done = true;
                }
            }
            FireCommandEnded();
            return done;
        }
    }

    /// <summary>Turns the selected part tags to face the viewer (their direction becomes the inverse view direction).</summary>
    public class SetTagInsertDirection : Command {
        public SetTagInsertDirection() {
            mDirectExec = true;
        }

        public override bool Execute(CommandContext cc) {
            List<PartTag> tags = cc?.AtLeastOneFreeObjectSelected<PartTag>() ?? new List<PartTag>();
            if (tags.Count > 0 && cc.Scene != null) {
                ((Scene)cc.Scene).GetViewRayAt(0, 0, out Point3d near, out Vector3d view);
                if (view != null) foreach (PartTag t in tags) t.Direction = (-view).Normalize();
                cc.Controller?.SceneInvalid();
            }
            FireCommandEnded();
            return tags.Count > 0;
        }
    }
}
