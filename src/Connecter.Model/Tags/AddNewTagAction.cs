/*
 * Creates a new tag in the workspace and in the in-memory tags tree, inside one exclusive
 * transaction. The ordering priority is computed first, from the tree for a root tag or from the
 * parent tag for a child. A workspace command then stores a TagEntity under the parent's entity.
 * The factory turns that entity into a model tag, which goes into the tree under mParentTag and is
 * passed to the optional callback together with the same transaction.
 */
using System;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Tags
{
    internal class AddNewTagAction : ITagsAction<ITag>
    {
        private readonly ITagsTree mTagsTree;
        private readonly ITagFactory mTagFactory;
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        /// <summary>
        /// May be null; OnTagAdded then does nothing.
        /// </summary>
        private readonly Action<ITransaction, Tag> mOnTagAdded;

        /// <summary>
        /// Null means a root-level tag: no parent entity is looked up, and the priority comes from
        /// the tree rather than from a parent.
        /// </summary>
        private readonly Tag mParentTag;
        private readonly Guid mTagGuid;
        private readonly string mTagName;

        public AddNewTagAction(
            ITagsTree tagsTree,
            ITagFactory tagFactory,
            ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            Action<ITransaction, Tag> onTagAdded,
            AddNewTagActionParams prms)
        {
            mTagsTree = tagsTree;
            mTagFactory = tagFactory;
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mOnTagAdded = onTagAdded;
            mParentTag = prms.ParentTag;
            mTagName = prms.Name;
            mTagGuid = prms.Guid;
        }

        public async Task<ITag> ExecuteAsync()
        {
            var tag = await mTransactionManager.ExecuteExclusiveTransactionAsync(
                TransactionOptions.Commit,
                async tx =>
                {
                    // Storing comes first so the model tag is built from the stored entity; if
                    // this throws, the tree and callback are never reached.
                    var dataAccessTag = await AddTagToWorkspaceAsync().ConfigureAwait(false);
                    var creationResult = mTagFactory.CreateTag(dataAccessTag, false);

                    var newTag = creationResult.Tag;
                    mTagsTree.AddNewTag(tx, newTag, mParentTag);
                    // The callback gets the same transaction, so its work shares the transaction
                    // that added the tag to the tree.
                    OnTagAdded(tx, newTag);

                    return newTag;
                }).ConfigureAwait(false);

            return tag;
        }

        private async Task<TagEntity> AddTagToWorkspaceAsync()
        {
            // Read before the command starts, from in-memory state: the tree's next root priority
            // or the parent's next child priority.
            var orderingPriority = GetOrderingPriority();

            var newTag = await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(
                WorkspaceCommandOptions.SaveChanges,
                cmdCtx =>
                {
                    TagEntity parentTag = null;
                    if (mParentTag != null)
                    {
                        // The parent entity is found by the model tag's ID; if it no longer
                        // exists, the exception stops the command before anything is added.
                        parentTag = cmdCtx.TagsProvider().FindByID(mParentTag.ID, TagQueryOptions.None);
                        if (parentTag == null)
                            throw new InvalidOperationException("Parent tag not found");
                    }

                    // The Guid is stored in its string form.
                    var newTag = new TagEntity(mTagGuid.ToString(), mTagName, parentTag, orderingPriority);

                    cmdCtx.TagsProvider().Add(newTag);

                    return newTag;
                }).ConfigureAwait(false);
            return newTag;
        }

        private double GetOrderingPriority() =>
            mParentTag == null
                ? mTagsTree.GetNextRootOrderingPriority()
                : mParentTag.GetNextChildOrderingPriority();

        private void OnTagAdded(ITransaction tx, Tag tag) => mOnTagAdded?.Invoke(tx, tag);
    }
}
