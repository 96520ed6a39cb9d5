/*
 * Answers feedback context queries for serverless team workspaces, which keep no feedback. Every
 * check returns false, every lookup by ID returns null, every listing returns an empty sequence,
 * and both Delete overloads do nothing. No argument is read, so any input, including null paths or
 * unknown IDs, gives the same result. Callers can thus treat such a workspace as one with no
 * feedback at all.
 */
namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{
    #region using...

    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Connecter.Components.Feedback;
    using Connecter.DataAccess;
    using Connecter.IO;

    #endregion

    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IItemFeedbackContextsDataProvider))]
    [Export(typeof(IReadOnlyItemFeedbackContextsDataProvider))]
    internal class ItemFeedbackContextsDataProvider : DummyDataProviderBase<ItemFeedbackContextEntity>, IItemFeedbackContextsDataProvider
    {
        #region IItemFeedbackContextsDataProvider members

        /// <summary>
        /// False even for items that exist, since no contexts are stored.
        /// </summary>
        public bool HasContextsForItem(long itemID)
        {
            return false;
        }

        public bool HasCommentsForContext(long contextID)
        {
            return false;
        }

        public bool HasItemsWithFeedbackFromRepository(DirectoryPath directoryPath)
        {
            return false;
        }

        public IEnumerable<long> GetItemIDsWithContexts()
        {
            return Enumerable.Empty<long>();
        }

        /// <summary>
        /// Callers must handle null here and in GetCommentByID, because no reply or comment is ever
        /// found.
        /// </summary>
        public FeedbackReplyEntity GetReplyByID(long id)
        {
            return null;
        }

        public FeedbackCommentEntity GetCommentByID(long id)
        {
            return null;
        }

        /// <summary>
        /// Empty for any item; the overload below, filtered by context type, behaves the same.
        /// </summary>
        public IEnumerable<ItemFeedbackContextEntity> GetForItem(
            long ItemID)
        {
            return Enumerable.Empty<ItemFeedbackContextEntity>();
        }

        public IEnumerable<ItemFeedbackContextEntity> GetForItem(
            long itemID, FeedbackContextType type)
        {
            return Enumerable.Empty<ItemFeedbackContextEntity>();
        }

        public IEnumerable<ItemFeedbackContextEntity> GetContextContainingFilePath(FilePath filePath)
        {
            return Enumerable.Empty<ItemFeedbackContextEntity>();
        }

        public IEnumerable<ItemFeedbackContextEntity> GetContextWithElementsFromDirectory(DirectoryPath directoryPath)
        {
            return Enumerable.Empty<ItemFeedbackContextEntity>();
        }

        /// <summary>
        /// Both Delete overloads discard the entity, so nothing is queued for the next save.
        /// </summary>
        public void Delete(FeedbackReplyConnecterPathEntity entity)
        {
        }

        public void Delete(FeedbackCommentConnecterPathEntity entity)
        {
        }

        #endregion
    }
}
