/*
 * Application globals kept as a single instance. The constructor of a derived program registers
 * the new object as the instance that GetInstance returns, and Destroy clears that instance only
 * while it is still this object. Virtual properties supply defaults that derived programs
 * override. Members that depend on the window go through GetMainAppWindow and give Rect.Empty or
 * null when there is no bridaLiaWindow. Helpers build the part-file dialog filter and check
 * project file extensions.
 */
using System.Collections.Generic;
using System.Windows;
using Sylenix.Utils;
using Sylenix.Dental;
using fmHyperDent;
using fmHyperDent.AppLogic;
using fmInterfaceBase.Interaction.Operation;

namespace bridaLia
{
    /// <summary>
    /// Application globals shared by the programs built on bridaLia; each program derives its own.
    /// </summary>
    public class Globals : fmWPFApp.Globals
    {
        /// <summary>
        /// The last Globals constructed wins: constructing a second one replaces the first for
        /// every later GetInstance caller.
        /// </summary>
        private static Globals mInstance;

        /// <summary>Collection of the program's user interface objects, set by the derived class.</summary>
        protected UICollection mUICollection;

        public delegate IOperationInfo GetOperationInfoHandler();

        /// <summary>Asks the active operation view model for its info.</summary>
        public event GetOperationInfoHandler GetOperationInfo;

        protected Globals()
        {
            mInstance = this;
            fmInterfaceBase.Globals.CopyrightProvider = () => Copyright;
        }

        public static new Globals GetInstance()
        {
            return mInstance;
        }

        public virtual void Destroy()
        {
            // The check keeps an older instance's Destroy from clearing a newer instance that has
            // already replaced it.
            if (mInstance == this)
                mInstance = null;
        }

        public virtual string Copyright => string.Empty;
        public virtual string OverlayID => string.Empty;
        public virtual LocString AboutDescription => new LocString("About_Description", string.Empty);

        public virtual List<string> ImagesPath => new List<string> { @"..\..\config\Images\" };
        public virtual string imageBackground => fmInterfaceBase.Globals.GetOverlayImageName(ImagesPath, "background");
        public virtual string imageBackgroundAlpha => fmInterfaceBase.Globals.GetOverlayImageName(ImagesPath, "backgroundAlpha");
        public virtual string ImageAbout => "about";

        public virtual bool allowMultipleCalculations => true;
        public virtual bool AllowMacros => false;
        public virtual bool UseInternalMachineConnect => false;
        public int NrDecimalDigits => fmHyperDent.Globals.NrDecimalDigits();

        public virtual bool MainWorkflowStepHasChanged => false;
        public virtual bool IsLoadPartsValidForProjectType => false;
        public virtual bool SetModesProfilesOnly => false;
        public virtual bool SetCategoriesAlwaysShown => true;
        public virtual bool LoadBlankViewModesShown => true;

        /// <summary>Side of the main window on which the operation panels are shown.</summary>
        public HorizontalAlignment OperationAlignment { get; set; } = HorizontalAlignment.Right;

        /// <summary>Placement of the model view relative to the main window; the whole window here.</summary>
        public virtual Rect RelativeModelViewPos
        {
            get
            {
                Window wnd = GetMainAppWindow();
                // The size comes from ActualWidth and ActualHeight, which are zero until the
                // window has been laid out.
                return wnd != null ? new Rect(0, 0, wnd.ActualWidth, wnd.ActualHeight) : Rect.Empty;
            }
        }

        /// <summary>
        /// This is null when the main window is missing or is not a bridaLiaWindow.
        /// </summary>
        public HFConnector HFConnector => (GetMainAppWindow() as bridaLiaWindow)?.HFConnector;

        public void HandleTouchManipulation(bool enableTouchManipulation)
        {
            (GetMainAppWindow() as bridaLiaWindow)?.HandleTouchManipulation(enableTouchManipulation);
        }

        private static readonly string[] mPartExtensions = { "*.stl", "*.ply", "*.obj", "*.off" };
        private static readonly string[] mProjectExtensions = { ".hdproj", ".hdprojz", ".hforder", ".hdmultiproj" };

        /// <summary>File dialog filter for part files ("description|patterns" pairs).</summary>
        public string PartFileFilter(bool withAllFiles)
        {
            // Example: the patterns become "*.stl;*.ply;*.obj;*.off". The filter is then "Part
            // files (*.stl;*.ply;*.obj;*.off)|*.stl;*.ply;*.obj;*.off" with a translated label,
            // and withAllFiles appends "|All files (*.*)|*.*".
            string patterns = string.Join(";", mPartExtensions);
            string filter = MultiLanguage("Filter_PartFiles", "Part files") + " (" + patterns + ")|" + patterns;
            if (withAllFiles)
                filter += "|" + MultiLanguage("Filter_AllFiles", "All files") + " (*.*)|*.*";
            return filter;
        }

        public bool IsValidProjectExtension(string extension)
        {
            // The extension must include its leading dot: ".HDPROJ" matches because the case is
            // ignored, while "hdproj", null and "" give false.
            if (string.IsNullOrEmpty(extension))
                return false;
            foreach (string ext in mProjectExtensions)
            {
                if (string.Equals(ext, extension, System.StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        private static string MultiLanguage(string id, string text)
        {
            return fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID(id, text);
        }
    }
}
