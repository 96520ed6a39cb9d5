/*
 * Changes a repository's color inside a committed concurrent transaction and keeps the stored
 * color attribute consistent with it. The repository object is updated first. The attribute is
 * then deleted when the new color is the default and no ancestor applies a color to its
 * subfolders. Otherwise it is written in serialized form, with an option that clears the attribute
 * from the subtree when children should lose their colors.
 */
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Model.Repositories
{
    internal class UpdateRepositoryColorAction
    {
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly RepositoryAttributesHelper mRepositoryAttributesHelper;
        private readonly UpdateRepositoryColorActionParams mParams;

        public UpdateRepositoryColorAction(ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, RepositoryAttributesHelper repositoryAttributesHelper, UpdateRepositoryColorActionParams prms)
        {
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mRepositoryAttributesHelper = repositoryAttributesHelper;
            mParams = prms;
        }

        public Task ExecuteAsync()
        {
            return mTransactionManager.ExecuteConcurrentTransactionAsync(Model.TransactionOptions.Commit, async tx =>
            {
                await UpdateRepositoryColorAsync(tx).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// The object change and the attribute change both use the same transaction tx.
        /// </summary>
        private async Task UpdateRepositoryColorAsync(ITransaction tx)
        {
            mParams.Repository.ChangeColor(tx, mParams.Color, mParams.ClearColorsFromChildren);

            // Example: resetting C:\a\b to the default while C:\a holds a color with
            // ApplyOnSubfolders makes CanDeleteColorAttributeAsync return false, so the default is
            // written explicitly instead of being deleted. In the delete path,
            // ClearColorsFromChildren reaches only ChangeColor.
            if (IsChangingToDefaultColor() && await CanDeleteColorAttributeAsync().ConfigureAwait(false))
            {
                await DeleteColorAttributeAsync(tx).ConfigureAwait(false);
            }
            else
            {
                await UpdateAttributeInWorkspaceAsync(tx).ConfigureAwait(false);
            }
        }

        private bool IsChangingToDefaultColor()
        {
            // Compares only the inner Color value, so other members of mParams.Color are ignored.
            return mParams.Color.Color.Equals(RepositoriesSettings.DefaultRepositoryColor);
        }

        private Task<bool> CanDeleteColorAttributeAsync()
        {
            // Walks every ancestor up to the root, reading the first color attribute stored at
            // each level. A value that cannot be parsed, or a color without ApplyOnSubfolders,
            // does not stop the walk; only a color that applies on subfolders returns false.
            return mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx =>
            {
                var parentDirectory = mParams.Repository.DirectoryPath.Parent;
                while (parentDirectory != null)
                {
                    var parentAttribute = ctx.RepositoryAttributesProvider().FindAttributes(parentDirectory, RepositoryAttributeKeys.Color, false).FirstOrDefault();
                    if (parentAttribute != null)
                    {
                        var parentColor = ColorRepositoryAttributeDescriptor.TryCreateColorFromAttributeValue(parentAttribute.Value);
                        if (parentColor != null && parentColor.ApplyOnSubfolders)
                        {
                            return false;
                        }
                    }

                    parentDirectory = parentDirectory.Parent;
                }

                return true;
            });
        }

        private async Task DeleteColorAttributeAsync(ITransaction tx)
        {
            await mRepositoryAttributesHelper.DeleteAttributeAsync(
                tx,
                mParams.Repository,
                RepositoryAttributeKeys.Color).ConfigureAwait(false);
        }

        private async Task UpdateAttributeInWorkspaceAsync(ITransaction tx)
        {
            // With ClearColorsFromChildren set, the update also removes the color attribute from
            // the subtree; otherwise only this repository's attribute is added or replaced.
            var colorUpdateOption = mParams.ClearColorsFromChildren ? RepositoryAttributeUpdateOptions.RemoveAttributeFromSubtree : RepositoryAttributeUpdateOptions.None;
            var colorAttributeValue = ColorRepositoryAttributeDescriptor.SerializeToAttributeValue(mParams.Color);

            await mRepositoryAttributesHelper.AddOrUpdateAttributeAsync(
                tx,
                mParams.Repository,
                RepositoryAttributeKeys.Color,
                colorAttributeValue,
                colorUpdateOption).ConfigureAwait(false);
        }
    }

    internal class UpdateRepositoryColorActionParams
    {
        public Repository Repository { get; private set; }
        public RepositoryColor Color { get; private set; }
        public bool ClearColorsFromChildren { get; private set; }

        public UpdateRepositoryColorActionParams(Repository repository, RepositoryColor color, bool clearColorsFromChildren)
        {
            this.Repository = repository;
            this.Color = color;
            this.ClearColorsFromChildren = clearColorsFromChildren;
        }
    }
}
