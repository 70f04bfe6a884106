using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using fmInterfaceBase.AppLogic;
using fmInterfaceBase.Commands;
using fmWPFBase.Interfaces;

namespace bridaLia.Controls
{
    /// <summary>
    /// Prepare mode panel for the milling direction: views the part along the tool axis and checks its undercuts.
    /// </summary>
    public class MillingDirectionControl : UserControl, IDestroyable
    {
        public MillingDirectionControl()
        {
            DataContext = new MillingDirectionViewModel();
            StackPanel panel = new StackPanel();
            panel.Children.Add(NewButton("Form_Operation_SetMillingDir_SetFromView", "Set milling direction from view", (s, e) => ViewModel?.SetMillDirFromView()));
            panel.Children.Add(NewButton("Form_Operation_SetMillingDir_ViewMillDir", "View in milling direction", (s, e) => ViewModel?.RotateToMillDir()));
            panel.Children.Add(NewButton("Form_Operation_SetMillingDir_ViewOppositeDir", "View against milling direction", (s, e) => ViewModel?.RotateToOppositeMillDir()));
            panel.Children.Add(NewButton("Form_Operation_SetMillingDir_CalculateUndercutsInChkDir", "Calculate undercuts in check direction", (s, e) => ViewModel?.CalculateUndercuts()));
            Content = panel;
            // Like the occlusal direction panel, the panel runs its mode command while it is shown.
            Loaded += (s, e) => ViewModel?.StartCommand();
        }

        public MillingDirectionViewModel ViewModel => DataContext as MillingDirectionViewModel;

        internal static Button NewButton(string textID, string text, RoutedEventHandler click)
        {
            Button button = new Button { Content = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID(textID, text), Margin = new Thickness(2) };
            button.Click += click;
            return button;
        }

        public void Destroy()
        {
            ViewModel?.OnClosing();
        }
    }

    /// <summary>
    /// View model of the milling direction mode; the milling direction of a part in the blank is the tool axis (world Z).
    /// </summary>
    public class MillingDirectionViewModel : PrepareModeViewModel
    {
        public delegate void RequiredHeightChangedHandler(double height);

        /// <summary>Raised with the new required blank height after the undercuts were recalculated.</summary>
        public static event RequiredHeightChangedHandler RequiredHeightChanged;

        /// <summary>Blank height the selected parts need in the milling direction.</summary>
        public double RequiredHeight
        {
            get
            {
                List<Sylenix.Dental.NestedPart> parts = mCc?.AtLeastOneFreeObjectSelected<Sylenix.Dental.NestedPart>();
                return parts == null || parts.Count == 0 ? 0.0 : parts.Max(p => p.RequiredHeight);
            }
        }

        /// <summary>
        /// Selects the part to prepare (the undercut check works on the selected parts) and runs the main direction
        /// mode, which offers the view and undercut commands of the mode.
        /// </summary>
        public void StartCommand()
        {
            MakeSurePartSelected(AppLogic.PrepareObjectGlobals.Instance.PartToPrepare);
            CommandHandler.GetInstance()?.CommandExe(new bridaLia.Commands.PrepareCmd_MainDir());
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Tilts the part being prepared so that the current view direction becomes its milling
        /// direction, the direction RotateToMillDir views along. The tilt goes into the part's base
        /// transformation, which the prepare view's copy shares with the part in the blank or tray.
        /// </summary>
        public void SetMillDirFromView()
        {
            Sylenix.Dental.NestedPart part = AppLogic.PrepareObjectGlobals.Instance.PartToPrepare ?? mCc?.ExactlyOneFreeObjectSelected<Sylenix.Dental.NestedPart>();
            Sylenix.Dental.ModelScene scene = mCc?.Scene;
            if (part == null || scene == null || !part.SetMainDirAllowed)
                return;
            scene.GetObjectViewRayAt(part, 0, 0, out Sylenix.Geo.Point3d point, out Sylenix.Geo.Vector3d viewRay);
            Sylenix.Geo.Vector3d millDir = new Sylenix.Geo.Vector3d(0, 0, -1);
            Sylenix.Geo.Vector3d axis = viewRay.Cross(millDir);
            double angle = viewRay.AngleTo(millDir);
            if (axis.Length < 1e-9)
                axis = new Sylenix.Geo.Vector3d(1, 0, 0);   // view ray along the tool axis: nothing or a half turn
            Sylenix.Geo.BoundingBox3d box = part.BoundingBox;
            Sylenix.Geo.Point3d center = box.IsEmpty ? point : new Sylenix.Geo.Point3d((box.Minimum.X + box.Maximum.X) / 2, (box.Minimum.Y + box.Maximum.Y) / 2, (box.Minimum.Z + box.Maximum.Z) / 2);
            Sylenix.Geo.Matrix3d placement = part.NestedPartToWorldTransformation;
            part.Part.BaseTransformation = placement.Inverse() * Sylenix.Geo.Matrix3d.Rotation(angle, axis, center) * placement * part.Part.BaseTransformation;
            scene.raise_ScenePaint();
            RequiredHeightChanged?.Invoke(RequiredHeight);
        }

        public void RotateToMillDir()
        {
            mCc?.Scene?.SetCustomViewDirection(0, 0, -1, GraphicViewUtilities.GetGraphicViewPivotPoint());
        }

        public void RotateToOppositeMillDir()
        {
            mCc?.Scene?.SetCustomViewDirection(0, 0, 1, GraphicViewUtilities.GetGraphicViewPivotPoint());
        }

        /// <summary>Recalculates the undercuts of the selected parts and shows them.</summary>
        public void CalculateUndercuts()
        {
            CommandHandler.GetInstance()?.CommandExe(new fmHyperDent.Commands.SetPartDrawModeUndercuts());
            RequiredHeightChanged?.Invoke(RequiredHeight);
        }
    }

    /// <summary>
    /// Prepare mode panel for the preparation line: the tools of its page (find, set and edit lines, check their
    /// undercuts along the insertion direction).
    /// </summary>
    public class PreparationLineControl : UserControl, IDestroyable
    {
        public PreparationLineControl()
        {
            DataContext = new PreparationLineViewModel();
            StackPanel panel = new StackPanel();
            foreach (UIElement toolbar in fmWPFApp.UserInterface.UserInterfaceBuilder.GetInstance()?.GetToolbarsForPage(GetType().Name) ?? new List<UIElement>())
                panel.Children.Add(toolbar);
            Content = panel;
        }

        public PreparationLineViewModel ViewModel => DataContext as PreparationLineViewModel;

        public void Destroy()
        {
            ViewModel?.OnClosing();
        }
    }

    /// <summary>
    /// View model of the preparation line mode.
    /// </summary>
    public class PreparationLineViewModel : PrepareModeViewModel
    {
        /// <summary>Feature data (parts, lines) the mode was opened for.</summary>
        public List<object> FeatureDataObjects { get; set; }

        /// <summary>
        /// Shows the undercuts along the insertion direction of the selected line (and, if asked, against it) on the part
        /// that the insertion direction tool running on the line draws.
        /// </summary>
        public void CalculateUndercuts(bool includeOppositeDir)
        {
            List<Command> running = CommandHandler.GetInstance()?.CurrentCommands ?? new List<Command>();
            Sylenix.Dental.PartDrawControl drawCtrl = running.OfType<bridaLia.Commands.FindPrepLine_InsertDir>().FirstOrDefault()?.PartDrawCtrl
                ?? running.OfType<bridaLia.Commands.FindPrepLine_InsertDirFree>().FirstOrDefault()?.PartDrawCtrl;
            if (drawCtrl == null)
                return;
            drawCtrl.RemoveDrawModeFacetVisibility();
            drawCtrl.RemoveDrawModeColoredFacetVisibility();
            drawCtrl.AddDrawModeColoredFacetVisibility();
            drawCtrl.CalculateFacetVisibility(includeOppositeDir);
        }
    }
}
