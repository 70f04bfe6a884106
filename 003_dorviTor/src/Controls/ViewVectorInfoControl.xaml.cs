/*
 * Shows the current view direction of the active 3D scene as short angle text in the
 * ViewVectorInfo property, which the control's own XAML binds to. On Loaded it subscribes to
 * ModelViewHandler's scene-change event and to the current scene's controller SceneDraw event. On
 * every scene change it moves the SceneDraw subscription to the new scene. Each finished draw
 * converts the view ray into angles and updates the text only when needed. Unloaded and Destroy
 * both remove the subscriptions.
 */
using System.Windows;
using System.Windows.Controls;
using fmHyperDent.AppLogic;
using fmWPFBase.Utilities;
using Sylenix.AppBase;
using Sylenix.Graphics;
using Sylenix.Dental;
using Sylenix.Geo;
using fmWPFBase.Interfaces;
using bridaLia.Controls;
using bridaLia.AppLogic;

namespace dorviTor.Controls
{
    /// <summary>
    /// Interaction logic for ViewVectorInfoControl.xaml
    /// </summary>
    public sealed partial class ViewVectorInfoControl : UserControl, IDestroyable
    {
        #region properties

        #region ViewVectorInfo

        /// <summary>
        /// Default is an empty string. The Inherits option passes the value down to child elements
        /// in the visual tree.
        /// </summary>
        public string ViewVectorInfo
        {
            get { return (string)GetValue(ViewVectorInfoProperty); }
            set { SetValue(ViewVectorInfoProperty, value); }
        }

        /// <summary>
        /// The dependency property definition.
        /// </summary>
        public static readonly DependencyProperty ViewVectorInfoProperty = DependencyProperty.Register("ViewVectorInfo", typeof(string), typeof(ViewVectorInfoControl), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.Inherits));

        #endregion ViewVectorInfo
        #endregion

         #region variables
        /// <summary>
        /// Holds the scene whose controller currently has OnControllerSceneDraw attached, so the
        /// handler can be detached from the same controller later.
        /// </summary>
        private SceneView mCurrentSceneView;
        /// <summary>
        /// Holds the angles last turned into text. A null value forces the next draw to rebuild the
        /// text.
        /// </summary>
        private Vector3d mAngleVec;
        #endregion

        public ViewVectorInfoControl()
        {
            InitializeComponent();

            // Setting DataContext to the control itself lets the XAML bind directly to
            // ViewVectorInfo.
            DataContext = this;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        { 
            // If there is no handler instance or no current scene at load time, nothing is
            // subscribed and the text keeps its last value.
            ModelViewHandler lViewMangager = ModelViewHandler.Instance;
            if (lViewMangager != null)
            {
                // update when active scene changes
                lViewMangager.ModelViewChangedEvent += OnModelViewChanged;

                // update when view moves
                if (lViewMangager.CurrentSceneView != null)
                {
                    mCurrentSceneView = lViewMangager.CurrentSceneView;
                    if(mCurrentSceneView.ModelView?.Controller != null)
                    {
                        mCurrentSceneView.ModelView.Controller.SceneDraw += OnControllerSceneDraw;
                    }
                }
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ModelViewHandler lViewMangager = ModelViewHandler.Instance;
            if (lViewMangager != null)
            {
                lViewMangager.ModelViewChangedEvent -= OnModelViewChanged;
            }

            if (mCurrentSceneView?.ModelView?.Controller != null)
            {
                mCurrentSceneView.ModelView.Controller.SceneDraw -= OnControllerSceneDraw;
            }
        }

        #region model view events  

        private void OnModelViewChanged(SceneView sceneView, bool isFirstUse)
        {
            // Clearing the stored angles makes the first draw of the new scene always recompute
            // the text, even if its direction happens to match the old one.
            mAngleVec = null;

            // out with the old
            if (mCurrentSceneView?.ModelView?.Controller != null)
            {
                mCurrentSceneView.ModelView.Controller.SceneDraw -= OnControllerSceneDraw;
            }

            // The new scene may be null. In that case no SceneDraw handler stays attached until
            // the next scene change.
            mCurrentSceneView = sceneView;

            // and in with the new
            if (mCurrentSceneView?.ModelView?.Controller != null)
            {
                mCurrentSceneView.ModelView.Controller.SceneDraw += OnControllerSceneDraw;
            }
        }

        private void OnControllerSceneDraw(fmInterfaceBase.Interaction.Graphics.IController sender, bool smoothViewActive)
        {
            // while view ist still animated, do not update the view vector info
            if(smoothViewActive)
            {
                return;
            }

            Vector3d lViewVec;
            Vector3d lAngleVec;
            string lTextInfo;
            Point3d lNear;

            Scene lScene = (Scene)sender.Scene;
            // Reads the view ray at position 0, 0. Only its direction is used to compute the
            // angles.
            lScene.GetViewRayAt(0, 0, out lNear, out lViewVec);
            lAngleVec = GeometricUtilities.CalculateInsertDirAnglesAroundAxis(lViewVec);

            // if vector info didn't change - do no update info text
            if (mAngleVec != null && lAngleVec != null &&  mAngleVec.X == lAngleVec.X && mAngleVec.Y == lAngleVec.Y && mAngleVec.Y == lAngleVec.Y)
            {
                return;
            }

            // The angles are stored before formatting, so later draws with the same view skip the
            // work.
            mAngleVec = lAngleVec;
            lTextInfo = GeometricUtilities.GetShortFormattedInsertDirAngleInfo(lAngleVec);
            // Assigning only on a real change avoids raising a dependency property change on every
            // redraw.
            if (ViewVectorInfo != lTextInfo)
            {
                ViewVectorInfo = lTextInfo;
            }
        }

        #endregion model view events 

        #region IDestroyable implementation
        /// <summary>
        /// Does the same teardown as OnUnloaded and also unhooks Loaded and Unloaded, so the
        /// control cannot subscribe again afterwards.
        /// </summary>
        public void Destroy()
        {
            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;

            ModelViewHandler lViewMangager = ModelViewHandler.Instance;
            if (lViewMangager != null)
            {
                lViewMangager.ModelViewChangedEvent -= OnModelViewChanged;
            }

            if (mCurrentSceneView?.ModelView?.Controller != null)
            {
                mCurrentSceneView.ModelView.Controller.SceneDraw -= OnControllerSceneDraw;
            }
        }


        #endregion IDestroyable implementation
    }
}
