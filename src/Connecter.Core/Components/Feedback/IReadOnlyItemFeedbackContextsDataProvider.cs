/*
 * Read-only queries over stored item feedback: existence checks, lookups by identifier for
 * contexts, replies and comments, per-item listings and searches by file or directory path.
 */
using System.Collections.Generic;
using Connecter.IO;

namespace Connecter.Components.Feedback
{
	public interface IReadOnlyItemFeedbackContextsDataProvider : DataAccess.IReadOnlyDataProvider, DataAccess.IDataProvider
	{
		bool HasContextsForItem(long itemID);
		bool HasCommentsForContext(long contextID);

		bool HasItemsWithFeedbackFromRepository(IO.DirectoryPath directoryPath);
		IEnumerable<long> GetItemIDsWithContexts();

		ItemFeedbackContextEntity GetByID(long id);
		FeedbackReplyEntity GetReplyByID(long id);
		FeedbackCommentEntity GetCommentByID(long id);

		IEnumerable<ItemFeedbackContextEntity> GetForItem(long itemID);
		/// <summary>
		/// This overload narrows the per-item listing to a single FeedbackContextType.
		/// </summary>
		IEnumerable<ItemFeedbackContextEntity> GetForItem(long itemID, FeedbackContextType type);

		IEnumerable<ItemFeedbackContextEntity> GetContextContainingFilePath(FilePath filePath);
		IEnumerable<ItemFeedbackContextEntity> GetContextWithElementsFromDirectory(DirectoryPath directoryPath);
	}
}
