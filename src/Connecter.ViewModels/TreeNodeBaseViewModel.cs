/*
 * Base view model for one node of a tree. It wraps an object of type T, keeps its parent and
 * owning tree, and holds child nodes in an observable collection seen through a WPF collection
 * view. GetChildAt, GetChildIndex and non-root sibling lookups go through that view, so they
 * follow any sorting or filtering SetupChildrenCollectionView applies. Children and ChildrenCount
 * read the raw collection. Expanding a node expands its ancestors, selection changes are raised as
 * an event, and derived classes observe child property changes through ConnectChildNode.
 */
using Connecter.Common;
using sybelio;
using sybelio.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Data;


namespace Connecter.ViewModels
{
	public abstract class TreeNodeBaseViewModel<T> : BaseViewModel
	{
		protected readonly T mWrappedObject;
		protected readonly TreeBaseViewModel<T> mContainerTree;
		protected TreeNodeBaseViewModel<T> mParent;
		protected ITreeAdapter<T> mWrappedObjectTreeAdapter;
		/// <summary>
		/// Created by SetChildrenCollection, not the constructor; GetChildAt and GetChildIndex need
		/// it set first.
		/// </summary>
		protected ListCollectionView mChildrenCollectionView;
		private bool mAreChildrenLoaded = false;
		private bool mIsConnectedToTree = false;
		internal event SingleValueArgsEventHandler<bool> IsSelectedChanged;

		protected ObservableCollectionEx<TreeNodeBaseViewModel<T>> mChildren;
		protected bool mIsExpanded;
		protected bool mIsSelected;
		protected bool mIsBusy;
		protected bool mIsEnabled;

		public abstract bool CanExpand
		{
			get;
		}

		internal T WrappedObject { get { return mWrappedObject; } }
		internal TreeNodeBaseViewModel<T> Parent { get { return mParent; } }
		internal ITreeAdapter<T> WrappedObjectTreeAdapter { get { return mWrappedObjectTreeAdapter; } }
		/// <summary>
		/// Checks only the direct parent, not higher ancestors.
		/// </summary>
		internal bool IsVisible { get { return (mParent == null ? true : mParent.IsExpanded); } }
		protected internal bool AreChildrenLoaded { get { return mAreChildrenLoaded; } protected set { mAreChildrenLoaded = value; } }
		internal bool IsConnectedToTree { get { return mIsConnectedToTree; } set { mIsConnectedToTree = value; } }


		internal int ChildrenCount
		{
			get
			{
				return mChildren.Count;
			}
		}


		public int Index
		{
			get
			{
				// Roots have no parent, so their index comes from the container tree's root list.
				if (Parent != null)
					return Parent.GetChildIndex(this);
				else
					return mContainerTree.GetNodeIndex(this);
			}
		}


		public IList<TreeNodeBaseViewModel<T>> Children
		{
			get
			{
				return mChildren;
			}
		}
		

		protected void SetChildrenCollection(ObservableCollectionEx<TreeNodeBaseViewModel<T>> children)
		{
			// Changing is raised before the swap and Changed after, with the new default view
			// built in between, so listeners of Changed already find the new view in place.
			this.OnPropertyChanging("Children");
			mChildren = children;
			mChildrenCollectionView = CollectionViewSource.GetDefaultView(mChildren) as ListCollectionView;
			SetupChildrenCollectionView();
			this.OnPropertyChanged("Children");
		}


		protected virtual void SetupChildrenCollectionView()
		{
		}


		public virtual bool HasChildren
		{
			get
			{
				return (mChildren.Count > 0);
			}
		}



		public bool IsExpanded
		{
			get { return mIsExpanded; }
			set
			{
				if (mIsExpanded == value) return;

				mIsExpanded = value;
				this.OnPropertyChanged("IsExpanded");

				OnIsExpandedChanged();
			}
		}


		protected virtual void OnIsExpandedChanged()
		{
			// Setting the parent's IsExpanded runs its own handler, so expanding a node opens
			// every ancestor up to the root; collapsing leaves ancestors unchanged.
			if (IsExpanded && Parent != null)
				Parent.IsExpanded = true;
		}

		public bool IsSelected
		{
			get { return mIsSelected; }
			set
			{
				if (mIsSelected == value) return;

				mIsSelected = value;

				this.OnPropertyChanged("IsSelected");
				OnIsSelectedChanged(value);
			}
		}



		protected virtual void OnIsSelectedChanged(bool newvalue)
		{
			var handler = IsSelectedChanged;
			if (handler != null)
				handler(this, new SingleValueEventArgs<bool>(newvalue));
		}


		public virtual bool CanBeSelected { get { return true; } }


		public bool IsRoot
		{
			get
			{
				return (mParent == null);
			}
		}


		public int Level
		{
			get
			{
				// Depth comes from the adapter applied to the wrapped object, not from counting
				// view-model parents.
				return mWrappedObjectTreeAdapter.Depth(this.mWrappedObject);
			}
		}


		public bool IsBusy
		{
			get { return mIsBusy; }
			protected set
			{
				if (mIsBusy == value) return;

				// Unlike the other flags, IsBusy raises Changing before the change as well as
				// Changed after.
				this.OnPropertyChanging("IsBusy");
				mIsBusy = value;
				this.OnPropertyChanged("IsBusy");
				OnIsBusyChanged();
			}
		}

		protected virtual void OnIsBusyChanged()
		{
		}


		public bool IsEnabled
		{
			get { return mIsEnabled; }
			protected set
			{
				if (mIsEnabled == value) return;

				mIsEnabled = value;
				this.OnPropertyChanged("IsEnabled");
			}
		}



		protected TreeNodeBaseViewModel(TreeBaseViewModel<T> containerTree, TreeNodeBaseViewModel<T> parentNode, T wrappedObject, ITreeAdapter<T> wrappedObjectTreeAdapter)
		{
			mContainerTree = containerTree;
			mParent = parentNode;
			mWrappedObject = wrappedObject;
			mWrappedObjectTreeAdapter = wrappedObjectTreeAdapter;
			mChildren = new ObservableCollectionEx<TreeNodeBaseViewModel<T>>();
			mIsEnabled = true;
		}


		public virtual void EnsureVisible()
		{
			// Every ancestor is expanded: one collapsed higher up hides the node even when its
			// parent is still expanded.
			for (var ancestor = Parent; ancestor != null; ancestor = ancestor.Parent)
			{
				ancestor.IsExpanded = true;
			}
		}

		public TreeNodeBaseViewModel<T> GetChildAt(int index)
		{
			return mChildrenCollectionView.GetItemAt(index) as TreeNodeBaseViewModel<T>;
		}


		public int GetChildIndex(TreeNodeBaseViewModel<T> child)
		{
			return mChildrenCollectionView.IndexOf(child);
		}


		public TreeNodeBaseViewModel<T> GetAdjacentNeighbour(NeighbourPosition position)
		{
			if (position == NeighbourPosition.Before)
				return GetPrevNodeFromSameLevel();
			else
				return GetNextNodeFromSameLevel();
		}

		public TreeNodeBaseViewModel<T> GetPrevNodeFromSameLevel()
		{
			if (IsRoot)
			{
				return mContainerTree.GetPrevRootNode(this);
			}
			else
			{
				int index = Parent.GetChildIndex(this);
				// An index of 0 has no previous sibling, and -1, a node not found in the parent's
				// view, also yields null.
				if (index > 0)
					return Parent.GetChildAt(index - 1);
			}

			return null;
		}


		public TreeNodeBaseViewModel<T> GetNextNodeFromSameLevel()
		{
			if (IsRoot)
			{
				return mContainerTree.GetNextRootNode(this);
			}
			else
			{
				int index = Parent.GetChildIndex(this);
				// With three children, index 2 fails the check index < 2 and yields null; the -1
				// check covers a node absent from the view.
				if (index > -1 && index < Parent.ChildrenCount - 1)
					return Parent.GetChildAt(index + 1);
			}

			return null;
		}


		public bool ContainsInSubTree(TreeNodeBaseViewModel<T> node)
		{
			if (node == this)
				return true;

			// Direct children are checked before recursing; the search then goes depth first
			// through the raw Children lists.
			if (Children.Contains(node))
				return true;

			foreach (var child in Children)
			{
				bool contains = child.ContainsInSubTree(node);
				if (contains)
					return true;
			}

			return false;
		}


		protected virtual void ConnectChildNode(TreeNodeBaseViewModel<T> nodevm)
		{
			// Routes the child's PropertyChanged into OnChildNodePropertyChanged;
			// DisconnectChildNode must be called with the same node to remove it.
			nodevm.PropertyChanged += OnChildNodePropertyChanged;
		}


		protected virtual void DisconnectChildNode(TreeNodeBaseViewModel<T> nodevm)
		{
			nodevm.PropertyChanged -= OnChildNodePropertyChanged;
		}


		private void OnChildNodePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// The sender is cast to the node type, so this handler works only for child nodes
			// subscribed through ConnectChildNode.
			OnChildNodePropertyChanged((TreeNodeBaseViewModel<T>)sender, e.PropertyName);
		}


		protected virtual void OnChildNodePropertyChanged(TreeNodeBaseViewModel<T> nodevm, string propName)
		{
		}


		protected override void OnDispose()
		{
			base.OnDispose();

			foreach (var child in mChildren)
			{
				child.PropertyChanged -= OnChildNodePropertyChanged;
				child.Dispose();
			}
		}


		public override string ToString()
		{
			return "TreeNode wrapping " + mWrappedObject;
		}




	}
}
