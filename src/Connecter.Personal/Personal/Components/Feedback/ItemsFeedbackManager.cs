/*
 * Feedback manager for items and item versions that holds no feedback data: every query reports
 * nothing and every change finishes without storing anything. One shared instance is exported
 * under both the item and the version manager contracts, so both kinds of caller reach the same
 * object. Both permission flags are false, yet the calls that change feedback still report
 * Success.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Components.Feedback;
using Connecter.Model.BusinessObjects;

namespace Connecter.Personal.Components.Feedback
{
    [System.ComponentModel.Composition.Export(typeof(IItemVersionsFeedbackManager))]
    [System.ComponentModel.Composition.Export(typeof(IItemsFeedbackManager))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    internal class ItemsFeedbackManager : IItemsFeedbackManager, IItemVersionsFeedbackManager, IFeedbackManager
    {
        /// <summary>
        /// Both permission flags are constant false, so any caller that checks them first sees no
        /// right to reply or to add comments.
        /// </summary>
        public bool HasPermissionsToReply { get { return false; } }

        public bool HasPermissionsToAddComments { get { return false; } }

        public Task RefreshHasFeedbackPropertyForItemAsync(IBaseItem item) { return Task.FromResult(true); }

        /// <summary>
        /// Always false, which agrees with the empty results that GetFeedbackAsync returns for any
        /// item.
        /// </summary>
        public Task<bool> HasCommentsForContextAsync(IFeedbackContext feedbackContext) { return Task.FromResult(false); }

        /// <summary>
        /// Each call builds a new result with empty context and comment sequences, so callers get
        /// empty lists rather than null.
        /// </summary>
        public Task<GetFeedbackResult> GetFeedbackAsync(IBaseItem item) { return Task.FromResult(new GetFeedbackResult(Enumerable.Empty<IFeedbackContext>(), Enumerable.Empty<FeedbackComment>())); }

        public Task<GetFeedbackResult> GetFeedbackAsync(IVersionDetails versionDetails) { return Task.FromResult(new GetFeedbackResult(Enumerable.Empty<IFeedbackContext>(), Enumerable.Empty<FeedbackComment>())); }

        public Task AddFeedbackContextAsync(IBaseItem item, IFeedbackContext context) { return Task.FromResult(true); }

        /// <summary>
        /// Reports Success even though nothing was stored or removed, so the result says nothing
        /// about the saved state.
        /// </summary>
        public Task<FeedbackActionResult> RemoveFeedbackContextAsync(IBaseItem item, IFeedbackContext context) { return Task.FromResult(FeedbackActionResult.Success); }

        public Task<FeedbackActionResult> AddCommentAsync(IBaseItem item, IFeedbackContext context, FeedbackComment comment) { return Task.FromResult(FeedbackActionResult.Success); }

        public Task<FeedbackActionResult> AddReplyToCommentAsync(Guid itemGUid, FeedbackComment comment, FeedbackReply reply) { return Task.FromResult(FeedbackActionResult.Success); }

        public Task<FeedbackActionResult> UpdateReplyAsync(FeedbackReply reply) { return Task.FromResult(FeedbackActionResult.Success); }

        public Task<FeedbackActionResult> UpdateCommentAsync(Guid itemGUid, FeedbackComment comment) { return Task.FromResult(FeedbackActionResult.Success); }

        /// <summary>
        /// Unlike the IBaseItem overload, this one completes with false, but the plain Task return
        /// type hides that value from callers.
        /// </summary>
        public Task AddFeedbackContextAsync(IVersionDetails item, IFeedbackContext context) { return Task.FromResult(false); }

        public Task<FeedbackActionResult> RemoveFeedbackContextAsync(IVersionDetails versionDetails, IFeedbackContext context) { return Task.FromResult(FeedbackActionResult.Success); }

        public Task<FeedbackActionResult> AddCommentAsync(IVersionDetails item, IFeedbackContext context, FeedbackComment comment) { return Task.FromResult(FeedbackActionResult.Success); }

        /// <summary>
        /// Reports Success for any entityGuid and status, and the comment's status is left
        /// unchanged.
        /// </summary>
        public Task<FeedbackActionResult> ChangeCommentStatusAsync(Guid entityGuid, FeedbackComment comment, CommentStatus status) { return Task.FromResult(FeedbackActionResult.Success); }
    }
}
