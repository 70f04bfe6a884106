using System.Linq;
using Sylenix.Dental;
using Sylenix.Geo;
using Sylenix.Graphics;
using fmInterfaceBase.AppLogic;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Base of the commands that turn the view to look along a direction of the selected object.</summary>
    public abstract class SetViewToDirection : Command {
        protected SetViewToDirection() {
            mCanBeInterrupted = false;
            mCancelOnInterrupt = false;
            mDirectExec = true;
        }

        public override bool Execute(CommandContext cc) {
            Vector3d dir = cc?.Scene == null ? null : ViewDirection(cc);
            if (dir != null && dir.Length > 0) {
                dir = dir.Normalize();
                ((Scene)cc.Scene).SetCustomViewDirectionImmediate(dir.X, dir.Y, dir.Z, GraphicViewUtilities.GetGraphicViewPivotPoint());
                cc.Controller?.SceneInvalid();
            }
            FireCommandEnded();
            return true;
        }

        /// <summary>The direction to look along (world space); null if there is none.</summary>
        protected abstract Vector3d ViewDirection(CommandContext cc);

        /// <summary>The selected part, or the part of the selected object.</summary>
        protected static NestedPart SelectedPart(CommandContext cc) {
            NestedPart np = cc.AtLeastOneObjectSelected<NestedPart>().FirstOrDefault();
            if (np != null) return np;
            DomainObject obj = cc.Selection?.GetObjects()?.Cast<object>().FirstOrDefault() as DomainObject;
            return obj == null ? null : cc.Model?.FindPartOf(obj);
        }

        /// <summary>A part axis (part coordinates) in world space.</summary>
        protected static Vector3d PartAxis(NestedPart np, Vector3d axis) {
            return np?.PartToWorldTransformation == null ? null : np.PartToWorldTransformation * axis;
        }
    }

    /// <summary>Looks along the insertion direction of the selected margin line.</summary>
    public class SetViewToMarginLineInsertDirection : SetViewToDirection {
        protected override Vector3d ViewDirection(CommandContext cc) {
            PrepLine pl = cc.AtLeastOneObjectSelected<PrepLine>().FirstOrDefault();
            NestedPart np = pl == null ? SelectedPart(cc) : cc.Model?.FindPartOf(pl);
            Vector3d dir = pl?.InsertionDirection;
            if (dir == null || dir.Length == 0) dir = new Vector3d(0, 0, 1);
            Vector3d world = PartAxis(np, dir);
            return world == null ? null : -world;
        }
    }

    /// <summary>Looks at the occlusal side of the selected part (down its occlusal axis).</summary>
    public class SetViewToPartOcclusalSide : SetViewToDirection {
        protected override Vector3d ViewDirection(CommandContext cc) {
            Vector3d axis = PartAxis(SelectedPart(cc), new Vector3d(0, 0, 1));
            return axis == null ? null : -axis;
        }
    }

    /// <summary>Looks at the cavity side of the selected part (up its occlusal axis).</summary>
    public class SetViewToPartCavitySide : SetViewToDirection {
        protected override Vector3d ViewDirection(CommandContext cc) {
            return PartAxis(SelectedPart(cc), new Vector3d(0, 0, 1));
        }
    }

    /// <summary>Looks at the selected part from the side.</summary>
    public class SetViewToPartSide : SetViewToDirection {
        protected override Vector3d ViewDirection(CommandContext cc) {
            Vector3d axis = PartAxis(SelectedPart(cc), new Vector3d(1, 0, 0));
            return axis == null ? null : -axis;
        }
    }
}
