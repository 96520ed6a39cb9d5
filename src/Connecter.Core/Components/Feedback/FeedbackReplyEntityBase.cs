/*
 * Shared state and update logic for reply entities, with the connecter path entity type fixed by a
 * subclass, plus the result type that both comment and reply updates return. UpdateFromReply
 * replaces the text and reconciles connecter paths by ID: paths with a positive ID keep the stored
 * entity, paths without one are added, and stored paths the input no longer names are removed from
 * the list and returned in the result.
 */
using Connecter;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Feedback
{
    public abstract class FeedbackReplyEntityBase<TConnecterPath> : WorkspaceEntityBase
        where TConnecterPath : FeedbackConnecterPathEntity
    {
        public long ID { get; protected set; }
        public Guid Guid { get; protected set; }
        public FeedbackAuthor Author { get; protected set; }
        public string Text { get; protected set; }

        public DateTime Timestamp { get; protected set; }

        public IList<TConnecterPath> ConnecterPaths { get; set; }

        public FeedbackReplyEntityBase()
        {
            ConnecterPaths = new List<TConnecterPath>();
        }

        public UpdateFeedbackEntityResult<TConnecterPath> UpdateFromReply(FeedbackReply comment)
        {
            // Author and timestamp are not touched; only text and connecter paths change on
            // update.
            return Update(comment.Text, comment.ConnecterPaths.Select(p => CreateConnecterPath(p)).ToList());
        }

        private UpdateFeedbackEntityResult<TConnecterPath> Update(string text, IList<TConnecterPath> connecterPaths)
        {
            Text = text;
            // Example: stored IDs {3, 4} and incoming IDs {4, 0} remove path 3, keep the stored
            // path 4 unchanged and append the new path.
            var removedConnecterPaths = ConnecterPaths.Select(p => p.ID).ToHashSet();
            foreach (var connecterPath in connecterPaths)
            {
                if (connecterPath.ID > 0)
                {
                    removedConnecterPaths.Remove(connecterPath.ID);
                }
                else
                {
                    ConnecterPaths.Add(connecterPath);
                }
            }

            return new UpdateFeedbackEntityResult<TConnecterPath>(RemoveConnecterPathsWithIDs(removedConnecterPaths));
        }

        private TConnecterPath RemoveConnecterPathWithID(long id)
        {
            // FirstOrDefault returns null for an ID not in the list, and the caller skips nulls,
            // so such an ID adds nothing to the result.
            var path = ConnecterPaths.FirstOrDefault(p => p.ID == id);
            if (path != null)
            {
                ConnecterPaths.Remove(path);
            }
            return path;
        }

        private IEnumerable<TConnecterPath> RemoveConnecterPathsWithIDs(IEnumerable<long> connecterPathIDs)
        {
            var removedConnecterPaths = new List<TConnecterPath>();
            foreach (var id in connecterPathIDs)
            {
                var removedConnecterPath = RemoveConnecterPathWithID(id);
                if (removedConnecterPath != null)
                {
                    removedConnecterPaths.Add(removedConnecterPath);
                }
            }

            return removedConnecterPaths;
        }

        protected abstract TConnecterPath CreateConnecterPath(FeedbackConnecterPath path);
    }

    public class UpdateFeedbackEntityResult<TConnecterPath>
        where TConnecterPath : FeedbackConnecterPathEntity
    {
        /// <summary>
        /// Holds the connecter paths taken out of the entity during an update; empty when nothing
        /// was removed.
        /// </summary>
        public IEnumerable<TConnecterPath> RemovedConnecterPaths { get; private set; }

        public UpdateFeedbackEntityResult(IEnumerable<TConnecterPath> removedConnecterPaths)
        {
            RemovedConnecterPaths = removedConnecterPaths;
        }
    }
}
