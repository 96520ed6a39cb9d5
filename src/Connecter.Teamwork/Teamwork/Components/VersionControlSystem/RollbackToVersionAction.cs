/*
 * Rolls an item back to an earlier version by appending a new version that reuses that version's
 * content hash. The work runs inside a concurrent transaction opened with the Commit option.
 * Validations come first, then a workspace command that saves a new version entity, and finally
 * the item records the new version's details within the same transaction. No content is uploaded:
 * the new version points at the same stored hash and file size as the target. A rollback is
 * refused when the target is already the latest version or has the same hash as the latest.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.DataAccess;
using System;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class RollbackToVersionAction
        : VersionControlItemActionBase<RollbackToVersionResult>
    {
        readonly ITransactionManager mTransactionManager;
        readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        readonly RollbackToVersionActionParams mParams;

        public override VersionControlActionType Type
        {
            get
            {
                return VersionControlActionType.RollbackToVersion;
            }
        }

        public override string Permissions
        {
            get
            {
                return ItemPermissions.VersionControl.RollbackToVersion;
            }
        }

        public override string Description
        {
            get
            {
                return "Rollback";
            }
        }

        public RollbackToVersionAction(ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, RollbackToVersionActionParams prms)
            : base(prms.Item)
        {
            this.mTransactionManager = transactionManager;
            this.mWorkspaceServiceProvider = workspaceServiceProvider;
            this.mParams = prms;
        }

        protected override Task<IVersionControlActionResult> ExecuteCoreAsync()
        {
            // Running inside this transaction lets the item's AddVersion call share tx with the
            // rest of the rollback.
            return this.mTransactionManager.ExecuteConcurrentTransactionAsync<IVersionControlActionResult>(TransactionOptions.Commit, async tx =>
            {
                return await this.RollbackToVersionAsync(tx).ConfigureAwait(false);
            });
        }

        private async Task<RollbackToVersionResult> RollbackToVersionAsync(ITransaction tx)
		{
            RollbackToVersionResult result = null;

            this.AddActivity("Performing validations");
            if (!this.CanRollback())
			{
                return RollbackToVersionResult.Failed(RollbackToVersionStatus.CannotRollbackToLastVersion);
            }

            var addedVersion = await this.MeasureAsync("Adding version to workspace", this.AddVersionToWorkspaceAsync).ConfigureAwait(false);

            // This must follow the workspace command, because the details are built from the
            // entity it returns; GetNextVersionNumber was read inside that command, before this
            // call, so the new number is one the item has not yet recorded.
            this.mParams.Item.AddVersion(tx, addedVersion.CreateDetails());
            result = RollbackToVersionResult.Successful(addedVersion);

            return result;
        }

        private bool CanRollback()
		{
            // Example: with versions 1 to 5, asking for 5 is refused, and asking for 3 is refused
            // too if version 3's hash equals version 5's, since the new version would only repeat
            // the current content.
            var lastVersionNumber = this.mParams.Item.GetLastVersionNumber() == this.mParams.VersionDetails.VersionNumber;
            if (lastVersionNumber)
			{
                return false;
			}

            var file = this.mParams.Item.GetLastVersion().Hash == this.mParams.VersionDetails.Hash;
            if (file)
			{
                return false;
			}

            return true;
		}

        private Task<VersionEntity> AddVersionToWorkspaceAsync()
        {
            return this.mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, ctx =>
            {
                var versionToRollbackTo = this.GetVersionToRollbackTo(ctx);

                // Example: rolling back to version 3 of an item whose last version is 5 gives
                // version 6 with version 3's hash, size and publisher, this action's description
                // and the item's current file name.
                var nidVersion = VersionEntity.Create(versionToRollbackTo.ItemID, versionToRollbackTo.ItemGuid,
                    this.mParams.Item.GetNextVersionNumber(), versionToRollbackTo.Publisher, this.mParams.Description, 
                    versionToRollbackTo.Hash, this.mParams.Item.FileName.ToString(), versionToRollbackTo.FileSize);

                foreach (var preview in versionToRollbackTo.Previews)
                {
                    // Each preview is cloned with the new entity as owner so the new version gets
                    // its own preview records.
                    nidVersion.Previews.Add(preview.Clone(nidVersion));
                }

                ctx.ItemVersionProvider().Add(nidVersion);
                // The size is taken from the target version, since no content is read or uploaded
                // here.
                this.FileSize = versionToRollbackTo.FileSize;

                return nidVersion;
            });
        }

        private VersionEntity GetVersionToRollbackTo(IWorkspaceCommandContext ctx)
		{
            return ctx.ItemVersionProvider().GetVersion(this.mParams.Item.ID, this.mParams.VersionDetails.VersionNumber);
        }

        protected override IVersionControlActionResult GetCancelledResult()
        {
            return RollbackToVersionResult.Cancelled();
        }

        protected override IVersionControlActionResult GetFailedResult(Exception ex)
        {
            // Any exception maps to the unexpected-error status, whose message GetStatusMessage
            // supplies.
            return RollbackToVersionResult.Failed(RollbackToVersionStatus.FailedWithUnexpectedError);
        }

        protected override string GetStatusMessage(RollbackToVersionResult result)
		{
			switch (result.Status)
			{
				case RollbackToVersionStatus.CannotRollbackToLastVersion:
					return "Cannot rollback to last version";
				
				case RollbackToVersionStatus.FailedWithUnexpectedError:
					return "Unexpected error occured";
				
				default:
					// Statuses without a listed case get no message.
					return null;
			}
		}
    }

}
