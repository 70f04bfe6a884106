/*
 * Base class for the application's scene views. It holds a model view, an object selection and a
 * lazily built command context, and it defines the Load, Unload, Reset and ValidateInfoMessage
 * hooks that ModelViewHandler calls when switching views. When the model view reports its scene as
 * ready, OnSceneReady applies display settings read from AppGlobals: background colours and image,
 * highlight colours, shader and compute choices, mouse bindings and the tooltip context. Views
 * reach the operation UI through the static CallToOperationControlEvent. ClearParts empties the
 * blank models behind the view, and disposal releases the model view and the selection.
 */
using Sylenix.Compute;
using Sylenix.Dental;
using Sylenix.Utils;
using InfoBox;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Graphics;
using fmInterfaceBase.Interaction.Tooltip;
using fmInterfaceBase.Interaction.Navigation;
using fmUtilities;
using fmWPFApp.Interaction.WPF;

namespace bridaLia.AppLogic
{
    /// <summary>
    /// SceneView of MVC pattern
    /// </summary>
    public class SceneView : IDisposable
    {
        /// <summary>
        /// Static, so a single handler set serves every scene view. sceneID and callID select the
        /// target, and the handler's return value is passed straight back to the caller.
        /// </summary>
        public delegate object CallToOperationControlHandler(string sceneID, string callID, params object[] parameters);
        public static event CallToOperationControlHandler CallToOperationControlEvent;

        /// <summary>
        /// Identifier of Create
        /// </summary>
        public const string CreateID = "create";
        /// <summary>
        /// Identifier of Unload
        /// </summary>
        public const string UnloadID = "unload";

        #region members
        protected IModelView mModelView;
        protected ObjectSelection mObjectSelection;
        protected CommandContext mCommandContext;
        private bool disposed = false;
        #endregion members

        #region properties
        /// <summary>
        /// Base defaults: ID is the empty string, and Label and OperationView are null.
        /// </summary>
        public virtual string ID
        {
            get { return string.Empty; }
        }

        public virtual LocString Label
        {
            get { return null; }
        }

        public virtual UIElement OperationView
        {
            get { return null; }
        }

        public IModelView ModelView
        {
            get { return mModelView; }
        }

        public ObjectSelection ObjectSelection
        {
            get { return mObjectSelection; }
        }

        /// <summary>
        /// Built on first access around the model view current at that moment; it is not rebuilt if
        /// mModelView changes later.
        /// </summary>
        public CommandContext CommandContext
        {
            get
            {
                if (mCommandContext == null)
                    mCommandContext = new CommandContext(ModelView);
                return mCommandContext;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SceneView()
        {
        }
        #endregion properties

        #region methods
        /// <summary>
        /// The method detaches itself from SceneReady first, so the settings are applied once per
        /// subscription. Any exception from the setup steps is shown in a message box instead of
        /// propagating, and the steps after the failing one are skipped.
        /// </summary>
        protected virtual void OnSceneReady()
        {
            try
            {
                if (ModelView == null)
                    return;
                ModelView.SceneReady -= OnSceneReady;
                SetBackgroundColors();
                SetBackgroundImage();
                SetHighLightColors();
                SetShaderSetup();
                SetComputeSetup();
                SetNavigationBindings();
                SetTooltipContext();
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowMessageBox(ex.Message, new object[]{Globals.GetInstance().TranslatedAppName, InformationBoxButtons.OKCancel, InformationBoxIcon.Asterisk});
            }
        }

        protected virtual void SetBackgroundColors()
        {
            if (ModelView == null)
                return;
            // All four corners start as the same gray (140, 140, 140), and each corner is
            // overridden only by a stored RgbColor. For example, if only bgllcolor is set to
            // white, the lower left is white and the other three stay gray, because they were
            // copied from the default and not from the override.
            object colorValue = AppGlobals.Instance().GetValue("bgllcolor");
            RgbColor bg_color_ll = new RgbColor(140, 140, 140);
            RgbColor bg_color_lr = bg_color_ll;
            RgbColor bg_color_ul = bg_color_ll;
            RgbColor bg_color_ur = bg_color_ll;
            if (colorValue is RgbColor)
                bg_color_ll = (RgbColor)colorValue;
            colorValue = AppGlobals.Instance().GetValue("bglrcolor");
            if (colorValue is RgbColor)
                bg_color_lr = (RgbColor)colorValue;
            colorValue = AppGlobals.Instance().GetValue("bgurcolor");
            if (colorValue is RgbColor)
                bg_color_ur = (RgbColor)colorValue;
            colorValue = AppGlobals.Instance().GetValue("bgulcolor");
            if (colorValue is RgbColor)
                bg_color_ul = (RgbColor)colorValue;
            ModelView.SetBackgroundColors(bg_color_ll, bg_color_lr, bg_color_ul, bg_color_ur);
        }

        protected virtual void SetBackgroundImage()
        {
            if (ModelView == null)
                return;
            // image
            string pngFile = PathUtil.GetAbsolutePath(Globals.GetInstance().ImagesPath, Globals.GetInstance().imageBackground);
            // alpha image
            string pngAlphaFile = PathUtil.GetAbsolutePath(Globals.GetInstance().ImagesPath, Globals.GetInstance().imageBackgroundAlpha);
            // The image is used only when usebackgroundimage is true and at least one of the two
            // files exists, and the alpha file wins when present. Example: the setting is true,
            // the alpha file is missing and the plain file exists, so the plain image is loaded
            // without embedded colour management. When no image is used, data stays null and the
            // size stays 0 by 0.
            object value = AppGlobals.Instance().GetValue("usebackgroundimage");
            bool use_image = value != null ? (bool)value : false;
            if (use_image)
                if (!File.Exists(pngFile) && !File.Exists(pngAlphaFile))
                    use_image = false;
            bool use_alpha_component = false;
            if (use_image)
                if (File.Exists(pngAlphaFile))
                    use_alpha_component = true;
            // transparency
            value = AppGlobals.Instance().GetValue("backgroundimagetransparency");
            // A missing setting falls back to 0.0 transparency and to 0 for placement and
            // alignment. A stored value of any other type makes the unboxing cast throw.
            double transparency = value != null ? (double)value : 0.0;
            // placement
            value = AppGlobals.Instance().GetValue("backgroundimagesizing");
            int iplacement = value != null ? (int)value : 0;
            // alignment
            value = AppGlobals.Instance().GetValue("backgroundimagealignment");
            int ialignment = value != null ? (int)value : 0;
            // set background image 
            byte[] data = null;
            System.Drawing.Size image_size = new System.Drawing.Size();
            if (use_image)
                using (System.Drawing.Image png_image = use_alpha_component ? System.Drawing.Image.FromFile(pngAlphaFile, true) : System.Drawing.Image.FromFile(pngFile, false))
                {
                    // Converts the image to 32-bit ARGB bytes before the using block disposes it.
                    ConverterUtil.ImageToData(png_image, PixelFormat.Format32bppArgb, true, out data);
                    image_size = png_image.Size;
                }
            ModelView.SetBackgroundImageData(use_image, transparency, iplacement, ialignment, ref data, image_size.Width, image_size.Height);
        }

        protected virtual void SetHighLightColors()
        {
            if (ModelView == null)
                return;
            // The defaults are yellow (255, 255, 0) for selected objects and amber (255, 220, 0)
            // for the object being edited, each replaced only by a stored RgbColor.
            RgbColor hl_selcted = new RgbColor(255, 255, 000);
            RgbColor hl_actual = new RgbColor(255, 220, 000);
            object value = AppGlobals.Instance().GetValue("selobjcolor");
            if (value is RgbColor)
                hl_selcted = (RgbColor)value;
            value = AppGlobals.Instance().GetValue("editobjcolor");
            if (value is RgbColor)
                hl_actual = (RgbColor)value;
            ModelView.SetHighlightColors(hl_selcted, hl_actual);
        }

        protected virtual void SetShaderSetup()
        {
            bool bEnableOGLShader = true;
            // Shaders default to enabled, and the choice is applied through a static global, so it
            // affects more than this view.
            object oGLShaderActivated = AppGlobals.Instance().GetValue("useoglshader");
            if (oGLShaderActivated != null)
                bEnableOGLShader = (bool)oGLShaderActivated;
            Sylenix.Graphics.Globals.EnableOGLShader(bEnableOGLShader);
        }

        protected virtual void SetComputeSetup()
        {
            object computeApiSelection = AppGlobals.Instance()?.GetValue("computeapiselection");
            // Defaults to 1 when the setting is missing or when AppGlobals.Instance() returns
            // null.
            Sylenix.Compute.Globals.ComputeApiSelection(computeApiSelection != null ? (int)computeApiSelection : 1);
        }

        protected virtual void SetNavigationBindings()
        {
            if (ModelView == null)
                return;
            RgbColor text_color_fore = new RgbColor(0, 0, 0);
            object value = AppGlobals.Instance().GetValue("foregrtextcolor");
            if (value != null)
                if (value is RgbColor)
                    text_color_fore = (RgbColor)value;
            // These three settings are unboxed without a null check, so each must be stored as an
            // int. A zoom value of 0 sets MouseWheelForwardZoomOut, and any other value clears it.
            int uiType = (int)AppGlobals.Instance().GetValue("zoomMouseKeyBindings");
            if (uiType == 0)
                ModelView.MouseWheelForwardZoomOut = true;
            else
                ModelView.MouseWheelForwardZoomOut = false;
            uiType = (int)AppGlobals.Instance().GetValue("panMouseKeyBindings");
            ModelView.PanMouseKeyBinding = new WPFMouseKeyBinding(uiType);
            uiType = (int)AppGlobals.Instance().GetValue("rotateMouseKeyBindings");
            ModelView.RotateMouseKeyBinding = new WPFMouseKeyBinding(uiType);
        }

        protected virtual void SetTooltipContext()
        {
            if (ModelView == null)
                return;
            // The context wraps the controller's scene, and the as cast expects the model view to
            // be a WPFOpenGLModelView.
            ITooltipContext context = new DentalWPFTooltipContext(ModelView.Controller.Scene);
            (ModelView as WPFOpenGLModelView).SetTooltipContext(context);
        }

        /// <summary>Called when the view becomes the current view.</summary>
        public virtual void Load()
        {
        }

        /// <summary>Called when another view becomes the current view.</summary>
        public virtual void Unload()
        {
        }

        public virtual void Reset()
        {
        }

        public virtual void ValidateInfoMessage()
        {
        }

        /// <summary>
        /// Returns null when no handler is attached, which a caller cannot tell apart from a
        /// handler that returns null.
        /// </summary>
        protected object CallToOperationControl(string sceneID, string callID, params object[] parameters)
        {
            if (CallToOperationControlEvent != null)
                return CallToOperationControlEvent(sceneID, callID, parameters);
            return null;
        }

        /// <summary>
        /// When the model view has its own blank model, only that one is cleared; otherwise every
        /// blank model of the domain model is cleared. Without a model view nothing happens. Parts
        /// are removed from the selection in a first pass and deleted in a second, so the selection
        /// no longer holds them when they are deleted.
        /// </summary>
        public void ClearParts()
        {   // Get blankmodels
            DomainModel domainModel = ModelView?.Model;
            BlankModel blankModel = ModelView?.BlankModel;
            ObjectSelection objectSelection = ObjectSelection;
            System.Collections.Generic.List<BlankModel> blankModels = null;
            if (blankModel != null)
                blankModels = new System.Collections.Generic.List<BlankModel>() { blankModel };
            else if (domainModel != null)
            {
                // The blank-model count sets both the list capacity and the loop bound, so the
                // indices run from 0 to count minus 1.
                blankModels = new System.Collections.Generic.List<BlankModel>((int)domainModel.CountBlankmodels());
                for (uint u = 0; u < domainModel.CountBlankmodels(); ++u)
                {
                    blankModels.Add(domainModel.GetBlankmodelAt(u));
                }
            }
            if (blankModels == null)
                return;
            foreach (BlankModel bm in blankModels)
            {
                NestedPart[] nestedParts = bm?.GetParts();
                if (nestedParts != null && nestedParts.Length > 0)
                {
                    if (objectSelection != null)
                        foreach (NestedPart nestedPart in nestedParts)
                            if (nestedPart != null)
                                objectSelection.Remove(nestedPart);
                    foreach (NestedPart nestedPart in nestedParts)
                        if (nestedPart != null)
                            bm.DeleteNestedPart(nestedPart);
                }
            }
        }

        #region dispose
        /// <summary>
        /// Empty in the base class; ModelViewHandler calls it on every view before it destroys any
        /// of them.
        /// </summary>
        public virtual void PreRelease()
        {   // Clean up unmanaged stuff that may interfere with other classes
        }

        public virtual void Destroy()
        {
            Dispose();
        }

        ~SceneView()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only explicit disposal disposes the model view and the selection and nulls their fields.
        /// The finalizer path only marks the object as disposed, and a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {   //  Clean up unmanaged stuff that may interfere with other classes:
                    if (ModelView != null)
                    {
                        ModelView.Dispose();
                        mModelView = null;
                    }
                    if (ObjectSelection != null)
                    {
                        ObjectSelection.Dispose();
                        mObjectSelection = null;
                    }
                }
                disposed = true;
            }
        }
        #endregion dispose

        #endregion methods
    }
}
