/*
 * Searches and walks the WPF visual tree below an element. FindChildByType, FindChildByInterface
 * and the two FindChildByName methods search depth first in child order and return the first hit
 * or null. OnChildWithName uses the same kind of walk to run an action on a named element.
 * EnumerateFrameworkElementChildren instead walks breadth first and yields lazily. Only the type
 * and interface searches apply templates before reading children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Connecter
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Runs a depth-first search to find a child with
        /// a certain type of control.
        /// </summary>

        public static T FindChildByType<T>(this DependencyObject dpObj)
            where T : class
        {
            if (dpObj == null)
            {
                return null;
            }

            Type dpObjType = typeof(T);

            //If not base class is used, the actual rendering can be skipped
            if (dpObj is FrameworkElement)
            {
                ((FrameworkElement)dpObj).ApplyTemplate();
            }

            // ApplyTemplate above builds the template's visual children first, so an element whose
            // template has not yet been applied still exposes its parts to GetChildrenCount.
            int childCount = VisualTreeHelper.GetChildrenCount(dpObj);
            for (int i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(dpObj, i);
                // The match compares exact runtime types, so a subclass of T is not returned,
                // though the search does continue into its children.
                if (child.GetType() == dpObjType)
                {
                    return child as T;
                }

                // Recursing before moving to the next sibling makes the search depth first: a
                // match deep in the first child wins over a direct match in the second.
                T childItem = child.FindChildByType<T>();
                if (childItem != null)
                    return childItem;
            }

            return null;
        }

        /// <summary>
        /// Returns the first FrameworkElement child whose runtime type is exactly T and, when
        /// childName is not null or empty, whose Name equals it. With no name, the first child of
        /// type T is returned.
        /// </summary>
        public static T FindChildByName<T>(this DependencyObject depObj, string childName)
            where T : class
        {
            if (depObj == null)
            {
                return null;
            }
            Type dpObjType = typeof(T);
            T realChild = null;
            int childCount = VisualTreeHelper.GetChildrenCount(depObj);
            for (int i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                // Only children of another type are searched recursively. A child of type T with a
                // different name ends that branch, so a named T nested inside another T is not
                // found.
                if (child.GetType() != dpObjType)
                {
                    realChild = FindChildByName<T>(child, childName);
                    if (realChild != null)
                        break;
                }
                else
                {
                    if (!string.IsNullOrEmpty(childName))
                    {
                        var frameworkElement = child as FrameworkElement;
                        if (frameworkElement != null && frameworkElement.Name == childName)
                        {
                            realChild = child as T;
                            break;
                        }
                    }
                    else
                    {
                        realChild = child as T;
                        break;
                    }
                }
            }

            return realChild;
        }

        /// <summary>
        /// Unlike the generic overload, any FrameworkElement qualifies, and the search reads the
        /// visual tree as it stands without applying templates.
        /// </summary>
        public static FrameworkElement FindChildByName(this DependencyObject depObj, string childName)
        {
            FrameworkElement ret = null;

            int childCount = VisualTreeHelper.GetChildrenCount(depObj);
            for (int i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                var childFrameworkElement = child as FrameworkElement;
                //if we are a root visual it cannot be cast to FrameworkElement
                if (childFrameworkElement == null ||
                   !string.Equals(childFrameworkElement.Name, childName))
                {
                    ret = FindChildByName(child, childName);
                    if (ret != null)
                        break;
                }
                else
                {
                    ret = childFrameworkElement;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// The loop stops at the first direct child with the name and does not visit that child's
        /// descendants. Recursion results are not checked, though, so action can also run for
        /// matches inside earlier siblings' subtrees. For children A, holding a nested match, and
        /// B, named childName, action runs twice.
        /// </summary>
        public static void OnChildWithName(this DependencyObject depObj, string childName, Action<FrameworkElement> action)
        {
            int childCount = VisualTreeHelper.GetChildrenCount(depObj);
            for (int i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                var childFrameworkElement = child as FrameworkElement;
                //if we are a root visual it cannot be cast to FrameworkElement
                if (childFrameworkElement == null ||
                    !string.Equals(childFrameworkElement.Name, childName))
                {
                    child.OnChildWithName(childName, action);
                }
                else
                {
                    action.Invoke(childFrameworkElement);
                    return;
                }
            }
        }

        /// <summary>
        /// Yields a IEnumerable that allows Linq queries to iterate children of this dependancy object.
        /// This method might be better named Visual/VisualChildren() but is less potentially conflicting with existing methods.
        /// </summary>
        /// <returns>A linq-iterable list of DependencyObject's</returns>
        /// <param name="obj">Object.</param>
        public static IEnumerable<FrameworkElement> EnumerateFrameworkElementChildren(this DependencyObject obj)
        {
            // Breadth first: the queue holds elements whose children are still to be read. It
            // starts with obj itself, which is never yielded.
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(obj);

            DependencyObject currentObj;

            int currentDepth;
            int totalChildren;
            int currChild;
            DependencyObject child;

            // Because this is an iterator, the walk runs only as the caller enumerates, and it
            // reads the tree at that time.
            while (queue.Any())
            {
                currentObj = queue.Dequeue();
                currentDepth = VisualTreeHelper.GetChildrenCount(currentObj);
                totalChildren = currentDepth;
                currChild = 0;

                while (currChild < totalChildren)
                {
                    child = VisualTreeHelper.GetChild(currentObj, currChild);
                    if (child is FrameworkElement)
                    {
                        yield return child as FrameworkElement;
                    }
                    // Every child is enqueued, including ones that are not FrameworkElements, so
                    // their descendants are still reached.
                    queue.Enqueue(child);
                    currChild++;
                }
            }

            yield break;
        }

        /// <summary>
        /// Utility method for finding a child based on the its interface type.
        /// </summary>
        public static TInterface FindChildByInterface<TInterface>(this DependencyObject dpObj)
            where TInterface : class
        {
            if (dpObj != null)
            {
                Type dpObjType = typeof(TInterface);

                //If not base class is used, the actual rendering can be skipped
                if (dpObj is FrameworkElement)
                {
                    ((FrameworkElement)dpObj).ApplyTemplate();
                }

                int childCount = VisualTreeHelper.GetChildrenCount(dpObj);
                for (int i = 0; i < childCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(dpObj, i);
                    // IsAssignableFrom accepts any child whose type implements or derives from
                    // TInterface, unlike the exact type test in FindChildByType.
                    if (dpObjType.IsAssignableFrom(child.GetType()))
                    {
                        return child as TInterface;
                    }

                    TInterface childItem = child.FindChildByInterface<TInterface>();
                    if (childItem != null)
                        return childItem;
                }
            }

            return default(TInterface);
        }
    }
}
