/*
 * Creates a new feedback context for an item version in one saving workspace command, then gives
 * the caller's context the ID and Guid of the stored entity. The version and context come from the
 * parameters object and are read through private properties. No existing context is looked up
 * first.
 */
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.DataAccess;

namespace Connecter.Components.Feedback
{
	class AddFeedbackContextToItemVersionActionParams
	{
		public IVersionDetails VersionDetails { get; private set; }
		public IFeedbackContext Context { get; private set; }

		public AddFeedbackContextToItemVersionActionParams(IVersionDetails versionDetails, IFeedbackContext context)
		{
			VersionDetails = versionDetails;
			Context = context;
		}
	}
	
	class AddFeedbackContextToItemVersionAction
	{
		public AddFeedbackContextToItemVersionAction(IWorkspaceServiceProvider workspaceServiceProvider, AddFeedbackContextToItemVersionActionParams prms)
		{
			mWorkspaceServiceProvider = workspaceServiceProvider;
			mParams = prms;
		}

		public async Task ExecuteAsync()
		{
			// The context's ID and Guid are set only after the write command returns, since the
			// stored entity supplies them.
			var contextEntity = await AddContextToWorkspaceAsync().ConfigureAwait(false);
			InitializeContextID(contextEntity);
		}

		private IVersionDetails VersionDetails => mParams.VersionDetails;
		private IFeedbackContext Context => mParams.Context;

		private Task<VersionFeedbackContextEntity> AddContextToWorkspaceAsync() => 
			mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges,
				ctx =>
				{
					// The entity is built from the version and the caller's context and added as
					// is, with no check for an existing context of the same kind.
					var contextEntity = VersionFeedbackContextEntity.FromFeedbackContext(VersionDetails, Context);
					ctx.VersionFeedbackContextsDataProvider().Add(contextEntity);
					return contextEntity;
				});

		/// <summary>
		/// Context must derive from FeedbackContextBase, else this cast throws; the ID and Guid are
		/// taken from the entity once the command has completed.
		/// </summary>
		private void InitializeContextID(VersionFeedbackContextEntity contextEntity) =>
			((FeedbackContextBase)Context).InitializeID(contextEntity.ID, contextEntity.Guid);

		private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
		private readonly AddFeedbackContextToItemVersionActionParams mParams;
	}
}
