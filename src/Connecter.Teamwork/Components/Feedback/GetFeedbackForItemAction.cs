/*
 * Loads an item's feedback as a list of contexts plus a flat list of their comments. Items that
 * are not catalogued return GetFeedbackResult.Empty without any workspace query. For catalogued
 * items, a workspace query fetches the stored context entities for the item's ID. Each entity is
 * turned into a context and its comments. When none of those contexts is of Entity type, a fresh
 * Entity context is put first.
 */
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Components.Feedback
{
    internal class GetFeedbackForItemAction : IExecutableAction<GetFeedbackResult>
    {
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly GetFeedbackForItemActionParams mParams;

        private IBaseItem item
        {
            get { return mParams.Item; }
        }

        public GetFeedbackForItemAction(IWorkspaceServiceProvider workspaceServiceProvider,
            GetFeedbackForItemActionParams prms)
        {
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mParams = prms;
        }

        public async Task<GetFeedbackResult> ExecuteAsync()
        {
            // Uncatalogued items are not queried, so their result does not pass through the
            // Entity-context step below.
            if (!item.IsCatalogued)
            {
                return GetFeedbackResult.Empty;
            }

            IEnumerable<ItemFeedbackContextEntity> contextEntities =
                await GetContextsFromWorkspaceAsync().ConfigureAwait(false);
            return BuildContextsFromEntities(contextEntities);
        }

        private Task<IEnumerable<ItemFeedbackContextEntity>> GetContextsFromWorkspaceAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceQueryAsync(
                ctx => ctx.ItemFeedbackContextsDataProvider().GetForItem(item.ID));
        }

        private GetFeedbackResult BuildContextsFromEntities(
            IEnumerable<ItemFeedbackContextEntity> contextEntities)
        {
            var contexts = new List<IFeedbackContext>();
            var comments = new List<FeedbackComment>();

            foreach (var contextEntity in contextEntities)
            {
                var context = contextEntity.CreateFeedbackContext();
                contexts.Add(context.Context);
                // Comments are appended context by context, so their order follows the order of
                // the entities the query returned.
                comments.AddRange(context.Comments);
            }

            // Ensures the result holds at least one Entity-type context. For example, two stored
            // contexts that are not of Entity type yield three contexts, with the new Entity
            // context at index 0.
            if (!contexts.Any(c => c.Type == FeedbackContextType.Entity))
            {
                contexts.Insert(0, EntityFeedbackContext.Create());
            }

            return new GetFeedbackResult(contexts, comments);
        }
    }

    internal class GetFeedbackForItemActionParams
    {
        public IBaseItem Item { get; private set; }

        public GetFeedbackForItemActionParams(IBaseItem item)
        {
            Item = item;
        }
    }
}
