using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace fmWPFBase.Utilities
{
    /// <summary>Searches the visual tree.</summary>
    public static class VisualUtil
    {
        /// <summary>The first descendant of type T, null when there is none.</summary>
        public static T FindChild<T>(this DependencyObject parent) where T : DependencyObject {
            return FindChild<T>(parent, null);
        }

        /// <summary>The first descendant of type T with the given name (any name when null).</summary>
        public static T FindChild<T>(this DependencyObject parent, string name) where T : DependencyObject {
            foreach (DependencyObject child in Children(parent)) {
                if (child is T found && (string.IsNullOrEmpty(name) || (child as FrameworkElement)?.Name == name))
                    return found;
                T deeper = FindChild<T>(child, name);
                if (deeper != null)
                    return deeper;
            }
            return null;
        }

        /// <summary>All descendants of type T.</summary>
        public static List<T> FindChildren<T>(DependencyObject parent) where T : DependencyObject {
            var result = new List<T>();
            foreach (DependencyObject child in Children(parent)) {
                if (child is T found)
                    result.Add(found);
                result.AddRange(FindChildren<T>(child));
            }
            return result;
        }

        /// <summary>Adds the visual children of the element to the list (all descendants when recursive).</summary>
        public static void GetChildVisuals(this DependencyObject parent, List<object> result, bool recursive) {
            foreach (DependencyObject child in Children(parent)) {
                result.Add(child);
                if (recursive)
                    GetChildVisuals(child, result, true);
            }
        }

        /// <summary>All descendants of an element.</summary>
        public static List<object> GetChildren(DependencyObject parent) {
            return new List<object>(FindChildren<DependencyObject>(parent));
        }

        /// <summary>The nearest ancestor of type T (visual or logical), null when there is none.</summary>
        public static T TryFindParent<T>(DependencyObject child) where T : DependencyObject {
            DependencyObject parent = GetParent(child);
            while (parent != null && !(parent is T))
                parent = GetParent(parent);
            return parent as T;
        }

        private static DependencyObject GetParent(DependencyObject child) {
            if (child == null)
                return null;
            DependencyObject parent = child is Visual || child is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(child) : null;
            return parent ?? LogicalTreeHelper.GetParent(child);
        }

        private static IEnumerable<DependencyObject> Children(DependencyObject parent) {
            if (parent == null)
                yield break;
            if (parent is Visual || parent is System.Windows.Media.Media3D.Visual3D) {
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                    yield return VisualTreeHelper.GetChild(parent, i);
            }
        }
    }
}
