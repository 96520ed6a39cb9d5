/*
 * Deletes a tag together with all its descendants, inside one exclusive transaction. One workspace
 * command deletes their entities by ID and cleans up their attributes, and the tag is then removed
 * from the tags tree. Because the workspace step comes first, the tree is not changed if that
 * command throws.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Tags
{
    internal class DeleteTagAction : ITagsAction
    {
        private readonly ITagsTree mTagsTree;
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly Tag mTag;

        public DeleteTagAction(
            ITagsTree tagsTree,
            ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            DeleteTagActionParams prms)
        {
            mTagsTree = tagsTree;
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mTag = prms.Tag;
        }

        public Task ExecuteAsync()
        {
            return mTransactionManager.ExecuteExclusiveTransactionAsync(
                TransactionOptions.Commit,
                async tx =>
                {
                    // Materialized once, so the tag list and the ID list are the same snapshot and
                    // the sequence is not enumerated again inside the command.
                    var allDeletedTags = mTag.DescendantsAndSelf().ToArray();
                    var allDeleteTagIDs = allDeletedTags.Select(t => t.ID).ToArray();

                    await DeleteTagFromWorkspaceAsync(allDeletedTags, allDeleteTagIDs).ConfigureAwait(false);

                    // Only mTag itself is passed here; its descendants were deleted from the
                    // workspace in the step above.
                    mTagsTree.RemoveTag(tx, mTag);
                }
            );
        }

        private async Task DeleteTagFromWorkspaceAsync(
            System.Collections.Generic.IEnumerable<ITag> allDeletedTags,
            System.Collections.Generic.IEnumerable<long> allDeleteTagIDs)
        {
            await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(
                WorkspaceCommandOptions.SaveChanges,
                cmdCtx =>
                {
                    var allDeletedDataAccessTags = cmdCtx.TagsProvider().FindByIDs(allDeleteTagIDs, TagQueryOptions.None);

                    cmdCtx.TagsProvider().Delete(allDeletedDataAccessTags);
                    // Attribute cleanup takes the model tags, not the IDs used for the entity
                    // lookup.
                    cmdCtx.TagAttributesProvider().CleanupAttributes(allDeletedTags);
                }
            ).ConfigureAwait(false);
        }
    }
}
