/*
 * Extracts one or more asset package files into an Unreal Engine project's Content folder on a
 * background task. ExtractAsync first finds the Content folder by checking the chosen folder and
 * then its subfolders, and asks the user to confirm if none turns up. It then extracts each
 * package in turn through ExtractUAssetPackageAction and sums up the collected results as a single
 * popup notification. Any exception is logged and reported as an unexpected-error popup instead of
 * faulting the returned task.
 */
using System;
using System.Threading.Tasks;
using Connecter.Services;
using Connecter.IO;
using System.ComponentModel.Composition;
using System.IO;

namespace Connecter.Components.Integration.UnrealEngine
{
    using System.Collections.Generic;
    using System.Linq;
    using sybelio.Diagnostics;
    using sybelio.IO;

    /// <summary>
    /// The shared creation policy means one instance serves every importer of this export.
    /// </summary>
    [Export(typeof(UAssetPackageExtractor))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class UAssetPackageExtractor
    {
        private readonly IFileSystem mFileSystem;
        private readonly IMessageDialog mMessageDialog;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        [ImportingConstructor]
        public UAssetPackageExtractor(IFileSystem fileSystem, IMessageDialog messageDialog, IPopupNotificationsQueue popupNotificationsQueue)
        {
            mFileSystem = fileSystem;
            mMessageDialog = messageDialog;
            mPopupNotificationsQueue = popupNotificationsQueue;
        }

        public Task ExtractAsync(DirectoryPath folderPath, IEnumerable<FilePath> packageFilePaths)
        {
            // The whole body runs under Task.Run, so the returned task completes after extraction
            // and notification, and failures are caught below rather than rethrown.
            return Task.Run(async () =>
            {
                try
                {
                    var results = new List<ExtractUPackageResult>();

                    var contentFolderPath = await TryLocateContentFolderAsync(folderPath).ConfigureAwait(false);
                    // When no folder was found and the user declined, this path is null, so
                    // nothing is extracted and no result notification is shown.
                    if (contentFolderPath.IsNotNullOrEmpty())
                    {
                        // Packages are extracted one after another, each awaited before the next
                        // starts, so the results keep the input order.
                        foreach (var packageFilePath in packageFilePaths)
                        {
                            var result = await ExtractPackageAsync(packageFilePath, contentFolderPath).ConfigureAwait(false);
                            results.Add(result);
                        }

                        ProcessResults(results);
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Error while unpackaging asset");
                    mPopupNotificationsQueue.PushUnexpectedErrorOccured();
                }
            });
        }

        private async Task<DirectoryPath> TryLocateContentFolderAsync(DirectoryPath folderPath)
        {
            // The chosen folder wins if it is itself named Content; otherwise the first match in
            // the recursive subfolder enumeration is used.
            if (folderPath.Name.Is("Content"))
            {
                // Folder is Content folder
                return folderPath; 
            }
            foreach (var subfolderPath in mFileSystem.SafelyEnumerateSubdirectories(folderPath, SearchOption.AllDirectories))
            {
                if (subfolderPath.Name.Is("Content"))
                {
                    // Found Content folder
                    return subfolderPath;
                }
            }

            // Only reached when no folder named Content exists anywhere below the chosen folder.
            return await AskUserToConfirmAsync(folderPath).ConfigureAwait(false);
        }

        private async Task<DirectoryPath> AskUserToConfirmAsync(DirectoryPath folderPath)
        {
            var result = await mMessageDialog.ShowQuestionWithWarningAsync(
                    "This doesn’t appear to be an Unreal Engine project folder.\n\nExtract anyway?",
                    "Yes, Extract",
                    "Exit")
                .ConfigureAwait(false);
            // Any answer other than Yes, including Exit, yields null.
            if (result == MessageDialogResult.Yes)
            {
                return folderPath;
            }

            return null;
        }

        private async Task<ExtractUPackageResult> ExtractPackageAsync(FilePath filePath, DirectoryPath contentFolderPath)
        {
            var extractPackageAction = new ExtractUAssetPackageAction(mFileSystem, new ExtractUAssetPackageActionParams(filePath, contentFolderPath));
            return await extractPackageAction.ExecuteAsync().ConfigureAwait(false);
        }

        private void ProcessResults(IReadOnlyList<ExtractUPackageResult> results)
        {
            // All is true for an empty list, so an empty package list produces the failure
            // notification with a count of 0.
            if (results.All(r => r.HasFailed))
            {
                mPopupNotificationsQueue.PushErrorNotification(PopupNotificationMessages.UnrealEngine.AddingAssetsFailed(results.Count), null);
            }
            else if (results.Any(r => r.HasFailed))
            {
                // On partial success, the description comes only from the results that succeeded.
                mPopupNotificationsQueue.PushWarnNotification(
                    PopupNotificationMessages.UnrealEngine.AssetAddedToSomeProjects(results.Count),
                    GetDescription(results.Where(r => r.IsSuccessful)));
            }
            else
            {
                mPopupNotificationsQueue.PushNotification(PopupNotificationMessages.UnrealEngine.AssetsAddedSuccessfully(results.Count), GetDescription(results));
            }
        }

        private string GetDescription(IEnumerable<ExtractUPackageResult> results)
        {
            // Returns a fixed message if any result reports already existing asset paths;
            // otherwise null leaves the notification without a description.
            if (results.Any(r => r.AlreadyExistingsAssetPaths.Any()))
            {
                return "Some of the assets already exist and were skipped";
            }

            return null;
        }
    }
}
