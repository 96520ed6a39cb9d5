/*
 * Makes sure an asset directory lies inside a repository that the repositories manager knows,
 * offering to add it as a new root repository. ExecuteAsync picks one of three paths: a directory
 * already contained returns Success at once, a supported path asks the user and adds the root only
 * on Yes, and any other path shows an error popup and returns PathNotSupported. When
 * TryAddRepositoryAsync succeeds, it queues selection of the new repository through the current
 * state service. Every await uses ConfigureAwait(false), so later steps may not run on the
 * caller's thread.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.IO;
using Connecter.Services;

namespace Connecter.Model.Integration
{
    internal class EnsureAssetDirectoryIsContainedAction
    {
        /// <summary>
        /// How long the "not supported" popup stays visible, passed as a TimeSpan of 10 seconds.
        /// </summary>
        private const int NotificationDurationInSeconds = 10;
        private readonly IMessageDialog mMessageDialog;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        /// <summary>
        /// Copied from the params once, at construction; every check and the add use this same
        /// path.
        /// </summary>
        private readonly DirectoryPath mDirectoryPath;

        public EnsureAssetDirectoryIsContainedAction(IMessageDialog messageDialog, ICurrentStateService currentStateService,
            IRepositoriesManager repositoriesManager, IPopupNotificationsQueue popupNotificationsQueue, EnsureAssetDirectoryIsContainedActionParams prms)
        {
            mMessageDialog = messageDialog;
            mCurrentStateService = currentStateService;
            mRepositoriesManager = repositoriesManager;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mDirectoryPath = prms.DirectoryPath;
        }

        public async Task<EnsureAssetDirectoryResult> ExecuteAsync()
        {
            // Each branch below overwrites this, so None is only the starting value and is never
            // returned.
            var result = EnsureAssetDirectoryResult.None;

            // Checked first, so a directory that is already contained never triggers the dialog or
            // the supported-path check.
            if (mRepositoriesManager.ContainsPath(mDirectoryPath))
            {
                result = EnsureAssetDirectoryResult.Success;
            }
            else if (mRepositoriesManager.IsPathSupported(mDirectoryPath.FullPath))
            {
                MessageDialogResult question = await
                    mMessageDialog.ShowQuestionAsync("Asset exported to Connecter. Add folder?", "Yes", "No", false, "Cancel")
                        .ConfigureAwait(false);

                // Only an explicit Yes goes on to add the root; No and Cancel are both a rejection.
                if (question != MessageDialogResult.Yes)
                {
                    result = EnsureAssetDirectoryResult.RejectedByUser;
                }
                else
                {
                    result = await TryAddRepositoryAsync().ConfigureAwait(false);
                }
            }
            else
            {
                // Unsupported paths get no question; the user only sees the popup.
                PushFolderNotSupportedNotification();
                result = EnsureAssetDirectoryResult.PathNotSupported;
            }

            return result;
        }

        /// <summary>
        /// Returns only Success or Failed. Success does not wait for the repository to become
        /// selected.
        /// </summary>
        private async Task<EnsureAssetDirectoryResult> TryAddRepositoryAsync()
        {
            var result = EnsureAssetDirectoryResult.None;

            AddRootRepositoryResult addRootRepositoryResult = await
                mRepositoriesManager.AddRootRepositoryAsync(mDirectoryPath)
                    .ConfigureAwait(false);

            if (addRootRepositoryResult.IsSuccessful)
            {
                // Selection is queued through the state service's BeginInvoke at Normal priority
                // rather than assigned here, because after ConfigureAwait(false) this code may be
                // running off the thread that owns that state.
                mCurrentStateService.BeginInvoke(() => mCurrentStateService.SelectedRepository = addRootRepositoryResult.Repository, DispatcherPriority.Normal);

                result = EnsureAssetDirectoryResult.Success;
            }
            else
            {
                result = EnsureAssetDirectoryResult.Failed;
            }

            return result;
        }

        private void PushFolderNotSupportedNotification()
        {
            // The second argument names the icon resource shown beside the message.
            mPopupNotificationsQueue.PushNotificationWithIcon("This folder is not supported", "MessageDialogErrorIconGeometry",
                TimeSpan.FromSeconds(NotificationDurationInSeconds));
        }
    }
}
