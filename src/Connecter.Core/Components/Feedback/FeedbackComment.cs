/*
 * Models a feedback comment tied to a feedback context, with author, text, markups, replies and
 * linked paths, plus checks on a publishing status. A comment comes from one of two stored entity
 * kinds, as a draft or through the public constructor, and all of these routes fill the same
 * properties. ID stays 0 until InitializeID assigns one. The Update methods change text,
 * timestamp, status, markups and paths in place, so every holder of the reference sees the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Feedback
{
    public class FeedbackComment
    {
        /// <summary>
        /// Rebuilds a comment from a stored entity. Markups is deserialized from the entity's JSON
        /// string into a list. Replies and paths are converted and materialized with ToArray, so
        /// they are evaluated once here rather than on each read.
        /// </summary>
        public static FeedbackComment FromEntity(IFeedbackContext feedbackContext, FeedbackCommentEntity entity)
        {
            return new FeedbackComment(feedbackContext,
                                       entity.ID,
                                       entity.Guid,
                                       entity.Author,
                                       entity.Text,
                                       entity.Timestamp,
                                       entity.Status,
                                       JSONSerializer.Instance.DeserializeFromString<List<VisualMarkup>>(entity.Markups),
                                       entity.Replies.Select(e => FeedbackReply.FromEntity(e)).ToArray(),
                                       entity.ConnecterPaths.Select(p => p.GetConnecterPath()).ToArray());
        }

        /// <summary>
        /// Uses the same mapping as the overload above, for version comment entities, so a new
        /// field has to be added to both.
        /// </summary>
        public static FeedbackComment FromEntity(IFeedbackContext feedbackContext, VersionFeedbackCommentEntity entity)
        {
            return new FeedbackComment(feedbackContext,
                                       entity.ID,
                                       entity.Guid,
                                       entity.Author,
                                       entity.Text,
                                       entity.Timestamp,
                                       entity.Status,
                                       JSONSerializer.Instance.DeserializeFromString<List<VisualMarkup>>(entity.Markups),
                                       entity.Replies.Select(e => FeedbackReply.FromEntity(e)).ToArray(),
                                       entity.ConnecterPaths.Select(p => p.GetConnecterPath()).ToArray());
        }

        /// <summary>
        /// Creates a draft with ID 0, a fresh Guid, status Open and no replies; the caller supplies
        /// markups and paths.
        /// </summary>
        public static FeedbackComment ForDraftComment(IFeedbackContext feedbackContext,
                                                      FeedbackAuthor author,
                                                      string text,
                                                      DateTime timestamp,
                                                      IEnumerable<VisualMarkup> markups,
                                                      IEnumerable<FeedbackConnecterPath> connecterPaths)
        {
            return new FeedbackComment(feedbackContext, GuidGenerator.NewGuid(), author, text, timestamp, CommentStatus.Open, markups, Enumerable.Empty<FeedbackReply>(), connecterPaths);
        }

        public long ID { get; private set; }
        public Guid Guid { get; private set; }
        public IFeedbackContext FeedbackContext { get; private set; }
        public CommentStatus Status { get; private set; }
        public FeedbackAuthor Author { get; private set; }
        public string Text { get; private set; }
        public DateTime Timestamp { get; private set; }
        public IEnumerable<VisualMarkup> Markups { get; private set; }
        public IEnumerable<FeedbackReply> Replies { get; private set; }
        public IEnumerable<FeedbackConnecterPath> ConnecterPaths { get; private set; }

        /// <summary>
        /// Starts a blank comment: Text stays null, the collections are empty, status is Open and
        /// the timestamp is the UTC time of construction.
        /// </summary>
        public FeedbackComment(IFeedbackContext feedbackContext, FeedbackAuthor author)
        {
            ID = 0;
            Guid = GuidGenerator.NewGuid();
            FeedbackContext = feedbackContext;
            Author = author;
            Markups = Enumerable.Empty<VisualMarkup>();
            Replies = Enumerable.Empty<FeedbackReply>();
            ConnecterPaths = Enumerable.Empty<FeedbackConnecterPath>();

            Timestamp = DateTime.UtcNow;
            Status = CommentStatus.Open;
        }

        /// <summary>
        /// Same as the full constructor below, with ID 0.
        /// </summary>
        private FeedbackComment(IFeedbackContext feedbackContext,
                                Guid guid,
                                FeedbackAuthor author,
                                string text,
                                DateTime timestamp,
                                CommentStatus status,
                                IEnumerable<VisualMarkup> markups,
                                IEnumerable<FeedbackReply> replies,
                                IEnumerable<FeedbackConnecterPath> connecterPaths)
            : this(feedbackContext, 0, guid, author, text, timestamp, status, markups, replies, connecterPaths)
        {
        }

        private FeedbackComment(IFeedbackContext feedbackContext,
                                long id,
                                Guid guid,
                                FeedbackAuthor author,
                                string text,
                                DateTime timestamp,
                                CommentStatus status,
                                IEnumerable<VisualMarkup> markups,
                                IEnumerable<FeedbackReply> replies,
                                IEnumerable<FeedbackConnecterPath> connecterPaths)
        {
            ID = id;
            Guid = guid;
            FeedbackContext = feedbackContext;
            Author = author;
            Text = text;
            Markups = markups;
            Replies = replies;
            ConnecterPaths = connecterPaths;
            Timestamp = timestamp;
            Status = status;
        }

        /// <summary>
        /// Sets only the ID; the Guid chosen at creation is kept.
        /// </summary>
        public void InitializeID(long id)
        {
            ID = id;
        }

        public void UpdateText(string text)
        {
            Text = text;
        }

        public void UpdateTimestamp(DateTime timestamp)
        {
            Timestamp = timestamp;
        }

        public void UpdateStatus(CommentStatus status)
        {
            Status = status;
        }

        /// <summary>
        /// Stores the given sequence as is, without copying, so a lazy or later-changed sequence
        /// shows through Markups.
        /// </summary>
        public void UpdateMarkups(IEnumerable<VisualMarkup> markups)
        {
            Markups = markups;
        }

        public void UpdateConnecterPaths(IEnumerable<FeedbackConnecterPath> connecterPaths)
        {
            ConnecterPaths = connecterPaths;
        }
    }

    /// <summary>
    /// Status helpers; IsDraftOrAdded is true for exactly the two states that the other two methods
    /// test.
    /// </summary>
    public static class CommentPublishingStatusExtensions
    {
        public static bool IsDraft(this CommentPublishingStatus status)
        {
            return status == CommentPublishingStatus.Draft;
        }
        public static bool IsAdded(this CommentPublishingStatus status)
        {
            return status == CommentPublishingStatus.Added;
        }
        public static bool IsDraftOrAdded(this CommentPublishingStatus status)
        {
            return status == CommentPublishingStatus.Draft || status == CommentPublishingStatus.Added;
        }
    }
}
