using fmInterfaceBase.Commands;
using fmWPFApp.Commands;
using fmWPFApp.UserInterface;

namespace bridaLia
{
    /// <summary>
    /// Collection of the user interface objects of a program; each program derives its own.
    /// </summary>
    public class UICollection
    {
        private ProductDistributor mProductDistributor;

        /// <summary>Product specific settings; setting it points the UI builder at the product's UI components.</summary>
        protected ProductDistributor mDistributor
        {
            get { return mProductDistributor; }
            set
            {
                mProductDistributor = value;
                if (value != null)
                    UserInterfaceBuilder.GetInstance().UIComponentPath = value.UIComponentPath;
            }
        }

        /// <summary>Decides which commands may run in the program's current state.</summary>
        protected ExeCommandUtil mExeCommandUtil;

        /// <summary>Shows the touch controls of the running move commands.</summary>
        private readonly AppLogic.InteractionEnhancer mInteractionEnhancer = new AppLogic.InteractionEnhancer();

        public UICollection()
        {
            fmWPFApp.Interaction.WPF.WPFOpenGLController.MoveObjectRequest += OnMoveObjectRequested;
        }

        public virtual void Destroy()
        {
            fmWPFApp.Interaction.WPF.WPFOpenGLController.MoveObjectRequest -= OnMoveObjectRequested;
            mInteractionEnhancer.Destroy();
        }

        /// <summary>Whether an object may be moved; outside the prepare mode always, in it never.</summary>
        protected virtual bool OnMoveObjectRequest(bool isPrepareMode)
        {
            return !isPrepareMode;
        }

        /// <summary>A selected part dragged in a view is moved by MovePart where the program allows it.</summary>
        private bool OnMoveObjectRequested(bool isPrepareMode)
        {
            return OnMoveObjectRequest(isPrepareMode) && CommandHandler.GetInstance().CommandExe(new fmHyperDent.Commands.MovePart());
        }
    }
}
