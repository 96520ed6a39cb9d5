/*
 * Removes one variant from an item's version inside a concurrent transaction run with the Commit
 * option. First a workspace command that saves changes detaches and deletes the variant entity and
 * adds an ItemVersionVariantRemoved domain event to the transaction. Then the variant's stored
 * content folder is deleted. MeasureAsync wraps both steps under a label, and the action returns
 * Successful once they finish.
 */
using Connecter.DataAccess;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using sybelio;
using sybelio.Diagnostics;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
  internal class RemoveVariantAction : VersionControlItemActionBase
  {
    #region Fields

    private readonly IStorageProvider mStorageProvider;
    private readonly ITransactionManager mTransactionManager;
    private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
    private readonly RemoveVariantActionParams mParams;

    #endregion

    #region Members

    public override VersionControlActionType Type
    {
      get { return VersionControlActionType.RemoveVariant; }
    }

    public override string Permissions
    {
      // Removing a variant is gated by the same permission string used for adding item versions.
      get { return ItemPermissions.VersionControl.AddItemVersion; }
    }

    public override string Description
    {
      get { return "Remove Variant"; }
    }

    #endregion

    #region Constructor

    public RemoveVariantAction
      (IStorageProvider storageProvider,
      ITransactionManager transactionManager,
      IWorkspaceServiceProvider workspaceServiceProvider,
      RemoveVariantActionParams prms)
      : base(prms.Item)
    {
      mStorageProvider = storageProvider;
      mTransactionManager = transactionManager;
      mWorkspaceServiceProvider = workspaceServiceProvider;
      mParams = prms;
    }

    #endregion Constructor

    #region Method

    protected override Task<IVersionControlActionResult> ExecuteCoreAsync()
    {
      return mTransactionManager.ExecuteConcurrentTransactionAsync<IVersionControlActionResult>(TransactionOptions.Commit, async tx =>
      {
        await MeasureAsync("Remove variant from version control", () => RemoveVariantDataAsync(tx)).ConfigureAwait(false);
        return Connecter.Model.Items.VersionControlActionResult.Successful;
      });
    }

    private async Task RemoveVariantDataAsync(ITransaction tx)
    {
      // Database removal runs before storage deletion. If the workspace command throws, the
      // content folder is left untouched.
      await DeleteFromWorkspaceAsync(tx).ConfigureAwait(false);
      await TryDeleteStoredContentAsync().ConfigureAwait(false);
    }

    private Task DeleteFromWorkspaceAsync(ITransaction tx)
    {
      return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, ctx =>
      {
        VersionEntity version = ctx.ItemVersionProvider().GetVersionByID(mParams.Variant.VersionID);

        // If the version or the variant is not found, nothing is deleted and no event is raised.
        // The folder deletion still runs and the action still returns Successful.
        if (version != null)
        {
          VersionVariantEntity variant = version.Variants.FirstOrDefault(v => v.ID == mParams.Variant.ID);

          if (variant != null)
          {
            version.RemoveVariant(variant);
            ctx.ItemVersionProvider().Delete(variant);

            // The event carries the item's own version, looked up by the entity's version number,
            // together with the variant taken from the params.
            tx.AddDomainEvent(new ItemVersionVariantRemoved(Item, Item.GetVersionByNumber(version.VersionNumber), mParams.Variant));
          }
        }
      });
    }

    private async Task TryDeleteStoredContentAsync()
    {
      try
      {
        // Deletes the whole folder addressed by the item's Guid and the variant's storage
        // location.
        await mStorageProvider
          .DeleteFolderAsync(mParams.Item.Guid, mParams.Variant.StorageLocation)
          .ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        // Errors are only logged, so a failed deletion leaves the folder in storage while the
        // action still reports success.
        Log.Error(ex, "Error while deleting the stored content for item");
      }
    }

    #endregion Method
  }
}
