/*
 * Read-only queries over feedback on item versions, parallel to the item provider but keyed by
 * version identifier and returning version entity types.
 */
using System.Collections.Generic;
using Connecter.IO;

namespace Connecter.Components.Feedback
{
	public interface IReadOnlyItemVersionFeedbackContextsDataProvider : DataAccess.IReadOnlyDataProvider, DataAccess.IDataProvider
	{
		bool HasCommentsForContext(long contextID);

		VersionFeedbackContextEntity GetByID(long id);
		VersionFeedbackReplyEntity GetReplyByID(long id);
		VersionFeedbackCommentEntity GetCommentByID(long id);

		IEnumerable<VersionFeedbackContextEntity> GetForVersion(long versionID);
		/// <summary>
		/// This overload narrows GetForVersion to a single FeedbackContextType.
		/// </summary>
		IEnumerable<VersionFeedbackContextEntity> GetForVersion(long versionID, FeedbackContextType type);

		IEnumerable<VersionFeedbackContextEntity> GetContextContainingFilePath(FilePath filePath);
		IEnumerable<VersionFeedbackContextEntity> GetContextWithElementsFromDirectory(DirectoryPath directoryPath);
	}
}
