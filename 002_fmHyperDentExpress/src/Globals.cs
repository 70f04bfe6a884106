using Sylenix.Utils;
using Sylenix.Dental;
using fmHyperDent.AppLogic;
using fmHyperDentExpress.Commands;
using fmHyperDentExpress.Companion;
using fmHyperDentExpress.Controls;
using fmHyperDentExpress.Operation;
using bridaLia.Controls;
using bridaLia.Operation;
using fmInterfaceBase;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction;
using fmWPFApp.Commands;
using fmWPFApp.UserInterface;
using fmWPFBase.Converter;
using fmWPFBase.Utilities;
using InfoBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using fmUtilities;


using Point = System.Windows.Point;
namespace fmHyperDentExpress
{
    /// <summary>
    /// global application settings for hyperDENT Express.
    /// </summary>
    public sealed class Globals : bridaLia.Globals          // compare: fmInterfaceWPF.Globals
    {
        #region Public properties & methods

        #region Create/GetInstance

        /// <summary>
        /// Hides the base Create with new, so a call made through the base class type does not
        /// reach this method. Each call builds a separate instance.
        /// </summary>
        public static new Globals Create()
        {
            return new Globals();
        }

        /// <summary>
        /// Returns null when the shared instance was not created as this express type, because the
        /// cast uses as.
        /// </summary>
        public static new Globals GetInstance()
        {
            Globals instance = global::bridaLia.Globals.GetInstance() as Globals;
            return instance;
        }

        Globals()
            : base()
        {
            this.mUICollection = new UICollectionExpress(); // must be instantiated before UIx.PostInit() is called

            // Einfach die automatische Parameterübernahme einschalten
            global::fmHyperDent.AppLogic.AutoNester.SetAutoConnectors = true;
        } // Globals()

        /// <summary>
        /// The base class is torn down first and the UI collection afterwards. The null-conditional
        /// call covers a collection that was never created.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            this.mUICollection?.Destroy();
        } // Destroy()

        #endregion // Create/GetInstance()


        #region App related

        /// <summary>
        /// gets the copyright notice
        /// </summary>
        public override string Copyright
        {
            get
            {
                StringBuilder strBuilder = new StringBuilder();

                strBuilder.Append("Copyright ");
                strBuilder.Append("\u00A9");
                strBuilder.Append("2015-2025 by");
                strBuilder.AppendLine();
                strBuilder.Append("SYLENIX! Technology GmbH");

                // Literal backslash sequences become real line breaks. The "\r\n" form is replaced
                // first so that its "\n" part is not replaced on its own, which would leave a
                // stray "\r" text.
                return strBuilder.ToString().Replace("\\r\\n", Environment.NewLine).Replace("\\n", Environment.NewLine);    // For AsciiDoctor Document
            } // get
        } // property Copyright


        /// <summary>
        /// Gets the translated application name
        /// </summary>
        public override string TranslatedAppName
        {
            // Für App-Fenster normaler Application String, bei infoBox wird länge der App-Name geprüft

            get
            {
                // Falls back to the fixed name when there is no AppGlobals instance or it reports
                // no name.
                return AppGlobals.Instance()?.AppName() ?? "hyperDENT Express";
            }
        } // property TranslatedAppName


        /// <summary>
        /// Gets the app icon
        /// </summary>
        public override ImageSource AppIcon
        {
            get
            {
                return ImageConverter.ConvertImage("appExpress_icon.ico");
            } // get
        } // property AppIcon


        /// <summary>
        /// gets the override id for a special customer version
        /// </summary>
        public override string OverlayID
        {
            get
            {
                return "override";
            } // get
        } // property OverlayID


        #endregion // App related


        #region Image paths related

        /// <summary>
        /// Collection of all paths where Images are stored.
        /// </summary>
        public override List<string> ImagesPath
        {
            get
            {
                List<string> imagesPath = base.ImagesPath;
                // The express image folders are added after the folders returned by the base
                // class. All of them are relative paths two levels up into the config folder.
                imagesPath.AddRange(new string[]
                    {
                        @"..\..\config\Images\Base17\",
                        @"..\..\config\Images\Dental17\",
                        @"..\..\config\Images\Mill17\",
                        @"..\..\config\Images\Operation17\",
                        @"..\..\config\Images\HyperDentXPR\",
                    });

                return imagesPath;
            } // get
        } // property ImagesPath


        /// <summary>
        /// gets the path to the splash image
        /// </summary>
        public string imageSplash
        {
            get
            {
                return fmInterfaceBase.Globals.GetOverlayImageName(
                    this.ImagesPath, "splash_express");
            } // get
        } // property imageSplash


        /// <summary>
        /// gets the path to the background image
        /// </summary>
        public override string imageBackground
        {
            get
            {
                return fmInterfaceBase.Globals.GetOverlayImageName(
                    this.ImagesPath, "background_express");
            } // get
        } // property imageBackground


        /// <summary>
        /// gets the path to the background alpha image
        /// </summary>
        public override string imageBackgroundAlpha
        {
            get
            {
                // Passes the plain background name as a second name next to the alpha image name.
                return fmInterfaceBase.Globals.GetOverlayImageName(
                    this.ImagesPath, "backgroundAlpha_express", "background_express");
            } // get
        } // property imageBackgroundAlpha


        public override string ImageAbout
        {
            get
            {
                return "about_express";
            }
        }
        #endregion // Image paths related


        #region CAD related

        public override bool allowMultipleCalculations
        {
            get
            {
                return false;
            } // get
        } // property allowMultipleCalculations


        /// <summary>
        /// gets the file format for project images
        /// </summary>
        public new string projectImageFormat
        {
            // Hidden with new rather than overridden, so code holding a base class reference still
            // reads the base value. Only references typed as this class get ".png".
            get
            {
                return ".png";
            } // get
        } // property projectImageFormat


        /// <summary>
        /// gets the image size of the project images (e.g. for ImageBox and WorkingBox)
        /// </summary>
        public new fmInterfaceBase.Interaction.Size ProjectImageSize
        {
            // Also hidden with new, so a caller typed as the base class does not get the 350 by
            // 350 size.
            get
            {
                return new fmInterfaceBase.Interaction.Size(350, 350);
            } // get
        } // property ProjectImageSize

        #endregion // CAD related


        #region Shortcuts related

        public override string ShortcutsFilePath
        {
            get
            {
                // Joins the config folder with the UI component path of UserInterfaceBuilder, so
                // that builder's instance must already exist.
                return PathUtil.GetAbsolutePath(@"..\..\config\",
                    UserInterfaceBuilder.GetInstance().UIComponentPath + "fmShortcutSettings.xml");
            } // get
        } // property ShortcutsFilePath


        public override string ShortcutsFilePathOverlay
        {
            get
            {
                // Overlay id "abc" gives UIComponentPath + "abc_fmShortcutSettings.xml". Only a
                // null id, or no AppGlobals instance, yields the empty string.
                string overlayID = AppGlobals.Instance()?.OverlayId();
                if (overlayID != null)
                {
                    return PathUtil.GetAbsolutePath(@"..\..\config\",
                        UserInterfaceBuilder.GetInstance().UIComponentPath + overlayID + "_fmShortcutSettings.xml");
                }
                return string.Empty;
            } // get
        } // property ShortcutsFilePathOverlay


        #endregion // Shortcuts related


        #region UIx related

        public override bool UsesBaseMenuSettings
        {
            get
            {
                return true;
            } // get
        } // property UsesBaseMenuSettings


        public override Rect RelativeModelViewPos
        {
            get
            {
                // Only the express main window provides viewsGrid. Any other window type, or no
                // window, falls back to the base placement.
                fmHyperDentExpressWindow mainWindow = GetInstance().GetMainAppWindow() as fmHyperDentExpressWindow;
                if (mainWindow != null)
                {
                    return GetAbsolutePlacement(mainWindow.viewsGrid, false);
                } // if (mainWindow != null)

                return base.RelativeModelViewPos;
            } // get
        } // RelativeModelViewPos


        public static Rect GetAbsolutePlacement(FrameworkElement element, bool relativeToScreen = false)
        {
            // PointToScreen throws when the element is not connected to a presentation source, so
            // the element must already be shown.
            Point absolutePos = element.PointToScreen(new Point(0, 0));
            if (relativeToScreen)
            {
                return new Rect(absolutePos.X, absolutePos.Y, element.ActualWidth, element.ActualHeight);
            } // if (relativeToScreen)

            // An element at screen point (300, 200) inside a main window whose origin is at (100,
            // 50) gives a placement starting at (200, 150).
            var absoluteScreenPos = Application.Current.MainWindow.PointToScreen(new Point(0, 0));
            absolutePos = new Point(absolutePos.X - absoluteScreenPos.X, absolutePos.Y - absoluteScreenPos.Y);

            // Width and height come from ActualWidth and ActualHeight, which stay 0 until layout
            // has run.
            return new Rect( //
                absolutePos.X,
                absolutePos.Y,
                element.ActualWidth,
                element.ActualHeight);
        } // GetAbsolutePlacement()


        public override bool MainWorkflowStepHasChanged
        {
            get
            {
                // Reports false while no WizardStepManager exists.
                return WizardStepManager.Instance?.IsPreviousNestingContext ?? false;
            } // get
        } // property MainWorkflowStepHasChanged


        #endregion // UIx related


        #region Scanner specific

        public override bool IsLoadPartsValidForProjectType
        {
            get
            {
                return true;
            } // get
        } // property LoadPartsValidForProjectType



        public override bool SetModesProfilesOnly
        {
            get
            {
                return true;
            } // get
        } // property SetModesProfilesOnly


        public override bool SetCategoriesAlwaysShown
        {
            get
            {
                return false;
            } // get
        } // property SetCategoriesAlwaysShown


        public override bool LoadBlankViewModesShown
        {
            get
            {
                return false; // get desired behavior of command ui element: blank can be chosen among *other* blanks.
            } // get
        } // property LoadBlankViewModesShown

        #endregion // Scanner specific

        #endregion // Public properties & methods

        public override LocString AboutDescription
        {
            get
            {
                return new Sylenix.Utils.LocString("Express_About_Description", "Informations for SYLENIX! - hyperDENT Express");
            }
        }
    } // class Globals
} // namespace fmHyperDentExpress
