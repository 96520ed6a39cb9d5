/*
 * Adds a feedback comment to an item version inside one workspace command that saves changes. The
 * stored context is found by ID; for an Entity context it falls back to the version's first stored
 * Entity context, and otherwise a new one is created. The comment entity is then built, a
 * comment-added event is logged on the version's registry, and the comment is attached. After the
 * command, the stored IDs are copied into the caller's objects.
 */
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using static Connecter.Model.BusinessObjects.IVersionActivityRegistryExtensions;

namespace Connecter.Components.Feedback
{
	/// <summary>
	/// Input for the action: the target version, the comment's context, and the comment, which
	/// later receives its stored ID.
	/// </summary>
	class AddCommentToItemVersionFeedabckActionParams
	{
		public IVersionDetails VersionDetails { get; private set; }
		public IFeedbackContext Context { get; private set; }
		public FeedbackComment Comment { get; private set; }

		public AddCommentToItemVersionFeedabckActionParams(IVersionDetails versionDetails, IFeedbackContext context, FeedbackComment comment)
		{
			VersionDetails = versionDetails;
			Context = context;
			Comment = comment;
		}
	}

	class AddCommentToItemVersionFeedabckAction
	{
		private IVersionDetails VersionDetails => mParams.VersionDetails;
		private IFeedbackContext Context => mParams.Context;
		private FeedbackComment Comment => mParams.Comment;

		public AddCommentToItemVersionFeedabckAction(IWorkspaceServiceProvider workspaceServiceProvider, AddCommentToItemVersionFeedabckActionParams @params)
		{
			mWorkspaceServiceProvider = workspaceServiceProvider;
			mParams = @params;
		}
		
		/// <summary>
		/// The lambda sets result and both entities, and they are read only after the await; the
		/// result stays Success unless the context can be neither found nor created.
		/// </summary>
		public async Task<FeedbackActionResult> ExecuteAsync()
		{
			var result = FeedbackActionResult.Success;
			var commentEntity = default(VersionFeedbackCommentEntity);
			
			var contextEntity = default(VersionFeedbackContextEntity);

			await mWorkspaceServiceProvider
				.StartWorkspaceCommandAsync((WorkspaceCommandOptions.SaveChanges),
					ctx =>
					{
						contextEntity = ctx.VersionFeedbackContextsDataProvider().GetByID(Context.ID);

						// An Entity context with no row under its ID, such as a new one with ID 0,
						// reuses the version's first stored Entity context, so later comments join
						// it instead of adding a new context each time.
						if (contextEntity == null && Context.Type == FeedbackContextType.Entity)
						{
							var contexts = ctx.VersionFeedbackContextsDataProvider()
								.GetForVersion(VersionDetails.ID, Context.Type);
							contextEntity = contexts.FirstOrDefault();
						}

						// Only Whole contexts are created on demand; any other context type must
						// already exist, else the action reports ActionTargetEntityNotFound and nothing is written.
						if (contextEntity == null)
						{
							if (Context.Type == FeedbackContextType.Entity)
							{
								contextEntity = VersionFeedbackContextEntity.FromFeedbackContext(VersionDetails, Context);
								ctx.VersionFeedbackContextsDataProvider().Add(contextEntity);
							}
							else
							{
								result = FeedbackActionResult.ActionTargetEntityNotFound;
							}
						}

						if (contextEntity != null)
						{
							var registry = ctx.ItemVersionProvider().GetRegistryByVersionGuid(VersionDetails.Guid);
							commentEntity = VersionFeedbackCommentEntity.FromComment(registry.Guid, contextEntity, Comment);
							// Last() throws if no comment-added event is registered, and only that
							// one event is logged.
							var ev = WorkspaceEventsRegistry.GetEvents().OfType<ItemVersionFeedbackCommentAddedWorkspaceEvent>().Last();
							registry.AddFeedbackCommentAddedEvent(ev);
							contextEntity.Comments.Add(commentEntity);
						}
					})
				.ConfigureAwait(false);

			// IDs are copied back only after the write command completes, so the caller's objects
			// reflect what was stored; on ActionTargetEntityNotFound they stay untouched.
			if (commentEntity != null)
			{
				Comment.InitializeID(commentEntity.ID);
				// ID 0 marks a context not yet stored; it takes the ID and Guid of the entity it
				// was matched to or created as.
				if(Context.ID == 0)
					((FeedbackContextBase)Context).InitializeID(contextEntity.ID, contextEntity.Guid);
			}

			return result;
		}

		private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
		private readonly AddCommentToItemVersionFeedabckActionParams mParams;
	}
}
