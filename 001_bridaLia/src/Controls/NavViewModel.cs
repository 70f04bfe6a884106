/*
 * View model behind the navigation toolbars. It exposes commands that pass view and zoom command
 * objects to the shared command handler, and six flags that tell whether the current view lies in
 * one of the main planes. After OnLoadedFirst it follows the model view handler and keeps its
 * SceneDraw subscription on the controller of the current scene view. It recomputes the flags
 * after each draw that is not reported as a smooth view change. Setters raise PropertyChanged only
 * when a value really changes, and OnRelease must be called so the event sources stop referencing
 * this object.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Graphics;
using fmWPFBase.Commands;
using Sylenix.Geo;
using bridaLia.AppLogic;
using Sylenix.Graphics;

namespace bridaLia.Controls
{
    public class NavViewModel : INotifyPropertyChanged
    {
        private bool mIsShowHideFixtureVisible = false;
        /// <summary>
        /// Scene view whose controller's SceneDraw this object is attached to; kept so it can be
        /// detached on a view change or on release.
        /// </summary>
        private SceneView mCurrentSceneView = null;

        /// <summary>
        /// The six view flags start false and are changed in this class only by
        /// CheckIsViewInMainPlanes.
        /// </summary>
        private bool mIsInTopView = false;
        private bool mIsInBottomView = false;

        private bool mIsInFrontView = false;
        private bool mIsInBackView = false;

        private bool mIsInLeftView = false;
        private bool mIsInRightView = false;

        private bool mViewExpanded = false;
        /// <summary>
        /// HasFixedContent starts true, unlike the other flags here.
        /// </summary>
        private bool mHasFixedContent = true;

        //-------------------------------------------------------------------
        // public methods
        //-------------------------------------------------------------------
        public NavViewModel()
        {
            // Each command forwards to the Execute_ method below, which builds a fresh command
            // object per invocation.
            ZoomSelectedCommand = new RelayCommand(Execute_ZoomSelected);
            TopViewCommand = new RelayCommand(Execute_TopView);
            BottomViewCommand = new RelayCommand(Execute_BottomView);
            FrontViewCommand = new RelayCommand(Execute_FrontView);
            BackViewCommand = new RelayCommand(Execute_BackView);
            LeftViewCommand = new RelayCommand(Execute_LeftView);
            RightViewCommand = new RelayCommand(Execute_RightView);
            ShowHideFixtureCommand = new RelayCommand(Execute_ShowHideFixture);
            ZoomWindowCommand = new RelayCommand(Execute_ZoomWindow);
        }

        public void OnLoadedFirst(bool callCheck)
        {
            ModelViewHandler mvHandler = ModelViewHandler.Instance;
            if (mvHandler != null)
            {
                // Subscribed only here, so a view model whose control never loaded holds no
                // handler references.
                mvHandler.ModelViewChangedEvent += OnModelViewChanged;
                if (mvHandler.CurrentSceneView != null)
                {
                    this.mCurrentSceneView = mvHandler.CurrentSceneView;
                    if (this.mCurrentSceneView.ModelView != null && this.mCurrentSceneView.ModelView.Controller != null)
                    {
                        // Removing before adding keeps a single subscription even if OnLoadedFirst
                        // is called more than once.
                        mCurrentSceneView.ModelView.Controller.SceneDraw -= OnControllerSceneDraw;
                        mCurrentSceneView.ModelView.Controller.SceneDraw += OnControllerSceneDraw;

                        // With callCheck false, the flags wait for the controller's next draw that
                        // is not a smooth view change.
                        if (callCheck)
                        {
                            CheckIsViewInMainPlanes(mCurrentSceneView.ModelView.Controller);
                        }
                    }
                }
            }
        }

        public void OnRelease()
        {
            ModelViewHandler mvHandler = ModelViewHandler.Instance;
            if (mvHandler != null)
            {
                mvHandler.ModelViewChangedEvent -= OnModelViewChanged;
            }


            // Only the controller of the view held now is detached; a view without a model view or
            // controller was never attached, so there is nothing to remove.
            if (this.mCurrentSceneView != null && this.mCurrentSceneView.ModelView != null && this.mCurrentSceneView.ModelView.Controller != null)
            {
                mCurrentSceneView.ModelView.Controller.SceneDraw -= OnControllerSceneDraw;
            }
        }

        //-------------------------------------------------------------------
        // public properties and commands
        //-------------------------------------------------------------------
        public RelayCommand ZoomSelectedCommand { get; set; }
        public void Execute_ZoomSelected()
        {
            // If no command handler exists, the press has no effect; the same holds for every
            // Execute_ method below.
            CommandHandler cmdHander = CommandHandler.GetInstance();
            if (cmdHander != null)
            {
                cmdHander.CommandExe(new ZoomSelected());
            }
        }

        public RelayCommand TopViewCommand { get; set; }
        public void Execute_TopView()
        {
            CommandHandler cmdHander = CommandHandler.GetInstance();
            if (cmdHander != null)
            {
                cmdHander.CommandExe(new SetViewTop());
            }
        }

        public RelayCommand BottomViewCommand { get; set; }
        public void Execute_BottomView()
        {
            CommandHandler cmdHander = CommandHandler.GetInstance();
            if (cmdHander != null)
            {
                cmdHander.CommandExe(new SetViewBottom());
            }
        }

        public RelayCommand FrontViewCommand { get; set; }
        public void Execute_FrontView()
        {
            CommandHandler cmdHander = CommandHandler.GetInstance();
            if (cmdHander != null)
            {
                cmdHander.CommandExe(new SetViewFront());
            }
        }

        public RelayCommand BackViewCommand { get; set; }
        public void Execute_BackView()
        {
            CommandHandler cmdHander = CommandHandler.GetInstance();
            if (cmdHander != null)
            {
                cmdHander.CommandExe(new SetViewBack());
            }
        }

        public RelayCommand LeftViewCommand { get; set; }
        public void Execute_LeftView()
        {
            CommandHandler cmdHander = CommandHandler.GetInstance();
            if (cmdHander != null)
            {
                cmdHander.CommandExe(new SetViewLeft());
            }
        }

        public RelayCommand RightViewCommand { get; set; }
        public void Execute_RightView()
        {
            CommandHandler cmdHander = CommandHandler.GetInstance();
            if (cmdHander != null)
            {
                cmdHander.CommandExe(new SetViewRight());
            }
        }

        /// <summary>
        /// Nothing in this class sets IsShowHideFixtureVisible; its setter only stores the value
        /// and notifies.
        /// </summary>
        public bool IsShowHideFixtureVisible
        {
            get => this.mIsShowHideFixtureVisible;
            set
            {
                if (this.mIsShowHideFixtureVisible != value)
                {
                    this.mIsShowHideFixtureVisible = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public RelayCommand ShowHideFixtureCommand { get; set; }
        public void Execute_ShowHideFixture()
        {
            CommandHandler cmdHander = CommandHandler.GetInstance();
            if (cmdHander != null)
            {
                cmdHander.CommandExe(new ShowHideFixture());
            }
        }

        public RelayCommand ZoomWindowCommand { get; set; }
        public void Execute_ZoomWindow()
        {
            CommandHandler cmdHander = CommandHandler.GetInstance();
            if (cmdHander != null)
            {
                cmdHander.CommandExe(new ZoomWindow());
            }
        }

        //-------------------------------------------------------------------
        // Change Event
        //-------------------------------------------------------------------
        private void OnModelViewChanged(SceneView sceneView, bool isFirstUse)
        {
            // Detach from the previous controller first, or draws of a view no longer current
            // would keep changing the flags.
            if (this.mCurrentSceneView != null && this.mCurrentSceneView.ModelView != null && this.mCurrentSceneView.ModelView.Controller != null)
            {
                mCurrentSceneView.ModelView.Controller.SceneDraw -= OnControllerSceneDraw;
            }
            
            // A null view is stored as it is, which leaves this object attached to no controller
            // until the next change.
            this.mCurrentSceneView = sceneView;
            // The flags are not recomputed here; they follow the new view on its controller's next
            // draw that is not a smooth view change.
            if (this.mCurrentSceneView != null && this.mCurrentSceneView.ModelView != null && this.mCurrentSceneView.ModelView.Controller != null)
            {
                mCurrentSceneView.ModelView.Controller.SceneDraw -= OnControllerSceneDraw;
                mCurrentSceneView.ModelView.Controller.SceneDraw += OnControllerSceneDraw;
            }
        }

        //-------------------------------------------------------------------
        // Check View
        //-------------------------------------------------------------------
        private void OnControllerSceneDraw(IController sender, bool smoothViewActive)
        {
            // Draws reported with smoothViewActive are skipped, so the flags are evaluated only on
            // draws reported without it.
            if (smoothViewActive)
            {
                return;
            }

            CheckIsViewInMainPlanes(sender);
        }

        private void CheckIsViewInMainPlanes(IController sender)
        {
            // Orientation is judged against the command context's coordinate system rather than
            // fixed world axes, with a default-constructed point as the origin.
            Matrix3d contextCoordSystem = SetView.GetContextCoordSystem(Globals.GetInstance().GetCommandContext());
            Point3d worldOrigin = new Point3d();
            // The cast requires the controller's scene to be a Scene; any other type throws
            // InvalidCastException.
            Scene scene = (Scene)sender.Scene;

            // Each flag is assigned through its property, so only flags whose value differs raise
            // PropertyChanged. Turning from top to front view raises IsInTopView (true to false)
            // and IsInFrontView (false to true), and nothing for the other four.
            this.IsInTopView = scene.IsInTopView(contextCoordSystem, worldOrigin);
            this.IsInBottomView = scene.IsInBottomView(contextCoordSystem, worldOrigin);

            this.IsInFrontView = scene.IsInFrontView(contextCoordSystem, worldOrigin);
            this.IsInBackView = scene.IsInBackView(contextCoordSystem, worldOrigin);

            this.IsInLeftView = scene.IsInLeftView(contextCoordSystem, worldOrigin);
            this.IsInRightView = scene.IsInRightView(contextCoordSystem, worldOrigin);
        }

        public bool IsInTopView
        {
            get => this.mIsInTopView;
            set
            {
                if (this.mIsInTopView != value)
                {
                    this.mIsInTopView = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsInBottomView
        {
            get => this.mIsInBottomView;
            set
            {
                if (this.mIsInBottomView != value)
                {
                    this.mIsInBottomView = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsInFrontView
        {
            get => this.mIsInFrontView;
            set
            {
                if (this.mIsInFrontView != value)
                {
                    this.mIsInFrontView = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsInBackView
        {
            get => this.mIsInBackView;
            set
            {
                if (this.mIsInBackView != value)
                {
                    this.mIsInBackView = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsInLeftView
        {
            get => this.mIsInLeftView;
            set
            {
                if (this.mIsInLeftView != value)
                {
                    this.mIsInLeftView = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsInRightView
        {
            get => this.mIsInRightView;
            set
            {
                if (this.mIsInRightView != value)
                {
                    this.mIsInRightView = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// ViewExpanded and HasFixedContent hold notifying state with no further logic in this
        /// class.
        /// </summary>
        public bool ViewExpanded
        {
            get => this.mViewExpanded;
            set
            {
                if (this.mViewExpanded != value)
                {
                    this.mViewExpanded = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool HasFixedContent
        {
            get => this.mHasFixedContent;
            set
            {
                if (this.mHasFixedContent != value)
                {
                    this.mHasFixedContent = value;
                    NotifyPropertyChanged();
                }
            }
        }

        //-------------------------------------------------------------------
        // Notify Change Attributes
        //-------------------------------------------------------------------
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName supplies the calling property's name, so a null or empty name can
            // only come from an explicit argument, and it raises nothing.
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
