/*
 * Empties the framework's registries and caches at application end, so that no menus, command
 * entries or registered windows built in this run stay referenced. AppEvents is reset so that its
 * next GetInstance creates a fresh instance.
 */
using fmWPFApp.Commands;
using fmWPFApp.Interaction.WPF;
using fmWPFApp.LinkItem;
using fmWPFApp.UserInterface;

namespace fmWPFApp.AppLogic
{
    /// <summary>Releases the framework's singletons when the application ends.</summary>
    public static class AppCleaner
    {
        public static void CleanUp()
        {
            AppNavigations.Instance.Clear();
            ContextMenuHandler.Instance.Clear();
            UserInterfaceBuilder.GetInstance().Clear();
            CommandEntryBuilder.Instance.Clear();
            LinkItemManager.Instance.Clear();
            AppEvents.Reset();
            UIZoom.Clear();
        }
    }
}
