using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Connecter.Views
{
    /// <summary>
    /// Attached IsHovered flag of tree view items (written from TreeViewItemEx, which listens to it
    /// to switch its hovered look). Only the innermost item under the mouse is hovered, unlike
    /// IsMouseOver, which also stays set on all the item's parents.
    /// </summary>
    public static class TreeViewItemHoverHelper
    {
        public static readonly DependencyProperty IsHoveredProperty = DependencyProperty.RegisterAttached(
            "IsHovered",
            typeof(bool),
            typeof(TreeViewItemHoverHelper),
            new PropertyMetadata(false));

        private static TreeViewItem sHoveredItem;

        static TreeViewItemHoverHelper()
        {
            EventManager.RegisterClassHandler(typeof(TreeViewItem), UIElement.MouseMoveEvent, new MouseEventHandler(OnTreeViewItemMouseMove), true);
            EventManager.RegisterClassHandler(typeof(TreeViewItem), UIElement.MouseLeaveEvent, new MouseEventHandler(OnTreeViewItemMouseLeave), true);
        }

        public static bool GetIsHovered(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsHoveredProperty);
        }

        public static void SetIsHovered(DependencyObject obj, bool value)
        {
            obj.SetValue(IsHoveredProperty, value);
        }

        private static void OnTreeViewItemMouseMove(object sender, MouseEventArgs e)
        {
            var item = (TreeViewItem)sender;

            // The move bubbles through every item up the tree; only the innermost one takes it.
            if (item != FindInnermostItem(e.OriginalSource as DependencyObject) || item == sHoveredItem)
                return;

            if (sHoveredItem != null)
                SetIsHovered(sHoveredItem, false);

            sHoveredItem = item;
            SetIsHovered(item, true);
        }

        private static void OnTreeViewItemMouseLeave(object sender, MouseEventArgs e)
        {
            var item = (TreeViewItem)sender;
            SetIsHovered(item, false);

            if (item == sHoveredItem)
                sHoveredItem = null;
        }

        private static TreeViewItem FindInnermostItem(DependencyObject element)
        {
            while (element != null && !(element is TreeViewItem))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            return (TreeViewItem)element;
        }
    }
}
