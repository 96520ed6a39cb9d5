/*
 * Checks reply and comment permissions, and works on feedback: whether a context has comments,
 * adding and updating replies, and updating comments or changing their status. Each change returns
 * a FeedbackActionResult, so callers must check for ActionTargetEntityNotFound as well as Success.
 */
using Connecter.IO;
using Connecter.Teamwork;
using System;
using System.Threading.Tasks;

namespace Connecter.Components.Feedback
{
    public interface IFeedbackManager
    {
        bool HasPermissionsToReply { get; }
        
        bool HasPermissionsToAddComments { get; }
        
        Task<bool> HasCommentsForContextAsync(IFeedbackContext feedbackContext);

        Task<FeedbackActionResult> AddReplyToCommentAsync(Guid entityGuid, FeedbackComment comment, FeedbackReply reply);

        Task<FeedbackActionResult> UpdateReplyAsync(FeedbackReply reply);

        Task<FeedbackActionResult> UpdateCommentAsync(Guid entityGuid, FeedbackComment comment);

        /// <summary>
        /// Takes the new CommentStatus separately from the comment object.
        /// </summary>
        Task<FeedbackActionResult> ChangeCommentStatusAsync(Guid entityGuid, FeedbackComment comment, CommentStatus status);
    }
}
