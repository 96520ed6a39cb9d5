/*
 * Write side of version feedback storage: it inherits every read member and adds adding and
 * deleting of contexts and their path entities.
 */
namespace Connecter.Components.Feedback
{
	public interface IItemVersionFeedbackContextsDataProvider : IReadOnlyItemVersionFeedbackContextsDataProvider, DataAccess.IReadOnlyDataProvider, DataAccess.IDataProvider
	{
		void Add(VersionFeedbackContextEntity entity);
		
		void Delete(VersionFeedbackContextEntity entity);

		void Delete(VersionFeedbackReplyConnecterPathEntity entity);
		void Delete(VersionFeedbackCommentConnecterPathEntity entity);
	}
}
