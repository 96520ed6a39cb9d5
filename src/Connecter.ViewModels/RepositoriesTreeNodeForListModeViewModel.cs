/*
 * A flat node for list mode keeps a search relevance score. It reports no children and loads no
 * child repositories, so each result shows as a single leaf.
 */
using System;

using Connecter.Model.BusinessObjects;

using sybelio.Collections;
using sybelio.Linq;

namespace Connecter.ViewModels
{
	internal class RepositoriesTreeNodeForListModeViewModel : RepositoriesTreeNodeViewModel
	{
		#region Data
		private readonly float mSearchRelevance;
		#endregion

		#region Properties
		internal float SearchRelevance
		{
			get
			{
				return mSearchRelevance;
			}
		}
		
		public override Boolean HasChildren
		{
			get
			{
				return false;
			}
		}
		
		protected override Boolean LoadChildReposWhenCreated
		{
			get
			{
				return false;
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// A null parent is passed, so these nodes are built without a tree parent.
		/// </summary>
		internal RepositoriesTreeNodeForListModeViewModel( RepositoriesTreeViewModel containerTree, IRepository repo, ITreeAdapter<IRepository> wrappedObjectTreeAdapter, Single searchRelevance ) : base( containerTree, null, repo, wrappedObjectTreeAdapter, false, false )
		{
			mSearchRelevance = searchRelevance;
		}
		#endregion

		/// <summary>
		/// The empty override gives expansion no effect, which fits a node that reports no
		/// children.
		/// </summary>
		protected override void OnIsExpandedChanged()
		{
		}
	}
}
