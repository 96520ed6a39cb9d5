/*
 * Loads all feedback contexts stored for one item version and turns them into the result returned
 * to callers. ExecuteAsync runs a workspace query that fetches the context entities by the
 * version's ID. It then converts each entity into a context plus its comments, collecting the
 * comments from every context into one flat list. The result always holds an entity-level context:
 * when the query returned none, a new one is put at the front of the list.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DataProvider =  Connecter.DataAccess.IWorkspaceQueryContextExtensions;

namespace Connecter.Components.Feedback
{
    internal class GetFeedbackForItemVersionAction
    {
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly GetFeedbackForItemVersionActionParams mParams;

        private IVersionDetails versionDetails
        {
            get
            {
                return mParams.VersionDetails;
            }
        }

        public GetFeedbackForItemVersionAction(IWorkspaceServiceProvider workspaceServiceProvider, GetFeedbackForItemVersionActionParams prms)
        {
            this.mWorkspaceServiceProvider = workspaceServiceProvider;
            this.mParams = prms;
        }

        public async Task<GetFeedbackResult> ExecuteAsync()
        {
            var contextEntities = await this.GetContextsFromWorkspaceAsync().ConfigureAwait(false);
            return this.BuildContextsFromEntities(contextEntities);
        }

        private Task<IEnumerable<VersionFeedbackContextEntity>> GetContextsFromWorkspaceAsync()
        {
            return this.mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx =>
            {
                var ds = DataProvider.VersionFeedbackContextsDataProvider(ctx);
                // Contexts are looked up by the version's ID, not by its Guid.
                return ds.GetForVersion(this.versionDetails.ID);
            });
        }

        private GetFeedbackResult BuildContextsFromEntities(IEnumerable<VersionFeedbackContextEntity> contextEntities)
        {
            var contexts = new List<IFeedbackContext>();
            var comments = new List<FeedbackComment>();

            foreach (var entity in contextEntities)
            {
                // Each entity yields a context together with that context's comments, which are
                // appended to the shared comment list.
                var result = entity.CreateFeedbackContext();
                contexts.Add(result.Context);
                comments.AddRange(result.Comments);
            }

            // With no stored feedback the query is empty, so the result holds only the newly
            // created Entity context, at index 0.
            if (!contexts.Any(c => c.Type == FeedbackContextType.Entity))
                contexts.Insert(0, EntityFeedbackContext.Create());

            return new GetFeedbackResult(contexts, comments);
        }
    }

    internal class GetFeedbackForItemVersionActionParams
    {
        public IVersionDetails VersionDetails { get; private set; }

        public GetFeedbackForItemVersionActionParams(IVersionDetails versionDetails)
        {
            this.VersionDetails = versionDetails;
        }
    }
}
