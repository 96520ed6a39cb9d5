using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork;
using System.ComponentModel.Composition;

namespace Connecter.Components.Feedback
{
    /// <summary>
    /// Component that provides access to Item Version feedback.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    // ReSharper disable once UnusedMember.Global
    [Export(typeof(IItemVersionsFeedbackManager))]
    class ItemVersionsFeedbackManager : IItemVersionsFeedbackManager
    {
        #region Data members

        private readonly IPermissionsManager mPermissionsManager;
        private readonly ITeamworkModuleState mTeamworkModuleState;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        #endregion

        #region Properties
        /// <summary>
        /// Indicator if the current user has permissions to reply to comments
        /// </summary>
        public bool HasPermissionsToReply => this.mPermissionsManager.HasPermissionsFor(ItemPermissions.Feedback.AddReplies);

        /// <summary>
        /// Indicator if the current user has permissions to add comments
        /// </summary>
        public bool HasPermissionsToAddComments => this.mPermissionsManager.HasPermissionsFor(ItemPermissions.Feedback.AddComments);

        #endregion

        #region Constructors

        /// <summary>
        /// The part is shared, so MEF creates a single instance through this constructor for the
        /// whole container, and every importer uses the same three services.
        /// </summary>
        [ImportingConstructor]
        public ItemVersionsFeedbackManager(
            IPermissionsManager permissionsManager,
            ITeamworkModuleState teamworkModuleState,
            IWorkspaceServiceProvider workspaceServiceProvider)
        {
            mPermissionsManager = permissionsManager;
            mTeamworkModuleState = teamworkModuleState;
            mWorkspaceServiceProvider = workspaceServiceProvider;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Determines if a feedback context has any comments
        /// </summary>
        public Task<bool> HasCommentsForContextAsync(IFeedbackContext feedbackContext)
        {
            // The context is read only for its ID inside the query delegate. The lookup therefore
            // runs whenever the workspace query invokes the delegate, not when this method is
            // called.
            return this.mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext => queryContext.VersionFeedbackContextsDataProvider().HasCommentsForContext(feedbackContext.ID));
        }

        /// <summary>
        /// Gets all the feedback for specified item version
        /// </summary>
        public async Task<GetFeedbackResult> GetFeedbackAsync(IVersionDetails versionDetails)
        {
            // Reading feedback verifies no permission, so any caller of this manager can list the
            // comments of a version.
            var action = new GetFeedbackForItemVersionAction(mWorkspaceServiceProvider, new GetFeedbackForItemVersionActionParams(versionDetails));

            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context. The same pattern is used by every awaited action in this
            // class.
            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Adds the specified context to the version feedback repository.
        /// </summary>
        public async Task AddFeedbackContextAsync(IVersionDetails versionDetails, IFeedbackContext context)
        {
            // Runs before the action is built, so a caller without this permission never reaches
            // the workspace. The same identifier guards removal, so one permission covers both
            // adding and removing contexts.
            this.mPermissionsManager.VerifyPermissions(ItemPermissions.Feedback.AddRemoveFeedbackContexts);

            var action = new AddFeedbackContextToItemVersionAction(mWorkspaceServiceProvider, new AddFeedbackContextToItemVersionActionParams(versionDetails, context));

            await action.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Removes the specified context from the version feedback repository.
        /// </summary>
        public async Task<FeedbackActionResult> RemoveFeedbackContextAsync(IVersionDetails versionDetails, IFeedbackContext context)
        {
            this.mPermissionsManager.VerifyPermissions(ItemPermissions.Feedback.AddRemoveFeedbackContexts);

            var action = new RemoveFeedbackContextFromItemVersionAction(mWorkspaceServiceProvider, new RemoveFeedbackContextFromItemVersionActionParams(context, versionDetails));

            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Adds specified comment to the specified feedback context.
        /// </summary>
        public async Task<FeedbackActionResult> AddCommentAsync(IVersionDetails versionDetails, IFeedbackContext context, FeedbackComment comment)
        {
            // Uses the same identifier as HasPermissionsToAddComments, so the property and this
            // check agree on who may add a comment. If one identifier changes, the other must
            // change with it.
            this.mPermissionsManager.VerifyPermissions(ItemPermissions.Feedback.AddComments);

            var action = new AddCommentToItemVersionFeedabckAction(mWorkspaceServiceProvider, new AddCommentToItemVersionFeedabckActionParams(versionDetails, context, comment));

            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Add the reply to a comment
        /// </summary>
        public async Task<FeedbackActionResult> AddReplyToCommentAsync(Guid versionGuid, FeedbackComment comment, FeedbackReply reply)
        {
            // Shares its identifier with HasPermissionsToReply, so the user interface can hide
            // replying where this call would be refused.
            this.mPermissionsManager.VerifyPermissions(ItemPermissions.Feedback.AddReplies);

            var action = new AddReplyToItemVersionFeedbackCommentAction(mWorkspaceServiceProvider, new AddReplyToItemVersionFeedbackCommentActionParams(versionGuid, comment, reply));

            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Update the reply
        /// </summary>
        public async Task<FeedbackActionResult> UpdateReplyAsync(FeedbackReply reply)
        {
            // No permission is verified here, unlike adding a reply. This action is the one given
            // the module state, alongside UpdateCommentAsync and ChangeCommentStatusAsync.
            var action = new UpdateItemVersionCommentReplyAction(mTeamworkModuleState, mWorkspaceServiceProvider, new UpdateItemVersionCommentReplyActionParams(reply));

            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Updates the specified feedback comment.
        /// </summary>
        /// <param name="versionGuid">The GUID of the version the specified feedback comment belongs to</param>
        /// <param name="comment">The feedback comment to update.</param>
        public async Task<FeedbackActionResult> UpdateCommentAsync(Guid versionGuid, FeedbackComment comment)
        {
            // Like UpdateReplyAsync, this verifies no permission before running the action, and it
            // passes the module state to the action.
            var action = new UpdateItemVersionCommentAction(mTeamworkModuleState, mWorkspaceServiceProvider, new UpdateItemVersionCommentActionParams(versionGuid, comment));

            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Changes the status of the specified comment.
        /// </summary>
        /// <param name="versionGuid">The GUID of the version the specified feedback comment belongs to</param>
        /// <param name="comment">The comment to change the status for</param>
        /// <param name="status">The new status of the comment.</param>
        public async Task<FeedbackActionResult> ChangeCommentStatusAsync(Guid versionGuid, FeedbackComment comment, CommentStatus status)
        {
            // Status changes have their own permission identifier, separate from adding comments
            // or replying, so a user may be able to comment without being able to change a
            // comment's status.
            this.mPermissionsManager.VerifyPermissions(ItemPermissions.Feedback.ChangeCommentStatus);

            var action = new ChangeItemVersionCommentStatusAction(mTeamworkModuleState, mWorkspaceServiceProvider, new ChangeItemVersionCommentStatusActionParams(versionGuid, comment, status));

            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        #endregion
    }
}
