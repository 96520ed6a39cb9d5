/*
 * Remembers the expanded state of tree nodes by folder path, so a rebuilt node can be restored.
 * State is read per repository and written from a live node.
 */
using System;
using System.Collections.Generic;

using sybelio.Collections;

using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.ViewModels;

namespace Connecter.ViewModels
{
	internal class RepositoriesTreeState
	{
		#region Data
		private readonly Dictionary<DirectoryPath, Boolean> mIsExpandedLookup = new Dictionary<DirectoryPath, Boolean>();
		#endregion
		
		public Boolean IsExpanded( IRepository repo )
		{
			Boolean isExpanded;
			// A path that was never recorded reads as collapsed.
			if ( mIsExpandedLookup.TryGetValue( repo.DirectoryPath, out isExpanded ) )
			{
				return isExpanded;
			}
			return false;
		}

		public void UpdateOrAddIsExpanded( RepositoriesTreeNodeViewModelBase repo )
		{
			var directoryPath = repo.WrappedObject.DirectoryPath;
			// A node whose path is already known updates only its own entry, and its descendants
			// are left as they were.
			if ( mIsExpandedLookup.ContainsKey( directoryPath ) )
			{
				mIsExpandedLookup[directoryPath] = repo.IsExpanded;
				return;
			}
			
			// On the first sighting of a node, its whole subtree, the node included, is recorded.
			foreach ( var child in repo.DescendantsAndSelf() )
			{
				var path = child.WrappedObject.DirectoryPath;
				if ( mIsExpandedLookup.ContainsKey( path ) )
				{
					mIsExpandedLookup[path] = child.IsExpanded;
				}
				else
				{
					mIsExpandedLookup.Add( path, child.IsExpanded );
				}
			}
		}
	}
}
