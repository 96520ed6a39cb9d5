/*
 * Imports one local file into the workspace's version store. ExecuteAsync accepts only a default
 * destination directory and a non-empty item list whose first entry is not a directory. UploadFile
 * builds one version record and one version-file record that share a hash of the local binaries,
 * and reserves storage for their total size. It then uploads the files, and only after every
 * upload succeeds does it write the records and a new commit's descendant items to the workspace
 * providers. ExecuteAsync contains no await, so all of this runs synchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Cryptography;
using Connecter.IO;
using Connecter.Model.Items;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
  internal class TwoPhaseCopyFilesTransferAction : IImportExportTransferAction
  {
    private readonly IStorageProvider mStorageProvider;
    private readonly IFileVersionsProvider mFileVersionsProvider;
    private readonly IFileVersionFilesProvider mVersionFilesProvider;
    private readonly IFileDescendantItemsProvider mDescendantItemsProvider;
    private readonly TwoPhaseCopyFilesTransferActionParams mParams;

    public TwoPhaseCopyFilesTransferAction(IStorageProvider storageProvider,
       TwoPhaseCopyFilesTransferActionParams actionParams,
       IFileVersionsProvider fileVersionsProvider,
       IFileVersionFilesProvider versionFilesProvider,
       IFileDescendantItemsProvider itemsProvider)
    {
      Guard.NotNull(() => storageProvider, storageProvider);
      Guard.NotNull(() => mParams, actionParams);
      Guard.NotNull(() => fileVersionsProvider, fileVersionsProvider);
      Guard.NotNull(() => itemsProvider, itemsProvider);
      Guard.NotNull(() => versionFilesProvider, versionFilesProvider);

      mStorageProvider = storageProvider;
      mVersionFilesProvider = versionFilesProvider;
      mParams = actionParams;

      mFileVersionsProvider = fileVersionsProvider;
      mDescendantItemsProvider = itemsProvider;
    }

    public async Task<ImportExportTransferResult> ExecuteAsync()
    {
      // Only the default destination directory ID is accepted.
      if (!mParams.DestinationDirectoryID.IsDefault())
        return ImportExportTransferResult.Failed();

      if (mParams.FileSystemItems.Length <= 0)
        return ImportExportTransferResult.Failed();

      // Only the first item is examined; any further items are ignored.
      var fsItem = mParams.FileSystemItems[0] as IFileSystemItem;
      var directory = mParams.FileSystemItems[0] as IDirectory;

      if (directory != null)
        return ImportExportTransferResult.Failed();

      if (!UploadFile(fsItem))
        return ImportExportTransferResult.Failed();

      return ImportExportTransferResult.Succeeded();
    }

    private bool UploadFile(IFileSystemItem fsItem)
    {
      var aggregatedData = AggregateFileVersionData(fsItem);
      var fileVersions = aggregatedData.FileVersions;
      var fileVersionFiles = aggregatedData.FileVersionFiles;
      var bytesToUpload = CalculateFileSize(fileVersionFiles);

      // Returning false here stops the import before any upload or workspace write.
      if (!mStorageProvider.PrepareUploadFilesToStorage(bytesToUpload))
        return false;

      if (!UploadFileToStorageProvider(fileVersionFiles))
        return false;

      SaveFileInstanceToWorkspace(fileVersions, fileVersionFiles, fsItem.Description);

      return true;
    }

    private bool UploadFileToStorageProvider(List<FileVersionFile> fileVersionFiles)
    {
      foreach (var file in fileVersionFiles)
      {
        // Files that are not downloaded are skipped, and their sync state is left unchanged.
        if (file.IsDownloaded())
        {
          // The state is changed before the upload call, and the loop stops at the first upload
          // that reports false.
          file.ChangeSyncState(nameof(FileItemSyncState.Uploaded));

          if (!mStorageProvider.UploadFileToStorage(file.LocalPath, file.ToFileKey()))
            return false;
        }
      }

      return true;
    }

    private void SaveFileInstanceToWorkspace(List<FileItemVersionData> fileVersions, List<FileVersionFile> fileVersionFiles, string description)
    {
      mVersionFilesProvider.AddAll(fileVersionFiles);
      mFileVersionsProvider.AddAll(fileVersions);
      // The commit is built from the item IDs of the new versions, and only its Items are stored.
      mDescendantItemsProvider.AddAll(CreateFilesVersionCommit(description, fileVersions.Select(v => v.ItemID).ToList()).Items);
    }

    private FilesVersionsCommit CreateFilesVersionCommit(string description, List<Guid> fileIDs)
    {
      // A new commit with a fresh Guid, stamped with the current UTC time and the imported item's
      // description.
      var commit = new FilesVersionsCommit(0, Guid.NewGuid());
      commit.CommitedOn = DateTime.UtcNow;
      commit.Description = description;
      commit.Items = mDescendantItemsProvider.GetDescendantItems(fileIDs);
      return commit;
    }

    private AggregatedFileVersionData AggregateFileVersionData(IFileSystemItem item)
    {
      // The SHA-256 hash of the file at the item's binaries path becomes both the version's hash
      // and the version file's hash.
      var hash = CalculateFileHash(item.Binaries.GetNC());

      // The version record starts in Working status with sync state ToUpload, a new Guid string,
      // and both timestamps set to the current UTC time.
      var file = new FileItemVersionData(
        item.ID.GetNC(),
        1,
        Guid.NewGuid().ToString(),
        item.ParentID.GetNC(),
        Connecter.Model.BusinessObjects.VersionStatus.Working,
        item.Name,
        item.ChangeType(),
        new SyncState(FileItemSyncState.ToUpload),
        hash,
        item.Length,
        DateTime.UtcNow,
        DateTime.UtcNow);

      var fileVersionFile = new FileVersionFile(file.ItemID, hash, item.Length, item.Binaries.GetNC());
      return new AggregatedFileVersionData() { FileVersions = new List<FileItemVersionData>() { file }, FileVersionFiles = new List<FileVersionFile>() { fileVersionFile } };
    }

    private FileSystemHashValue CalculateFileHash(string sourcePath)
    {
      return new FileSystemHashValue(SHA256HashHelper.CalculateFileHash(sourcePath));
    }

    private long CalculateFileSize(List<FileVersionFile> fileVersionFiles)
    {
      // Sums FileLength over every file; for the single file from AggregateFileVersionData with a
      // length of 4096, the reservation is 4096 bytes.
      long fileSize = 0;
      foreach (var file in fileVersionFiles)
      {
        fileSize += file.FileLength.Value;
      }

      return fileSize;
    }
  }
}
