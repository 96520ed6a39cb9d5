/*
 * Searches the visual tree breadth first from the reference element itself and returns the first
 * element that is a T. The shallowest match wins, and the result is null when nothing in the tree
 * matches.
 */
using System.Collections.Generic;

namespace Connecter.Interactivity.ListBoxRubberBandMultiSelect
{
    using System.Windows;
    using System.Windows.Media;

    internal static class ChildFinder
    {
        // Finds a child of the given reference.
        public static T FindChild<T>(DependencyObject reference) where T : class
        {
            // Breadth-first search for the child
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(reference);

            while (queue.Count > 0)
            {
                DependencyObject child = queue.Dequeue();

                T childAsTControl = child as T;
                if (childAsTControl != null)
                {
                    // Found it!
                    return childAsTControl;
                }

                // Children are queued in index order, so when two matches are at the same depth,
                // the one under the lower child index is returned.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(child); i++)
                {
                    queue.Enqueue(VisualTreeHelper.GetChild(child, i));
                }
            }

            // Not found
            return null;
        }
    }
}
