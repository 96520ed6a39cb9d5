#region

using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Entity;
using System.Linq;
using Connecter.Components.Feedback;
using Connecter.DataAccess;
using Connecter.IO;

#endregion

namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{
    /// <summary>
    /// Each import gets its own instance because the part is NonShared, so no instance is shared
    /// between importers.
    /// </summary>
    [Export(typeof(IItemVersionFeedbackContextsDataProvider))]
    [Export(typeof(IReadOnlyItemVersionFeedbackContextsDataProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class ItemVersionFeedbackContextsDataProvider :
        CommonDataProviderBase<VersionFeedbackContextEntity>, IItemVersionFeedbackContextsDataProvider
    {
        #region overridable

        protected override IQueryable<VersionFeedbackContextEntity> QueryableSet
        {
            get
            {
                // The comments, their replies and the path links of both are loaded eagerly. The
                // arrays returned below can then be read after the query has run without further
                // lazy loads.
                return base.QueryableSet
                    .Include(e => e.Comments.Select(c => c.Replies))
                    .Include(e => e.Comments.Select(c => c.ConnecterPaths))
                    .Include(e => e.Comments.Select(c => c.Replies.Select(r => r.ConnecterPaths)));
            }
        }

        /// <summary>
        /// Also includes the ConnecterPathEntity rows.
        /// </summary>
        private IQueryable<VersionFeedbackReplyEntity> FeedbackRepliesSet
        {
            // Each reply's path links are loaded with it, so callers can read them without another
            // round trip.
            get { return DatabaseContext.Set<VersionFeedbackReplyEntity>().Include(e => e.ConnecterPaths); }
        }

        /// <summary>
        /// Also includes the Reply and ConnecterPathEntity rows.
        /// </summary>
        private IQueryable<VersionFeedbackCommentEntity> FeedbackCommentsSet
        {
            // Replies and path links are loaded with each comment. Nested reply path links are not
            // included here.
            get { return DatabaseContext.Set<VersionFeedbackCommentEntity>().Include(e => e.Replies).Include(e => e.ConnecterPaths); }
        }

        private IDbSet<VersionFeedbackCommentConnecterPathEntity> VersionFeedbackCommentConnecterPathEntitySet
        {
            get { return DatabaseContext.Set<VersionFeedbackCommentConnecterPathEntity>(); }
        }

        private IDbSet<VersionFeedbackReplyConnecterPathEntity> VersionFeedbackReplyConnecterPathEntitySet
        {
            get { return DatabaseContext.Set<VersionFeedbackReplyConnecterPathEntity>(); }
        }

        /// <summary>
        /// This priority places this provider's pending changes relative to other providers when
        /// changes are saved.
        /// </summary>
        public override double SavingChangesOrderingPriority
        {
            get { return DataProviderSavingChangedOrderingPriorities.ItemFeedback; }
        }

        #endregion

        #region ctor

        public ItemVersionFeedbackContextsDataProvider()
            : base(TargetResources.ItemsTagsRepositories)
        {
        }

        #endregion

        #region IItemVersionFeedbackContextsDataProvider Members

        /// <summary>
        /// Determines whether a comment exists for a given item version feedback context.
        /// </summary>
        /// <param name="contextID">The ID the item version feedback context that the existence of its related comments should be checked.</param>
        /// <returns>True if comments exist for the specified item version feedback context, otherwise false.</returns>
        public bool HasCommentsForContext(long contextID)
        {
            // Any becomes an existence check in the database, so no comment rows are loaded.
            return FeedbackCommentsSet.Any(c => c.FeedbackContext.ID == contextID);
        }

        /// <summary>
        /// See base.
        /// </summary>
        public VersionFeedbackContextEntity GetByID(long id)
        {
            // Returns null when no context has this ID. Its comments, replies and path links are
            // included as in QueryableSet.
            return FirstOrDefault(e => e.ID == id);
        }

        /// <summary>
        /// See base.
        /// </summary>
        public VersionFeedbackReplyEntity GetReplyByID(long id)
        {
            return FeedbackRepliesSet.FirstOrDefault(e => e.ID == id);
        }

        /// <summary>
        /// See base.
        /// </summary>
        public VersionFeedbackCommentEntity GetCommentByID(long id)
        {
            return FeedbackCommentsSet.FirstOrDefault(e => e.ID == id);
        }

        /// <summary>
        /// See base.
        /// </summary>
        public IEnumerable<VersionFeedbackContextEntity> GetForVersion(long versionID)
        {
            // ToArray runs the query at once, so callers get a fixed snapshot rather than a
            // deferred query.
            return QueryableSet.Where(e => e.VersionID == versionID).ToArray();
        }

        public IEnumerable<VersionFeedbackContextEntity> GetForVersion(long versionID, FeedbackContextType type)
        {
            return QueryableSet.Where(e => e.VersionID == versionID && e.Type == type).ToArray();
        }

        /// <summary>
        /// See base.
        /// </summary>
        public void Delete(VersionFeedbackReplyConnecterPathEntity entity)
        {
            // Remove only marks the link as deleted. The row goes when the context saves changes,
            // in the order set by SavingChangesOrderingPriority.
            VersionFeedbackReplyConnecterPathEntitySet.Remove(entity);
        }

        /// <summary>
        /// See base.
        /// </summary>
        public void Delete(VersionFeedbackCommentConnecterPathEntity entity)
        {
            VersionFeedbackCommentConnecterPathEntitySet.Remove(entity);
        }

        public IEnumerable<VersionFeedbackContextEntity> GetContextContainingFilePath(FilePath filePath)
        {
            // The search text is escaped and lower-cased. Each stored value is lower-cased inside
            // the query, so the substring match ignores case on both sides.
            var strFilePath = PathUtil.EscapeDirectorySeparator(filePath.ToString()).ToLower();
            // && binds tighter than ||, so the ExternalImage check applies only to the context's own
            // path. Comment and reply links match for any context type, but only IsolateViewMessage
            // links count.
            return
                QueryableSet
                    .Where(e =>
                        e.Type == FeedbackContextType.ExternalImage &&
                        e.Context.ToLower().Contains(strFilePath) ||
                        e.Comments.Any(c =>
                            c.ConnecterPaths.Any(p =>
                                p.Type == Connecter.Components.InterUserMessaging.ConnecterPathMessageType.IsolateViewMessage &&
                                p.ConnecterPath.ToLower().Contains(strFilePath))) ||
                        e.Comments.Any(c =>
                            c.Replies.Any(r =>
                                r.ConnecterPaths.Any(p =>
                                    p.Type == Connecter.Components.InterUserMessaging.ConnecterPathMessageType.IsolateViewMessage &&
                                    p.ConnecterPath.ToLower().Contains(strFilePath)))))
                    .ToArray();
        }

        /// <summary>
        /// Unlike GetContextContainingFilePath, this matches comment and reply links of every link
        /// type, not only IsolateViewMessage links. It compares against the encoded full path of the
        /// directory.
        /// </summary>
        public IEnumerable<VersionFeedbackContextEntity> GetContextWithElementsFromDirectory(
            DirectoryPath directoryPath)
        {
            // The encoded full path is used here, escaped and lower-cased like the stored values
            // it is compared with.
            var strDirectoryPathEnc = PathUtil.EscapeDirectorySeparator(directoryPath.FullPathEnc).ToLower();
            return
                QueryableSet
                    .Where(e =>
                        (e.Type == FeedbackContextType.ExternalImage &&
                         e.Context.ToLower().Contains(strDirectoryPathEnc)) ||
                        e.Comments.Any(c =>
                            c.ConnecterPaths.Any(p =>
                                p.ConnecterPath.ToLower().Contains(strDirectoryPathEnc))) ||
                        e.Comments.Any(c =>
                            c.Replies.Any(r =>
                                r.ConnecterPaths.Any(p =>
                                    p.ConnecterPath.ToLower().Contains(strDirectoryPathEnc)))))
                    .ToArray();
        }

        #endregion
    }
}
