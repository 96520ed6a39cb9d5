/*
 * Zips selected assets into a new archive and extracts archives, or chosen entries of one, into
 * folders. It asks the user for names and folders through dialogs and reports each outcome as a
 * popup notification. ArchiveAssetsAsync first checks through the file content service which paths
 * have their content on disk. It then asks for a file name, picks a folder and creates the zip.
 * The ExtractAsync overloads without a destination ask for a folder and pass it to the overload
 * that takes one. That overload creates the folder when needed and extracts. Exceptions raised
 * inside the zip and extract steps are logged and shown as error popups instead of reaching the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Model.Archives
{
    /// <summary>
    /// MEF shares one instance per container, so the fields are set once by the importing
    /// constructor and no state is kept between calls.
    /// </summary>
    [Export(typeof(IArchivesApplicationService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ArchivesApplicationService : IArchivesApplicationService
    {
        private readonly IFileSystem mFileSystem;

        private readonly IFileContentService mFileContentService;

        private readonly ITextInputDialog mTextInputDialog;

        private readonly IFolderBrowserDialog mFolderBrowserDialog;

        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        [ImportingConstructor]
        public ArchivesApplicationService(
            IFileSystem fileSystem,
            IFileContentService fileContentService,
            ITextInputDialog textInputDialog,
            IFolderBrowserDialog folderBrowserDialog,
            IPopupNotificationsQueue popupNotificationsQueue)
        {
            mFileSystem = fileSystem;

            mFileContentService = fileContentService;

            mTextInputDialog = textInputDialog;

            mFolderBrowserDialog = folderBrowserDialog;

            mPopupNotificationsQueue = popupNotificationsQueue;
        }

        /// <summary>
        /// Only zip archives are reported as supported; every other extension gives false.
        /// </summary>
        public bool SupportsFormat(FileExtension format)
        {
            return format.IsZip();
        }

        public async Task ArchiveAssetsAsync(IEnumerable<FilePath> filePaths)
        {
            // The try also covers the availability check and both dialogs, so an exception from
            // any of them becomes a logged error and a popup.
            try
            {
                // This stops the operation only when no path has content on disk. For example, 3
                // paths with 1 missing give a warning and the zip goes ahead, while 3 of 3 missing
                // end it here.
                bool canArchive = await CheckAndNotifyForItemsNotAvailableOnDiskAsync(filePaths)
                    .ConfigureAwait(false);
                if (!canArchive)
                    return;

                FileName fileName = await mTextInputDialog
                    .ShowWithFullySelectedFilenameAsync(
                        "Enter name",
                        "new_archive.zip")
                    .ConfigureAwait(false);

                // A null or empty name ends the call with no archive and no notification.
                if (fileName.IsNotNullOrEmpty())
                {
                    // If all assets share one folder, the archive goes there without a prompt;
                    // otherwise the user picks a folder.
                    DirectoryPath directoryPath = await SelectDirectoryPathAsync(filePaths)
                        .ConfigureAwait(false);

                    FilePath filePath = directoryPath.GetFilePath(fileName);

                    await mFileSystem.CreateZipAsync(filePath, filePaths)
                        .ConfigureAwait(false);

                    mPopupNotificationsQueue.PushNotification("Assets zipped successfully");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while zipping assets");
                mPopupNotificationsQueue.PushErrorNotification("Zipping assets failed");
            }
        }

        public async Task ExtractAsync(FilePath filePath)
        {
            // Availability is checked before the folder prompt, so the user is not asked for a
            // destination for content that cannot be read.
            bool contentAvailableOnDisk = await mFileContentService.IsContentAvailableOnDiskAsync(filePath)
                .ConfigureAwait(false);
            if (contentAvailableOnDisk)
            {
                DirectoryPath destDirectoryPath = await mFolderBrowserDialog
                    .BrowseForFolderAsync("Select folder")
                    .ConfigureAwait(false);

                // An empty result from the folder dialog ends the call without a message.
                if (destDirectoryPath.IsNotNullOrEmpty())
                {
                    await ExtractAsync(filePath, destDirectoryPath)
                        .ConfigureAwait(false);
                }
            }
            else
            {
                mPopupNotificationsQueue.PushErrorNotification(
                    "The content of the asset is not available on disk");
            }
        }

        public async Task ExtractAsync(IEnumerable<FilePath> filePaths)
        {
            // One folder is asked for once and used for every archive, before any availability
            // check runs.
            DirectoryPath destDirectoryPath = await mFolderBrowserDialog
                .BrowseForFolderAsync("Select folder")
                .ConfigureAwait(false);

            foreach (FilePath filePath in filePaths)
            {
                bool contentAvailableOnDisk = await mFileContentService.IsContentAvailableOnDiskAsync(filePath)
                    .ConfigureAwait(false);
                // Each archive is handled on its own: a missing one gets its own error popup and
                // the loop goes on. If the dialog gave no folder, available archives are skipped
                // silently, but missing ones still raise errors.
                if (contentAvailableOnDisk)
                {
                    if (destDirectoryPath.IsNotNullOrEmpty())
                    {
                        await ExtractAsync(filePath, destDirectoryPath)
                            .ConfigureAwait(false);
                    }
                }
                else
                {
                    mPopupNotificationsQueue.PushErrorNotification(
                        "The content of the asset is not available on disk");
                }
            }
        }

        /// <summary>
        /// Both single and multi-path overloads end here. It can also be called directly with a
        /// known folder, so it checks availability again. Each successful call pushes its own
        /// success popup, so extracting several archives shows one popup per archive.
        /// </summary>
        public async Task ExtractAsync(FilePath filePath, DirectoryPath destDirectoryPath)
        {
            try
            {
                bool contentAvailableOnDisk = await mFileContentService.IsContentAvailableOnDiskAsync(filePath)
                    .ConfigureAwait(false);
                if (contentAvailableOnDisk)
                {
                    // The destination is created first so extraction always has an existing folder
                    // to write into.
                    await mFileSystem.CreateDirectoryIfNotExistsAsync(destDirectoryPath)
                        .ConfigureAwait(false);

                    // ConflictingFilesPolicies.CreateNewFile is passed for files whose names clash
                    // with ones already in the folder.
                    await mFileSystem.ExtractZipToDirectoryAsync(
                            filePath,
                            destDirectoryPath,
                            ConflictingFilesPolicies.CreateNewFile)
                        .ConfigureAwait(false);

                    mPopupNotificationsQueue.PushNotification("Assets extracted successfully");
                }
                else
                {
                    mPopupNotificationsQueue.PushErrorNotification(
                        "The content of the asset is not available on disk");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while unzipping assets");
                mPopupNotificationsQueue.PushErrorNotification("Extracting assets failed");
            }
        }

        /// <summary>
        /// Extracts a chosen subset of entries. Unlike the file path overloads, there is no on-disk
        /// availability check here.
        /// </summary>
        public async Task ExtractAsync(ArchiveEntriesList entriesList, ExtractArchiveOptions options)
        {
            DirectoryPath destDirectoryPath = await mFolderBrowserDialog
                .BrowseForFolderAsync("Select folder")
                .ConfigureAwait(false);

            if (destDirectoryPath.IsNotNullOrEmpty())
            {
                await ExtractAsync(entriesList, destDirectoryPath, options)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Uses the same create-then-extract order and the same conflict policy as the
        /// single-archive overload, and passes the caller's options through unchanged.
        /// </summary>
        public async Task ExtractAsync(ArchiveEntriesList entriesList, DirectoryPath destDirectoryPath, ExtractArchiveOptions options)
        {
            try
            {
                await mFileSystem.CreateDirectoryIfNotExistsAsync(destDirectoryPath)
                    .ConfigureAwait(false);

                await mFileSystem.ExtractZipEntriesToDirectoryAsync(
                        entriesList,
                        destDirectoryPath,
                        ConflictingFilesPolicies.CreateNewFile,
                        options)
                    .ConfigureAwait(false);

                mPopupNotificationsQueue.PushNotification("Assets extracted successfully");
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while unzipping assets");
                mPopupNotificationsQueue.PushErrorNotification("Extracting assets failed");
            }
        }

        private async Task<int> CountAssetsNotAvailableOnDiskAsync(IEnumerable<FilePath> filePaths)
        {
            // Each path is checked one after another, awaiting each result, so the time grows with
            // the number of paths.
            int count = 0;
            foreach (FilePath filePath in filePaths)
            {
                bool contentAvailableOnDisk = await mFileContentService.IsContentAvailableOnDiskAsync(filePath)
                    .ConfigureAwait(false);
                if (!contentAvailableOnDisk)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Returns true when at least one path is available, including for an empty list (count 0).
        /// It returns false only when every path is missing. The message wording depends on the
        /// case: one missing path out of one, several out of several, or only some.
        /// </summary>
        private async Task<bool> CheckAndNotifyForItemsNotAvailableOnDiskAsync(IEnumerable<FilePath> filePaths)
        {
            bool result = true;
            int countOfItemsNotAvailable = await CountAssetsNotAvailableOnDiskAsync(filePaths)
                .ConfigureAwait(false);
            if (countOfItemsNotAvailable > 0)
            {
                // This compares against a second enumeration of filePaths. For example, 2 missing
                // out of 2 blocks the operation, while 2 out of 5 only warns.
                if (countOfItemsNotAvailable == filePaths.Count())
                {
                    if (countOfItemsNotAvailable == 1)
                    {
                        mPopupNotificationsQueue.PushErrorNotification(
                            "The content of the preview is not available on disk");
                    }
                    else
                    {
                        mPopupNotificationsQueue.PushErrorNotification(
                            "The content of the assets is not available on disk");
                    }

                    result = false;
                }
                else
                {
                    mPopupNotificationsQueue.PushErrorNotification(
                        "The content of some assets is not available on disk");
                }
            }

            return result;
        }

        private async Task<DirectoryPath> SelectDirectoryPathAsync(IEnumerable<FilePath> filePaths)
        {
            DirectoryPath directoryPath;
            // When every path shares a folder, the first path's folder is used; otherwise the
            // folder comes from the browse dialog.
            if (filePaths.AreAllFilePathsFromSameDirectory())
            {
                directoryPath = filePaths.First().DirectoryPath;
            }
            else
            {
                directoryPath = await mFolderBrowserDialog
                    .BrowseForFolderAsync("Select folder")
                    .ConfigureAwait(false);
            }

            return directoryPath;
        }
    }
}
