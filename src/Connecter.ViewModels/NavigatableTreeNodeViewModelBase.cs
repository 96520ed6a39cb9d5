/*
 * Adds keyboard navigation to tree node view models. Arrow keys collapse or expand a node, or move
 * the selection through the visible tree using the base node's sibling and child lookups. Every
 * move ends in the subclass's SelectAndFocus. A small adapter also exposes the node view models
 * themselves as an ITreeAdapter hierarchy.
 */
using Connecter.Common;
using sybelio.Collections;
using System.Windows.Input;

namespace Connecter.ViewModels
{

	public abstract class NavigatableTreeNodeViewModelBase<T> : TreeNodeBaseViewModel<T>
	{
		protected abstract void SelectAndFocus();

		protected NavigatableTreeNodeViewModelBase<T> NavigatableParent { get { return Parent as NavigatableTreeNodeViewModelBase<T>; } }

		protected NavigatableTreeNodeViewModelBase(TreeBaseViewModel<T> containerTree, TreeNodeBaseViewModel<T> parentNode, T wrappedObject, ITreeAdapter<T> wrappedObjectTreeAdapter)
			: base(containerTree, parentNode, wrappedObject, wrappedObjectTreeAdapter)
		{

		}


		/// <summary>
		/// Returns true for all four arrow keys, even when nothing moved, and false for any other
		/// key. Left collapses an open node or otherwise goes to the parent. Right opens a closed
		/// node or otherwise enters the first child.
		/// </summary>
		public virtual bool OnKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Left)
			{
				if (IsExpanded && CanExpand)
				{
					IsExpanded = false;
				}
				else if (Parent != null)
				{
					NavigatableParent.SelectAndFocus();
				}

				return true;
			}

			if (e.Key == Key.Right)
			{
				if (!IsExpanded && CanExpand)
				{
					IsExpanded = true;
				}
				else
				{
					SelectAndFocusFirstChild();
				}

				return true;
			}

			if (e.Key == Key.Up)
			{
				// Up lands on the previous sibling's lowest visible descendant, which is the row
				// directly above; with no previous sibling it falls back to the parent.
				NavigatableTreeNodeViewModelBase<T> prev = GetPrevNodeFromSameLevel() as NavigatableTreeNodeViewModelBase<T>;
				if (prev != null)
				{
					prev.SelectAndFocusBottomMostNode();
				}
				else if (!IsRoot)
				{
					NavigatableParent.SelectAndFocus();
				}

				return true;
			}

			if (e.Key == Key.Down)
			{
				if (IsExpanded && CanExpand)
				{
					SelectAndFocusFirstChild();
				}
				else
				{
					SelectAndFocusNextAvailableNodeDown();
				}

				return true;
			}

			return false;
		}


		protected bool SelectAndFocusFirstChild()
		{
			if (ChildrenCount > 0)
			{
				((NavigatableTreeNodeViewModelBase<T>)GetChildAt(0)).SelectAndFocus();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Essentially, this method tries to find the next sibling node when in navigation mode. However, if that node does not exist, this method attempts to find the best 
		/// candidate straight down the tree.
		/// </summary>
		protected void SelectAndFocusNextAvailableNodeDown()
		{
			NavigatableTreeNodeViewModelBase<T> next = GetNextNodeFromSameLevel() as NavigatableTreeNodeViewModelBase<T>;
			if (next != null)
			{
				next.SelectAndFocus();
			}
			else
			{
				// Climbs ancestors until one has a next sibling: a last child of a last child
				// moves to its grandparent's next sibling, and at the last root nothing is
				// selected.
				if (NavigatableParent != null)
					NavigatableParent.SelectAndFocusNextAvailableNodeDown();
			}
		}


		protected bool SelectAndFocusNextNodeFromSameLevel()
		{
			NavigatableTreeNodeViewModelBase<T> next = GetNextNodeFromSameLevel() as NavigatableTreeNodeViewModelBase<T>;
			if (next != null)
			{
				next.SelectAndFocus();
				return true;
			}
			return false;
		}

		protected bool SelectAndFocusBottomMostNode()
		{
			if (!IsExpanded || !CanExpand)
			{
				SelectAndFocus();
				return true;
			}

			// An expanded node recurses into its last child, so the walk ends at the deepest last
			// descendant whose ancestors are all expanded.
			NavigatableTreeNodeViewModelBase<T> child = ((NavigatableTreeNodeViewModelBase<T>)GetChildAt(ChildrenCount - 1));
			return child.SelectAndFocusBottomMostNode();
		}


	}


	/// <summary>
	/// Reads the raw Children list, so its order ignores any sorting or filtering in the collection
	/// view that GetChildAt uses.
	/// </summary>
	internal class TreeNodeBaseLinqAdapter<T> : ITreeAdapter<TreeNodeBaseViewModel<T>>
	{

		public TreeNodeBaseViewModel<T> Parent(TreeNodeBaseViewModel<T> node)
		{
			return node.Parent;
		}

		public System.Collections.Generic.IEnumerable<TreeNodeBaseViewModel<T>> Children(TreeNodeBaseViewModel<T> node)
		{
			return node.Children;
		}

		public int ChildrenCount(TreeNodeBaseViewModel<T> node)
		{
			return node.Children.Count;
		}

		public TreeNodeBaseViewModel<T> GetChild(TreeNodeBaseViewModel<T> node, int index)
		{
			return node.Children[index];
		}
	}

}
