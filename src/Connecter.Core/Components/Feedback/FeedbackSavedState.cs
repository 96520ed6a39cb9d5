/*
 * Holds a snapshot of unsaved feedback editing: an optional new comment being composed, the draft
 * comments, and pending edits to existing comments along with their replies. HasAnyChanges ORs
 * three checks, one over each of these parts, and HasUnsavedChangesInCommentsOrReplies hands each
 * CommentUnsavedChanges to its own check. All the types here are filled once through their
 * constructors and expose only private setters. The check methods call Any() on the sequences, so
 * they need non-null sequences; NewCommentChanges is the one part that may be null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Feedback
{
    public class FeedbackSavedState
    {
        /// <summary>
        /// NewCommentChanges is null and both sequences are empty, so every check on this instance
        /// returns false.
        /// </summary>
        public static FeedbackSavedState Empty() => new FeedbackSavedState(null, Enumerable.Empty<DraftCommentState>(), Enumerable.Empty<CommentUnsavedChanges>());

        public DraftCommentState NewCommentChanges { get; private set; }
        public IEnumerable<DraftCommentState> DraftComments { get; private set; }
        public IEnumerable<CommentUnsavedChanges> CommentsChanges { get; private set; }

        public FeedbackSavedState(DraftCommentState newCommentChanges, IEnumerable<DraftCommentState> draftComments, IEnumerable<CommentUnsavedChanges> commentsChanges)
        {
            NewCommentChanges = newCommentChanges;
            DraftComments = draftComments;
            CommentsChanges = commentsChanges;
        }

        /// <summary>
        /// Checks run in order and stop at the first true. Any draft at all counts as a change,
        /// whatever its content.
        /// </summary>
        public bool HasAnyChanges()
        {
            return HasNewCommentChanged() || DraftComments.Any() || HasUnsavedChangesInCommentsOrReplies();
        }

        /// <summary>
        /// Null means no new comment is being written. A non-null comment with empty text and no
        /// markups or paths still counts as unchanged. For example, empty text, no markups and one
        /// connecter path gives true.
        /// </summary>
        public bool HasNewCommentChanged()
        {
            return NewCommentChanges != null && (NewCommentChanges.Text.IsNotNullOrEmpty() || NewCommentChanges.Markups.Any() || NewCommentChanges.ConnecterPaths.Any());
        }

        public bool HasUnsavedChangesInCommentsOrReplies()
        {
            // Each comment decides for itself through HasUnsavedChangesInCommentOrReplies, which
            // also looks at that comment's replies.
            return CommentsChanges.Any(c => c.HasUnsavedChangesInCommentOrReplies());
        }
    }

    /// <summary>
    /// State of one draft comment, tied to a feedback context by its numeric ID and stamped with a
    /// time.
    /// </summary>
    public class DraftCommentState
    {
        public long FeedbackContextID { get; private set; }
        public string Text { get; private set; }
        public System.DateTime Timestamp { get; private set; }
        public IEnumerable<VisualMarkup> Markups { get; private set; }
        public IEnumerable<FeedbackConnecterPath> ConnecterPaths { get; private set; }

        public DraftCommentState(long feedbackContextID, string text, System.DateTime timestamp, IEnumerable<VisualMarkup> markups, IEnumerable<FeedbackConnecterPath> connecterPaths)
        {
            FeedbackContextID = feedbackContextID;
            Text = text;
            Timestamp = timestamp;
            Markups = markups;
            ConnecterPaths = connecterPaths;
        }
    }

    /// <summary>
    /// Pending edits to one existing comment, keyed by its guid: its text, a reply being composed,
    /// markup and path collection changes, and edits to its replies.
    /// </summary>
    public class CommentUnsavedChanges
    {
        public System.Guid CommentGuid { get; private set; }
        public string Text { get; private set; }
        public ReplyUnsavedChanges NewReplyChanges { get; private set; }
        public CollectionChange<VisualMarkup> MarkupsChanges { get; private set; }
        public IEnumerable<ReplyUnsavedChanges> RepliesChanges { get; private set; }
        public CollectionChange<FeedbackConnecterPath> ConnecterPathsChanges { get; private set; }
        public bool HasUnsavedChanges { get; private set; }

        public CommentUnsavedChanges(System.Guid commentGuid, string text, ReplyUnsavedChanges newReplyChanges, CollectionChange<VisualMarkup> markupsChanges, IEnumerable<ReplyUnsavedChanges> repliesChanges, CollectionChange<FeedbackConnecterPath> connecterPathsChanges, bool hasUnsavedChanges)
        {
            CommentGuid = commentGuid;
            Text = text;
            NewReplyChanges = newReplyChanges;
            RepliesChanges = repliesChanges;
            ConnecterPathsChanges = connecterPathsChanges;
            HasUnsavedChanges = hasUnsavedChanges;
            MarkupsChanges = markupsChanges;
        }

        /// <summary>
        /// The result rests only on the HasUnsavedChanges flags passed in at construction: first
        /// the comment's own flag, then the flag of each reply in RepliesChanges.
        /// </summary>
        public bool HasUnsavedChangesInCommentOrReplies()
        {
            if (HasUnsavedChanges)
                return true;

            return RepliesChanges.Any(r => r.HasUnsavedChanges);
        }
    }

    /// <summary>
    /// Pending edits to one existing reply, keyed by its guid, with a flag saying whether they are
    /// unsaved.
    /// </summary>
    public class ReplyUnsavedChanges
    {
        public System.Guid ReplyGuid { get; private set; }
        public string Text { get; private set; }
        public CollectionChange<FeedbackConnecterPath> ConnecterPathsChanges { get; private set; }
        public bool HasUnsavedChanges { get; private set; }

        public ReplyUnsavedChanges(System.Guid replyGuid, string text, CollectionChange<FeedbackConnecterPath> connecterPathsChanges, bool hasUnsavedChanges)
        {
            ReplyGuid = replyGuid;
            Text = text;
            ConnecterPathsChanges = connecterPathsChanges;
            HasUnsavedChanges = hasUnsavedChanges;
        }
    }
}
