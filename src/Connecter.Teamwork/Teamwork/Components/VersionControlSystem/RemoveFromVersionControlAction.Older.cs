/*
 * Takes one item out of version control as a transaction action. It deletes all of the item's
 * stored versions, then each of its variants, then the item's local downloads folder, and finally
 * calls the base class's RemoveFromVersionControl.
 */
using Connecter.IO;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
  internal class RemoveFromVersionControlAction : VersionControlTransactionAction
  {
    private readonly IFileSystem mFileSystem;
    private readonly IStorageProvider mStorageProvider;
    private readonly RemoveFromVersionControlActionParams mParams;

    public RemoveFromVersionControlAction(IFileSystem fileSystem, IStorageProvider storageProvider, ITransactionManager transactionManager,
      IWorkspaceServiceProvider workspaceServicesFactory, RemoveFromVersionControlActionParams actionParams)
      : base(transactionManager, workspaceServicesFactory)
    {
      Guard.NotNull(() => fileSystem, fileSystem);
      Guard.NotNull(() => storageProvider, storageProvider);
      Guard.NotNull(() => actionParams, actionParams);

      mFileSystem = fileSystem;
      mStorageProvider = storageProvider;
      mParams = actionParams;
    }

    protected override async Task<TeamworkResult> ExecuteActionAsync(CancellationToken cancellationToken)
    {
      // The steps stop at the first storage deletion that reports false; deletions already done
      // are not undone here, and the local folder and version-control state stay as they were.
      if (!await mStorageProvider.DeleteVersions(mParams.Item.Guid))
        return TeamworkResult.Failed;

      foreach (var variant in mParams.Variants)
      {
        if (!await mStorageProvider.DeleteVariant(mParams.Item.Guid, variant.VariantNumber, variant.StorageLocation))
          return TeamworkResult.Failed;
      }

      if (mParams.VersionDownloadsDirectoryPath.IsNotNullOrEmpty())
        mFileSystem.DeleteIfExists(mParams.VersionDownloadsDirectoryPath + "/" + mParams.Item.Guid);

      RemoveFromVersionControl();
      return TeamworkResult.Succeeded;
    }
  }
}
