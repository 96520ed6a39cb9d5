/*
 * Makes one tag the child of another, first in the tags tree inside an exclusive transaction that
 * commits, then in a workspace command that saves changes. The hierarchy change returned by the
 * tree drives the workspace step. Both tag entities are loaded by ID, reparented and updated from
 * that change. The optional callback then receives the tags whose ordering priority changed. The
 * workspace command is awaited inside the transaction delegate, so that delegate does not complete
 * until the workspace step has finished.
 */
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Model.Tags
{
    internal class AddChildTagAction : ITagsAction
    {
        #region Fields

        private readonly ITagsTree mTagsTree;
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        /// <summary>
        /// Optional; when null, no notification is sent.
        /// </summary>
        private readonly Action<IWorkspaceCommandContext, IEnumerable<ITag>> mOnTagsOrderingPrioritiesChanged;

        private readonly Tag mChild;
        private readonly Tag mParent;

        #endregion

        #region Constructor

        public AddChildTagAction(
            ITagsTree tagsTree,
            ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            Action<IWorkspaceCommandContext, IEnumerable<ITag>> onTagsOrderingPrioritiesChanged,
            AddChildTagActionParams prms)
        {
            mTagsTree = tagsTree;
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mOnTagsOrderingPrioritiesChanged = onTagsOrderingPrioritiesChanged;

            mChild = prms.Child;
            mParent = prms.Parent;
        }

        #endregion

        #region Public Interface

        public Task ExecuteAsync()
        {
            return mTransactionManager.ExecuteExclusiveTransactionAsync(
                TransactionOptions.Commit,
                async tx =>
                {
                    var change = mTagsTree.AddChildTag(tx, mChild, mParent);
                    // ConfigureAwait(false) keeps the continuation off any captured
                    // synchronization context.
                    await AddChildInWorkspaceAsync(change).ConfigureAwait(continueOnCapturedContext: false);
                });
        }

        private Task AddChildInWorkspaceAsync(TagsHierarchyChange change)
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(
                WorkspaceCommandOptions.SaveChanges,
                cmdCtx =>
                {
                    AddChildInWorkspace(cmdCtx, change);
                });
        }

        private void AddChildInWorkspace(IWorkspaceCommandContext cmdCtx, TagsHierarchyChange change)
        {
            // Both tags are fetched in one query and matched by ID afterwards, so the order of the
            // results does not matter.
            var entities = cmdCtx.TagsProvider().FindByIDs(new[] { mChild.ID, mParent.ID }, TagQueryOptions.None);
            var tagEntity = entities.FirstOrDefault(e => e.ID == mChild.ID);
            var parentEntity = entities.FirstOrDefault(e => e.ID == mParent.ID);

            // Throws InvalidOperationException before any change if either tag is missing from the
            // workspace, so ChangeParent never receives a null.
            ValidateEntities(tagEntity, parentEntity);

            tagEntity.ChangeParent(parentEntity);
            TagsHelper.ProcessChange(change, tagEntity);
            OnTagsOrderingPrioritiesChanged(cmdCtx, change);
        }

        #endregion

        #region Validation

        private void ValidateEntities(Model.BusinessObjects.TagEntity tagEntity, Model.BusinessObjects.TagEntity parentEntity)
        {
            if (tagEntity == null)
            {
                throw new InvalidOperationException("Tag not found");
            }
            if (parentEntity == null)
            {
                throw new InvalidOperationException("Tag parent not found");
            }
        }

        #endregion

        #region Event Handlers

        private void OnTagsOrderingPrioritiesChanged(IWorkspaceCommandContext cmdCtx, TagsHierarchyChange change)
        {
            if (mOnTagsOrderingPrioritiesChanged != null)
            {
                mOnTagsOrderingPrioritiesChanged(cmdCtx, change.TagsWithModifiedOrderingPriority);
            }
        }

        #endregion
    }
}
