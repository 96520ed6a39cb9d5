/*
 * Exposes repository view-model nodes to generic tree code as a single shared MEF export. Parent,
 * child count and indexed child read the node's untyped members and cast them, while Children uses
 * the node's typed list.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;

using Connecter.Model.BusinessObjects;

using sybelio.Collections;

namespace Connecter.ViewModels
{
	[Export(typeof(ITreeAdapter<RepositoriesTreeNodeViewModelBase>))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class RepositoriesTreeNodeAdapter : ITreeAdapter<RepositoriesTreeNodeViewModelBase>
	{
		public RepositoriesTreeNodeViewModelBase Parent( RepositoriesTreeNodeViewModelBase node )
		{
			// The cast assumes every parent in the tree derives from
			// RepositoriesTreeNodeViewModelBase.
			return (RepositoriesTreeNodeViewModelBase)node.Parent;
		}
		
		public IEnumerable<RepositoriesTreeNodeViewModelBase> Children( RepositoriesTreeNodeViewModelBase node )
		{
			return node.GetTypedChildren();
		}

		public int ChildrenCount( RepositoriesTreeNodeViewModelBase node )
		{
			return node.Children.Count;
		}

		public RepositoriesTreeNodeViewModelBase GetChild( RepositoriesTreeNodeViewModelBase node, int index )
		{
			// An index outside Children's range fails in the underlying list.
			return (RepositoriesTreeNodeViewModelBase)node.Children[index];
		}
	}
}
