/*
 * Shared state and update logic for a comment entity whose reply and connecter path types are
 * chosen by a subclass. UpdateFromComment overwrites text and markups, reconciles the connecter
 * path list against the incoming comment, and appends only replies that have not been stored yet.
 * Reconciliation works by ID: paths with a positive ID keep the stored entity, paths without one
 * are added, and stored paths missing from the input are taken out of the list and returned in the
 * result.
 */
using Connecter;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Feedback
{
    public abstract class FeedbackCommentEntityBase<TReply, TConnecterPath> : WorkspaceEntityBase
        where TConnecterPath : FeedbackConnecterPathEntity
    {
        public long ID { get; set; }
        public Guid Guid { get; set; }
        public FeedbackAuthor Author { get; set; }
        public string Text { get; set; }
        public string Markups { get; set; }
        public CommentStatus Status { get; set; }

        public IList<TConnecterPath> ConnecterPaths { get; set; }

        public DateTime Timestamp { get; set; }
        public IList<TReply> Replies { get; private set; }

        public FeedbackCommentEntityBase()
        {
            Replies = new List<TReply>();
            ConnecterPaths = new List<TConnecterPath>();
        }

        public void ChangeStatus(Guid entityGuid, CommentStatus status, FeedbackAuthor updater)
        {
            // Only a real change records an event, so setting the same status again leaves both
            // the status and the event list untouched.
            if (Status != status)
            {
                Status = status;
                AddEvent(CreateFeedbackCommentStatusChangedEvent(entityGuid, status, updater));
            }
        }

        public UpdateFeedbackEntityResult<TConnecterPath> UpdateFromComment(Guid entityGuid, FeedbackComment comment)
        {
            // Every incoming path is turned into an entity first, but Update only keeps the ones
            // without a stored ID; the rest are discarded in favour of the stored entities.
            var result = Update(comment.Text, JSONSerializer.Instance.SerializeToString(comment.Markups), comment.ConnecterPaths.Select(p => CreateFeedackContextEntity(p)).ToList());

            // A reply ID of 0 marks a reply that has not been persisted yet; replies already
            // stored are neither added again nor updated here.
            foreach (var reply in comment.Replies.Where(r => r.ID == 0))
            {
                AddReply(entityGuid, reply);
            }

            return result;
        }

        protected UpdateFeedbackEntityResult<TConnecterPath> Update(string text, string markups, IList<TConnecterPath> connecterPaths)
        {
            Text = text;
            Markups = markups;

            // Starts with every stored ID as a removal candidate and strikes out each one the
            // input still carries. Example: stored IDs {5, 7} and incoming IDs {7, 0} remove path
            // 5, keep the stored path 7 as it was (the incoming copy of 7 is not applied) and
            // append the ID-0 path.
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

        public abstract TReply AddReply(Guid entityGuid, FeedbackReply reply);
        protected abstract TConnecterPath CreateFeedackContextEntity(FeedbackConnecterPath path);
        protected abstract IWorkspaceEvent CreateFeedbackCommentStatusChangedEvent(Guid itemGuid, CommentStatus status, FeedbackAuthor updater);
    }
}
