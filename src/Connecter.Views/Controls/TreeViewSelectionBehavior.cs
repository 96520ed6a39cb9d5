namespace Connecter.Controls
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using System.Windows.Media;
    using Connecter.ViewModels;

    /// <summary>
    /// Selection of a tree's items by mouse, kept in the TreeViewSelection attached properties
    /// (so the tree's SelectedItems list follows): a click selects the clicked item alone, a
    /// Ctrl+click adds or removes it when multi-select is on, a Shift+click then selects the
    /// items from the first selected one to it when the tree's view model selects in ranges
    /// (ISupportSelectionInRange), and a click on no item clears the selection when deselect-all
    /// is on. Items whose CanBeSelected is false are skipped, and
    /// when the tree names a selectable part only clicks within that part of an item count. Each
    /// click's change runs as one atomic selection of the tree's AtomicSelectionHelper, whose end
    /// is where view models such as the collections' take the selection.
    /// </summary>
    public class TreeViewSelectionBehavior : Behavior<TreeView>
    {
        private readonly TreeView mTreeView;

        public TreeViewSelectionBehavior(TreeView treeView)
        {
            mTreeView = treeView;
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            mTreeView.PreviewMouseLeftButtonDown += OnTreeViewPreviewMouseLeftButtonDownEventHandler;
        }

        protected override void OnDetaching()
        {
            mTreeView.PreviewMouseLeftButtonDown -= OnTreeViewPreviewMouseLeftButtonDownEventHandler;
            base.OnDetaching();
        }

        private void OnTreeViewPreviewMouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            var source = e.OriginalSource as DependencyObject;
            var item = FindAncestor<TreeViewItem>(source);

            if (item == null)
            {
                if (TreeViewSelection.GetIsDeselectAllEnabled(mTreeView))
                {
                    RunAtomically(() => DeselectAll(null));
                }
                return;
            }

            if (!TreeViewSelection.GetCanBeSelected(item) || !IsWithinSelectablePart(item, source))
            {
                return;
            }

            bool isMultiSelect = TreeViewSelection.GetIsMultiSelectEnabled(mTreeView)
                && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            bool isRangeSelect = TreeViewSelection.GetIsMultiSelectEnabled(mTreeView)
                && (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

            if (isRangeSelect && mTreeView.DataContext is ISupportSelectionInRange selectionInRange)
            {
                RunAtomically(() => selectionInRange.SelectInRange(selectionInRange.SelectedItems.FirstOrDefault(), item.DataContext));
            }
            else if (isMultiSelect)
            {
                RunAtomically(() => SetSelected(item, !TreeViewSelection.GetIsSelected(item)));
            }
            else
            {
                RunAtomically(() =>
                {
                    DeselectAll(item);
                    SetSelected(item, true);
                });
            }
        }

        private bool IsWithinSelectablePart(TreeViewItem item, DependencyObject source)
        {
            string partName = TreeViewSelection.GetSelectablePartName(mTreeView);
            if (string.IsNullOrEmpty(partName) || item.Template == null)
            {
                return true;
            }

            var part = item.Template.FindName(partName, item) as DependencyObject;
            if (part == null)
            {
                return true;
            }

            for (var current = source; current != null && current != item; current = GetParent(current))
            {
                if (current == part)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Every item of the tree that is selected, whether by a click or by its view model
        /// (through the item's IsSelected binding: a selection restored at start or made in
        /// another view), is deselected.
        /// </summary>
        private void DeselectAll(TreeViewItem except)
        {
            foreach (var selected in GetItems(mTreeView).Where(TreeViewSelection.GetIsSelected).ToList())
            {
                if (selected != except)
                {
                    SetSelected(selected, false);
                }
            }
        }

        private static IEnumerable<TreeViewItem> GetItems(ItemsControl parent)
        {
            for (int i = 0; i < parent.Items.Count; i++)
            {
                if (parent.ItemContainerGenerator.ContainerFromIndex(i) is TreeViewItem item)
                {
                    yield return item;
                    foreach (var child in GetItems(item))
                    {
                        yield return child;
                    }
                }
            }
        }

        /// <summary>
        /// Set as the item's current value, so the IsSelected binding its style gives it stays and
        /// carries the change to the view model (a local value would replace the binding).
        /// </summary>
        private void SetSelected(TreeViewItem item, bool isSelected)
        {
            item.SetCurrentValue(TreeViewSelection.IsSelectedProperty, isSelected);
        }

        private void RunAtomically(System.Action action)
        {
            var atomicSelection = TreeViewSelection.GetAtomicSelectionHelper(mTreeView);
            if (atomicSelection == null)
            {
                action();
                return;
            }

            atomicSelection.Start();
            try
            {
                action();
            }
            finally
            {
                atomicSelection.End();
            }
        }

        private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            while (current != null && !(current is T))
            {
                current = GetParent(current);
            }
            return current as T;
        }

        private static DependencyObject GetParent(DependencyObject current)
        {
            if (current is Visual || current is System.Windows.Media.Media3D.Visual3D)
            {
                return VisualTreeHelper.GetParent(current);
            }
            return LogicalTreeHelper.GetParent(current);
        }
    }
}
