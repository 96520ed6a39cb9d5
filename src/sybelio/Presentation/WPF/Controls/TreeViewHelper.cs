/*
 * Extension methods that walk a TreeView's generated item containers depth-first, either through
 * every level or only into expanded items, plus lookups from an item to its tree and its header.
 * The walks read containers from ItemContainerGenerator, so an item whose container has not been
 * generated is skipped along with its whole subtree.
 */
namespace sybelio.Presentation.WPF.Controls
{
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;

	using sybelio.Presentation.WPF.Diagnostics;

	public static class TreeViewUtil
	{
		public static IEnumerable<TreeViewItem> GetItems(this TreeView tree)
		{
			return GetTreeViewItems(tree);
		}

		public static IEnumerable<TreeViewItem> GetExpandedItems(this TreeView tree)
		{
			return GetExpandedTreeViewItems(tree);
		}

		private static IEnumerable<TreeViewItem> GetTreeViewItems(ItemsControl treeOrTreeItem)
		{
			for (int i = 0; i < treeOrTreeItem.Items.Count; i++)
			{
				// The cast throws InvalidCastException if a generated container is not a
				// TreeViewItem, while a null container is skipped.
				var item = (TreeViewItem)treeOrTreeItem.ItemContainerGenerator.ContainerFromIndex(i);
				if (item != null)
				{
					yield return item;

					// Each item is yielded before its descendants, giving pre-order, and the
					// recursion runs lazily as the caller enumerates.
					foreach (var subitem in GetTreeViewItems(item))
					{
						yield return subitem;
					}
				}
			}
		}

		private static IEnumerable<TreeViewItem> GetExpandedTreeViewItems(ItemsControl treeOrTreeItem)
		{
			for (int i = 0; i < treeOrTreeItem.Items.Count; i++)
			{
				var item = (TreeViewItem)treeOrTreeItem.ItemContainerGenerator.ContainerFromIndex(i);
				if (item == null)
				{
					continue;
				}

				Verify.IsTrue(item != null, $"the {i} th item is not TreeViewItem");

				yield return item;

				// Children of a collapsed item are not visited at all.
				if (item.IsExpanded)
				{
					foreach (var subitem in GetExpandedTreeViewItems(item))
					{
						yield return subitem;
					}
				}
			}
		}
	}

	public static class TreeViewItemUtil
	{
		public static TreeView GetTree(this TreeViewItem item)
		{
			return VisualTreeUtil.FindParent<TreeView>(item);
		}

		public static FrameworkElement GetHeader(this TreeViewItem item)
		{
			return VisualTreeUtil.FindChild<FrameworkElement>(item, "PART_Header");
		}
	}
}
