using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Sylenix.AppBase;
using Sylenix.Dental;
using Sylenix.Utils;
using fmHyperDent.AppLogic;
using fmHyperDentExpress.Companion;
using bridaLia;
using bridaLia.AppLogic;
using bridaLia.Commands;
using fmInterfaceBase;
using fmInterfaceBase.Commands;
using fmUtilities;
using fmWPFBase.Converter;
using fmWPFBase.Utilities;

namespace dorviTor
{
    public sealed class Globals : bridaLia.Globals
    {
        public static Globals Create()
        {
            return new Globals();
        }

        public static new Globals GetInstance()
        {
            // The as cast yields null when the registered base instance is not this class.
            return bridaLia.Globals.GetInstance() as Globals;
        }

        private Globals()
        {
            // Building the collection subscribes its handlers to static events;
            // mUICollection.Destroy in Destroy removes them again.
            mUICollection = new UICollectionCompact();
            AutoNester.SetAutoConnectors = true;
        }

        public override void Destroy()
        {
            base.Destroy();
            mUICollection?.Destroy();
        }

        public override string Copyright
        {
            get
            {
                StringBuilder cp = new StringBuilder();
                cp.Append("Copyright ");
                cp.Append("©");
                cp.Append("2015-2026 by");
                cp.AppendLine();
                cp.Append("Northwind Dental Works AG");
                // The Replace calls turn literal backslash-r-backslash-n and backslash-n character
                // sequences into the platform newline; they do not touch real control characters.
                return cp.ToString().Replace("\\r\\n", System.Environment.NewLine).Replace("\\n", System.Environment.NewLine);
            }
        }

        /// <summary>
        /// Falls back to a fixed name when there is no AppGlobals instance or AppName returns null.
        /// </summary>
        public override string TranslatedAppName => AppGlobals.Instance()?.AppName() ?? "hyperDENT Compact";

        public override ImageSource AppIcon => ImageConverter.ConvertImage("appCompact_icon.ico");

        public override string OverlayID => "override";

        public override List<string> ImagesPath
        {
            get
            {
                // The six variant folders are appended after the base entries, so the base folders
                // come first in the returned list.
                List<string> paths = base.ImagesPath;
                paths.AddRange(
                [
                    @"..\..\config\Images\Base17\",
                    @"..\..\config\Images\Dental17\",
                    @"..\..\config\Images\Mill17\",
                    @"..\..\config\Images\Operation17\",
                    @"..\..\config\Images\Slm17\",
                    @"..\..\config\Images\HyperDentCP17\",
                ]);
                return paths;
            }
        }

        public string imageSplash => fmInterfaceBase.Globals.GetOverlayImageName(ImagesPath, "splash_compact");

        public override string imageBackground => fmInterfaceBase.Globals.GetOverlayImageName(ImagesPath, "background_compact");

        public override string imageBackgroundAlpha => fmInterfaceBase.Globals.GetOverlayImageName(ImagesPath, "backgroundAlpha_compact", "background_compact");

        public override string ImageAbout => "about_compact";

        public override bool AllowMacros => true;

        public override bool allowMultipleCalculations => false;

        public string projectImageFormat => ".png";

        public fmInterfaceBase.Interaction.Size ProjectImageSize => new fmInterfaceBase.Interaction.Size(350, 350);

        /// <summary>
        /// The file name is built from the UI builder's component path and resolved against the
        /// config folder two levels up.
        /// </summary>
        public override string ShortcutsFilePath => PathUtil.GetAbsolutePath(@"..\..\config\", fmWPFApp.UserInterface.UserInterfaceBuilder.GetInstance().UIComponentPath + "fmShortcutSettings.xml");

        public override string ShortcutsFilePathOverlay
        {
            get
            {
                string overlayId = AppGlobals.Instance()?.OverlayId();
                // With no AppGlobals instance or no overlay id there is no overlay shortcut file,
                // and an empty string is returned.
                if (overlayId != null)
                {
                    return PathUtil.GetAbsolutePath(@"..\..\config\", fmWPFApp.UserInterface.UserInterfaceBuilder.GetInstance().UIComponentPath + overlayId + "_fmShortcutSettings.xml");
                }
                return string.Empty;
            }
        }

        public override bool UsesBaseMenuSettings => true;

        public override Rect RelativeModelViewPos
        {
            get
            {
                // Only a main window of type dorviTorWindow has viewsGrid; any other or a null
                // window falls back to the base placement.
                dorviTorWindow w = GetInstance().GetMainAppWindow() as dorviTorWindow;
                if (w != null)
                {
                    return GetAbsolutePlacement(w.viewsGrid);
                }
                return base.RelativeModelViewPos;
            }
        }

        /// <summary>
        /// Returns the element's rectangle in screen coordinates, or relative to the main window's
        /// origin. Example: the element's origin is at screen (500, 300) and the main window's at
        /// (100, 50), giving (400, 250) with the element's ActualWidth and ActualHeight.
        /// PointToScreen throws when the element or main window is not connected to a presentation
        /// source.
        /// </summary>
        public static Rect GetAbsolutePlacement(FrameworkElement element, bool relativeToScreen = false)
        {
            Point absolutePos = element.PointToScreen(new Point(0, 0));
            if (relativeToScreen)
            {
                return new Rect(absolutePos.X, absolutePos.Y, element.ActualWidth, element.ActualHeight);
            }
            Point unrelativePos = System.Windows.Application.Current.MainWindow.PointToScreen(new Point(0, 0));
            absolutePos = new Point(absolutePos.X - unrelativePos.X, absolutePos.Y - unrelativePos.Y);
            return new Rect(absolutePos.X, absolutePos.Y, element.ActualWidth, element.ActualHeight);
        }

        public override bool MainWorkflowStepHasChanged
        {
            get
            {
                // Reports a change only when a WizardStepManager exists and is in the previous
                // nesting context; with no manager it reports false.
                if (WizardStepManager.Instance?.IsPreviousNestingContext ?? false)
                {
                    return true;
                }
                return false;
            }
        }

        public override bool IsLoadPartsValidForProjectType => true;

        public override LocString AboutDescription => new LocString("Compact_About_Description", "Informations for Northwind Dental Works - hyperDENT");
    }
}
