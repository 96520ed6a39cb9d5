#region Using Directives

using System;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

#endregion

namespace Connecter.Model.Tags
{
    /// <summary>
    /// Defines the <see cref="RenameTagAction" />
    /// </summary>
    internal class RenameTagAction : ITagsAction
    {
        /// <summary>
        /// Defines the mTransactionManager
        /// </summary>
        private readonly ITransactionManager mTransactionManager;

        /// <summary>
        /// Defines the mWorkspaceServiceProvider
        /// </summary>
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        /// <summary>
        /// Defines the mTag
        /// </summary>
        private readonly Tag mTag;

        /// <summary>
        /// Defines the mNewName
        /// </summary>
        private readonly string mNewName;

        /// <summary>
        /// Initializes a new instance of the <see cref="RenameTagAction"/> class.
        /// </summary>
        /// <param name="transactionManager">The transactionManager<see cref="ITransactionManager"/></param>
        /// <param name="workspaceServiceProvider">The workspaceServiceProvider<see cref="IWorkspaceServiceProvider"/></param>
        /// <param name="prms">The prms<see cref="RenameTagActionParams"/></param>
        public RenameTagAction(ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            RenameTagActionParams prms)
        {
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mTag = prms.Tag;
            mNewName = prms.NewName;
        }

        #region ITagsAction Members

        /// <summary>
        /// The ExecuteAsync
        /// </summary>
        /// <returns>The <see cref="Task"/></returns>
        public Task ExecuteAsync()
        {
            // A concurrent transaction suffices here, because a rename does not touch sibling
            // order or parents.
            return mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit, async tx =>
            {
                // The name is changed in the store first and then in the workspace. If the
                // workspace step throws, the transaction callback fails with it.
                mTag.ChangeName(tx, mNewName);
                await RenameTagInWorkspaceAsync().ConfigureAwait(false);
            });
        }

        #endregion

        /// <summary>
        /// The RenameTagInWorkspaceAsync
        /// </summary>
        /// <returns>The <see cref="Task"/></returns>
        private async Task RenameTagInWorkspaceAsync()
        {
            // The SaveChanges option makes the command persist the rename itself, so no explicit
            // SaveChanges call follows.
            await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, cmdCtx =>
            {
                // Attributes are included in the query along with the tag.
                var tagToUpdate = cmdCtx.TagsProvider().FindByID(mTag.ID, TagQueryOptions.None);
                if (tagToUpdate == null)
                {
                    // A tag that exists in the store but not in the workspace is an error, not a
                    // no-op.
                    throw new InvalidOperationException("Cannot find tag");
                }

                tagToUpdate.ChangeName(mNewName);
            }).ConfigureAwait(false);
        }
    }
}
