/*
 * Storable reply that belongs to an item comment, with its connecter path entities. FromReply
 * copies the reply's values, converts each connecter path into a FeedbackReplyConnecterPathEntity
 * pointing back at this reply, and records a reply-added event on the new entity; the base class
 * calls CreateConnecterPath when the reply is later updated.
 */
using Connecter.Components.InterUserMessaging;
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Feedback
{
    public class FeedbackReplyEntity : FeedbackReplyEntityBase<FeedbackReplyConnecterPathEntity>
    {
        public FeedbackCommentEntity Comment { get; set; }

        private FeedbackReplyEntity()
        {
        }

        private FeedbackReplyEntity(long iD, System.Guid guid, FeedbackAuthor author, string text, System.DateTime timestamp)
        {
            ID = iD;
            Guid = guid;
            Author = author;
            Text = text;
            Timestamp = timestamp;
        }

        protected override FeedbackReplyConnecterPathEntity CreateConnecterPath(FeedbackConnecterPath path)
        {
            return FeedbackReplyConnecterPathEntity.FromFeedbackConnecterPath(this, path);
        }

        /// <summary>
        /// Creates the reply, its links and a reply-added event. The event's timestamp and author
        /// are taken from the reply.
        /// </summary>
        public static FeedbackReplyEntity FromReply(Guid itemGuid, FeedbackCommentEntity commentEntity, FeedbackReply reply)
        {
            var replyEntity = new FeedbackReplyEntity(reply.ID, reply.Guid, reply.Author, reply.Text, reply.Timestamp)
            {
                Comment = commentEntity,
            };
            // Paths are built after the reply entity exists so each can hold it as its owner.
            replyEntity.ConnecterPaths.AddRange(reply.ConnecterPaths.Select(p => FeedbackReplyConnecterPathEntity.FromFeedbackConnecterPath(replyEntity, p)));
            // The event reads the comment entity's guid, so that guid must already be set when
            // FromReply runs, as the comment constructor ensures before AddReply.
            replyEntity.AddEvent(new ItemFeedbackCommentReplyAddedWorkspaceEvent(itemGuid, replyEntity.Guid, commentEntity.Guid, replyEntity.Timestamp, replyEntity.Author));
            return replyEntity;
        }
    }

    public class FeedbackReplyConnecterPathEntity : FeedbackConnecterPathEntity
    {
        public FeedbackReplyEntity Reply { get; set; }

        public static FeedbackReplyConnecterPathEntity FromFeedbackConnecterPath(FeedbackReplyEntity reply, FeedbackConnecterPath path)
        {
            // Keeping the path's ID lets the base Update tell stored paths (positive ID) from new
            // ones (ID 0).
            return new FeedbackReplyConnecterPathEntity
            {
                ID = path.ID,
                Reply = reply,
                Type = path.ConnecterPathMessage.Type,
                ConnecterPath = SerializeConnecterPath(path.ConnecterPathMessage),
            };
        }
    }
}
