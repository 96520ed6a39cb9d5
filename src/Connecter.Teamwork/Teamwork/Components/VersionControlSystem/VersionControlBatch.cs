/*
 * Runs a list of version-control item actions and returns their results in the same order as the
 * list. Each action waits for a shared AsyncLock, then pushes a "started" popup, runs, and pushes
 * a success or error popup based on the status it ends with. Two static helpers support this. One
 * maps an action type to notice wording. The other builds download paths for review copies, which
 * go in a per-item folder named by the item's Guid under a downloads directory. Callers build a
 * VersionControlActionsBatch from one action or a list and await ExecuteAsync.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Threading;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal static class VersionControlBatchNotifications
    {
        /// <summary>
        /// Wraps the present-tense text, so a type not listed in GetActionText yields "An error
        /// occurred while " with nothing after it.
        /// </summary>
        public static string GetErrorNotification(VersionControlActionType type)
        {
            return $"An error occurred while {GetActionText(type)}";
        }

        public static string GetSuccessfulNotification(VersionControlActionType type)
        {
            return $"Successfully {GetSuccessfulText(type)}";
        }

        /// <summary>
        /// The title is the GetActionText wording passed through FirstLetterToUpper, and the fixed
        /// detail sends the user to the Sync Queue.
        /// </summary>
        public static IPopupNotification GetActionStartedNotification(VersionControlActionType type)
        {
            return new PopupNotification(GetActionText(type).FirstLetterToUpper(), "Check “Sync Queue” for details.");
        }

        /// <summary>
        /// Both review-download types share one text, and any other unlisted value falls to an
        /// empty string.
        /// </summary>
        private static string GetActionText(VersionControlActionType type)
        {
            switch (type)
            {
                case VersionControlActionType.DownloadVersionForReview:
                case VersionControlActionType.DownloadVariantForReview:
                    return "downloading content for review.";
                case VersionControlActionType.AddNewVersion:
                    return "adding to the version control.";
                case VersionControlActionType.RemoveFromVersionControl:
                    return "removing from the version control.";
                case VersionControlActionType.UpdateFileContentToVersion:
                    return "updating content to version.";
                case VersionControlActionType.RollbackToVersion:
                    return "rolling back to a previous version.";
                case VersionControlActionType.AddNewVariant:
                    return "adding new variant to the version control.";
                case VersionControlActionType.RemoveVariant:
                    return "removing variant from the version control.";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Mirrors GetActionText case for case with past-tense wording, so a new action type needs
        /// an entry in both switches.
        /// </summary>
        private static string GetSuccessfulText(VersionControlActionType type)
        {
            switch (type)
            {
                case VersionControlActionType.DownloadVersionForReview:
                case VersionControlActionType.DownloadVariantForReview:
                    return "downloaded content for review.";
                case VersionControlActionType.AddNewVersion:
                    return "added to the version control.";
                case VersionControlActionType.RemoveFromVersionControl:
                    return "removed from the version control.";
                case VersionControlActionType.UpdateFileContentToVersion:
                    return "updated content to version.";
                case VersionControlActionType.RollbackToVersion:
                    return "rolled back to a previous version.";
                case VersionControlActionType.AddNewVariant:
                    return "variant added to the version control.";
                case VersionControlActionType.RemoveVariant:
                    return "variant removed from the version control.";
                default:
                    return string.Empty;
            }
        }
    }

    internal static class ItemDownloadLocationProvider
    {
        /// <summary>
        /// Each item gets its own subfolder named by its Guid string, so review files of different
        /// items with the same file name land in different folders.
        /// </summary>
        public static DirectoryPath GetItemDownloadDirectoryPath(DirectoryPath versionDownloadsDirectory,
                                                                 System.Guid itemGuid)
        {
            return versionDownloadsDirectory.GetChildDirectoryPath(itemGuid.ToString());
        }

        /// <summary>
        /// The file name comes from revision.GetReviewFileName applied to the item's FileName, and
        /// the file is placed inside that item's Guid folder.
        /// </summary>
        public static FilePath GetDownloadFilePath(DirectoryPath versionDownloadsDirectoryPath, IBaseItem item,
                                                   IRevisionDetails revision)
        {
            return GetVersionFilePath(versionDownloadsDirectoryPath, item, revision.GetReviewFileName(item.FileName));
        }

        private static FilePath GetVersionFilePath(DirectoryPath versionDownloadsDirectory, IBaseItem item,
                                                   FileName versionFileName)
        {
            return GetItemDownloadDirectoryPath(versionDownloadsDirectory, item.Guid).GetFilePath(versionFileName);
        }
    }

    /// <summary>
    /// Runs a fixed set of actions under an AsyncLock supplied by the caller, so several batches
    /// built with the same lock share it.
    /// </summary>
    internal class VersionControlActionsBatch
    {
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IReadOnlyList<VersionControlItemAction> mActions;
        /// <summary>
        /// Each action holds this lock for its whole run, including both notices.
        /// </summary>
        private readonly AsyncLock mActionsAsyncLock;

        public VersionControlActionsBatch(IPopupNotificationsQueue popupNotificationsQueue, AsyncLock actionsAsyncLock,
                                          VersionControlItemAction action) : this(popupNotificationsQueue,
                                                                                  actionsAsyncLock,
                                                                                  new[] {action})
        {
        }

        public VersionControlActionsBatch(IPopupNotificationsQueue popupNotificationsQueue, AsyncLock actionsAsyncLock,
                                          IReadOnlyList<VersionControlItemAction> actions)
        {
            mPopupNotificationsQueue = popupNotificationsQueue;
            mActions = actions;
            mActionsAsyncLock = actionsAsyncLock;
        }

        /// <summary>
        /// ToArray forces the lazy Select from ExecuteCoreAsync once, so callers get a fixed
        /// collection.
        /// </summary>
        public async Task<IEnumerable<IVersionControlActionResult>> ExecuteAsync()
        {
            var result = await ExecuteCoreAsync().ConfigureAwait(false);
            return result.ToArray();
        }

        /// <summary>
        /// Cast throws InvalidCastException while ToArray runs if any action's result is not a
        /// TResult.
        /// </summary>
        public async Task<IEnumerable<TResult>> ExecuteAsync<TResult>()
        {
            var result = await ExecuteCoreAsync().ConfigureAwait(false);
            return result.Cast<TResult>().ToArray();
        }

        private async Task<IEnumerable<IVersionControlActionResult>> ExecuteCoreAsync()
        {
            var resultTasks = new List<Task<IVersionControlActionResult>>();

            // Every action's task is started in this loop before anything is awaited, and each one
            // then waits inside on the shared lock.
            foreach (var action in mActions)
            {
                var task = ExecuteActionAsync(action);
                resultTasks.Add(task);
            }

            // If any action throws, WhenAll rethrows after all tasks have completed, and no result
            // list is returned.
            await Task.WhenAll(resultTasks).ConfigureAwait(false);
            // Result does not block here because every task has completed, and the results keep
            // the order of mActions.
            return resultTasks.Select(a => a.Result);
        }

        private async Task<IVersionControlActionResult> ExecuteActionAsync(VersionControlItemAction action)
        {
            // Acquiring the lock before the start notice keeps one action's started and finished
            // notices from interleaving with another's under the same lock.
            using (await mActionsAsyncLock.AcquireLockAsync().ConfigureAwait(false))
            {
                PushActionStartedNotification(action);
                try
                {
                    // The result is returned as-is, and the notice below reads action.Status
                    // rather than this value.
                    return await action.ExecuteAsync().ConfigureAwait(false);
                }
                finally
                {
                    // Being in finally, the finish notice is pushed even when ExecuteAsync throws,
                    // based on whatever status the action set before it threw.
                    PushActionFinishedNotification(action);
                }
            }
        }

        private void PushActionStartedNotification(VersionControlItemAction action)
        {
            // The popup is built from the action's Type, so wording comes from GetActionText.
            mPopupNotificationsQueue.PushNotification(
                VersionControlBatchNotifications.GetActionStartedNotification(action.Type));
        }

        private void PushActionFinishedNotification(VersionControlItemAction action)
        {
            // Only Successful and Failed produce a notice. Any other status finishes silently.
            switch (action.Status)
            {
                case ActionExecutionStatus.Successful:
                    mPopupNotificationsQueue.PushNotification(
                        VersionControlBatchNotifications.GetSuccessfulNotification(action.Type));
                    break;
                // A Failed status is shown as an error notice, with the action's StatusMessage as
                // the detail.
                case ActionExecutionStatus.Failed:
                    mPopupNotificationsQueue.PushErrorNotification(
                        VersionControlBatchNotifications.GetErrorNotification(action.Type),
                        action.StatusMessage);
                    break;
            }
        }
    }
}
