using System.Windows;
using System.Windows.Controls;

namespace fmWPFBase.Interfaces
{
    /// <summary>Destroys UI elements and what they hold.</summary>
    public static class Destroyable
    {
        /// <summary>Destroys the element when it is IDestroyable, and the IDestroyable elements it contains.</summary>
        public static void DestroyElement(object element) {
            switch (element) {
                case Panel panel:
                    foreach (object child in panel.Children)
                        DestroyElement(child);
                    break;
                case ContentControl content when !(content is IDestroyable):
                    DestroyElement(content.Content);
                    break;
                case Decorator decorator:
                    DestroyElement(decorator.Child);
                    break;
            }
            (element as IDestroyable)?.Destroy();
        }
    }
}
