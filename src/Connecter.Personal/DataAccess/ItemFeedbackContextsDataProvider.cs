/*
 * Serves both item-feedback-context contracts from one shared part in which every lookup comes
 * back empty. Sequences are empty, single comments and replies are null, and each Has check is
 * false. The two extra Delete overloads for comment and reply path entities do nothing, like the
 * base class's writes.
 */
using Connecter.Components.Feedback;
using Connecter.DataAccess;
using Connecter.IO;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Personal.DataAccess
{
	[Export(typeof(IItemFeedbackContextsDataProvider))]
	[Export(typeof(IReadOnlyItemFeedbackContextsDataProvider))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class ItemFeedbackContextsDataProvider : DummyDataProviderBase<ItemFeedbackContextEntity>,
		IItemFeedbackContextsDataProvider
	{
		#region IReadOnlyItemContextsDataProvider implementation

		/// <summary>
		/// Returns false for any directory, so callers treat every repository as having no
		/// feedback.
		/// </summary>
		public bool HasItemsWithFeedbackFromRepository(DirectoryPath directoryPath)
		{
			return false;
		}
		
		/// <summary>
		/// Returns null for every ID, so callers must handle a missing comment.
		/// </summary>
		public FeedbackCommentEntity GetCommentByID(long id)
		{
			return null;
		}		

		public IEnumerable<ItemFeedbackContextEntity> GetContextContainingFilePath(
			FilePath filePath)
		{
			return Enumerable.Empty<ItemFeedbackContextEntity>();
		}

		public IEnumerable<ItemFeedbackContextEntity>
			GetContextWithElementsFromDirectory(DirectoryPath directoryPath)
		{
			return Enumerable.Empty<ItemFeedbackContextEntity>();
		}
		
		public IEnumerable<ItemFeedbackContextEntity> GetForItem(long itemID)
		{
			return Enumerable.Empty<ItemFeedbackContextEntity>();
		}

		/// <summary>
		/// The type filter cannot narrow a result that is already empty; both GetForItem overloads
		/// ignore their arguments.
		/// </summary>
		public IEnumerable<ItemFeedbackContextEntity> GetForItem(long itemID, FeedbackContextType type)
		{
			return Enumerable.Empty<ItemFeedbackContextEntity>();
		}

		public IEnumerable<long> GetItemIDsWithContexts()
		{
			return Enumerable.Empty<long>();
		}

		public FeedbackReplyEntity GetReplyByID(long id)
		{
			return null;
		}

		public bool HasCommentsForContext(long contextID)
		{
			return false;
		}

		public bool HasContextsForItem(long itemID)
		{
			return false;
		}

		#endregion

		/// <summary>
		/// These overloads sit beside the base Delete(TEntity) and Delete(IEnumerable) and are
		/// chosen by argument type. Each of them is a no-op.
		/// </summary>
		public void Delete(FeedbackReplyConnecterPathEntity entity)
		{}

		public void Delete(FeedbackCommentConnecterPathEntity entity)
		{}
	}
}
