/*
 * Shuts down the application's shared singletons in a fixed order: image resources first, then
 * each handler or listener instance that exists, then the 3D navigation device, then the detach
 * from app globals, and finally the base WPF application's own cleanup. Each singleton is checked
 * for null, so cleanup still runs to the end when some of them were never created.
 */
using Sylenix.Utils;

namespace bridaLia.AppLogic
{
    public class AppCleaner
    {
        public static void CleanUp()
        {
            Logger clLogger = new Logger("bridaLia.AppLogic.AppCleaner");
            ObjectImages.CloseDown();

            if (CalculationHandler.Instance != null)
            {
                CalculationHandler.Instance.Destroy();
            }

            if (MacroHandler.GetInstance() != null)
            {
                MacroHandler.GetInstance().Destroy();
            }

            if (OperationInfo.Instance != null)
            {
                OperationInfo.Instance.Destroy();
            }

            if (ModelSynchronizationListener.Instance != null)
            {
                ModelSynchronizationListener.Instance.Destroy();
            }

            if (ModelViewHandler.Instance != null)
            {
                ModelViewHandler.Instance.Destroy();
            }
            fmInterfaceBase.Interaction.Navigation.SpaceMouseDevice hid = 
                fmInterfaceBase.Interaction.Navigation.SpaceMouseDevice.GetInstance();
            if( hid != null )
            {
                hid.Dispose();
            }

            // Important - must be called after Destroy() of all listeners which have been attached.
            AppGlobalsListener.DetachFromAppGlobals();
			
            // The base application's cleanup runs last, after this application's own objects have
            // been torn down.
            fmWPFApp.AppLogic.AppCleaner.CleanUp();
        }
    }
}
