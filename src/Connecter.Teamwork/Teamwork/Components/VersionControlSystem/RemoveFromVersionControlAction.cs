/*
 * Removes an item from version control. Inside one concurrent transaction it first runs
 * RemoveItemDataFromVersionControlAction, under a timing label, to delete the item's workspace
 * versions, stored content and local downloads. It then clears the item's versions through that
 * same transaction. Success is reported only once both steps have returned.
 */
using Connecter.Model;
using Connecter.Model.Items;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class RemoveFromVersionControlAction : VersionControlItemActionBase
    {
        private readonly sybelio.IO.IFileSystem mFileSystem;
        private readonly IStorageProvider mStorageProvider;
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly RemoveFromVersionControlActionParams mParams;

        public override VersionControlActionType Type
        {
            get
            {
                return VersionControlActionType.RemoveFromVersionControl;
            }
        }

        public override string Permissions
        {
            get
            {
                return ItemPermissions.VersionControl.RemoveFromVersionControl;
            }
        }

        public override string Description
        {
            get
            {
                return "Remove from Version Control";
            }
        }

        public RemoveFromVersionControlAction(sybelio.IO.IFileSystem fileSystem, IStorageProvider storageProvider,
            ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, RemoveFromVersionControlActionParams prms)
            : base(prms.Item)
        {
            this.mFileSystem = fileSystem;
            this.mStorageProvider = storageProvider;
            this.mTransactionManager = transactionManager;
            this.mWorkspaceServiceProvider = workspaceServiceProvider;
            this.mParams = prms;
        }

        protected override Task<IVersionControlActionResult> ExecuteCoreAsync()
        {
            // The transaction handle tx is used only by RemoveAllVersions; the data removal step
            // builds its own work and never receives tx.
            return this.mTransactionManager.ExecuteConcurrentTransactionAsync<IVersionControlActionResult>(TransactionOptions.Commit, async tx =>
            {
                // This is awaited before RemoveAllVersions, so the item's versions are cleared
                // only after the data removal has completed.
                await MeasureAsync("Remove from version control",
                    RemoveItemDataAsync).ConfigureAwait(false);

                this.mParams.Item.RemoveAllVersions(tx);

                // Nothing in this lambda builds a failed result; an exception from either step
                // leaves the lambda instead of being turned into a result.
                return VersionControlActionResult.Successful;
            });
        }

        private async Task RemoveItemDataAsync()
        {
            // The sub-action is keyed by the item's Guid rather than the item object, and it
            // receives the downloads path unchanged, including a null or empty one.
            var removeItemDataFromVersionControlAction = new RemoveItemDataFromVersionControlAction(this.mFileSystem,
                this.mStorageProvider, this.mWorkspaceServiceProvider,
                new RemoveItemDataFromVersionControlActionParams(this.mParams.Item.Guid,
                    this.mParams.VersionDownloadsDirectoryPath));

            await removeItemDataFromVersionControlAction.ExecuteAsync().ConfigureAwait(false);
        }
    }
}
