/*
 * A root node used in list mode carries a search relevance score. It reports no children and skips
 * loading child repositories, so it appears as a flat result.
 */
using System;

using Connecter.Model.BusinessObjects;

using sybelio.Collections;
using sybelio.Linq;

namespace Connecter.ViewModels
{
	internal class RepositoriesTreeRootNodeForListModeViewModel : RepositoriesTreeRootNodeViewModel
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
		/// The score is stored once and is only read afterwards.
		/// </summary>
		internal RepositoriesTreeRootNodeForListModeViewModel( RepositoriesTreeViewModel containerTree, IRepository repo, ITreeAdapter<IRepository> wrappedObjectTreeAdapter, Single searchRelevance ) : base( containerTree, repo, wrappedObjectTreeAdapter )
		{
			mSearchRelevance = searchRelevance;
		}
		#endregion

		/// <summary>
		/// The empty override means expanding this root triggers no work.
		/// </summary>
		protected override void OnIsExpandedChanged()
		{
		}
	}
}
