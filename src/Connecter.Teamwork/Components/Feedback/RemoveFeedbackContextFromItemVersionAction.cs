/*
 * Deletes one feedback context from an item version inside a workspace command that saves its
 * changes. ExecuteAsync looks up the stored entity by the context's ID. If it is found, the entity
 * is prepared for deletion with the version's Guid and then deleted. Otherwise nothing changes and
 * a not-found result is returned. The result variable is set inside the command callback and read
 * only after the awaited command has completed.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System.Threading.Tasks;

using DataAccess = Connecter.DataAccess;
using DataProvider =  Connecter.DataAccess.IWorkspaceCommandContextExtensions;


namespace Connecter.Components.Feedback
{
    internal class RemoveFeedbackContextFromItemVersionAction
    {
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly RemoveFeedbackContextFromItemVersionActionParams mParams;

        private IFeedbackContext Context
        {
            get
            {
                return this.mParams.Context;
            }
        }

        private IVersionDetails VersionDetails
        {
            get
            {
                return this.mParams.VersionDetails;
            }
        }

        public RemoveFeedbackContextFromItemVersionAction(IWorkspaceServiceProvider workspaceServiceProvider, RemoveFeedbackContextFromItemVersionActionParams prms)
        {
            this.mWorkspaceServiceProvider = workspaceServiceProvider;
            this.mParams = prms;
        }

        public async Task<FeedbackActionResult> ExecuteAsync()
        {
            // Starts as success; only the not-found branch in the callback overwrites it, so a
            // missing entity is reported as a result value rather than as an exception.
            var result = FeedbackActionResult.Success;
            await this.mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges,
                ctx =>
                {
                    var entity = DataProvider.VersionFeedbackContextsDataProvider(ctx).GetByID(this.Context.ID);
                    if (entity != null)
                    {
                        // Runs before Delete and is given the version's Guid, whereas the lookup
                        // above used the context's ID.
                        entity.PrepareForDeletion(VersionDetails.Guid);
                        DataProvider.VersionFeedbackContextsDataProvider(ctx).Delete(entity);
                    }
                    else
                    {
                        result = FeedbackActionResult.ActionTargetEntityNotFound;
                    }
                }
            ).ConfigureAwait(false);
            return result;

        }


    }

    internal class RemoveFeedbackContextFromItemVersionActionParams
    {
        public IFeedbackContext Context { get; private set; }
        public IVersionDetails VersionDetails { get; private set; }

        public RemoveFeedbackContextFromItemVersionActionParams(IFeedbackContext context, IVersionDetails versionDetails)
        {
            this.Context = context;
            this.VersionDetails = versionDetails;
        }
    }
}
