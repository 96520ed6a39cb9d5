#region Using Directives

using System;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

#endregion

namespace Connecter.Model.Tags
{
    /// <summary>
    /// Defines the <see cref="UpdateShowFilesInSubtagsAction" />
    /// </summary>
    internal class UpdateShowFilesInSubtagsAction : ITagsAction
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
        /// Defines the mValue
        /// </summary>
        private readonly ShowFilesInSubtagsData mValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateShowFilesInSubtagsAction"/> class.
        /// </summary>
        /// <param name="transactionManager">The transactionManager<see cref="ITransactionManager"/></param>
        /// <param name="workspaceServiceProvider">The workspaceServiceProvider<see cref="IWorkspaceServiceProvider"/></param>
        /// <param name="prms">The prms<see cref="UpdateShowFilesInSubtagsActionParams"/></param>
        public UpdateShowFilesInSubtagsAction(ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, UpdateShowFilesInSubtagsActionParams prms)
        {
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mTag = prms.Tag;
            mValue = prms.Value;
        }

        #region ITagsAction Members

        /// <summary>
        /// The ExecuteAsync
        /// </summary>
        /// <returns>The <see cref="Task"/></returns>
        public Task ExecuteAsync()
        {
            // The whole update, store and workspace attribute, runs inside one concurrent
            // transaction.
            return mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit, async tx =>
            {
                await UpdateTagColorAsync(tx).ConfigureAwait(false);
            });
        }

        #endregion

        /// <summary>
        /// The UpdateTagColorAsync
        /// </summary>
        /// <param name="tx">The tx<see cref="ITransaction"/></param>
        /// <returns>The <see cref="Task"/></returns>
        private async Task UpdateTagColorAsync(ITransaction tx)
        {
            // The value is set on the tag in the transaction before the workspace attribute is
            // touched.
            mTag.SetShowFilesInSubtags(tx, mValue);
            // Equality with the default value decides whether the stored attribute is deleted.
            if (mValue.Equals(ShowFilesInSubtagsData.Default))
            {
                await TagAttributesHelper.DeleteAttributeAsync(mWorkspaceServiceProvider, tx, mTag, TagAttributeKeys.ShowFilesInSubtags).ConfigureAwait(false);
                return;
            }

            // The value is serialized into the attribute data that the helper writes for the tag.
            var data = TagAttributesSerializer.Serialize(mValue);
            await TagAttributesHelper.AddOrUpdateAttributeAsync(mWorkspaceServiceProvider, tx, mTag, TagAttributeKeys.ShowFilesInSubtags, data, RepositoryAttributeUpdateOptions.None).ConfigureAwait(false);
        }
    }
}
