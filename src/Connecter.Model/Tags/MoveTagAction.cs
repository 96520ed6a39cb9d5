#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

#endregion

namespace Connecter.Model.Tags
{
    /// <summary>
    /// Defines the <see cref="MoveTagAction" />
    /// </summary>
    internal class MoveTagAction : ITagsAction
    {
        /// <summary>
        /// Defines the mTagsTree
        /// </summary>
        private readonly ITagsTree mTagsTree;

        /// <summary>
        /// Defines the mTransactionManager
        /// </summary>
        private readonly ITransactionManager mTransactionManager;

        /// <summary>
        /// Defines the mWorkspaceServiceProvider
        /// </summary>
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        /// <summary>
        /// Defines the mOnTagsOrderingPrioritiesChanged
        /// </summary>
        private readonly Action<IWorkspaceCommandContext, IEnumerable<ITag>> mOnTagsOrderingPrioritiesChanged;

        /// <summary>
        /// Defines the mTagToMove
        /// </summary>
        private readonly Tag mTagToMove;

        /// <summary>
        /// Defines the mReferenceTag
        /// </summary>
        private readonly Tag mReferenceTag;

        /// <summary>
        /// Defines the mMoveBefore
        /// </summary>
        private readonly bool mMoveBefore;

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveTagAction"/> class.
        /// </summary>
        /// <param name="tagsTree">The tagsTree<see cref="ITagsTree"/></param>
        /// <param name="transactionManager">The transactionManager<see cref="ITransactionManager"/></param>
        /// <param name="workspaceServiceProvider">The workspaceServiceProvider<see cref="IWorkspaceServiceProvider"/></param>
        /// <param name="onTagsOrderingPrioritiesChanged">The onTagsOrderingPrioritiesChanged<see cref="Action{IWorkspaceCommandContext, IEnumerable{ITag}}"/></param>
        /// <param name="prms">The prms<see cref="MoveTagActionParams"/></param>
        public MoveTagAction(ITagsTree tagsTree, ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            Action<IWorkspaceCommandContext, IEnumerable<ITag>> onTagsOrderingPrioritiesChanged,
            MoveTagActionParams prms)
        {
            mTagsTree = tagsTree;
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mOnTagsOrderingPrioritiesChanged = onTagsOrderingPrioritiesChanged;
            mTagToMove = prms.TagToMove;
            mReferenceTag = prms.ReferenceTag;
            mMoveBefore = prms.MoveBefore;
        }

        #region ITagsAction Members

        /// <summary>
        /// The ExecuteAsync
        /// </summary>
        /// <returns>The <see cref="Task"/></returns>
        public Task ExecuteAsync()
        {
            // Runs as an exclusive transaction, so a hierarchy move never overlaps other
            // transactions. Rename and show-files updates use concurrent transactions instead.
            return mTransactionManager.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, async tx =>
            {
                // This is evaluated before MoveTag changes the tree, so it describes where the tag
                // sat before the move.
                var moveOnSameLevel = mTagToMove.IsFromSameLevelAs(mReferenceTag);
                // The returned change lists every tag whose ordering priority was recalculated.
                // The workspace is then updated to match it.
                var change = mTagsTree.MoveTag(tx, mTagToMove, mReferenceTag, mMoveBefore);
                await ProcessMoveTagChangeAsync(change, mTagToMove, mReferenceTag, moveOnSameLevel).ConfigureAwait(false);
            });
        }

        #endregion

        /// <summary>
        /// The ProcessMoveTagChangeAsync
        /// </summary>
        /// <param name="change">The change<see cref="TagsHierarchyChange"/></param>
        /// <param name="movedTag">The movedTag<see cref="Tag"/></param>
        /// <param name="targetTag">The targetTag<see cref="Tag"/></param>
        /// <param name="isMoveOnSameLevel">The isMoveOnSameLevel<see cref="bool"/></param>
        /// <returns>The <see cref="Task"/></returns>
        private Task ProcessMoveTagChangeAsync(TagsHierarchyChange change, Tag movedTag, Tag targetTag, bool isMoveOnSameLevel)
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(cmdCtx =>
            {
                // A set is used so the moved and target tags are queried only once, even when they
                // also appear in the changed list.
                var ids = change.TagsWithModifiedOrderingPriority.Select(t => t.ID).ToHashSet();
                ids.Add(movedTag.ID);
                ids.Add(targetTag.ID);
                // Every needed entity is loaded in one query and keyed by ID. ToDictionary throws
                // if the provider returns the same ID twice.
                var tags = cmdCtx.TagsProvider().FindByIDs(ids, TagQueryOptions.None).ToDictionary(t => t.ID);
                TagEntity entity = null;
                // Both entities must exist in the workspace. Throwing here happens before
                // SaveChanges, so the workspace command stores nothing.
                if (!tags.TryGetValue(movedTag.ID, out entity))
                {
                    throw new InvalidOperationException("Tag to move not found");
                }

                TagEntity targetEntity = null;
                if (!tags.TryGetValue(targetTag.ID, out targetEntity))
                {
                    throw new InvalidOperationException("target tag not found");
                }

                // A move among siblings only reorders them. A move to another level also
                // re-parents the tag.
                if (isMoveOnSameLevel)
                {
                    UpdateOrderingPriorities(change, tags);
                }
                else
                {
                    // The moved tag takes the reference tag's parent and so becomes its sibling,
                    // not its child.
                    entity.ChangeParent(targetEntity.Parent);
                    TagsHelper.ProcessChange(change, entity);
                }

                // Changes are saved before listeners are notified, so callbacks see the stored
                // state.
                cmdCtx.SaveChanges();
                // The callback runs for both kinds of move, including a re-parenting that left no
                // priorities modified.
                OnTagsOrderingPrioritiesChanged(cmdCtx, change);
            });
        }

        /// <summary>
        /// The UpdateOrderingPriorities
        /// </summary>
        /// <param name="change">The change<see cref="TagsHierarchyChange"/></param>
        /// <param name="entites">The entites<see cref="Dictionary{long, TagEntity}"/></param>
        private void UpdateOrderingPriorities(TagsHierarchyChange change, Dictionary<long, TagEntity> entites)
        {
            if (change.TagsWithModifiedOrderingPriority.Any())
            {
                foreach (var tag in change.TagsWithModifiedOrderingPriority)
                {
                    TagEntity entity = null;
                    // Changed tags missing from the workspace are skipped silently rather than
                    // failing the move.
                    if (entites.TryGetValue(tag.ID, out entity))
                    {
                        entity.OrderingPriority = tag.OrderingPriority;
                    }
                }
            }
        }

        /// <summary>
        /// The OnTagsOrderingPrioritiesChanged
        /// </summary>
        /// <param name="cmdCtx">The cmdCtx<see cref="IWorkspaceCommandContext"/></param>
        /// <param name="change">The change<see cref="TagsHierarchyChange"/></param>
        private void OnTagsOrderingPrioritiesChanged(IWorkspaceCommandContext cmdCtx, TagsHierarchyChange change)
        {
            // The callback is optional. With null, the move completes without notification.
            if (mOnTagsOrderingPrioritiesChanged != null)
            {
                mOnTagsOrderingPrioritiesChanged(cmdCtx, change.TagsWithModifiedOrderingPriority);
            }
        }
    }
}
