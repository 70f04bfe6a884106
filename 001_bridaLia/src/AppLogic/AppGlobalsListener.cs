/*
 * Applies changes to application-wide settings to the running application by reacting to
 * AppGlobals change events. ListenToAppGlobals subscribes the handlers and DetachFromAppGlobals
 * removes them. When a setting changes, OnFieldChanged matches its name against a long if/else
 * chain and re-reads the current values from AppGlobals. It then pushes them to the graphics and
 * compute layers, to every open OpenGL model view, to the main window, or to language and undo
 * services. Any exception thrown inside a branch is caught and shown to the user as an error
 * message box instead of leaving the event handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection.Emit;
using Blacklight.Controls.Wpf;
using bridaLia.Controls;
using bridaLia.DataBinding;
using fmInterfaceBase.Interaction.Graphics;
using fmWPFApp;
using fmWPFBase;
using fmWPFBase.Utilities;
using Sylenix.Compute;
using Sylenix.Dental;
using Sylenix.Graphics;
using Sylenix.Utils;
using InfoBox;
using fmUtilities;
using System.Drawing;
using System.Drawing.Imaging;
using bridaLia;
using System.Security.Policy;
using fmIPC;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using fmWPFApp.Interaction.WPF;
using System.Drawing.Design;
using System.Windows.Media;
using fmWPFApp.AppLogic;
using System.Windows.Forms;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media.Media3D;
using System.Text;

namespace bridaLia.AppLogic
{
    /// <summary>
    /// Listens to global properties that affect several parts of the application
    /// </summary> 
    public static class AppGlobalsListener
    {
        /// <summary>
        /// Empty static constructor. The class declares no fields, so the only lasting state it
        /// creates is the pair of subscriptions held in AppGlobals' event lists.
        /// </summary>
        static AppGlobalsListener()
        {
        }
        /// <summary>
        /// Subscribes both handlers to the AppGlobals singleton, and does nothing if the singleton
        /// is not yet available. Each call adds another subscription, so calling it twice makes
        /// every change run OnFieldChanged twice until DetachFromAppGlobals is called as often.
        /// </summary>
        public static void ListenToAppGlobals()
        {
            AppGlobals appGlobals = AppGlobals.Instance();
            if (appGlobals == null)
                return;

            appGlobals.FieldChanged += new FieldChangedHandler(OnFieldChanged);
            appGlobals.PropertyInfoChanged += new PropertyInfoChangedHandler(OnPropertyInfoChanged);
        }

        /// <summary>
        /// Removes the handlers added by ListenToAppGlobals. The new delegate instances still match
        /// the ones added earlier, because C# delegate equality compares the target and the method
        /// rather than the delegate object. Each call removes one subscription.
        /// </summary>
        public static void DetachFromAppGlobals()
        {
            AppGlobals appGlobals = AppGlobals.Instance();
            if (appGlobals == null)
                return;

            appGlobals.FieldChanged -= new FieldChangedHandler(OnFieldChanged);
            appGlobals.PropertyInfoChanged -= new PropertyInfoChangedHandler(OnPropertyInfoChanged);
        }

        /// <summary>
        /// Central dispatcher for setting changes, raised with the changed field name. The first
        /// group of names is compared case-sensitively with ==, while later names use
        /// EqualsNonCaseSensitive. The first matching branch wins, so a name is handled at most
        /// once, and names that match nothing are ignored.
        /// </summary>
        private static void OnFieldChanged(object sender, string name)
        {
            try
            {
                // Values are read from the raising object itself. A sender that is not an
                // AppGlobals ends the handler without any effect.
                AppGlobals appGlobals = sender as AppGlobals;
                if (appGlobals == null)
                    return;

                if (name == "useoglshader")
                {
                    // The shader flag defaults to true when the setting has no value, so a missing
                    // entry keeps the OpenGL shader enabled.
                    bool usevbids = true;
                    if (appGlobals.GetValue("useoglshader") != null)
                        usevbids = (bool)appGlobals.GetValue("useoglshader");

                    Sylenix.Graphics.Globals.EnableOGLShader(usevbids);

                    // Each null-conditional step stops the chain when the window is not an
                    // fmAppWindow or has no model view, controller or scene. In that case the
                    // repaint is simply skipped.
                    ModelScene3d MainModelViewController = (Globals.GetInstance().GetMainAppWindow() as fmAppWindow)?.ModelView?.Controller?.Scene;
                    if (MainModelViewController != null)
                        MainModelViewController.raise_ScenePaint();
                }
                else if (name == "computeapiselection")
                {
                    // This branch reads from the singleton rather than from sender. When no value
                    // is stored, API selection 1 is used as the default.
                    object oApiPref = AppGlobals.Instance() != null ? AppGlobals.Instance().GetValue("computeapiselection") : null;
                    Sylenix.Compute.Globals.ComputeApiSelection(oApiPref != null ? (int)oApiPref : 1);
                }
                else if (name == "bgllcolor" || name == "bglrcolor" || name == "bgulcolor" || name == "bgurcolor")
                {
                    // All four corner colours are re-read even when only one changed, because
                    // SetBackgroundColors takes the full set. A null value for any of them makes
                    // the unboxing cast throw, which lands in the catch block.
                    RgbColor llcolor = (RgbColor)appGlobals.GetValue("bgllcolor");
                    RgbColor lrcolor = (RgbColor)appGlobals.GetValue("bglrcolor");
                    RgbColor ulcolor = (RgbColor)appGlobals.GetValue("bgulcolor");
                    RgbColor urcolor = (RgbColor)appGlobals.GetValue("bgurcolor");

                    // Every open model view gets the same colours. A null handler instance or list
                    // means there are no views to update.
                    List<fmWPFApp.Interaction.WPF.WPFOpenGLModelView> lModelViewInstances = ModelViewHandler.Instance?.ModelViewInstances;
                    if (lModelViewInstances != null)
                    {
                        foreach (fmWPFApp.Interaction.WPF.WPFOpenGLModelView instance in lModelViewInstances)
                        {
                            instance?.SetBackgroundColors(llcolor, lrcolor, ulcolor, urcolor);
                        }
                    }
                }
                else if (name == "stroketextcolor")
                {
                    fmAppWindow appWnd = Globals.GetInstance().GetMainAppWindow() as fmAppWindow;
                    if (appWnd != null)
                    {
                        // Searches the visual tree under the main window for all StrokeTextBlock
                        // controls. Refreshing their Stroke binding target makes them re-read the
                        // bound value.
                        List<Blacklight.Controls.Wpf.StrokeTextBlock> lStrokeTextBlocks = VisualUtil.FindChildren<Blacklight.Controls.Wpf.StrokeTextBlock>(appWnd);
                        if (lStrokeTextBlocks != null)
                        {
                            foreach (Blacklight.Controls.Wpf.StrokeTextBlock stb in lStrokeTextBlocks)
                            {
                                stb?.GetBindingExpression(StrokeTextBlock.StrokeProperty)?.UpdateTarget();
                            }
                        }
                    }
                }
                else if (name == "foregrtextcolor")
                {
                    fmAppWindow appWnd = Globals.GetInstance().GetMainAppWindow() as fmAppWindow;
                    if (appWnd != null)
                    {
                        // Same search as the stroke branch, but refreshes the Foreground binding
                        // so text colour follows the new setting.
                        List<Blacklight.Controls.Wpf.StrokeTextBlock> lStrokeTextBlocks = VisualUtil.FindChildren<Blacklight.Controls.Wpf.StrokeTextBlock>(appWnd);
                        if (lStrokeTextBlocks != null)
                        {
                            foreach (Blacklight.Controls.Wpf.StrokeTextBlock stb in lStrokeTextBlocks)
                            {
                                stb?.GetBindingExpression(StrokeTextBlock.ForegroundProperty)?.UpdateTarget();
                            }
                        }
                    }
                }
                else if (name == "foregrtextsize")
                {
                    //not used anymore
                }
                else if (name == "selobjcolor" || name == "editobjcolor")
                {
                    // Both highlight colours are read together because SetHighlightColors needs
                    // the pair, whichever one changed.
                    RgbColor selectColor = (RgbColor)appGlobals.GetValue("selobjcolor");
                    RgbColor editColor = (RgbColor)appGlobals.GetValue("editobjcolor");

                    List<fmWPFApp.Interaction.WPF.WPFOpenGLModelView> lModelViewInstances = ModelViewHandler.Instance != null ? ModelViewHandler.Instance.ModelViewInstances : null;
                    if (lModelViewInstances != null)
                    {
                        foreach (fmWPFApp.Interaction.WPF.WPFOpenGLModelView instance in lModelViewInstances)
                        {
                            instance?.SetHighlightColors(selectColor, editColor);
                        }
                    }
                }
                else if (
                    name == "showforegroundtextinfo" ||
                    name == "showforegroundtextmachinename" ||
                    name == "showforegroundtextfixturename" ||
                    name == "showforegroundtextblankname" ||
                    name == "showforegroundtextblankextid" ||
                    name == "showforegroundtextblankcharge" ||
                    name == "showforegroundtextblankrotation" ||
                    name == "showforegroundtextblanktype" ||
                    name == "showforegroundtextblankmaterial" ||
                    name == "showforegroundtextblankscaling")
                {
                }
                else if (
                    name == "usebackgroundimage" ||
                    name == "backgroundimagetransparency" ||
                    name == "backgroundimagesizing" ||
                    name == "backgroundimagealignment")
                {
                    // Any of the four image settings causes the full background image state to be
                    // rebuilt from the current values.
                    bool usebackgroundimage = (bool)appGlobals.GetValue("usebackgroundimage");
                    string backgroundImagePath = PathUtil.GetAbsolutePath(Globals.GetInstance().ImagesPath, Globals.GetInstance().imageBackground);
                    string backgroundImageAlpha = PathUtil.GetAbsolutePath(Globals.GetInstance().ImagesPath, Globals.GetInstance().imageBackgroundAlpha);

                    // A requested background image is turned off when neither the plain file nor
                    // the alpha file exists. For example, with both files missing the views
                    // receive usebackgroundimage = false.
                    if (usebackgroundimage == true && !File.Exists(backgroundImagePath) && !File.Exists(backgroundImageAlpha))
                    {
                        usebackgroundimage = false;
                    }
                    bool backgroundImageAlphaNeeded = false;
                    // If the alpha file exists, it takes precedence over the plain image file.
                    if (usebackgroundimage == true && File.Exists(backgroundImageAlpha))
                    {
                        backgroundImageAlphaNeeded = true;
                    }

                    // These casts assume the three settings hold a double and two ints. A missing
                    // or differently typed value throws and is reported by the catch block.
                    double backgroundImageTransparency = (double)appGlobals.GetValue("backgroundimagetransparency");
                    int backgroundImageSizing = (int)appGlobals.GetValue("backgroundimagesizing");
                    int backgroundImageAlignment = (int)appGlobals.GetValue("backgroundimagealignment");

                    // With the image disabled, the data stays null and the size stays 0 x 0, and
                    // both are still sent so the views can clear their image.
                    byte[] bgImg = null;
                    System.Drawing.Size bgImgSize = new System.Drawing.Size();
                    if (usebackgroundimage == true)
                    {
                        // The boolean argument of Image.FromFile controls use of embedded colour
                        // management. It is on for the alpha file and off for the plain file. The
                        // using block releases the file handle once the pixel data has been copied
                        // out.
                        using (System.Drawing.Image image = backgroundImageAlphaNeeded ? System.Drawing.Image.FromFile(backgroundImageAlpha, true) : System.Drawing.Image.FromFile(backgroundImagePath, false))
                        {
                            // Converts the image to 32-bit ARGB bytes so the alpha channel
                            // survives the conversion.
                            ConverterUtil.ImageToData(image, System.Drawing.Imaging.PixelFormat.Format32bppArgb, true, out bgImg);
                            bgImgSize = image.Size;
                        }
                    }
                    List<fmWPFApp.Interaction.WPF.WPFOpenGLModelView> lModelViewInstances = ModelViewHandler.Instance != null ? ModelViewHandler.Instance.ModelViewInstances : null;
                    if (lModelViewInstances != null)
                    {
                        foreach (fmWPFApp.Interaction.WPF.WPFOpenGLModelView instance in lModelViewInstances)
                        {
                            if (instance != null)
                            {
                                // bgImg is passed by ref, so any view that replaces the array
                                // changes what the following views receive.
                                instance.SetBackgroundImageData(usebackgroundimage, backgroundImageTransparency,
                                    backgroundImageSizing, backgroundImageAlignment, ref bgImg, bgImgSize.Width, bgImgSize.Height);
                            }
                        }
                    }
                }
                else if (name == "language")
                {
                    // A non-string or missing value is ignored, leaving the current language
                    // unchanged.
                    string language = appGlobals.GetValue("language") as string;
                    if (language != null)
                    {
                        Sylenix.Utils.LocString.SetDefaultLanguage(language);
                        // The assembly location is a file path, so the first ".." cancels the file
                        // name. For example, app\bin\x.exe resolves to app\config\Language\ for
                        // language.loc.
                        MultiLanguageUtil.SetLanguage(
                            System.IO.Path.Combine(System.Reflection.Assembly.GetExecutingAssembly().Location, @"..\..\config\Language\"),
                            "language.loc", language);

                        //reset overlayId in new language
                        if (AppGlobals.Instance() != null)
                        {
                            // The overlay id is set again after the language switch so that
                            // overlay strings follow the newly set language.
                            if (AppGlobals.Instance().OverlayId() != null)
                            {
                                Sylenix.Utils.LocString.SetOverlayId(AppGlobals.Instance().OverlayId());
                            }
                        }
                    }
                }
                else if (name == "nrundosteps")
                {
                    // Only the current model's undo manager is updated. The limit is cast from int
                    // to uint as stored in the setting.
                    int nrundosteps = (int)appGlobals.GetValue("nrundosteps");
                    if (Globals.GetInstance().GetCommandContext().Model != null)
                    {
                        Sylenix.Utils.UndoManager undomngr = Globals.GetInstance().GetCommandContext().Model.GetUndoManager();
                        if (undomngr != null)
                            undomngr.MaxNumberOfUndoSteps = (uint)nrundosteps;
                    }
                }
                else if (name.EqualsNonCaseSensitive("zoomMouseKeyBindings"))
                {
                    // appWnd is read here but not used by this branch.
                    Window appWnd = Globals.GetInstance().GetMainAppWindow() as Window;

                    int zoomKeyBinding = (int)appGlobals.GetValue("zoomMouseKeyBindings");

                    List<WPFOpenGLModelView> lModelViewInstances = ModelViewHandler.Instance != null ? ModelViewHandler.Instance.ModelViewInstances : null;
                    if (lModelViewInstances != null)
                    {
                        foreach (WPFOpenGLModelView instance in lModelViewInstances)
                        {
                            if (instance != null)
                            {
                                // Binding value 0 makes a forward wheel turn zoom out. Every other
                                // value makes it zoom in.
                                if (zoomKeyBinding == 0)
                                {
                                    instance.MouseWheelForwardZoomOut = true;
                                }
                                else
                                {
                                    instance.MouseWheelForwardZoomOut = false;
                                }
                            }
                        }
                    }
                }
                else if (name.EqualsNonCaseSensitive("rotateMouseKeyBindings"))
                {
                    // Rotate and pan bindings must differ. Both are read so the new rotate value
                    // can be checked against the current pan value.
                    int rotateMouseKeyBinding = (int)appGlobals.GetValue("rotateMouseKeyBindings");
                    int panMouseKeyBinding = (int)appGlobals.GetValue("panMouseKeyBindings");
                    if (rotateMouseKeyBinding == panMouseKeyBinding)
                    {
                        // Error text and title come from localisation IDs, with the given English
                        // strings as fallback.
                        CustomMessageBox.ShowMessageBox(MultiLanguageUtil.TranslateStringID("Setup_MouseKeyBindings_CannotSet", "Cannot set mouse/keyboard binding, because it is already in use"),
                                MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"), InformationBoxButtons.Ok, InformationBoxIcon.Error);

                        // Picks the lowest value from 0 to 3 that differs from the pan binding and
                        // stores it as the rotate binding. For example, pan 2 gives rotate 0, and
                        // pan 0 gives rotate 1. Only the first two outcomes are reachable, because
                        // pan equals 0 whenever the first test fails.
                        if (panMouseKeyBinding != 0)
                            appGlobals.SetValue("rotateMouseKeyBindings", 0);
                        else if (panMouseKeyBinding != 1)
                            appGlobals.SetValue("rotateMouseKeyBindings", 1);
                        else if (panMouseKeyBinding != 2)
                            appGlobals.SetValue("rotateMouseKeyBindings", 2);
                        else if (panMouseKeyBinding != 3)
                            appGlobals.SetValue("rotateMouseKeyBindings", 3);
                        else
                            appGlobals.SetValue("rotateMouseKeyBindings", 4);

                        // Returns without updating the views, so the conflicting value is never
                        // applied to them.
                        return;
                    }
                    List<WPFOpenGLModelView> lModelViewInstances = ModelViewHandler.Instance != null ? ModelViewHandler.Instance.ModelViewInstances : null;
                    if (lModelViewInstances != null)
                    {
                        foreach (WPFOpenGLModelView instance in lModelViewInstances)
                        {
                            if (instance != null)
                            {
                                // Each view receives its own WPFMouseKeyBinding built from the
                                // stored integer.
                                instance.RotateMouseKeyBinding = new WPFMouseKeyBinding(rotateMouseKeyBinding);
                            }
                        }
                    }
                }
                else if (name.EqualsNonCaseSensitive("panMouseKeyBindings"))
                {
                    // Mirror of the rotate branch: the new pan value is checked against the
                    // existing rotate binding.
                    int panMouseKeyBinding = (int)appGlobals.GetValue("panMouseKeyBindings");
                    int rotateMouseKeyBinding = (int)appGlobals.GetValue("rotateMouseKeyBindings");
                    if (rotateMouseKeyBinding == panMouseKeyBinding)
                    {
                        CustomMessageBox.ShowMessageBox(MultiLanguageUtil.TranslateStringID("Setup_MouseKeyBindings_CannotSet", "Cannot set mouse/keyboard binding, because it is already in use"),
                                MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"), InformationBoxButtons.Ok, InformationBoxIcon.Error);

                        // Chooses the lowest value from 0 to 3 that differs from the rotate
                        // binding. For example, rotate 0 gives pan 1, and rotate 3 gives pan 0.
                        if (rotateMouseKeyBinding != 0)
                            appGlobals.SetValue("panMouseKeyBindings", 0);
                        else if (rotateMouseKeyBinding != 1)
                            appGlobals.SetValue("panMouseKeyBindings", 1);
                        else if (rotateMouseKeyBinding != 2)
                            appGlobals.SetValue("panMouseKeyBindings", 2);
                        else if (rotateMouseKeyBinding != 3)
                            appGlobals.SetValue("panMouseKeyBindings", 3);
                        else
                            appGlobals.SetValue("panMouseKeyBindings", 4);

                        // Stops before the views are touched, so the conflicting pan binding is
                        // never applied.
                        return;
                    }
                    List<WPFOpenGLModelView> lModelViewInstances = ModelViewHandler.Instance != null ? ModelViewHandler.Instance.ModelViewInstances : null;
                    if (lModelViewInstances != null)
                    {
                        foreach (WPFOpenGLModelView instance in lModelViewInstances)
                        {
                            if (instance != null)
                            {
                                // Applies the accepted pan binding to every open view.
                                instance.PanMouseKeyBinding = new WPFMouseKeyBinding(panMouseKeyBinding);
                            }
                        }
                    }
                }
                else if (name.EqualsNonCaseSensitive("renderingmultisamples"))
                {
                    // Only views that have both a controller and a scene are updated. The others
                    // are skipped silently.
                    List<WPFOpenGLModelView> lModelViewInstances = ModelViewHandler.Instance != null ? ModelViewHandler.Instance.ModelViewInstances : null;
                    if (lModelViewInstances != null)
                    {
                        foreach (WPFOpenGLModelView instance in lModelViewInstances)
                        {
                            if ((instance != null) && (instance.Controller != null) && (instance.Controller.Scene != null))
                            {
                                // The sample count is read by the changed name itself, which here
                                // is the multisample setting.
                                instance.Controller.Scene.SetMultisamples((int)appGlobals.GetValue(name));
                                // With a valid framebuffer, the multisampled buffer is rebuilt at
                                // its current width and height. Otherwise the parameterless
                                // refresh is used.
                                if (instance.Controller.FrameBuffer != null && instance.Controller.FrameBuffer.IsValid())
                                {
                                    instance.Controller.Scene.RefreshFBOWithMultiSampling(instance.Controller.FrameBuffer.Width(), instance.Controller.FrameBuffer.Height());
                                }
                                else
                                {
                                    instance.Controller.Scene.RefreshFBOWithMultiSampling();
                                }
                            }
                        }
                    }
                }
                else if (name.EqualsNonCaseSensitive("usedevview"))
                {
                    // Re-announces the current fixture so dependent views rebuild for the new view
                    // mode. Null is passed when there is no model or fixture.
                    DomainModel domainModel = Globals.GetInstance().GetCommandContext().Model;

                    FixtureHandler.FixtureChanged((domainModel != null && domainModel.GetFixture() != null) ? domainModel.GetFixture() : null);
                }
                else if (name.EqualsNonCaseSensitive("displayScaling"))
                {
                    // Zoom is applied to the active windows, with a flag telling whether the main
                    // window is maximized.
                    fmAppWindow appWnd = ((Globals)Globals.GetInstance()).GetMainAppWindow() as fmAppWindow;
                    if (appWnd != null)
                    {
                        UIZoom.SetWindowZoomActiveWnds(appWnd.WindowState == System.Windows.WindowState.Maximized);
                    }
                }
                else if (name.EqualsNonCaseSensitive("fullscreenMode"))
                {
                    // Only a main window of type bridaLiaWindow is affected.
                    bridaLiaWindow appWnd = ((Globals)Globals.GetInstance()).GetMainAppWindow() as bridaLiaWindow;
                    if (appWnd != null)
                    {
                        // OnSwitchFullscreen is called twice back to back. The window ends up
                        // after two switches, with nothing else happening between them.
                        appWnd.OnSwitchFullscreen();
                        appWnd.OnSwitchFullscreen();
                    }
                }
                else if (name.EqualsNonCaseSensitive("uiIconRes_main") ||
                        name.EqualsNonCaseSensitive("uiIconRes_view") ||
                        name.EqualsNonCaseSensitive("uiIconRes_sub"))
                {
                }
                else if (name.EqualsNonCaseSensitive("enableTouchManipulation"))
                {
                    // The touch flag is cast directly to bool, so a missing value throws and is
                    // reported by the catch block.
                    bool enableTouchManipulation = (bool)appGlobals.GetValue("enableTouchManipulation");
                    List<WPFOpenGLModelView> lModelViewInstances = ModelViewHandler.Instance?.ModelViewInstances;
                    if (lModelViewInstances != null)
                    {
                        foreach (WPFOpenGLModelView instance in lModelViewInstances)
                        {
                            // Each view's controller re-initialises touch handling and releases
                            // its selection rectangle state, so both follow the new touch setting.
                            if (instance != null && instance.Controller != null)
                            {
                                (instance.Controller as WPFOpenGLController).InitializeTouchManipulation();
                                (instance.Controller as WPFOpenGLController).ReleaseObjSelectionRectUsed();
                            }
                        }
                    }

                    // The window must be both an fmAppWindow and an bridaLiaWindow,
                    // otherwise nothing happens at window level.
                    bridaLiaWindow appWnd = ((Globals)Globals.GetInstance()).GetMainAppWindow() as fmAppWindow as bridaLiaWindow;
                    // Window-level touch manipulation and touch controls both receive the same
                    // flag.
                    appWnd?.HandleTouchManipulation(enableTouchManipulation);
                    if (appWnd != null)
                        appWnd.HandleTouchControls(enableTouchManipulation);

                    // The application Globals object is informed last, after the views and the
                    // window.
                    Globals.GetInstance()?.HandleTouchManipulation(enableTouchManipulation);
                }
                else if (name.EqualsNonCaseSensitive("gestureModeTouchManipulation"))
                {
                    // A gesture-mode change only re-initialises touch handling per view. The
                    // window and Globals are not called.
                    List<WPFOpenGLModelView> lModelViewInstances = ModelViewHandler.Instance?.ModelViewInstances;
                    if (lModelViewInstances != null)
                    {
                        foreach (WPFOpenGLModelView instance in lModelViewInstances)
                        {
                            if (instance != null && instance.Controller != null)
                            {
                                (instance.Controller as WPFOpenGLController).InitializeTouchManipulation();
                            }
                        }
                    }
                }
                else if (name.EqualsNonCaseSensitive("navigationModeTouchControl"))
                {
                    // The current touch enable flag is re-read and passed on, so the window's
                    // touch controls are rebuilt for the new navigation mode.
                    bool enableTouchManipulation = (bool)appGlobals.GetValue("enableTouchManipulation");
                    bridaLiaWindow appWnd = ((Globals)Globals.GetInstance()).GetMainAppWindow() as fmAppWindow as bridaLiaWindow;
                    appWnd?.HandleTouchControls(enableTouchManipulation);
                }
                else if (name.EqualsNonCaseSensitive("operationAlignment"))
                {
                    // The alignment value is passed to the main window, which is cast to
                    // bridaLiaWindow.
                    int op = (int)appGlobals.GetValue("operationAlignment");

                    fmAppWindow appWnd = ((Globals)Globals.GetInstance()).GetMainAppWindow() as fmAppWindow;
                    if (appWnd != null)
                    {
                        (appWnd as bridaLiaWindow).OnOperationAlignmentChanged(op);
                    }
                }
                else if (name.EqualsNonCaseSensitive("fillinqueue"))
                {
                    // A missing value is treated as false, which turns the queue watcher off.
                    object oAppGlobals_fillinqueue = appGlobals != null ? appGlobals.GetValue("fillinqueue") : null;

                    bool bFillInQueue = oAppGlobals_fillinqueue != null ? (bool)oAppGlobals_fillinqueue : false;
                    fmAppWindow appWnd = ((Globals)Globals.GetInstance()).GetMainAppWindow() as fmAppWindow;
                    if (appWnd != null)
                    {
                        // Looks up a PartInqueueControl under the main window. If none is found,
                        // nothing happens.
                        PartInqueueControl partInqueueControl = VisualUtil.FindChild<PartInqueueControl>(appWnd, string.Empty);
                        partInqueueControl?.HandleInqueueWatcher(bFillInQueue);
                    }
                }
                else if (name.EqualsNonCaseSensitive("toolTip_ShowInformation"))
                {
                    // ModelViewHandler.Instance is used here without a null check. Any exception
                    // it raises is caught by the catch block below.
                    List<WPFOpenGLModelView> lModelViewInstances = ModelViewHandler.Instance.ModelViewInstances;
                    if (lModelViewInstances != null)
                    {
                        foreach (WPFOpenGLModelView instance in lModelViewInstances)
                        {
                            // Each view's tooltip handler releases its show-information state so
                            // it follows the new setting.
                            instance?.Controller?.TooltipHandler?.ReleaseShowInformation();
                        }
                    }
                }
                else if (name.EqualsNonCaseSensitive("useObjectSelectionRectangle"))
                {
                    List<WPFOpenGLModelView> lModelViewInstances = ModelViewHandler.Instance.ModelViewInstances;
                    if (lModelViewInstances != null)
                    {
                        foreach (WPFOpenGLModelView instance in lModelViewInstances)
                        {
                            // Views without a controller are skipped.
                            IController controller = instance?.Controller;
                            if (controller != null)
                            {
                                (controller as WPFOpenGLController).ReleaseObjSelectionRectUsed();
                            }
                        }
                    }
                }
                else if (name.StartsWith("prepare_"))
                {
                    PrepareMode.ResetPrepareModes();
                }
                else if (name.EqualsNonCaseSensitive("partInfoLevel"))
                {
                    fmAppWindow appWnd = ((Globals)Globals.GetInstance()).GetMainAppWindow() as fmAppWindow;
                    // Repaints the main scene so part information is drawn at the new level. The
                    // Controller access here has no null-conditional, unlike its neighbours.
                    appWnd?.ModelView?.Controller.Scene?.raise_ScenePaint();
                }
            }
            catch (Exception e)
            {
                // Any exception from the branches above ends here. The user sees the exception
                // message under a localised Error title, and the event source does not see it.
                LocString infoTitle = new LocString("Msg_Title_Error", "Error");
                CustomMessageBox.ShowMessageBox(e.Message, infoTitle.GetString(), InformationBoxButtons.Ok, InformationBoxIcon.Error);
            }
        }

        /// <summary>
        /// Subscribed and removed together with OnFieldChanged. It takes no action for any info
        /// name.
        /// </summary>
        private static void OnPropertyInfoChanged(object sender, string infoName)
        {
        }

    }
}
