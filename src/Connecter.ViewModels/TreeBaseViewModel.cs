/*
 * Maintains the root level of a tree of node view models that wrap objects of type T, exposes it
 * through a ListCollectionView and keeps a bindable count in step with each change to that
 * collection. A node is connected by subscribing to its IsSelectedChanged event and setting
 * IsConnectedToTree, and disconnected the reverse way before it is disposed. Subclasses implement
 * InitializeCollection and react through virtual hooks for selection, root-level changes and
 * removal. All tree walking goes through a TreeNodeBaseLinqAdapter, which serves lookup, expansion
 * and the diagnostic checks.
 */
using sybelio;
using sybelio.Collections;
using sybelio.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Data;

namespace Connecter.ViewModels
{
	public abstract class TreeBaseViewModel<T> : BaseViewModel
	{
		#region Local Variables

		protected ITreeAdapter<TreeNodeBaseViewModel<T>> mTreeAdapter;
		protected ObservableCollectionEx<TreeNodeBaseViewModel<T>> mFirstLevel;
		/// <summary>
		/// CleanCollection resets this to false, so the collection counts as uninitialized again
		/// after it is emptied.
		/// </summary>
		protected bool mIsCollectionInitialized;
		protected ListCollectionView mFirstLevelCollectionView;
		protected int mFirstLevelItemsCount;

		#endregion


		#region Abstract Methods

		protected abstract void InitializeCollection();

		#endregion


		#region Properties

		public ICollectionView FirstLevel
		{
			get
			{
				return mFirstLevelCollectionView;
			}
		}


		public int FirstLevelItemsCount
		{
			get
			{
				return mFirstLevelItemsCount;
			}
			protected set
			{
				mFirstLevelItemsCount = value;
				OnPropertyChanged("FirstLevelItemsCount");
			}
		}

		#endregion


		#region Construction and Destruction

		public TreeBaseViewModel()
		{
			mTreeAdapter = new TreeNodeBaseLinqAdapter<T>();
			mFirstLevel = new ObservableCollectionEx<TreeNodeBaseViewModel<T>>();
			mFirstLevelCollectionView = new ListCollectionView(mFirstLevel);
			// From here on every change to the root list refreshes FirstLevelItemsCount before the
			// subclass hook runs.
			mFirstLevel.CollectionChanged += OnFirstLevelCollectionChangedEventHandler;
            
        }

		#endregion


		#region Methods

		public int GetNodeIndex(TreeNodeBaseViewModel<T> node)
		{
			// The index comes from the view, so it follows the view's order and is -1 when the
			// node is not among the roots.
			return mFirstLevelCollectionView.IndexOf(node);
		}

		internal TreeNodeBaseViewModel<T> GetPrevRootNode(TreeNodeBaseViewModel<T> target)
		{
			int targetIndex = mFirstLevelCollectionView.IndexOf(target);
			// A result of -1 (not a root) or 0 (first root) both mean there is no previous root.
			if (targetIndex < 1)
				return null;
			return (TreeNodeBaseViewModel<T>)mFirstLevelCollectionView.GetItemAt(targetIndex - 1);
		}

		internal TreeNodeBaseViewModel<T> GetNextRootNode(TreeNodeBaseViewModel<T> target)
		{
			int targetIndex = mFirstLevelCollectionView.IndexOf(target);
			// With three roots, a target at index 2 is the last one and yields null, as does a
			// target that is not found.
			if (targetIndex < 0 || targetIndex == mFirstLevelCollectionView.Count - 1)
				return null;
			return (TreeNodeBaseViewModel<T>)mFirstLevelCollectionView.GetItemAt(targetIndex + 1);
		}

		protected TreeNodeBaseViewModel<T> FindNodeByWrappedObject(T wrapped)
		{
			// Scans every root together with all of its descendants and returns the first node
			// whose wrapped object is equal to the argument, or null if there is none.
			return mTreeAdapter.DescendantsAndSelf(mFirstLevel).FirstOrDefault((nodevm) => nodevm.WrappedObject.Equals(wrapped));
		}

		protected virtual void ConnectNode(TreeNodeBaseViewModel<T> nodevm)
		{
			nodevm.IsSelectedChanged += OnNodeIsSelectedChanged;
			nodevm.IsConnectedToTree = true;
		}

		protected virtual void ConnectNodeAndChildren(TreeNodeBaseViewModel<T> nodevm)
		{
			foreach (var node in mTreeAdapter.DescendantsAndSelf(nodevm))
				ConnectNode(node);
		}

		protected virtual void DisconnectNode(TreeNodeBaseViewModel<T> nodevm)
		{
			nodevm.IsSelectedChanged -= OnNodeIsSelectedChanged;
			nodevm.IsConnectedToTree = false;
		}

		protected virtual void DisconnectNodeAndChildren(TreeNodeBaseViewModel<T> nodevm)
		{
			foreach (var node in mTreeAdapter.DescendantsAndSelf(nodevm))
				DisconnectNode(node);
		}

		internal void ConnectMe(TreeNodeBaseViewModel<T> nodevm)
		{
			ConnectNode(nodevm);
		}

		internal void DisconnectMe(TreeNodeBaseViewModel<T> nodevm)
		{
			DisconnectNodeAndChildren(nodevm);
			// The whole subtree is unhooked before the node is disposed, whereas ConnectMe
			// connects only the node itself.
			nodevm.Dispose();
		}

		internal void RemoveMeFromFirstLevel(TreeNodeBaseViewModel<T> nodevm)
		{
			// Nodes that are not roots are ignored, so only a root is removed, disconnected and
			// reported.
			if (!mFirstLevel.Contains(nodevm))
				return;
			// Removing first raises CollectionChanged and updates the count; disconnecting and the
			// removal hook follow, as documented on OnViewModelRemoved.
			mFirstLevel.Remove(nodevm);
			DisconnectMe(nodevm);
			OnViewModelRemoved(nodevm);
		}

		/// <summary>
		/// This method is called AFTER the nodevm has been removed from mFirstLevel AND after it has been disconnected from the tree.
		/// </summary>
		protected virtual void OnViewModelRemoved(TreeNodeBaseViewModel<T> nodevm)
		{
		}

		protected void ExpandBranch(TreeNodeBaseViewModel<T> fromNode)
		{
			// Expanding the parent of every leaf below fromNode opens each branch that leads down
			// to those leaves.
			var branches = mTreeAdapter.Descendants(fromNode)
				.Where((node) => mTreeAdapter.IsLeaf(node));

			foreach (var branch in branches)
			{
				branch.Parent.IsExpanded = true;
			}
		}

		protected void ExpandWholeTree()
		{
			foreach (var node in mFirstLevel)
			{
				ExpandBranch(node);
			}
		}

		protected void ExpandToShowSelectedNodes()
		{
			foreach (var node in mFirstLevel)
			{
				// Only descendants of each root are checked, and just the direct parent of each
				// selected node is expanded.
				var selectedNodes = mTreeAdapter.Descendants(node)
					.Where((n) => n.IsSelected);

				foreach (var selectedNode in selectedNodes)
				{
					selectedNode.Parent.IsExpanded = true;
				}
			}
		}

		protected void CleanCollection()
		{
			foreach (var nodevm in mFirstLevel)
			{
				// Each root's subtree is disconnected and disposed before the list is cleared.
				DisconnectNodeAndChildren(nodevm);
				nodevm.Dispose();
			}
			mFirstLevel.Clear();
			mIsCollectionInitialized = false;
		}

		private void OnNodeIsSelectedChanged(object sender, SingleValueEventArgs<bool> e)
		{
			OnNodeIsSelectedChanged((TreeNodeBaseViewModel<T>)sender, e.Value);
		}

		/// <summary>
		/// This method is called AFTER the IsSelected property of the nodevm has been changed.
		/// </summary>
		protected virtual void OnNodeIsSelectedChanged(TreeNodeBaseViewModel<T> nodevm, bool newValue)
		{
		}

		private void OnFirstLevelCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
		{
			// The count is updated before the hook runs, so overrides already see the new value.
			FirstLevelItemsCount = mFirstLevel.Count;
			OnFirstLevelCollectionChanged(e);
		}

		protected virtual void OnFirstLevelCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
		}

		protected override void OnDispose()
		{
			base.OnDispose();
			// Disposing the view model disconnects and disposes every node it holds.
			CleanCollection();
		}

		/// <summary>
		/// Because of the Conditional attribute, calls to this method are left out unless
		/// TREEVIEWMODELS_DIAGNOSTICS is defined.
		/// </summary>
		[Conditional("TREEVIEWMODELS_DIAGNOSTICS")]
		internal void VerifyAllNodesAreConnected()
		{
			bool oneOrMoreNotConnected = mTreeAdapter.DescendantsAndSelf(mFirstLevel).Any((node) => !node.IsConnectedToTree);
		}

		[Conditional("TREEVIEWMODELS_DIAGNOSTICS")]
		internal void VerifyViewModelsAndModelsHierarchyIsInSync()
		{
			bool result = true;

			// Breadth-first walk that starts from the roots whose children are loaded and only
			// descends into nodes whose children are loaded.
			var nodesNamesToScan = new Queue<TreeNodeBaseViewModel<T>>(mFirstLevel.Where((vm) => vm.AreChildrenLoaded));

			while (nodesNamesToScan.Count > 0)
			{
				var nodevm = nodesNamesToScan.Dequeue();

				using (var vmChildren = mTreeAdapter.Elements(nodevm).GetEnumerator())
				using (var modelChildren = nodevm.WrappedObjectTreeAdapter.Elements(nodevm.WrappedObject).GetEnumerator())
				{
					while (vmChildren.MoveNext())
					{
						// Children are compared pairwise in order, and the check fails if the
						// model runs out of children first or a pair wraps different objects.
						if (!modelChildren.MoveNext() || !modelChildren.Current.Equals(vmChildren.Current.WrappedObject))
						{
							result = false;
							break;
						}
						if (vmChildren.Current.AreChildrenLoaded)
							nodesNamesToScan.Enqueue(vmChildren.Current);
					}
					// If the model still has children after the view model's children are used up,
					// the two hierarchies differ.
					if (modelChildren.MoveNext())
						result = false;
				}

				if (!result)
					break;
			}
		}

		#endregion
	}
}
