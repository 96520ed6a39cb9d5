/*
 * Serves both item-version feedback contracts from one shared part that holds no data. Version
 * lookups and path searches return empty sequences, comment and reply lookups return null, and
 * HasCommentsForContext returns false. Deleting comment or reply path entities is a no-op, like
 * the base writes.
 */
using Connecter.Components.Feedback;
using Connecter.DataAccess;
using Connecter.IO;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Personal.DataAccess
{
	[Export(typeof(IReadOnlyItemVersionFeedbackContextsDataProvider))]
	[Export(typeof(IItemVersionFeedbackContextsDataProvider))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class ItemVersionFeedbackContextsDataProvider : DummyDataProviderBase<VersionFeedbackContextEntity>,
		IItemVersionFeedbackContextsDataProvider
	{
		#region IReadOnlyItemContextsDataProvider implementation

		/// <summary>
		/// Returns null for every ID; the reply lookup below behaves the same way.
		/// </summary>
		public VersionFeedbackCommentEntity GetCommentByID(long id)
		{
			return null;
		}

		/// <summary>
		/// Both GetForVersion overloads ignore their arguments, and filtering by type cannot narrow
		/// an empty result.
		/// </summary>
		public IEnumerable<VersionFeedbackContextEntity> GetForVersion(long versionID)
		{
			return Enumerable.Empty<VersionFeedbackContextEntity>();
		}

		public IEnumerable<VersionFeedbackContextEntity> GetForVersion(long versionID,
			FeedbackContextType type)
		{
			return Enumerable.Empty<VersionFeedbackContextEntity>();
		}

		public VersionFeedbackReplyEntity GetReplyByID(long id)
		{
			return null;
		}

		public bool HasCommentsForContext(long contextID)
		{
			return false;
		}

		#endregion

		#region IReadOnlyItemVersionContextsDataProvider implementation

		public void Delete(VersionFeedbackReplyConnecterPathEntity entity)
		{}

		public void Delete(VersionFeedbackCommentConnecterPathEntity entity)
		{}
		
		/// <summary>
		/// The file path is never read, so any path, null included, yields an empty sequence.
		/// </summary>
		public IEnumerable<VersionFeedbackContextEntity> GetContextContainingFilePath(
			FilePath filePath)
		{
			return Enumerable.Empty<VersionFeedbackContextEntity>();
		}
		
		public IEnumerable<VersionFeedbackContextEntity>
			GetContextWithElementsFromDirectory(DirectoryPath directoryPath)
		{
			return Enumerable.Empty<VersionFeedbackContextEntity>();
		}

		#endregion
	}
}
