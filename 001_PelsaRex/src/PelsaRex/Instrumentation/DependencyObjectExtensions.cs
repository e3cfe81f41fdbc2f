/*
 * Extension methods that search the WPF visual tree from a DependencyObject: one searches downward
 * for the first descendant of a given type, the other upward for the nearest ancestor of that
 * type.
 */
using System.Windows;
using System.Windows.Media;

namespace PelsaRex.Instrumentation
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// The search is depth-first: each child is tested before its own descendants, and a
        /// child's whole subtree is searched before its next sibling. A null start or no match
        /// gives null.
        /// </summary>
        public static T GetChildOfType<T>(this DependencyObject depObj)
            where T : DependencyObject
        {
            if (depObj == null)
            {
                return null;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result == null)
                {
                    continue;
                }

                return result;
            }

            return null;
        }

        public static T GetParentOfType<T>(this DependencyObject element)
            where T : DependencyObject
        {
            var type = typeof(T);
            if (element == null)
            {
                return null;
            }

            DependencyObject parent = VisualTreeHelper.GetParent(element);
            // Without a visual parent, the method falls back to the logical Parent. This cast
            // assumes the element is a FrameworkElement.
            if (parent == null && ((FrameworkElement)element).Parent != null)
            {
                parent = ((FrameworkElement)element).Parent;
            }

            if (parent == null)
            {
                return null;
            }

            // Matches the exact type or any subclass. Otherwise the method climbs one level per
            // recursive call until the parent is null.
            if (parent.GetType() == type || parent.GetType().IsSubclassOf(type))
            {
                return (T)parent;
            }

            return GetParentOfType<T>(parent);
        }
    }
}
